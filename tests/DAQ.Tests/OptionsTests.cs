using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Infrastructure;
using Xunit;

namespace DAQ.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void IndexedKeysDirtyFlagsAndSaveOpen()
        {
            var bag = new OptionBag();
            bag.SetOption("AnalogChannelGain", 0, 2);
            bag.SetOption("AnalogChannelGain", 1, 3);
            bag.SetOption("Pattern", 1, 4, "0x0F");
            bag.LatchHardwareKeys();
            Assert.True(bag.IsHardwareDirty());
            Assert.False(bag.IsDirty());

            // Writing an equal value marks nothing; a hardware key and another key each mark
            // their own flag.
            bag.SetOption("AnalogChannelGain", 1, 3);
            Assert.False(bag.IsDirty());
            bag.SetOption("AnalogChannelGain", 1, 5);
            bag.SetOption("LogFileName", "a.dql");
            Assert.True(bag.IsOtherDirty());
            Assert.True(bag.IsHardwareDirty());

            var file = new MemoryStream();
            bag.Save(file);
            file.Position = 0;
            OptionBag opened = OptionBag.Open(file);
            Assert.Equal(2, opened.IntOption("AnalogChannelGain", 0));
            Assert.Equal(5, opened.IntOption("AnalogChannelGain", 1));
            Assert.Equal("0x0F", opened.StringOption("Pattern", 1, 4));
            Assert.True(opened.HasOption("AnalogChannelGain", 1));
            Assert.False(opened.HasOption("AnalogChannelGain", 2));

            // A file that holds anything but an option bag is refused before its objects are made.
            var other = new MemoryStream();
            new BinaryFormatter().Serialize(other, new Version(1, 2));
            other.Position = 0;
            Assert.Throws<SerializationException>(() => OptionBag.Open(other));
        }

        /// <summary>
        /// Keys above 1000 are served by OptionLists; the stored option is the index into the
        /// list, and an index past its end gives the first entry.
        /// </summary>
        [Fact]
        public void ItemOptionsComeFromTheSharedLists()
        {
            var bag = new OptionBag();
            bag.SetOption("BaudRate", 12);
            bag.SetOption("Parity", 2);
            bag.SetOption("Units", 99);
            Assert.Equal(9600, bag.IntItemOption("BaudRate", null, OptionListKey.olkRS232BaudRate));
            Assert.Equal(RS232ParityType.rptEven, (RS232ParityType)bag.GetItemOption("Parity", null, OptionListKey.olkRS232Parity));
            Assert.Equal(1, bag.IntItemOption("Units", null, OptionListKey.olkTimeUnits));
        }

        /// <summary>
        /// The numeric formats carry mask 1 and ASCII mask 0: work mode 1 offers only the numeric
        /// ones, and a selection on ASCII moves to the nearest one offered.
        /// </summary>
        [Fact]
        public void WorkModeFiltersTheOfferedEntries()
        {
            OptionList formats = OptionLists.GetOptionList(OptionListKey.olkInterpreterFormat, null, true);
            Assert.Equal(3, formats.GetIndex((int)InterpreterFormatType.ASCII));
            formats.WorkMode = 1;
            Assert.False(formats[3].IsVisible);
            Assert.Equal(2, formats.CheckSelected(3));
            Assert.Equal(1, formats.CheckSelectedDown(1));
            formats.WorkMode = OptionListFilter.olfDisplayShowAll;
            Assert.Equal(3, formats.CheckSelected(3));
        }
    }
}
