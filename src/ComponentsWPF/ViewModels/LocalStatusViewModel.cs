/*
 * Turns device status and logger events into two display strings for the view. The constructor
 * subscribes both handlers on the coordinator's local event aggregator to run on the UI thread,
 * and DeregisterComponents removes them again. A status-text event sets DeviceState, whose getter
 * wraps non-blank text in a header format. A periodic logger event may carry a LoggerState, a
 * LoggerData or a string. The handler keeps whichever of these it received, and
 * ConstructDeviceLoggerState builds DeviceLoggerState from it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infrastructure.Base;
using Infrastructure.Interfaces;
using Infrastructure.Events;
using Infrastructure.Resources;
using Infrastructure;


namespace ComponentsWPF.ViewModels
{
    public class LocalStatusViewModel :
        ViewModelBase
    {
        /// <summary>
        /// The payload of the latest periodic logger event when it was a LoggerState, and null
        /// otherwise; the next two fields follow the same rule for their types.
        /// </summary>
        LoggerState
            loggerState;
        LoggerData
            loggerData;
        string
            LoggerMessage;

        #region LocalStatus
        #region Variables
        Microsoft.Practices.Prism.Events.IEventAggregator
          LocalEventAggregator;
        #endregion


        #region Constructors

        // EventAggregator @ctor registering
        public LocalStatusViewModel(int tg)
            : base(tg)
        {
            // Without a coordinator nothing is subscribed and the aggregator field stays null,
            // which DeregisterComponents checks. The true argument makes Prism hold a strong
            // reference to the handlers, so this object stays reachable until it unsubscribes.
            if (Coordinator != null)
            {
              LocalEventAggregator =
                  Coordinator.LocalEventAggregator;
              LocalEventAggregator.
                  GetEvent<LoggerStatusPeriodicCheckEvent>().
                  Subscribe(OnLoggerStatusPeriodicCheckEvent,
                      Microsoft.Practices.Prism.Events.ThreadOption.UIThread,
                      true);
              LocalEventAggregator.
                  GetEvent<DeviceStatusTextChangedEvent>().
                  Subscribe(OnDeviceStatusTextChangedEvent,
                      Microsoft.Practices.Prism.Events.ThreadOption.UIThread,
                      true);
            }
            loggerState = null;
        }


        public override void DeregisterComponents()
        {
            if (LocalEventAggregator != null)
            {
              LocalEventAggregator.
                  GetEvent<DeviceStatusTextChangedEvent>().
                  Unsubscribe(OnDeviceStatusTextChangedEvent);
              LocalEventAggregator.
                  GetEvent<LoggerStatusPeriodicCheckEvent>().
                  Unsubscribe(OnLoggerStatusPeriodicCheckEvent);
            }

          base.DeregisterComponents();
        }

        #endregion

        #region LocalStatus ViewModel & View Bindings & Commands
        string
            _devicestate;
        public string
          DeviceState
        {
          // Null or blank text yields an empty string, so no bare header is shown. The setter
          // compares the raw text, not the formatted one.
          get
          {
            return (string.IsNullOrWhiteSpace(_devicestate) ? "" :
                string.Format(Strings.DeviceStatusHeader,
                              _devicestate));
          }
          set
          {
            if (_devicestate != value)
            {
                _devicestate = value;
                RaisePropertyChanged(
                    "DeviceState");
            }
          }
        }

        string
            _deviceloggerstate;
        public string
          DeviceLoggerState
        {
            get { return _deviceloggerstate; }
            set
            {
                if (_deviceloggerstate != value)
                {
                    _deviceloggerstate =
                        value;
                    RaisePropertyChanged(
                        "DeviceLoggerState");
                }
            }
        }

        /// <summary>
        /// With no payload the text is cleared. Otherwise each non-null payload overwrites
        /// DeviceLoggerState in turn, so a string message outranks LoggerData, which outranks
        /// LoggerState.
        /// </summary>
        void ConstructDeviceLoggerState()
        {
          if ((loggerState == null) &&
              (loggerData == null) &&
              (LoggerMessage == null))
          {
            DeviceLoggerState = "";
            return;
          }

          if (loggerState != null)
          {
            // The duration is the span from the log's start to its current time, formatted from
            // total seconds.
            var delta =
                loggerState.LogCurrentTime -
                loggerState.LogStartedTime;
            string duration =
                LoggerData.GetFormattedTime(
                    delta.TotalSeconds, false);
            string size =
                LoggerData.GetFormattedBytes(
                    loggerState.BytesWriten);
            string errors;

            if (loggerState.ErrorsFound)
            {
                errors =
                    Strings.
                        LoggerStatusFormatErrors;
            }
            else
            {
                errors =
                    Strings.
                        LoggerStatusFormatOk;
            }

            // Active and finished logs use different formats with the same four arguments.
            DeviceLoggerState =
                (loggerState.LoggingActive ?
                    string.Format(
                        Strings.
                        LoggerStatusFormatActive,
                        duration, size, errors,
                        loggerState.LogFileName) :
                    string.Format(
                        Strings.
                        LoggerStatusFormatFinished,
                        duration, size, errors,
                        loggerState.LogFileName)
                );
          }

          if (loggerData != null)
          {
            string segmentduration =
                LoggerData.GetFormattedTime(
                    loggerData.GetCurrentBufferTime(),
                    true);
            string size =
                LoggerData.GetFormattedBytes(
                    loggerData.BytesWriten);
            string errors;
            string status;

            // A non-negative FirstWrongBuffer indexes the first bad buffer, and that buffer's time
            // is added to the status along with the error text.
            if (loggerData.FirstWrongBuffer >= 0)
            {
                string wrongbuffertime =
                    LoggerData.GetFormattedTime(
                        loggerData.GetBufferTime(
                            loggerData.FirstWrongBuffer),
                        true);

                errors =
                    Strings.
                        LoggerStatusFormatErrors;
                status =
                    string.Format(
                        Strings.
                        LoggerDataFormatActiveError,
                        segmentduration,
                        loggerData.FileName, size,
                        errors, wrongbuffertime);
            }
            else
            {
                errors =
                    Strings.
                        LoggerStatusFormatOk;
                status =
                    string.Format(
                        Strings.
                        LoggerDataFormatActiveOk,
                        segmentduration,
                        loggerData.FileName, size,
                        errors);
            }

              DeviceLoggerState = status;
          }

          if (LoggerMessage != null)
          {
              DeviceLoggerState = LoggerMessage;
          }
        }
        #endregion

        #region IOptions Implementation

        #region Options Support
        // Set Defaults routine should be
        // implemented by individual device
        public override void SetDefaults(
            OptionBag bag)
        {
            // Set the common options
            base.SetDefaults(bag);
        }


        public override void ReadOptions(
            OptionBag bag)
        {
            // Set the common options (but) first
            base.ReadOptions(bag);
        }


        public override void WriteOptions(
            OptionBag bag)
        {
            // Set the common options (but) first
            base.WriteOptions(bag);
        }
        #endregion
        #endregion


        protected virtual void
            OnLoggerStatusPeriodicCheckEvent(
                object o)
        {
            // Each as-cast yields null unless the payload has that type, so only this event's
            // payload remains for ConstructDeviceLoggerState.
            loggerState = null;
            loggerData = null;
            LoggerMessage = null;
            loggerState = o as LoggerState;
            loggerData = o as LoggerData;
            LoggerMessage = o as string;
            ConstructDeviceLoggerState();
        }


        protected virtual void
            OnDeviceStatusTextChangedEvent(object o)
        {
            string statustext =
                o as string;
            // A missing or non-string payload clears the status text.
            if (statustext == null)
            {
                statustext = "";
            }
            DeviceState = statustext;
        }
        #endregion
    }
}
