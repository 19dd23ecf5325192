/*
 * Byte and word codes for the vibration device: measurement phases, sampling-rate indices, command
 * words and FPGA status bits. Each HardwareCommand word is a 16-bit value whose high byte is a
 * device type from HardwareCommand.Type and whose low byte is a command id or GPIF and CPLD bits
 * ORed together. The bit fields don't overlap, so OR composes them without carries.
 */
using System;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Interfaces;
using Infrastructure.MeasureExtraData;
using Infrastructure.SessionFileHandles;
using VibroDAQ.SessionFileHandles;

namespace VibroDAQ.Hardware
{
    /// <summary>
    /// Phase codes are consecutive bytes from 0 to 5, so a phase byte above 5 matches none of them.
    /// </summary>
    internal class MeasurementPhase
    {
        public const byte eStop = 0x00,         // выполнение измерения не запущено
                          eRun = 0x01,          // выполнение измерения запущено
                          eWaitingForTrigger = 0x02,      // ожидание условия синхронизации измерения
                          eCollectingData = 0x03,         // сбор данных
                          eCalculatingResults = 0x04,     // расчёт результатов измерения
                          eEnd = 0x05;          // измерение завершено

    }
    /// <summary>
    /// Rate codes are small indices counted from 0, with the highest rate first and rising as the
    /// rate falls.
    /// </summary>
    internal class SamplingRate
    {
        public const int F200kHz = 0,
                         F100kHz = 1,
                         F50kHz = 2,
                         F20kHz = 3,
                         F10kHz = 4,
                         F5kHz = 5,
                         F2kHz = 6, F1kHz = 6,
                         F500Hz = 7,
                         F200Hz = 8,
                         F100Hz = 9,
                         F50Hz = 10,
                         F20Hz = 11;
    }
    /// <summary>
    /// Private parts are combined into the public command words at compile time. Inside this class,
    /// Type names the nested class below, not System.Type, because a nested member hides the
    /// imported namespace type.
    /// </summary>
    internal class HardwareCommand
    {
        // отдельные команды ПЛИС
        private const ushort GpifEnable = 0x0020;
        private const ushort GpifDisable = 0x0000;
        private const ushort CpldTestAddress = 0x0000;
        private const ushort CpldRamAddress = 0x0001;
        /// <summary>
        /// Bank selectors step by 4 and use only bits 2 to 4 (0x00 to 0x1C). They stay clear of
        /// CpldRamAddress in bit 0 and GpifEnable in bit 5.
        /// </summary>
        private const ushort Bank0 = 0x0000;
        private const ushort Bank1 = 0x0004;
        private const ushort Bank2 = 0x0008;
        private const ushort Bank3 = 0x000C;
        private const ushort Bank4 = 0x0010;
        private const ushort Bank5 = 0x0014;
        private const ushort Bank6 = 0x0018;
        private const ushort Bank7 = 0x001C;

        // идентификаторы команд
        private const ushort CmdStop = 0x0000;
        private const ushort CmdRun = 0x0001;
        private const ushort CmdCaptureParameters = 0x0002;
        private const ushort CmdLcd = 0x0003;
        private const ushort CmdFlash = 0x0004;
        private const ushort CmdSlFirmaware = 0x0005;
        private const ushort CmdForceTrigger = 0x0006;
        private const ushort CmdStatusLines = 0x0007;
        private const ushort CmdBatteryInfo = 0x0008;
        private const ushort CmdInterfaceCpldTest = 0x0009;
        private const ushort CmdInterfaceI2cTest = 0x000A;
        private const ushort CmdLcdTextDisplay = 0x000C;
        private const ushort CmdSyncAddress = 0x000D;
        private const ushort CmdSyncCount = 0x000E;
        private const ushort CmdC8051F122FirmwareDate = 0x000F;
        private const ushort CmdC8051F122FirmwareTime = 0x0010;
        private const ushort CmdC8051F122FlashDiscErase = 0x0011;
        private const ushort CmdCpldRamAddressClear = 0x00C0;

        // элементарные команды
        public const ushort Stop = ( Type.Sl << 8 ) | CmdStop;
        public const ushort Run = ( Type.Sl << 8 ) | CmdRun;
        public const ushort CaptureParameters = ( Type.Sl << 8 ) | CmdCaptureParameters;
        public const ushort Lcd = ( Type.Sl << 8 ) | CmdLcd;
        public const ushort Flash = ( Type.Sl << 8 ) | CmdFlash;
        public const ushort Firmware = ( Type.Sl << 8 ) | CmdSlFirmaware;
        public const ushort ForceTrigger = ( Type.Sl << 8 ) | CmdForceTrigger;
        /// <summary>
        /// GpifDisable adds no bits, so this is 0x0200 | 0x01 | 0xC0 = 0x02C1. The command id fills
        /// bits 6 and 7 next to the RAM address bit.
        /// </summary>
        public const ushort CpldRamAddressClear = ( Type.CyGpif << 8 ) | GpifDisable | CpldRamAddress | CmdCpldRamAddressClear;
        /// <summary>
        /// Written as a literal rather than composed, though its high byte 0x02 still equals
        /// Type.CyGpif.
        /// </summary>
        public const ushort CpldGpifDisable = 0x0280;
        /// <summary>
        /// A RAM bank word is the GPIF type, the enable bit, the bank bits and the RAM address. For
        /// example, RamBank3 = 0x0200 | 0x20 | 0x0C | 0x01 = 0x022D.
        /// </summary>
        public const ushort RamBank0 = ( Type.CyGpif << 8 ) | GpifEnable | Bank0 | CpldRamAddress;
        public const ushort RamBank1 = ( Type.CyGpif << 8 ) | GpifEnable | Bank1 | CpldRamAddress;
        public const ushort RamBank2 = ( Type.CyGpif << 8 ) | GpifEnable | Bank2 | CpldRamAddress;
        public const ushort RamBank3 = ( Type.CyGpif << 8 ) | GpifEnable | Bank3 | CpldRamAddress;
        public const ushort RamBank4 = ( Type.CyGpif << 8 ) | GpifEnable | Bank4 | CpldRamAddress;
        public const ushort RamBank5 = ( Type.CyGpif << 8 ) | GpifEnable | Bank5 | CpldRamAddress;
        public const ushort RamBank6 = ( Type.CyGpif << 8 ) | GpifEnable | Bank6 | CpldRamAddress;
        public const ushort RamBank7 = ( Type.CyGpif << 8 ) | GpifEnable | Bank7 | CpldRamAddress;
        /// <summary>
        /// BatteryInfo and StatusLines carry no type shift, so their high byte is 0, the value of
        /// Type.Cy.
        /// </summary>
        public const ushort BatteryInfo = CmdBatteryInfo;
        /// <summary>
        /// With the enable bit set this is 0x0200 | 0x20 | 0x09 = 0x0229.
        /// </summary>
        public const ushort InterfaceCpldTest = ( Type.CyGpif << 8 ) | GpifEnable | CmdInterfaceCpldTest;
        public const ushort InterfaceI2cTest = ( Type.Sl << 8 ) | CmdInterfaceI2cTest;
        public const ushort LcdTextDisplay = ( Type.Sl << 8 ) | CmdLcdTextDisplay;
        public const ushort SyncAddress = ( Type.Sl << 8 ) | CmdSyncAddress;
        public const ushort SyncCount = ( Type.Sl << 8 ) | CmdSyncCount;
        public const ushort StatusLines = CmdStatusLines;
        public const ushort C8051F122FirmwareDate = ( Type.Sl << 8 ) | CmdC8051F122FirmwareDate;
        public const ushort C8051F122FirmwareTime = ( Type.Sl << 8 ) | CmdC8051F122FirmwareTime;
        public const ushort C8051F122FlashDiscErase = ( Type.Sl << 8 ) | CmdC8051F122FlashDiscErase;

        internal static class Direction
        {
            public const byte Read = 0x00,      // чтение данных
                              Write = 0x01;     // запись данных
        }
        /// <summary>
        /// These values are shifted left by 8 in the command words, so each occupies the high byte.
        /// </summary>
        internal static class Type
        {
            public const byte Cy = 0x00,        // Cypress-устройство
                              Sl = 0x01,        // Silab-устройство
                              CyGpif = 0x02;    // Cypress-устройство c использованием GPIF
        }
    }
    /// <summary>
    /// The device's option group as its EEPROM mode byte gives it (DeviceInfo passes the RAM size
    /// and the mode): 1 standard, 2 advanced, anything else basic.
    /// </summary>
    internal enum DeviceSpeedSettings : byte
    {
        /// <summary>
        /// The numeric order is not the rank order, since Hi is 1 and Mid is 2. Comparing two
        /// values with less-than or greater-than therefore does not rank them Low, Mid, Hi.
        /// </summary>
        Low = 0,
        Hi = 1,
        Mid = 2
    }
    internal class FpgaConst
    {
        /// <summary>
        /// Each status flag is a single bit (bit 6 and bit 7), so test it with (status &amp; flag)
        /// != 0. Both can be set in the same byte.
        /// </summary>
        internal static class Status
        {
            public const byte LoggerToggle = 0x40,      // счётчик строк
                              LoggerError = 0x80;       // произошла ошибка во время регистрации данных
        }
    }
}
