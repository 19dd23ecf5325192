/*
 * Declares the enums and structs for decoding 1-Wire bus traffic. They cover the control prefixes
 * for output payloads, the master ROM commands, the bus phases, a running bit accumulator, and the
 * stages of reading a command and a ROM identity. They hold data only; the order of phases and
 * stages is driven by the code that uses them.
 */
using System;

namespace ComponentsWPF.Interpreters
{
    public enum OneWirePayloadControlType
    {
        NO_PREFIX,
        ERROR_PREFIX,
        ERROR_PRESENCE_TOO_SHORT,
        ERROR_SLOT_FRAME_PREFIX,
        ERROR_OVD_SAMPLING_RATE,
        ERROR_STD_SAMPLING_RATE,
        ERROR_INCOMPLETE_DATA,
        NO_PRESENCE_PREFIX,
        BIT_STD_PREFIX,
        BIT_OVD_PREFIX,
        RESET_PREFIX,
        OVD_RESET_PREFIX,
        RESET_TOO_SHORT_PREFIX,
        PRESENCE_PREFIX,
        PRESENCE_TOO_LONG_PREFIX,
        UNKNOWN_COMMAND_PREFIX,
        FAMILY_PREFIX,
        SERIAL_PREFIX,
        CRC_OK_PREFIX,
        CRC_ERROR_PREFIX,
        READ_ROM_PREFIX,
        MATCH_ROM_PREFIX,
        OVD_MATCH_ROM_PREFIX,
        SKIP_ROM_PREFIX,
        RESUME_PREFIX,
        OVD_SKIP_ROM_PREFIX,
        SEARCH_ROM_PREFIX,
    };

    public struct OneWireInterpreterPayloadType
    {
        public OneWirePayloadControlType control;
        /// <summary>
        /// Int64 is wide enough to carry the Int64 serial number held in
        /// OneWireInterpreterDataType.
        /// </summary>
        public Int64 value;
    };

    public enum InterpreterMasterCommandType : byte
    {
        /// <summary>
        /// Each member's value is the 1-Wire ROM command byte itself, so a received byte can be
        /// cast straight to this enum. A byte outside these seven values still casts, but it
        /// matches no named member.
        /// </summary>
        MASTER_READ_ROM = 0x33,
        MASTER_MATCH_ROM = 0x55,
        MASTER_SEARCH_ROM = 0xF0,
        MASTER_SKIP_ROM = 0xCC,
        MASTER_RESUME = 0xA5,
        MASTER_OVD_MATCH_ROM = 0x69,
        MASTER_OVD_SKIP_ROM = 0x3C
    };

    public struct OneWireInterpreterDataType
    {
        public byte family;
        public Int64 serialnumber;
        public byte crc;
        public InterpreterMasterCommandType MasterCommand;
    };

    public enum OneWirePhaseType
    {
        IDLE_PHASE,
        RESET_PHASE,
        CHECK_PRESENSE_PHASE,
        PRESENSE_OK_PHASE,
        PRESENSE_ERROR_PHASE,
        RECOVERY_PHASE,
        SLOT_WAIT_PHASE,
        SLOT_PROCESS_PHASE,
    };

    public struct OneWireValueType
    {
        public Int64 value;
        public int position;
        public int bitcount;
        public int bitsize;
        public bool bitvalue;
        public bool searcherror;
        public int searchcount;
        public Double[] bitsample;
    };

    public enum InterpreterStageType
    {
        GET_COMMAND_STAGE,
        GET_FAMILY_STAGE,
        GET_SERIAL_STAGE,
        CHECK_CRC_STAGE,
        READ_ROM_STAGE,
        MATCH_ROM_STAGE,
        SEARCH_ROM_STAGE,
        OVD_MATCH_ROM_STAGE,
        OVD_SKIP_ROM_STAGE,
        GET_DATA_STAGE
    };
}
