using Infrastructure;
using Infrastructure.Interfaces;
using ComponentsWPF.Interpreters;

namespace ComponentsWPF
{
    /// <summary>
    /// Helpers of this assembly that need its own types.
    /// </summary>
    public static class HelpersWPF
    {
        /// <summary>
        /// The one place decoders are created, new or reloaded from options; mxchns is the digital
        /// channel count. A type without a decoder gives null.
        /// </summary>
        public static IInterpreter GetInterpreter(InterpreterType type, int mxchns)
        {
            switch (type)
            {
                case InterpreterType.itBus:
                    return new InterpreterBus(mxchns);
                case InterpreterType.itSpi:
                    return new InterpreterSpi(mxchns);
                case InterpreterType.itI2c:
                    return new InterpreterI2C(mxchns);
                case InterpreterType.itRs232:
                    return new InterpreterRS232(mxchns);
                case InterpreterType.itOneWire:
                    return new InterpreterOneWire(mxchns);
                case InterpreterType.itStateAnalyzer:
                    return new InterpreterStateAnalyzer(mxchns);
                case InterpreterType.itPulseCounter:
                    return new InterpreterPulseCounter(mxchns);
                default:
                    return null;
            }
        }
    }
}
