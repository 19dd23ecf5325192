/*
 * Pairs a Sensor with a selection flag and tells listeners through INotifyPropertyChanged when
 * that flag changes; the wrapped Sensor is set once at construction.
 */
using System.ComponentModel;

namespace Infrastructure
{
    public class CheckableSensorWrapper : INotifyPropertyChanged {
        private readonly Sensor    sensor;
        private          bool      isSelected = false;

        public CheckableSensorWrapper(Sensor sensor) { this.sensor = sensor; }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public Sensor Sensor { get { return sensor; } }
        public bool IsSelected {
            get { return isSelected; }
            set {
                // Setting the same value twice raises no event, so listeners only see real
                // changes.
                if(isSelected == value) return;
                isSelected = value;
                if(PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsSelected")); }
        }
    }
}
