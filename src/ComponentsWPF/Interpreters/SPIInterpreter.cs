/*
 * Defines SPI payload control codes and a payload that pairs a 64-bit unsigned value with one
 * code.
 */
using System;
using System.Windows.Controls;

namespace ComponentsWPF.Interpreters
{
    public enum SPIPayloadControlType : byte
    {
        NO_PREFIX,
        ERROR_PREFIX,
        UNSTABLE_DATA
    }

    public struct SPIInterpreterPayload
    {
        public UInt64 value;
        public SPIPayloadControlType control;
    }
}
