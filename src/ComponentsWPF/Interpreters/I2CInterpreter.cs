/*
 * Declares the value types that describe I2C bus traffic: the stage being decoded, one decoded
 * element with its flags and positions, and a payload that pairs a control prefix with a value.
 * They hold data only. Any order of stages, and what the positions mean, is set by the code that
 * fills them.
 */
using System;

namespace ComponentsWPF.Interpreters
{
    public enum I2CStageType
    {
        ADDRESS_7BIT_STAGE,
        ADDRESS_8BIT_STAGE,
        ADDRESS_10BIT_STAGE,
        COMMAND_STAGE,
        DATA_STAGE
    }

    public struct I2CDataElementType
    {
        public UInt32 value;
        public bool value_ready;
        public bool readmode;
        public bool addr10bit8;
        public bool addr10bit9;
        public bool nack;
        public bool error;
        public int position_value;
        public int position_addr10bit8;
        public int position_addr10bit9;
        public int position_readmode;
        public int position_nack;
    }

    public struct I2CInterpreterPayloadType
    {
        public I2CPayloadControlType control;
        public UInt32 value;
    };

    /// <summary>
    /// The byte backing type stores each control code in a single byte, which is enough room for
    /// all nineteen members.
    /// </summary>
    public enum I2CPayloadControlType : byte
    {
        NO_PREFIX,
        ERROR_PREFIX,
        ERROR_NACK_PREFIX,
        START_PREFIX,
        RESTART_PREFIX,
        STOP_PREFIX,
        GENERAL_CALL_PREFIX,
        START_BYTE_PREFIX,
        ONE_PREFIX,
        ZERO_PREFIX,
        HS_PREFIX,
        ACK_PREFIX,
        NACK_PREFIX,
        A10_PREFIX,
        ADDRESS_PREFIX,
        WRITE_PREFIX,
        READ_PREFIX,
        COMMAND_PREFIX,
        DATA_PREFIX
    };
}
