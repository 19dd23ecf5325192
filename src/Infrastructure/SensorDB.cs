using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Infrastructure
{
    /// <summary>
    /// The sensor database, one instance for the program (a Unity singleton). It is read when built
    /// and written back only by Rewrite. Plane settings refer to sensors by their index here.
    /// </summary>
    public class SensorDB : ObservableCollection<Sensor>
    {
        /// <summary>
        /// The Persistent folder the bootstrapper creates under %APPDATA%\JALRELIX\DAQ\, which the
        /// removal of temporary files leaves alone.
        /// </summary>
        private static readonly string FileName = Environment.GetEnvironmentVariable("APPDATA") + "\\JALRELIX\\DAQ\\Persistent\\Sensors.dat";

        public SensorDB()
            : base(Load())
        {
        }

        /// <summary>
        /// With no stored file the database starts empty.
        /// </summary>
        private static List<Sensor> Load()
        {
            if (!File.Exists(FileName))
                return new List<Sensor>();
            using (var file = File.OpenRead(FileName))
            {
                return (List<Sensor>)new BinaryFormatter().Deserialize(file);
            }
        }

        /// <summary>
        /// Stores the whole list, replacing the file.
        /// </summary>
        public void Rewrite()
        {
            using (var file = File.Create(FileName))
            {
                new BinaryFormatter().Serialize(file, new List<Sensor>(this));
            }
        }
    }
}
