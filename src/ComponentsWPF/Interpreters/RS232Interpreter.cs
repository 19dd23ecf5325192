/*
 * Defines RS-232 payload control codes and a payload struct that pairs an int value with one code.
 */
namespace ComponentsWPF.Interpreters
{
    public enum RS232PayloadControlType : byte
    {
        NO_ERROR_PREFIX,
        FRAME_ERROR_MESSAGE,
        UNRELIABLE_DATA_PREFIX,
        PARITY_ERROR_SUFFIX,
    }

    public struct RS232InterpreterPayload
    {
        public int value;
        public RS232PayloadControlType control;
    };
}
