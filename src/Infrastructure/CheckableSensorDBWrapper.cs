/*
 * Mirrors a SensorDB as an observable list of CheckableSensorWrapper items, one per sensor, and
 * keeps that list in step by listening to the SensorDB's collection changes. Each wrapper's
 * PropertyChanged is watched too. Any property change on any wrapper is reported to listeners as a
 * Reset rather than a detailed change, and so is each added sensor, each removed sensor and each
 * reset. Handlers are attached when a wrapper is created and detached before it leaves the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Infrastructure
{
    public class CheckableSensorDBWrapper : ObservableCollection<CheckableSensorWrapper>, INotifyCollectionChanged
    {
        /// <summary>
        /// Hides the base event. Because the class lists INotifyCollectionChanged again, that
        /// interface maps to this event, so listeners bound through the interface see only the
        /// Reset notices raised here and not the base class's own Add or Remove notices.
        /// </summary>
        new public event NotifyCollectionChangedEventHandler CollectionChanged;
        private readonly SensorDB sensors;

        public CheckableSensorDBWrapper(SensorDB sensors)
        {
            this.sensors = sensors;
            foreach (var sensor in sensors)
            {
                var checkableSensor = new CheckableSensorWrapper(sensor);
                Add(checkableSensor);
                checkableSensor.PropertyChanged += new PropertyChangedEventHandler(SensorPropertyChanged);
            }
            // The SensorDB now holds a reference to this wrapper through the handler, so the
            // wrapper stays subscribed for as long as the SensorDB lives.
            this.sensors.CollectionChanged += new NotifyCollectionChangedEventHandler(SensorsDBChanged);
        }

        void SensorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        void SensorsDBChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Replace and Move actions have no case, so they leave the wrappers untouched.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (Sensor newItem in e.NewItems)
                    {
                        var checkableSensor = new CheckableSensorWrapper(newItem);
                        Add(checkableSensor);
                        checkableSensor.PropertyChanged += new PropertyChangedEventHandler(SensorPropertyChanged);
                        // Raised once per added sensor, so a batch of three new sensors produces
                        // three Reset notices.
                        if (CollectionChanged != null)
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (Sensor oldItem in e.OldItems)
                    {
                        var sensor = oldItem;
                        // Single throws if no wrapper, or more than one wrapper, holds this
                        // sensor, so each sensor must appear exactly once in the list.
                        var checkableSensor = this.Single(sw => sw.Sensor == sensor);
                        // A new delegate for the same method and target compares equal, so this
                        // detaches the handler added earlier.
                        checkableSensor.PropertyChanged -= new PropertyChangedEventHandler(SensorPropertyChanged);
                        Remove(checkableSensor);
                        if (CollectionChanged != null)
                        {
                            CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    foreach (CheckableSensorWrapper item in this)
                    {
                        item.PropertyChanged -= new PropertyChangedEventHandler(SensorPropertyChanged);
                    }
                    // Clear drops every wrapper without re-reading the SensorDB; wrappers come
                    // back only through later Add notices.
                    Clear();
                    if (CollectionChanged != null)
                    {
                        CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                    break;
            }
        }

    }
}
