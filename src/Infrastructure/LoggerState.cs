using System;

namespace Infrastructure
{
    /// <summary>
    /// Progress of a running logger. The hardware updates it under a lock on the object and hands
    /// out clones (BinaryFormatter), so it must stay serializable.
    /// </summary>
    [Serializable]
    public class LoggerState
    {
        public bool LoggingActive;
        public string LogFileName;
        public int LogMaxFileLen;
        public int LogMaxTime;
        public int LogRefreshGap;
        public DateTime LogStartedTime;
        public DateTime LogCurrentTime;
        public int BufferSize;
        public double SamplingRate;
        public long BytesWriten;
        public long BuffersWriten;
        public bool ErrorsFound;
        public long FirstWrongBuffer;
        public long StopCondition;
    }
}
