/*
 * Edits a pulse-counter interpreter in a modal window. RunDialog copies the interpreter's name,
 * format, brushes, two channel pins and two options into bindable properties, lists the digital
 * channels for the two channel combos, and blocks in ShowDialog. The OK command (op 1) validates
 * with IsDialogOk and then SaveOkDialog writes everything back. The interpreter list, inactive
 * list and new channel entry belong to the caller and are changed in place. A negative ItemNumber
 * means a new interpreter: its entry is appended to both lists. Otherwise only the existing
 * entry's display name is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

using Microsoft.Practices.Prism.Commands;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Resources;
using Infrastructure.Interfaces;
using ComponentsWPF.Interpreters;
using ComponentsWPF.Device.Views;

namespace ComponentsWPF.Device.ViewModels
{
    public class InterpreterPulseCounterViewModel : ViewModelInterpreterBase
    {
        //interpreter data

        private ObservableCollection<DigitalChannelViewModel> InterpreterList;
        /// <summary>
        /// Caller-owned lists, together with InterpreterList above. IsNameOk reads InterpreterList.
        /// SaveOkDialog appends a new interpreter's entry to both lists.
        /// </summary>
        private ObservableCollection<DigitalChannelViewModel> InActiveInterpreterList;
        /// <summary>
        /// Filled and added by SaveOkDialog only when ItemNumber is negative; when an existing
        /// interpreter is edited, it is ignored.
        /// </summary>
        private DigitalChannelViewModel NewDigitalChannel;
        
        /// <summary>
        /// One collection backs both channel combos, so the two selected indices refer to positions
        /// in the same list.
        /// </summary>
        private ObservableCollection<DigitalChannelViewModel> _targetdigitalchannellist;

        /// <summary>
        /// Edge choices are loaded once in the constructor. On save, the selected entry's PayLoad
        /// is cast to PCPulseOptionType.
        /// </summary>
        private OptionList _pcedgetypelist;
        public OptionList PCEdgeTypeList
        {
            get
            {
                return _pcedgetypelist;
            }
            private set
            {
                _pcedgetypelist = value;
                RaisePropertyChanged("PCEdgeTypeList");
            }
        }

        /// <summary>
        /// Level choices are loaded once in the constructor. On save, the selected entry's PayLoad
        /// is cast to PCSyncAndSelectOption.
        /// </summary>
        private OptionList _pcleveltypelist;
        public OptionList PCLevelTypeList
        {
            get
            {
                return _pcleveltypelist;
            }
            private set
            {
                _pcleveltypelist = value;
                RaisePropertyChanged("PCLevelTypeList");
            }
        }

        public ObservableCollection<DigitalChannelViewModel> TargetDigitalChannelList
        {
            get { return _targetdigitalchannellist; }
            set
            {
                _targetdigitalchannellist = value;
                RaisePropertyChanged("TargetDigitalChannelList");
            }
        }

        /// <summary>
        /// Position in TargetDigitalChannelList whose PinID becomes ChannelList[0] on save. The
        /// setter notifies only on a real change.
        /// </summary>
        private int _targetdigitalpcdatachannellistselectedindex;
        public int TargetDigitalPCDataChannelListSelectedIndex
        {
            get
            {
                return _targetdigitalpcdatachannellistselectedindex;
            }
            set
            {
                if (!_targetdigitalpcdatachannellistselectedindex.Equals(value))
                {
                    _targetdigitalpcdatachannellistselectedindex = value;
                    RaisePropertyChanged("TargetDigitalPCDataChannelListSelectedIndex");
                }
            }
        }

        /// <summary>
        /// Position whose PinID becomes ChannelList[1]. IsDialogOk rejects it when it equals the
        /// data channel index.
        /// </summary>
        private int _targetdigitalpcactivechannellistselectedindex;
        public int TargetDigitalPCActiveChannelListSelectedIndex
        {
            get
            {
                return _targetdigitalpcactivechannellistselectedindex;
            }
            set
            {
                if (_targetdigitalpcactivechannellistselectedindex != value)
                {
                    _targetdigitalpcactivechannellistselectedindex = value;
                    RaisePropertyChanged("TargetDigitalPCActiveChannelListSelectedIndex");
                }
            }
        }

        private int _pcleveltypelistselectedindex;
        public int PCLevelTypeListSelectedIndex
        {
            get { return _pcleveltypelistselectedindex; }
            set
            {
                if (_pcleveltypelistselectedindex != value)
                {
                    _pcleveltypelistselectedindex = value;
                    RaisePropertyChanged("PCLevelTypeListSelectedIndex");
                }
            }
        }

        private int _pcedgetypelistselectedindex;
        public int PCEdgeTypeListSelectedIndex
        {
            get { return _pcedgetypelistselectedindex; }
            set
            {
                if (_pcedgetypelistselectedindex != value)
                {
                    _pcedgetypelistselectedindex = value;
                    RaisePropertyChanged("PCEdgeTypeListSelectedIndex");
                }
            }
        }

        private bool _pclinesyncpresent;
        public bool PCLineSyncPresent
        {
            get
            {
                return _pclinesyncpresent;
            }
            set
            {
                if (_pclinesyncpresent != value)
                {
                    _pclinesyncpresent = value;
                    RaisePropertyChanged("PCLineSyncPresent");
                }
            }
        }

        /// <summary>
        /// The option lists are fetched here rather than in RunDialog, so the index lookups in
        /// RunDialog and the PayLoad reads in SaveOkDialog use the same lists.
        /// </summary>
        public InterpreterPulseCounterViewModel() : base()
        {
            PCEdgeTypeList = Coordinator.GetOptionList(OptionListKey.olkPCEdgeType, null, false);
            PCLevelTypeList = Coordinator.GetOptionList(OptionListKey.olkPCLevelType, null, false);
            InterpreterFormatsList.WorkMode = 1;
        }

        public override void DeregisterComponents()
        {
            base.DeregisterComponents();
        }

        /// <summary>
        /// Only cancel (0) and OK (1) exist, and both are always enabled; any other op is disabled.
        /// </summary>
        protected override bool CommandEditCanExecute(int op)
        {
            switch (op)
            {
                case 0:
                    return true;
                case 1:
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Op 0 closes with 0. For op 1, a failed check leaves the window open, since IsDialogOk
        /// has already shown its message. On success the edits are written back before
        /// StopDialog(1), so the interpreter is updated by the time RunDialog returns.
        /// </summary>
        protected override void CommandEditExecute(int op)
        {
            switch (op)
            {
                case 0:
                    StopDialog(0);
                    break;
                case 1:
                    if (!IsDialogOk())
                        return;
                    SaveOkDialog();
                    StopDialog(1);
                    break;
            };
        }

        /// <summary>
        /// Expects an InterpreterPulseCounter with at least two ChannelList entries, and a
        /// List&lt;DigitalChannelViewModel&gt; of channels; other types turn into null through the
        /// as casts. An itemnumber below zero means the interpreter is new.
        /// </summary>
        public override int RunDialog(IInterpreter interpreter, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
        {
            OperationResult = 0;
            Interpreter = interpreter;
            InterpreterPulseCounter ipcounter = Interpreter as InterpreterPulseCounter;
            ItemNumber = itemnumber;

            List<DigitalChannelViewModel> dchannels = DigitalChannelList as List<DigitalChannelViewModel>;
            InterpreterList = ilist as ObservableCollection<DigitalChannelViewModel>;
            InActiveInterpreterList = inactiveilist as ObservableCollection<DigitalChannelViewModel>;
            NewDigitalChannel = dchannel as DigitalChannelViewModel;

            // A new window is built on every call, with this view model as its binding source.
            InterpreterPulseCounterView win = new InterpreterPulseCounterView();
            win.DataContext = this;

            MyView = win;

            InterpreterFormat = Interpreter.Format;
            InterpreterName = Interpreter.Name;
            // The brushes are copied into new brushes, so edits in the dialog leave the
            // interpreter's brushes untouched until SaveOkDialog.
            InterpreterEnvelopeBrush = new SolidColorBrush(Interpreter.EnvelopeBrush.Color);
            InterpreterTextBrush = new SolidColorBrush(Interpreter.TextBrush.Color);
            InterpreterErrorBrush = new SolidColorBrush(Interpreter.ErrorBrush.Color);
            InterpreterWarningBrush = new SolidColorBrush(Interpreter.WarningBrush.Color);

            ObservableCollection<DigitalChannelViewModel> targetdigitalchannellist = new ObservableCollection<DigitalChannelViewModel>();
            int pinidtmp;
            // Channels are added in their given order, and each selection index is the Count just
            // before its Add, which is that item's position. Example: if ChannelList[0] is 5 and
            // pin 5 is the third channel, Count is 2, so the data index is 2. If a pin is not
            // found, its index keeps its previous value.
            foreach (DigitalChannelViewModel item in dchannels)
            {
                pinidtmp = item.PinID;
                //indices of selections in the combos
                if (Interpreter.ChannelList[0] == pinidtmp)
                    TargetDigitalPCDataChannelListSelectedIndex = targetdigitalchannellist.Count;
                //indices of selections in the combos
                if (Interpreter.ChannelList[1] == pinidtmp)
                    TargetDigitalPCActiveChannelListSelectedIndex = targetdigitalchannellist.Count;

                targetdigitalchannellist.Add(item);
            }
            TargetDigitalChannelList = targetdigitalchannellist;
            
            PCLineSyncPresent = ipcounter.PCLineSyncPresent;
            // Each stored option is converted to int, and the option list maps it to a combo
            // position. SaveOkDialog reverses this through PayLoad.
            PCEdgeTypeListSelectedIndex = PCEdgeTypeList.GetIndex((int)ipcounter.PCPulseOption);
            PCLevelTypeListSelectedIndex = PCLevelTypeList.GetIndex((int)ipcounter.PCSelectOption);

            win.ShowInTaskbar = false;
            win.Topmost = false;
            win.ResizeMode = ResizeMode.NoResize;

            // Blocks until the window closes. The value returned below stays 0 unless a command
            // changed OperationResult.
            win.ShowDialog();
            // Closing by the window's close box skips StopDialog; leave the shared command here too.
            Stop();
            return OperationResult;
        }
        
        /// <summary>
        /// The name must not be blank and must differ from every other interpreter's name in
        /// InterpreterList. The entry at ItemNumber is skipped, so an edited interpreter may keep
        /// its own name. A new one (negative ItemNumber) is compared with every entry. The
        /// comparison is exact and case-sensitive, so "PC" and "pc" both pass.
        /// </summary>
        private bool IsNameOk()
        {
            bool ok = !string.IsNullOrWhiteSpace(InterpreterName);

            if (ok)
            {
                for (int i = 0; i < InterpreterList.Count; i++)
                {
                    if (i != ItemNumber && InterpreterName == InterpreterList[i].Interpreter.Name)
                    {
                        ok = false;
                        break;
                    }
                }
            }

            return ok;

        }

        /// <summary>
        /// Both checks run, but only one message is shown. When the name is bad and both channels
        /// are the same, the channel message overwrites the name message.
        /// </summary>
        protected override bool IsDialogOk()
        {
            bool nameIsOk = IsNameOk();

            string msg = null;
            if (!nameIsOk)
                msg = Strings.MsgBoxErrorInterpreterName;

            if (TargetDigitalPCDataChannelListSelectedIndex == TargetDigitalPCActiveChannelListSelectedIndex)
            {
                msg = Strings.MsgBoxErrorInterpreterChannelsTheSame;
            }

            if (!string.IsNullOrWhiteSpace(msg))
            {
                MessageBox.Show(msg, Strings.MsgBoxTitleError, MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Called only after IsDialogOk passed, so the two channel indices differ and the name is
        /// unique.
        /// </summary>
        protected override void SaveOkDialog()
        {
            InterpreterPulseCounter interpreter = Interpreter as InterpreterPulseCounter;

            Interpreter.Format = InterpreterFormat;
            Interpreter.Name = InterpreterName;
            Interpreter.EnvelopeBrush = new SolidColorBrush(InterpreterEnvelopeBrush.Color);
            Interpreter.TextBrush = new SolidColorBrush(InterpreterTextBrush.Color);
            Interpreter.ErrorBrush = new SolidColorBrush(InterpreterErrorBrush.Color);
            Interpreter.WarningBrush = new SolidColorBrush(InterpreterWarningBrush.Color);

            // The selected combo positions are turned back into pin IDs. ChannelList[0] holds the
            // data channel and ChannelList[1] the active channel.
            Interpreter.ChannelList[0] = TargetDigitalChannelList[TargetDigitalPCDataChannelListSelectedIndex].PinID;
            Interpreter.ChannelList[1] = TargetDigitalChannelList[TargetDigitalPCActiveChannelListSelectedIndex].PinID;
            
            interpreter.PCLineSyncPresent = PCLineSyncPresent;
            // PayLoad holds each option's numeric value, the same value RunDialog passed to
            // GetIndex.
            interpreter.PCPulseOption = (PCPulseOptionType)PCEdgeTypeList[PCEdgeTypeListSelectedIndex].PayLoad;
            interpreter.PCSelectOption = (PCSyncAndSelectOption)PCLevelTypeList[PCLevelTypeListSelectedIndex].PayLoad;


            // New interpreter: the caller's spare entry is bound to it and made visible in both
            // lists. Existing interpreter: only the list entry's display name needs refreshing.
            if (ItemNumber < 0)
            {
                NewDigitalChannel.Interpreter = Interpreter;
                NewDigitalChannel.DigitalChannelName = Interpreter.Name;
                InterpreterList.Add(NewDigitalChannel);
                InActiveInterpreterList.Add(NewDigitalChannel);
            }
            else
            {
                InterpreterList[ItemNumber].DigitalChannelName = Interpreter.Name;
            }
        }
    }
}
