/*
 * Reads a binary log file whose tail holds a fixed trailer of 10 doubles followed by 20 longs,
 * placed just before a file stamp of Helpers.FileStampLength bytes. The constructor loads that
 * trailer and marks the file usable only if its magic values, version, hardware type and device
 * mode match and it reports non-zero written buffers and bytes. The private accessors then expose
 * trailer fields by array index. Samples are paged in windows of up to four buffers: MoveViewPort
 * or GetMeasure fill RawData from the file, and GetMeasure has the hardware convert that window
 * into a Measure. Static helpers format durations and byte counts as text.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;

namespace Infrastructure {
	public class LoggerData {

        private const int DblFileTrailerLength = 10;
        private const int FileTrailerLength = 20;
        private const int Buffers4OneWindow = 4;
        /// <summary>
        /// Trailer size in bytes: 20 × 8 + 10 × 8 = 240.
        /// </summary>
        private const int FileTrailerBytesLength = FileTrailerLength * sizeof(Int64) + DblFileTrailerLength * sizeof(double);
        private string _filename = "";
        /// <summary>
        /// Set in the constructor only when every trailer check passes. While it is false,
        /// GetMeasure returns null and ReadCurrentData reads nothing.
        /// </summary>
        private bool isok;
        private double[] dblfiletrailer;
        private long[] filetrailer;

        private IHardware UsedHardware;
        private OptionBag UsedOptions;

        private int CurrentViewPort;


        private long EndFilePosition;

        private int[] RawData;
        /// <summary>
        /// True while RawData holds the window that starts at CurrentViewPort. ReadCurrentData
        /// clears it first and sets it again only after a complete read.
        /// </summary>
        private bool RawDataPresent;
        private int _buffersperviewport = 0;

        public LoggerData(string fnm, long reqdevmode, IHardware usedhardware, OptionBag usedoptions) {
            _filename = fnm; 
            isok = false;
            RawData = null;
            CurrentViewPort = 0;
            BuffersPerViewPort = 0;
            UsedHardware = usedhardware;
            UsedOptions = usedoptions;
            // A missing hardware-type option leaves hw at 0, and the trailer's HardwareType must
            // then also be 0 for the file to be accepted.
            var ohw = UsedHardware.GetOption(OptionKey.okHardwareType);
            long hw = 0;
            if(ohw != null) {
                hw =(int) ohw;
            }

            filetrailer = new long[FileTrailerLength];
            dblfiletrailer = new double[DblFileTrailerLength];
            for (var i = 0; i < FileTrailerLength; i++) {
               filetrailer[i] = 0;
            }
            for (int i = 0; i < DblFileTrailerLength; i++) {
                dblfiletrailer[i] = 0;
            }

            if (File.Exists(_filename)) { 
                var f = new FileInfo(_filename);
                // Files no longer than trailer plus stamp are left unread, so isok stays false and
                // both trailer arrays stay zeroed.
                if (f.Length > FileTrailerBytesLength + Helpers.FileStampLength) {
                    EndFilePosition = f.Length - FileTrailerBytesLength - Helpers.FileStampLength;
                    Stream file = File.OpenRead(_filename);
                    // The doubles precede the longs in the trailer, so the two read loops below
                    // must keep this order.
                    file.Seek(EndFilePosition, SeekOrigin.Begin);
                    var br = new BinaryReader(file);
                    for (var i = 0; i < DblFileTrailerLength; i++) {
                        dblfiletrailer[i] = br.ReadDouble();
                    }

                    for (var i = 0; i < FileTrailerLength; i++) {
                        filetrailer[i] = br.ReadInt64();
                    }
                    br.Close();
                    if (MagicLog1 == Constants.MagicLog1 && MagicLog2 == Constants.MagicLog2 && MagicLog3 == Constants.MagicLog3 && LogFileVersion == Constants.LogFileVersion
                        && HardwareType == hw && DevMode == reqdevmode
                        && BuffersWriten != 0 && BytesWriten != 0) {
                        isok = true;
                        // The window is four buffers, reduced for shorter logs to the number of
                        // buffers written. With 2 buffers written it becomes 2, and RawData holds
                        // 2 × BufferSize samples.
                        BuffersPerViewPort = Buffers4OneWindow;
                        if (BuffersPerViewPort > _bufferswriten) BuffersPerViewPort = (int) _bufferswriten;
                        RawData = new int[BufferSize * BuffersPerViewPort];
                        RawDataPresent = false;

                    }
                }
            }
        }

        double Gain0 {
            get {
                return dblfiletrailer[7];
            }
        }

        double Gain1 {
            get {
                return dblfiletrailer[8];
            }
        }

        double SamplingRate {
            get {
                return dblfiletrailer[9];
            }
        }



        long HardwareType {
            get {
                return filetrailer[8];
            }
        }

        long _firstwrongbuffer {
            get {
                return filetrailer[9];
            }
        }

        long StartFilePosition {
            get {
                return filetrailer[10];
            }
        }

        long _bufferswriten {
            get {
                return filetrailer[11];
            }
        }

        public long BytesWriten {
            get {
                return filetrailer[12];
            }
        }

        int BufferSize {
            get {
                return (int) filetrailer[13];
            }
        }

        long StopCondition {
            get {
                return filetrailer[14];
            }
        }

        long DevMode {
            get {
                return filetrailer[15];
            }
        }

        long LogFileVersion {
            get {
                return filetrailer[16];
            }
        }

        long MagicLog3 {
            get {
                return filetrailer[17];
            }
        }

        long MagicLog2 {
            get {
                return filetrailer[18];
            }
        }

        long MagicLog1 {
            get {
                return filetrailer[19];
            }
        }


        /// <summary>
        /// On disk each buffer is three int header values followed by BufferSize int samples. For
        /// example, a BufferSize of 1000 gives 4012 bytes.
        /// </summary>
        long BytesForOneBuffer {
            get {
                return BufferSize * sizeof (int) + 3*sizeof (int);
            }
        }



        /// <summary>
        /// True when bit 0x8000 of the trailer's StopCondition is set.
        /// </summary>
        bool ErrorsFound {
            get {
                return (StopCondition & 0x8000) != 0;
            }
        }

        public int BuffersPerViewPort {
            get {
                return _buffersperviewport;
            }
            private set {
                _buffersperviewport = value;
            }
        }

        public int BuffersWriten {
            get {
                return (int) _bufferswriten;
            }
        }

        public int FirstWrongBuffer {
            get {
                return (int) _firstwrongbuffer;
            }
        }

        public string FileName {
            get {
                return _filename;
            }
        }




        void ReadCurrentData() {
            RawDataPresent = false;
            if (!isok) return;
            if (CurrentViewPort < 0) CurrentViewPort = 0;
            // Clamps the window to the written range. With 10 buffers written and 4 per window, a
            // request for 7 becomes 6, covering buffers 6 to 9.
            if (CurrentViewPort + BuffersPerViewPort >= _bufferswriten) CurrentViewPort = (int) _bufferswriten - BuffersPerViewPort;
            // Buffer n starts at StartFilePosition + n × BytesForOneBuffer.
            long position = StartFilePosition + CurrentViewPort * BytesForOneBuffer;
            Stream file = File.OpenRead(_filename);
            file.Seek(position, SeekOrigin.Begin);
            var br = new BinaryReader(file);
            for (var j = 0; j < BuffersPerViewPort; j++) {
                // The three header ints of each buffer are skipped, and only the samples are
                // stored, back to back, in RawData.
                br.ReadInt32();
                br.ReadInt32();
                br.ReadInt32();
                for (var i = 0; i < BufferSize; i++) {
                    RawData[j*BufferSize + i] = br.ReadInt32();
                }
            }
            RawDataPresent = true;
            br.Close();
        }


        public bool LoggerDataValid() {
            return isok;
        }

        /// <summary>
        /// dx is an absolute buffer index, not an offset. The window is clamped and re-read
        /// immediately.
        /// </summary>
        public void MoveViewPort(int dx) {
            CurrentViewPort = dx;
            ReadCurrentData();
        }

        public Measure GetMeasure() {
            if (!isok) return null;
            if (!RawDataPresent) ReadCurrentData();
            // The hardware's BufferSize is set to the whole window's sample count before the
            // Measure is built, and ConvertBuffer receives that same count.
            UsedHardware.BufferSize = BufferSize*BuffersPerViewPort;
            var m = new Measure(UsedHardware);
            UsedHardware.ConvertBuffer(UsedOptions,RawData, BufferSize* BuffersPerViewPort, Gain0, Gain1, false, (int)DevMode, true, m);
            return m;
        }


        public double GetBufferTime(int x) {
            // Converts a buffer index to seconds as x × BufferSize samples divided by the sampling
            // rate. Buffer 3 of 1000 samples at a rate of 1,000,000 gives 0.003. A zero rate or a
            // negative index yields 0.
            if (SamplingRate == 0 || x < 0) return 0;
            return (double)x*BufferSize/SamplingRate;
        }

        public double GetCurrentBufferTime() {
            return GetBufferTime(CurrentViewPort);
        }

        public static String GetFormattedTime(double dtm, bool fullres = true) {
            var fs = "";
            // The value is taken as seconds, rounded to whole nanoseconds, then split into ns, µs,
            // ms, s, min and h remainders by repeated division.
            dtm = dtm * 1000000000;
            var t_ns = (long) Math.Round(dtm, 0);
            var t_ns_rest = t_ns % 1000;
            t_ns = t_ns / 1000; // micro
            var t_us_rest = t_ns % 1000;
            t_ns = t_ns / 1000; // mill
            var t_ms_rest = t_ns % 1000;
            t_ns = t_ns / 1000; // sec
            var t_s_rest = t_ns % 60;
            t_ns = t_ns / 60; // min
            var t_min_rest = t_ns % 60;
            var t_h_rest = t_ns / 60;

            // fs is still empty here, so hours appear only when non-zero. Each smaller unit is
            // written when it is non-zero, or as 0 when a larger unit is already written and some
            // smaller part remains. So 3600.5 gives "1h.0m.0s.500ms." and 1.5 gives "1s.500ms.".
            if ((t_h_rest > 0) || (fs != "")) {
                fs = string.Format("{0}{1}h.", fs, t_h_rest);
            }
            if ((t_min_rest > 0) || (fs != "" && (t_s_rest != 0 || t_ms_rest != 0 || t_us_rest != 0 || t_ns_rest != 0))) {
                fs = string.Format("{0}{1}m.", fs, t_min_rest);
            }
            if (fullres) {
                if ((t_s_rest > 0) || ((fs != "") && (t_ms_rest != 0 || t_us_rest != 0 || t_ns_rest != 0))) {
                    fs = string.Format("{0}{1}s.", fs, t_s_rest);
                }
                if ((t_ms_rest > 0) || ((fs != "") && (t_us_rest != 0 || t_ns_rest != 0))) {
                    fs = string.Format("{0}{1}ms.", fs, t_ms_rest);
                }
                if ((t_us_rest > 0) || ((fs != "") && (t_ns_rest != 0))) {
                    fs = string.Format("{0}{1}µs.", fs, t_us_rest);
                }
                if (t_ns_rest > 0) {
                    fs = string.Format("{0}{1}ns.", fs, t_ns_rest);
                }
            } else {
                // Without full resolution the output stops at seconds and drops the trailing dot,
                // so 1.5 gives "1s", while anything under a second falls through to "0s.".
                if ((t_s_rest > 0) || ((fs != "") && (t_ms_rest != 0 || t_us_rest != 0 || t_ns_rest != 0))) {
                    fs = string.Format("{0}{1}s", fs, t_s_rest);
                }
            }

            if (fs == "") {
                fs = "0s.";
            }
            return fs;
        }

        public static String GetFormattedBytes(long flen) {
            var retval = "";
            // Integer division truncates, so 1536 gives "1 KB" and 5,000,000 gives "4 MB".
            if (flen < 1024) {
                retval = string.Format("{0} B", flen);
            }
            if (flen >= 1024 && flen < 1024*1024) {
                retval = string.Format("{0} KB", flen / 1024);
            }
            if (flen >= 1024 * 1024 ) {
                retval = string.Format("{0} MB", flen / (1024*1024));
            }

            return retval;
        }

    }
}
