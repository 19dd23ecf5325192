using System;
using System.ComponentModel;

namespace Infrastructure
{
    /// <summary>
    /// One entry of the sensor database. Sensitivity1 turns the measured voltage vector into the
    /// sensor's unit (BalanceCalculation divides by it).
    /// </summary>
    [Serializable]
    public class Sensor : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public Sensor(string name, string description, double sensitivity1, double sensitivity2, SensorTypeType sensorType)
        {
            Name = name;
            Description = description;
            Sensitivity1 = sensitivity1;
            Sensitivity2 = sensitivity2;
            SensorType = sensorType;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public double Sensitivity1 { get; set; }

        public double Sensitivity2 { get; set; }

        public SensorTypeType SensorType { get; set; }

        /// <summary>
        /// Tells the views bound to the sensor that its fields changed (an empty name stands for
        /// all of them).
        /// </summary>
        public void RaisePropertyChanged()
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
        }
    }
}
