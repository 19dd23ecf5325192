/*
 * Gathers the program's shared literals in one static class that cannot be instantiated and is
 * read as Constants.Name. It holds named strings whose text mostly equals the constant's own name
 * minus a prefix, mode codes paired with readable descriptions, file names and extensions, format
 * strings, command codes, sizes and offsets, and WPF colors and brushes. The const members are
 * copied into each caller when it is compiled, so changing one means rebuilding every assembly
 * that uses it. The static readonly members are read at run time and are set once, before
 * Constants is first used.
 */
using System;
using System.Windows.Media;

namespace Infrastructure
{
    public static class Constants
    {
        /// <summary>
        /// The three region names hold the constant name itself as their text; renaming a constant
        /// leaves its text unchanged, but editing the text changes what every user of it passes.
        /// </summary>
        public const String MainMenuRegionName = "MainMenuRegionName";
        public const String MainArenaRegionName = "MainArenaRegionName";
        public const String MenuWindowRegionName = "MenuWindowRegionName";
        /// <summary>
        /// In this ho group, and in the oo group below, each value is the constant's name with the
        /// two-letter prefix removed: hoGeneralMode holds "GeneralMode". A capital H in the prefix,
        /// as in HoAnalogChannelGainAutoRange, changes only the identifier, not the text.
        /// </summary>
        public const String hoGeneralMode = "GeneralMode";
        public const String hoBufferSize = "BufferSize";
        public const String hoFftBufferSize = "FftBufferSize";
        public const String hoDeviceMode = "DeviceMode";
        public const String hoBeepOnTrigger = "BeepOnTrigger";
        public const String hoIsLogger = "IsLogger";
        public const String hoLogStopOnError = "LogStopOnError";
        public const String hoLogFFTDisable = "LogFFTDisable";
        public const String hoLogMaxTime = "LogMaxTime";
        public const String hoLogMaxFileLen = "LogMaxFileLen";
        public const String hoLogRefreshGap = "LogRefreshGap";
        public const String hoLogFileName = "LogFileName";
        public const String hoPostTriggerPercent = "PostTriggerPercent";
        public const String hoSamplingClock = "SamplingClock";
        public const String hoGOFValue = "GOFValue";
        public const String hoPinAux = "PinAux";
        public const String hoDigitalOutputTreshold = "DigitalOutputTreshold";
        public const String hoDigitalInputTreshold = "DigitalInputTreshold";
        public const String hoLevelPatternWidth = "LevelPatternWidth";
        public const String hoLevelEdgesToSkip = "LevelEdgesToSkip";
        public const String hoLevelCondition = "LevelCondition";
        public const String hoLevelChannelEdge = "LevelChannelEdge";
        public const String hoLevelChannelPattern = "LevelChannelPattern";
        public const String hoAnalogChannelGain = "AnalogChannelGain";
        public const String HoAnalogChannelGainAutoRange = "AnalogChannelGainAutoRange";
        public const String hoAnalogChannelProbe = "AnalogChannelProbe";
        public const String hoAnalogChannelEdge = "AnalogChannelEdge";
        public const String hoAnalogChannelCoupling = "AnalogChannelCoupling";
        public const String hoAnalogFftWindow = "AnalogFftWindow";
        public const String hoInterlevelCondition = "InterlevelCondition";
        public const String hoInterlevelDelayValue = "InterlevelDelayValue";
        public const String hoTriggerDelayValue = "TriggerDelayValue";
        public const String hoAnalogTriggerLevel = "AnalogTriggerLevel";
        public const String hoNoiseRejection = "NoiseRejection";
        public const String hoPGResolution = "PGResolution";
        public const String hoGeneratorEdge = "GeneratorEdge";
        public const String hoGIFValue = "GIFValue";
        public const String hoPGSequenceLength = "PGSequenceLength";
        public const String hoPGAutoLength = "PGAutoLength";
        public const String hoPGPattern = "PGPattern";
        public const String hoPGPatternEdited = "PGPatternEdited";
        public const String hoMassTest = "MassTest";
        public const String hoHeadPoints = "HeadPoints";
        public const String hoTestShift = "TestShift";
        public const String hoRotorClass = "RotorClass";
        public const String hoRotorType = "RotorType";
        public const String hoRotorDisbalance = "RotorDisbalance";
        public const String hoSpeedTolerance = "SpeedTolerance";
        public const String hoAveragesCount = "AveragesCount";
        public const String hoMassCompensation = "MassCompensation";
        public const String hoRotorDimA = "RotorDimA";
        public const String hoRotorDimB = "RotorDimB";
        public const String hoRotorDimL = "RotorDimL";
        public const String hoRotorDimS = "RotorDimS";
        public const String hoRotorMassCenter = "RotorMassCenter";
        public const String hoRotorSpeed = "RotorSpeed";
        public const String hoRotordA = "RotordA";
        public const String hoRotordB = "RotordB";
        public const String hoRotorMass = "RotorMass";
        public const String hoDisbalanceA = "DisbalanceA";
        public const String hoDisbalanceB = "DisbalanceB";
        public const String hoSensorA = "SensorA";
        public const String hoSensorB = "SensorB";
        public const String hoSensorC = "SensorC";
        public const String hoSensorD = "SensorD";
        public const String HoVectorSplitCount = "VectorSplitCount";
        public const String HoPlaceType = "PlaceType";

        /// <summary>
        /// Same rule as above: ooChannelColor holds "ChannelColor".
        /// </summary>
        public const String ooFftChannelDisplaySets = "FftChannelDisplaySets";
        public const String ooChannelDisplaySets = "ChannelDisplaySets";
        public const String ooCurrentLevel = "CurrentLevel";
        public const String ooInitialized8Channels = "Initialized8Channels";
        public const String ooChannelColor = "ChannelColor";
        public const String ooChannelName = "ChannelName";
        public const String ooChannelActive = "ChannelActive";
        public const String ooChannelInterpreterFormat = "ChannelInterpreterFormat";
        public const String ooChannelInterpreterArray = "ChannelInterpreterArray";

        public const String ooChannelInterpreterName = "ChannelInterpreterName";
        public const String ooChannelInterpreterEnvelopeColor = "ChannelInterpreterEnvelopeColor";
        public const String ooChannelInterpreterTextColor = "ChannelInterpreterTextColor";
        public const String ooChannelInterpreterErrorColor = "ChannelInterpreterErrorColor";
        public const String ooChannelInterpreterWarningColor = "ChannelInterpreterWarningColor";
        public const String ooSPILineSyncPresent = "SPILineSyncPresent";
        public const String ooSPIBitOrder = "SPIBitOrder";
        public const String ooSPIDataSize = "SPIDataSize";
        public const String ooSPIDataEdge = "SPIDataEdge";
        public const String ooSPIDataValidSCK = "SPIDataValidSCK";
        public const String ooSPISelectOption = "SPISelectOption";
        public const String ooPCPulseOption = "PCPulseOption";
        public const String ooPCLineSyncPresent = "PCLineSyncPresent";
        public const String ooPCSyncAndSelectOption = "PCSyncAndSelectOption";
        public const String ooI2CAddressMode = "I2CAddressMode";
        public const String ooI2CIgnoreNackErrors = "I2CIgnoreNackErrors";
        public const String ooI2CShowIncompleteData = "I2CShowIncompleteData";
        public const String ooI2CIgnoreStopWhileDataInterpreting = "I2CIgnoreStopWhileDataInterpreting";
        public const String ooI2CIgnoreRestartCondition = "I2CIgnoreRestartCondition";
        public const String ooOWOverdriveMode = "OWOverdriveMode";
        public const String ooOWInterpretBitsMode = "OWInterpretBitsMode";
        public const String ooRS232BaudRate = "RS232BaudRate";
        public const String ooRS232DataLength = "RS232DataLength";
        public const String ooRS232Parity = "RS232Parity";
        public const String ooRS232StopBits = "RS232StopBits";
        public const String ooRS232Order = "RS232Order";
        public const String ooRS232Type = "RS232Type";
        public const String ooStateAnalyzerValuesArray = "StateAnalyzerValuesArray";
        public const String ooStateAnalyzerDescriptionsArray = "StateAnalyzerDescriptionsArray";
        public const String ooZoomAreaIsChecked = "ZoomAreaIsChecked";
        public const String ooActiveChannelSeq = "ActiveChannelSeq";
        public const String ooInActiveChannelSeq = "InActiveChannelSeq";
        public const String ooInterpreterSeq = "InterpreterSeq";
        public const String ooInterpreterType = "InterpreterType";
        public const String ooInActiveInterpreterSeq = "InActiveInterpreterSeq";
        /// <summary>
        /// Holds the text "OptionsSetVersion" and is unrelated to the Int32 OptionsSetVersion
        /// further down, which holds 1.
        /// </summary>
        public const String ooOptionsSetVersion = "OptionsSetVersion";
        public const String ooOptionsLastDeviceName_Mode = "OptionsLastDeviceName_Mode";
        public const String ooVibroMeasurementNumber = "VibroMeasurementNumber";
        /// <summary>
        /// Though placed among the oo entries, this one keeps the ho prefix. Its text
        /// "BufferSizeIndex" is distinct from hoBufferSize's "BufferSize".
        /// </summary>
        public const String hoBufferSizeIndex = "BufferSizeIndex";
        public const String ooCaptureStartedOnTabNumber = "CaptureStartedOnTabNumber";
        /// <summary>
        /// These three session entries have no prefix, so their text equals the full constant name.
        /// </summary>
        public const String AutoLoadLastSession = "AutoLoadLastSession";
        public const String AutoSaveSession = "AutoSaveSession";
        public const String SessionSaveDirectory = "SessionSaveDirectory";

        /// <summary>
        /// Both list item heights are 25, so the best and the minimum heights currently coincide.
        /// </summary>
        public const Double ListItemBestHeight = 25;
        public const Double ListItemMinHeight = 25;
        public const Int32 MaxTotalChannels = 100;
        public const Int32 InterpreterBorderThicknes = 1;
        public const Int32 InterpreterRenderMinBoxWidth = 16;
        public const Double InterpreterTextFontSize = 10;

        //slots, for best horisontal 10:8, 10x10 * 4 = 40", 10x5 * 5 = 25"
        public const Int32 AnalogGraphVerticalSlotsCount = 10;
        public const Int32 AnalogGraphHorizontalSlotsCount = 5;
        public const Int32 DigitalGraphVerticalSlotsCount = 16;
        /// <summary>
        /// This is a verbatim string ending in a backslash, so plain concatenation with a file name
        /// needs no separator: StartInfoRelativeDirectoryName + StartInfoBalanceFileName gives
        /// "StartInfo\Balance.txt".
        /// </summary>
        public const String StartInfoRelativeDirectoryName = @"StartInfo\";
        public const String StartInfoBalanceFileName = "Balance.txt";
        public const String StartInfoMeasurementsFileName = "Measurements.txt";
        public const String StartInfoProgrammersFileName = "Programmers.txt";
        public const String StartInfoJalreLixFileName = "jalrelix.txt";
        public const String StartInfoNewsFileName = "News.txt";
        /// <summary>
        /// The section text "ShellView" differs from its constant name, unlike the three entries
        /// after it, whose text drops the Ini prefix, as in "LastUsedDeviceName".
        /// </summary>
        public const String IniGlobalSectionName = "ShellView";
        public const String IniLastUsedDeviceName = "LastUsedDeviceName";
        public const String IniLastUsedDeviceSerial = "LastUsedDeviceSerial";
        public const String IniLastUsedDeviceMode = "LastUsedDeviceMode";
        public const String IniLastUsedDeviceModeIndex = "LastUsedDeviceModeIndex";

        /// <summary>
        /// The service block follows the same pattern: the section text is "DAQService", while each
        /// entry drops the InfoService prefix, as in "DeviceVendor".
        /// </summary>
        public const String InfoGlobalServiceSectionName = "DAQService";
        public const String InfoServiceDeviceVendor = "DeviceVendor";
        public const String InfoServiceDeviceRAMSizesList = "DeviceRAMSizesList";
        public const String InfoServiceDeviceOptionsList = "DeviceOptionsList";
        public const String InfoServiceAskOnDeviceSelected = "AskOnDeviceSelected";
        public const String InfoServiceAskOnModuleSelected = "AskOnModuleSelected";
        public const String InfoServiceAskOnStart = "AskOnStart";
        public const String InfoServiceAskOnFirstDevice = "AskOnFirstDevice";

        //use as: "Parameter" + "a2d16r1" + "[rndName]"
        //or: "Parameter" + "a0p16d16r1" + "[testName]"
        public const String TestServiceTestsDescriptionsList = "TestsDescriptionsList";
        /// <summary>
        /// A composite format string with two slots: string.Format(TestServiceTestBase,
        /// strBasicAx2Dx16Rx1, "x") yields "Parametera2d16r1x", following the usage noted above.
        /// </summary>
        public const String TestServiceTestBase = "Parameter{0}{1}";

        /// <summary>
        /// Each short code has a strFull partner with the same name suffix that holds a readable
        /// description, such as strBasicAx2Dx0Rx2Pl1 with "1 plane balancing". A code added without
        /// its partner leaves the pair incomplete.
        /// </summary>
        public const String strBasicAx2Dx16Rx1 = "a2d16r1";
        public const String strBasicAx2Dx0Rx2 = "a2d0r2";
        public const String strBasicAx2Dx0Rx2Pl1 = "a2d0r2pl1";
        public const String strBasicAx2Dx0Rx2Pl2 = "a2d0r2pl2";
        public const String strStandardAx0Dx16Rx2 = "a0d16r2";
        public const String strAdvancedAx2PGx16Rx1 = "a2p16r1";
        public const String strAdvancedAx2PGx8Dx8Rx1 = "a2p8d8r1";
        public const String strBasicAx0Dx32Rx1 = "a0d32r1";
        public const String strAdvancedAx0PGx16Dx16Rx1 = "a0p16d16r1";
        public const String strAdvancedAx0PGx32Dx0Rx1 = "a0p32d0r1";
        /// <summary>
        /// There are ten descriptions, one for each short code above, in the same order.
        /// </summary>
        public const String strFullBasicAx2Dx16Rx1 = "Analog 2ch, digital 16ch, 1xRam size, max 200MHz";
        public const String strFullBasicAx2Dx0Rx2 = "Analog 2ch, 2xRam size, max 200MHz";
        public const String strFullBasicAx2Dx0Rx2Pl1 = "1 plane balancing";
        public const String strFullBasicAx2Dx0Rx2Pl2 = "2 planes balancing";
        public const String strFullStandardAx0Dx16Rx2 = "Digital 16ch, 2xRam size, max 400MHz";
        public const String strFullAdvancedAx2PGx16Rx1 = "PG 16ch, analog 2ch, 1xRam size,  max 200MHz";
        public const String strFullAdvancedAx2PGx8Dx8Rx1 = "PG 8ch, analog: 2ch, digital: 8ch, 1xRam size, max 200MHz";
        public const String strFullBasicAx0Dx32Rx1 = "Digital 32ch, 1xRam size, max 200MHz";
        public const String strFullAdvancedAx0PGx16Dx16Rx1 = "PG 16ch, digital 16ch, 1xRam size, max 200MHz";
        public const String strFullAdvancedAx0PGx32Dx0Rx1 = "PG 32ch, 1xRam size, max 200MHz";

        public const Boolean keepSubscriberReferenceAlive = true;

        public const Double SignalViewVerticalSplitterFactor = 0.5;
        public const Double SignalViewHorizontalSplitterFactor = 0.15;
        public const Double PGViewVerticalSplitterFactor = 0.2;
        public const Double PGViewHorizontalSplitterFactor = 0.15;

        /// <summary>
        /// Five cursor brushes, each a different colour from the WPF Brushes set. Green and Orange
        /// are also used for analog channels A and B below.
        /// </summary>
        public static readonly SolidColorBrush CursorXColor = Brushes.Red;
        public static readonly SolidColorBrush CursorYColor = Brushes.Blue;
        public static readonly SolidColorBrush CursorZColor = Brushes.Green;
        public static readonly SolidColorBrush CursorTColor = Brushes.DarkGray;
        public static readonly SolidColorBrush CursorSColor = Brushes.Orange;

        public static readonly Color GraphsBackground = Colors.White;
        public static readonly Color FocusedPGGraphBackground = Colors.Azure;
        public static readonly Color FocusedPGGraphCell = Colors.LightSteelBlue;
        public static readonly Color GridLinesColor = Colors.LightGray;
        public static readonly Color GridBorderPGColor = Colors.Black;
        /// <summary>
        /// Each analog channel Color has a brush of the same colour: A is green, B is orange and
        /// both combined pairs are brown. Change a Color and its Brush together. AB and BA both use
        /// brown, so they look alike.
        /// </summary>
        public static readonly Color AnalogChannelAColor = Colors.Green;
        public static readonly SolidColorBrush AnalogChannelABrush = Brushes.Green;
        public static readonly Color AnalogChannelBColor = Colors.Orange;
        public static readonly SolidColorBrush AnalogChannelBBrush = Brushes.Orange;
        public static readonly Color AnalogChannelsABColor = Colors.Brown;
        public static readonly SolidColorBrush AnalogChannelABBrush = Brushes.Brown;
        public static readonly Color AnalogChannelsBAColor = Colors.Brown;
        public static readonly SolidColorBrush AnalogChannelBABrush = Brushes.Brown;
        //in status line
        public static readonly Int32 AutoRangePkSatDifTrigger = 30;

        public const Int32 OptionsSetVersion = 1;
        public const Int32 ItemTypeBuffer = 1;

        public const Int64 MagicLog1 = 171512481;
        public const Int64 MagicLog2 = 812356767;
        public const Int64 MagicLog3 = 957254873;
        public const Int64 LogFileVersion = 1;
        public const Int64 MagicSignal1 = 235422237;
        public const Int64 MagicSignal2 = 453245612;
        public const Int64 MagicSignal3 = 860260548;
        public const Int64 SignalFileVersion = 1;
        /// <summary>
        /// UpgradeBufferLength below has the same 4096 as this value, but the two are separate
        /// constants.
        /// </summary>
        public const Int32 MinimalRAMBufferSize = 4096;
        public const Int32 MinimalRAMBufferSizeVibro = 512;
        public const Int32 UpgradeBufferLength = 4096;
        /// <summary>
        /// Each offset is measured back from 4096: 4096 - 2951 = 1145 for bank 0, 4096 - 1504 =
        /// 2592 for bank 1 and 4096 - 381 = 3715 for bank 2. All three lie inside the buffer and
        /// rise with the bank number. The expressions use the literal 4096, not
        /// UpgradeBufferLength, so changing the length does not move them.
        /// </summary>
        public const Int32 UpgradeBufferOffset0 = 4096 - 2951;//0 bank
        public const Int32 UpgradeBufferOffset1 = 4096 - 1504;//1 bank
        public const Int32 UpgradeBufferOffset2 = 4096 - 381;//2 bank
        /// <summary>
        /// Each extension includes its leading dot, so "run" + CommonSignalExtension gives
        /// "run.dqs".
        /// </summary>
        public const String CommonOptionsExtension = @".dqo";
        public const String CommonLoggerExtension = @".dql";
        public const String CommonSignalExtension = @".dqs";
        public const String CommonUpgradeExtension = @".upg";

        //sensor adjust
        public const Double SensorSensitivityMultiplier = 1000000000.0;
        /// <summary>
        /// Composite format strings for string.Format. VibroFormatSpeed and VibroFormatPm round to
        /// two decimals, so 3.14159 gives "3.14". VibroFormatP1 rounds to six decimals.
        /// </summary>
        public const String VibroFormatSpeed = "{0:0.00}";
        public const String VibroFormatP1 = "{0:0.000000}";
        /// <summary>
        /// Alignment 6 right-aligns the number in six characters before the degree sign, so 12.3
        /// gives " 12.30°" and 123.4 gives "123.40°".
        /// </summary>
        public const String VibroFormatP2 = "{0,6:0.00}°";
        /// <summary>
        /// The percent sign sits outside the braces, so it is literal text and the value is not
        /// multiplied by 100: 0.25 gives "0.2500 %".
        /// </summary>
        public const String VibroFormatP3 = "{0:0.0000} %";
        public const String VibroFormatP3ResultAndTunning = "k = {0:0.0000}";
        /// <summary>
        /// Takes two arguments and prints the second as given after a space:
        /// string.Format(VibroFormatP3ResultAndTunningMass, 1.5, "g") gives "m = 1.5000 g".
        /// </summary>
        public const String VibroFormatP3ResultAndTunningMass = "m = {0:0.0000} {1}";
        public const String VibroFormatPm = "{0:0.00}";

        //balancing
        public const String CommandVibro_ClearAll = "0";
        /// <summary>
        /// The command codes are digit strings, "0" to "3" and "100" to "103", and all are
        /// distinct. A new code must not reuse an existing value.
        /// </summary>
        public const String CommandVibro_Prev = "1";
        public const String CommandVibro_Next = "2";
        public const String CommandVibro_ClearRefines = "3";
        public const String CommandVibro_NewSensor = "100";
        public const String CommandVibro_ModifySensor = "101";
        public const String CommandVibro_DeleteSensor = "102";

        public const String CommandVibro_Write = "103";
        /// <summary>
        /// DefaultLanguage is the en-US culture name and sits first in LanguagesArray, at index 0,
        /// while the other entries are neutral two-letter names.
        /// </summary>
        public const String DefaultLanguage = "en-US";
        public static readonly String[] LanguagesArray = {
            DefaultLanguage,
            "pl",
            "de",
            "ru",
            "es"
        };
    }
}
