/*
 * Interprets sampled digital data as a pulse counter. In each sample, bit ChannelList[0] is the
 * counted line and bit ChannelList[1] is an optional sync line; when the sync line is enabled, it
 * blocks samples and resets the running count. Settings are read from and written to an OptionBag
 * per pin under versioned names, with booleans and enums stored as ints. InterpretData makes two
 * passes over Data[begin..end]. The first pass finds the smallest half-gap between edges, and the
 * second emits interpreter items numbered by the running count, bracketed by items at begin and
 * end. RunConfiguration sets the static coordinator just long enough to build the settings view
 * model, then clears it.
 */
using System;
using System.Linq;
using Infrastructure;
using Infrastructure.Base;
using ComponentsWPF.Device.ViewModels;
using ComponentsWPF.Device.Views;
using System.Windows;
using Infrastructure.Calculations;

namespace ComponentsWPF.Interpreters
{
    public class InterpreterPulseCounter: InterpreterBase<int>
    {
        public InterpreterPulseCounter(int mxchns): base(mxchns) { }

        public bool PCLineSyncPresent { get; set; }

        public PCPulseOptionType PCPulseOption { get; set; }

        public PCSyncAndSelectOption PCSelectOption { get; set; }

        public string HexPrefix { get; set; }
        public string HexSuffix { get; set; }
        public string BinPrefix { get; set; }
        public string BinSuffix { get; set; }
        
        public override void SetDefaults(OptionBag bag, int pin)
        {
            base.SetDefaults(bag, pin);
            // Defaults are decimal format, no sync line, positive pulses, sync select low, and
            // channel bits 0 and 1, so bit 0 is counted and bit 1 is the sync line.
            bag.SetOption(OptionNameVersion("ChannelInterpreterFormat"), pin, InterpreterFormatType.DEC);

            int lineSyncPresent = 0;
            bag.SetOption(OptionNameVersion("PCLineSyncPresent"), pin, lineSyncPresent);
            bag.SetOption(OptionNameVersion("PCPulseOption"), pin, (int)PCPulseOptionType.petPositivePulse);
            bag.SetOption(OptionNameVersion("PCSyncAndSelectOption"), pin, (int)PCSyncAndSelectOption.pltLow);
            int[] chnls = new int[] { 0, 1 };
            bag.SetOption(OptionNameVersion("ChannelInterpreterArray"), pin, chnls);
        }

        public override void ReadOptions(OptionBag bag, int pin)
        {
            base.ReadOptions(bag, pin);
            
            // Stored as an int, and any nonzero value reads back as true.
            PCLineSyncPresent = bag.IntOption(OptionNameVersion("PCLineSyncPresent"), pin) != 0;
            PCPulseOption = (PCPulseOptionType)(bag.IntOption(OptionNameVersion("PCPulseOption"), pin));
            PCSelectOption = (PCSyncAndSelectOption)(bag.IntOption(OptionNameVersion("PCSyncAndSelectOption"), pin));
        }

        public override void WriteOptions(OptionBag bag, int pin)
        {
            base.WriteOptions(bag, pin);
            bag.SetOption(OptionNameVersion("PCLineSyncPresent"), pin, PCLineSyncPresent ? 1 : 0);
            bag.SetOption(OptionNameVersion("PCPulseOption"), pin, (int)PCPulseOption);
            bag.SetOption(OptionNameVersion("PCSyncAndSelectOption"), pin, (int)PCSelectOption);
        }

        public override Infrastructure.InterpreterType GetInterpreterType()
        {
            return InterpreterType.itPulseCounter;
        }

        public override int RunConfiguration(ViewModelCoordinatorBase crd, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
        {
            // CurrentCoordinator is set only while the view model is constructed and is cleared
            // before the dialog runs.
            ViewModelBase.CurrentCoordinator = crd;
            InterpreterPulseCounterViewModel dg = new InterpreterPulseCounterViewModel();
            ViewModelBase.CurrentCoordinator = null;
            return dg.RunDialog(this, itemnumber, DigitalChannelList, ilist, inactiveilist, dchannel);
        }

        /// <summary>
        /// Основной метод интерпретации данных
        /// </summary>
        /// <param name="Data">Анализируем Data[begin]..Data[end]</param>
        /// <param name="begin">Индекс первого элемента для анализа</param>
        /// <param name="end">Индекс последнего элемента для анализа</param>
        /// <param name="msr">Параметры измерения (частота дискретизации)</param>
        public override void InterpretData(int[] Data, int begin, int end, Measure msr)
        {
            base.InterpretData(Data, begin, end, msr);
            HexPrefix = "0x"; HexSuffix = ""; BinPrefix = ""; BinSuffix = "b";
            //По всей видимости речь идёт о продолжительности одного пина в микросекундах
            double dUs = 1000000.0 / msr.SamplingRate;
            double dUs2 = dUs;
            double dUs3 = dUs;
            int i;
            uint cmask, smask;
            int ch_cnt, endpos;
            bool level, prevlevel;
            int pos, width;
            bool startpulse;

            ch_cnt = 0;
            //extract binary masks from two first elements in ChannelList
            cmask = ((uint)1) << ChannelList[0];
            smask = ((uint)1) << ChannelList[1];
            //Первый проход: пробегаем Data от индекса begin до индекса end и ищем
            //наименьшую полуширину между соседними фронтами (minhalfwidth)
            level = (Data[begin] & cmask) != 0;
            int oldpos = begin;
            // Starts at half the range, so begin 0 and end 100 give 50 when fewer than two edges
            // are found.
            int minhalfwidth = (end - begin) / 2;
            startpulse = false;
            for (i = begin; i <= end; i++)
            {
                prevlevel = level;
                level = (Data[i] & cmask) != 0;
                // level is already updated when a sample is skipped, so an edge that falls on a
                // skipped sample is lost.
                if (PCLineSyncPresent)
                {
                    switch (PCSelectOption)
                    {
                        case PCSyncAndSelectOption.pltLow:
                            if ((Data[i] & smask) != 0) continue;
                            break;
                        case PCSyncAndSelectOption.pltHigh:
                            if ((Data[i] & smask) == 0) continue;
                            break;
                    }
                }
                //Отловим пульс
                switch (PCPulseOption)
                {
                    case PCPulseOptionType.petRisingEdge:  startpulse =  !prevlevel && level;  break;
                    case PCPulseOptionType.petFallingEdge:  startpulse =   prevlevel && !level; break;
                    case PCPulseOptionType.petAnyEdge:          startpulse =   prevlevel ^ level;   break;
                }
                if (startpulse)
                {
                    startpulse = false;
                    // The first edge only records its position, and gaps are measured from the
                    // second edge on. Edges at 20 and 29 give (29 - 20 - 1) / 2 = 4, using integer
                    // division.
                    if (oldpos > begin)
                    {
                        width = (i - oldpos - 1) / 2;
                        if (minhalfwidth > width) minhalfwidth = width;
                    }
                    oldpos = i;
                }
            }
            // Adjacent edges such as 20 and 21 give a width of 0, which is raised to 1 so every
            // window spans at least one sample on each side.
            if (minhalfwidth < 1) minhalfwidth = 1;
            //Первый элемент добавлен по умолчанию в этот список
            AddInterpreterItem(begin);

            level = (Data[begin] & cmask) != 0;
            for (i = begin; i <= end; i++)
                {
                prevlevel = level;
                level = (Data[i] & cmask) != 0;
                //Если присутствует линия синхронизации
                if (PCLineSyncPresent)
                {
                    switch (PCSelectOption)
                    {
                        //sync линия присутствует значит сбрасываем импульсы
                        case PCSyncAndSelectOption.pltLow: 
                            // While the sync line blocks, the count is reset on every blocked
                            // sample, so numbering restarts at 1 once counting resumes.
                            if ((Data[i] & smask) != 0)
                            {
                                ch_cnt = 0;
                                continue;
                            };
                            break;
                        //sync нет, значит сбрасываем импульсы
                        case PCSyncAndSelectOption.pltHigh:
                            if ((Data[i] & smask) == 0)
                            {
                                ch_cnt = 0;
                                continue;
                            };
                            break;
                    }
                }
                //Проверяем по какой схеме мы начинаем и заканчиваем счет импульсов
                switch (PCPulseOption)
                {
                    // A count is added only on a low-to-high change. The three edge modes differ
                    // only in which transition they accept and share the same window logic.
                    case PCPulseOptionType.petRisingEdge:
                        if (prevlevel || !level) continue;
                        // The item spans minhalfwidth samples on each side of the edge, clamped to
                        // begin..end. With minhalfwidth 4, edge 12 and begin 10, it runs from 10 to
                        // 16.
                        pos = i - minhalfwidth; if (pos < begin) pos = begin;
                        endpos = i + minhalfwidth; if (endpos > end) endpos = end;
                        AddInterpreterItem(pos, ++ch_cnt);
                        AddInterpreterItem(endpos);
                        break;
                    case PCPulseOptionType.petFallingEdge:
                        if (!(prevlevel && !level)) continue;
                        pos = i - minhalfwidth; if (pos < begin) pos = begin;
                        endpos = i + minhalfwidth; if (endpos > end) endpos = end;
                        AddInterpreterItem(pos, ++ch_cnt);
                        AddInterpreterItem(endpos);
                        break;
                    case PCPulseOptionType.petAnyEdge:
                        if (!(prevlevel ^ level)) continue;
                        pos = i - minhalfwidth; if (pos < begin) pos = begin;
                        endpos = i + minhalfwidth; if (endpos > end) endpos = end;
                        AddInterpreterItem(pos, ++ch_cnt);
                        AddInterpreterItem(endpos);
                        break;
                    // Before the first falling edge, oldpos still holds begin from the first pass,
                    // so the first item in this mode starts at begin.
                    case PCPulseOptionType.petRisingPeriod:
                        //Нашли задний фронт, запоминаем позицию
                        if (prevlevel && !level) { oldpos = i; continue; }
                        //Нашли передний фронт
                        if (!(!prevlevel && level)) continue;
                        AddInterpreterItem(oldpos, ++ch_cnt);
                        break;
                    // Works like the rising period with the levels reversed: oldpos moves on each
                    // rising edge, and the item is added on the falling edge.
                    case PCPulseOptionType.petFallingPeriod:
                        //Нашли передний фронт, запоминаем позицию
                        if (!prevlevel && level) { oldpos = i; continue; }
                        //Нашли задний фронт.
                        if (!(prevlevel && !level)) continue;
                        AddInterpreterItem(oldpos, ++ch_cnt);
                        break;
                    // The counted item starts at the rising edge, and the one-argument item marks
                    // the falling edge. If the line is already high at begin, the first transition
                    // seen is a falling edge, which adds an uncounted item.
                    case PCPulseOptionType.petPositivePulse:
                        //переход к началу пульса
                        if (!prevlevel && level) AddInterpreterItem(i, ++ch_cnt);
                        //Переход к концу пульса
                        if (prevlevel && !level) AddInterpreterItem(i);
                        break;
                    case PCPulseOptionType.petNegativePulse:
                        //переход к концу пульса
                        if (prevlevel && !level) AddInterpreterItem(i, ++ch_cnt);
                        //Переход к началу пульса
                        if (!prevlevel && level) AddInterpreterItem(i);
                        break;
                }

            }
            //Последний элемент добавлен по умолчанию в этот список
            AddInterpreterItem(end);
            // Consumers are notified only after the closing item at end has been added.
            RaiseDataInterpreted();
        }

        /// <summary>
        /// HEX shows at least two digits, so 10 gives "0x0A" and 300 gives "0x12C". BIN gives 5 as
        /// "101b". Negative values appear in two's complement, and any format not listed returns an
        /// empty string.
        /// </summary>
        protected override string FormattedValue(int val)
        {
            string res = "";
            switch (Format)
            {
                case InterpreterFormatType.HEX:
                    res = string.Format("0x{0:X2}", val);
                    break;
                case InterpreterFormatType.BIN:
                    res = Convert.ToString(val, 2) + "b";
                    break;
                case InterpreterFormatType.DEC:
                case InterpreterFormatType.ifUnsigned:
                    res = string.Format("{0}", val);
                    break;
            }
            return res;
        }

    }
}
