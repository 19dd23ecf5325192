using System;
using System.Collections.Generic;
using System.IO;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;

namespace Infrastructure.SessionFileHandles
{
    /// <summary>
    /// A session file (.ses) and its header: device, name, device mode, date, time, measurement
    /// count and description, in that order. The device classes add their own fields after the
    /// header and write the measurements.
    /// </summary>
    public abstract class BaseSessionFileHandle : ISessionFileHandle
    {
        protected string path;
        protected string name;
        protected int devMode;

        private readonly string device;
        private readonly string date;
        private readonly string time;
        private readonly uint measurementsNumber;

        /// <summary>
        /// Reads the header of an existing file.
        /// </summary>
        protected BaseSessionFileHandle(string path)
        {
            this.path = path;
            using (var fs = File.OpenRead(path))
            using (var br = new BinaryReader(fs))
            {
                device = br.ReadString();
                name = br.ReadString();
                devMode = br.ReadInt32();
                date = br.ReadString();
                time = br.ReadString();
                measurementsNumber = br.ReadUInt32();
                Description = br.ReadString();
            }
        }

        public string Name
        {
            get { return name; }
        }

        public uint MeasurementsNumber
        {
            get { return measurementsNumber; }
        }

        public string Date
        {
            get { return date; }
        }

        public string Time
        {
            get { return time; }
        }

        public string Device
        {
            get { return device; }
        }

        public int DevMode
        {
            get { return devMode; }
        }

        public string Description { get; set; }

        public bool IsDirty { get; set; }

        public abstract IList<Measure> Load(IHardware hardware);

        public abstract void Save(IList<Measure> history);

        /// <summary>
        /// The path with the characters a file name may not hold replaced by '_' in its file name
        /// (a name built from the time holds ':').
        /// </summary>
        public static string GetSafePath(string path)
        {
            var dir = Path.GetDirectoryName(path);
            var file = Path.GetFileName(path);
            foreach (var c in Path.GetInvalidFileNameChars())
                file = file.Replace(c, '_');
            file = file.Replace(':', '_');
            return string.IsNullOrEmpty(dir) ? file : Path.Combine(dir, file);
        }

        /// <summary>
        /// Writes the header, dated now (date yyyy-MM-dd, time HH:mm:ss).
        /// </summary>
        public static void WriteHeader(BinaryWriter bw, int count, string device, string name, int devMode, string description)
        {
            var now = DateTime.Now;
            bw.Write(device ?? "");
            bw.Write(name ?? "");
            bw.Write(devMode);
            bw.Write(now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            bw.Write(now.ToString("HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            bw.Write((uint)count);
            bw.Write(description ?? "");
        }
    }
}
