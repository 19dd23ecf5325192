/*
 * Base class for hardware drivers that run one capture at a time on a BackgroundWorker and keep a
 * history of measures indexed by measurement number. MeasurementCapture stores the caller's
 * HardwareContext under oplocker, marks the capture running and starts the abstract
 * CaptureWorker_DoWork that derived classes supply. StopCapture, ForceTrigger and SetTriggerLevel
 * act only while that worker is busy and not cancelling. The worker's progress and completion
 * events are republished on the stored context's LocalEventAggregator. Completion clears both the
 * running flag and the stored context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Infrastructure.Calculations;

namespace Infrastructure.Base
{
    public abstract class HardwareBase:IHardware
    {
        public const int MaxHistoryCount=16;
        public object ExtraOptions;

        /// <summary>
        /// Current index into history; it starts at 0, and the constructor backs that with a null
        /// slot.
        /// </summary>
        private int measurementNumber;
        private readonly List<double[]> analogBuffer;

        protected bool IsNewTriggerLevelRequested;
        protected int StartTriggerLevel,NewTriggerLevel;


        /// <summary>
        /// Last number the MeasurementNumber setter accepted; it starts at -1, so the first new
        /// number other than -1 gets through.
        /// </summary>
        private int measurementNumberOriginalSet = -1;
        private readonly List<Measure> history = new List<Measure>();



        protected BackgroundWorker captureWorker;

        /// <summary>
        /// Guards HardwareContextInUse and the check-then-act steps on captureWorker state; C# lock
        /// is reentrant, so setters that lock it again can run inside it.
        /// </summary>
        protected object oplocker;

        protected LoggerState currentLoggerState;

        protected DeviceInfo usedDeviceInfo;
        protected USBFX2 usbFX2;
        protected object baseDecodedHardwareOptions;


        public List<double[]> AnalogBuffer
        {
            get { return analogBuffer; }
        }

        public int MeasurementNumber
        {
            get { return measurementNumber; }
            // A value equal to the last one set is ignored, even if measurementNumber is
            // different. History grows with empty slots until the new number has a slot.
            protected set
            {
                if (measurementNumber != value)
                {
                    if (measurementNumberOriginalSet != value)
                    {
                        measurementNumberOriginalSet = value;
                        measurementNumber = value;
                        // Example: History holds one slot and the number is set to 3, so three
                        // nulls are added, Count becomes 4 and History[3] is in range.
                        while (measurementNumber >= history.Count)
                        {
                            history.Add(null);
                        }
                    }
                }
            }
        }

        public List<Measure> History
        {
            get { return history; }
        }

        public int BufferSize { get; set; }

        public OptionBag FrozenOptions { get; set; }


        public int AnalogChannelCount { get; protected set; }

        public double[] Gain { get; protected set; }

        public double[] SaturationLow { get; protected set; }

        public double[] SaturationHigh { get; protected set; }

        public int DigitalBufferLength { get; protected set; }

        public int DigitalChannelCount { get; protected set; }

        public int PGchannelCount { get; protected set; }




        /// <summary>
        /// These flags are volatile, so a write on one thread is read fresh by other threads such
        /// as the capture worker.
        /// </summary>
        protected volatile bool _iscapturerunning=false;
        volatile bool iscapturerunningthread = false;
        volatile bool _iscapturetriggerrequested=false;

        public HardwareBase(DeviceInfo dinf, object decodedOptions)
        {
          
            // The channel count fixes the lengths of the analog buffer list and of the Gain and
            // saturation arrays.
            AnalogChannelCount = 2;
            DigitalChannelCount = 32;
            analogBuffer = new List<double[]>(AnalogChannelCount);

            for (int i = 0; i < AnalogChannelCount; i++)
            {
                // BufferSize is still 0 when this runs, so each channel array starts empty.
                AnalogBuffer.Add(new double[BufferSize]);
            }

            Gain = new double[AnalogChannelCount];
            SaturationHigh = new double[AnalogChannelCount];
            SaturationLow = new double[AnalogChannelCount];
            
            // Slot 0 matches the initial MeasurementNumber of 0, which the setter ignores as
            // unchanged, so History[0] is valid from the start.
            history.Add(null);
            usedDeviceInfo = dinf;
            // dinf must be non-null, because its UsbFX2 is read at once.
            usbFX2 = usedDeviceInfo.UsbFX2;

            captureWorker = new BackgroundWorker();
            captureWorker.WorkerReportsProgress = true;
            captureWorker.WorkerSupportsCancellation = true;
            captureWorker.ProgressChanged += CaptureWorker_ProgressChanged;
            captureWorker.RunWorkerCompleted += CaptureWorker_RunWorkerCompleted;
            captureWorker.DoWork += new DoWorkEventHandler(CaptureWorker_DoWork);
            baseDecodedHardwareOptions = decodedOptions;


            currentLoggerState = new LoggerState();

            oplocker = new object();

            System.IO.Stream str = Helpers.GetEmbeddedResourceStream ("BeepSound.wav");
            Beeper = new System.Media.SoundPlayer(str);
            // Load reads the embedded sound here, in the constructor, so later plays do not wait
            // on the stream.
            Beeper.Load();

        }

        protected System.Media.SoundPlayer Beeper;

        protected abstract void CaptureWorker_DoWork(object sender, DoWorkEventArgs dwea);

        public abstract OptionBag GetDefaultOptions();

        public abstract object GetOption(OptionKey hok, object arg = null);

        public abstract OptionList GetOptionList(OptionListKey holk, object arg, bool forceclone = false);

        public abstract bool DecodeOptions(OptionBag bag);

        public abstract int GetOptionListWorkMode(OptionListKey holk, object arg);

        public abstract void ConvertBuffer(OptionBag opts, int[] rawData, int ramSize, double gain0, double gain1, bool isDemo, 
            int devMode, bool logview, Measure measure);

        public abstract bool RunTest(Action<string> progress, ref string TestInfo, params object[] TestParameters);

        protected virtual void CaptureWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The running flag is cleared first, so subscribers get CaptureRunningChanged(false)
            // while the context is still set, before CaptureCompleted.
            IsCaptureRunning = false;

            HardwareContext cip= null;
            // The context is taken and cleared in one locked step, so the completion event goes to
            // the context that started this capture, and only once.
            lock (oplocker)
            {
                cip = HardwareContextInUse;
                HardwareContextInUse = null;
            }
            if (cip!=null)
                cip.LocalEventAggregator.GetEvent<CaptureCompleted>().Publish(e);

        }

        protected virtual void CaptureWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            HardwareContext cip = null;
            lock (oplocker)
            {
                // Here the context is only read, not cleared, because progress arrives many times
                // during one capture.
                cip = HardwareContextInUse;
            }

            if (cip != null)
                cip.LocalEventAggregator.GetEvent<CaptureProgressChanged>().Publish(e);

        }

        public virtual Measure GetMeasure()
        {
            return new Measure(this, null);
        }


        /// <summary>
        /// This relies on the MeasurementNumber setter having created the slot first.
        /// </summary>
        public virtual void AddMeasurementFromSession(int measurementNumber, Measure measure, HardwareContext hwc)
        {
            MeasurementNumber = measurementNumber;
            History[MeasurementNumber] = measure;
            // hwc must be non-null; the coordinator is told of the stored measure first and then
            // runs its periodic check.
            hwc.Coordinator.NewMeasureReady(History[MeasurementNumber]);
            hwc.Coordinator.PeriodicCheck();

        }

        protected HardwareContext HardwareContextInUse { get; set; }

        public bool IsCaptureRunning
        {
            // True from the moment MeasurementCapture sets the flag until completion clears it,
            // and also whenever the worker itself is busy.
            get { return captureWorker.IsBusy || _iscapturerunning; }
            protected set
            {
                if (_iscapturerunning != value)
                {
                    _iscapturerunning = value;
                    // IsCaptureRunningThread mirrors the flag, and CaptureRunningChanged is
                    // published only on an actual change.
                    IsCaptureRunningThread = value;

                    HardwareContext cip = null;
                    lock (oplocker)
                    {
                        cip = HardwareContextInUse;
                    }
                    if (cip != null)
                        cip.LocalEventAggregator.GetEvent<CaptureRunningChanged>().Publish(_iscapturerunning);
                }
            }
        }

        public bool IsCaptureRunningThread
        {
            get { return iscapturerunningthread; }
            protected set
            {
                if (iscapturerunningthread != value)
                {
                    iscapturerunningthread = value;
                }
            }
        }
        public bool IsCaptureAborting
        {
            // True after StopCapture calls CancelAsync, until the worker finishes.
            get { return captureWorker.CancellationPending; }
        }


        public bool IsForceTriggerRequested
        {
            get { return _iscapturetriggerrequested; }
            protected set
            {
                // Publishing happens only on a change; in this class the flag is only ever set to
                // true, and the protected setter lets derived capture code clear it.
                if (_iscapturetriggerrequested != value)
                {
                    _iscapturetriggerrequested = value;

                    HardwareContext cip = null;
                    lock (oplocker)
                    {
                        cip = HardwareContextInUse;
                    }
                    if (cip != null)
                        cip.LocalEventAggregator.GetEvent<CaptureRunningChanged>().Publish(_iscapturerunning);
                }

            }
        }

        public virtual bool StopCapture(HardwareContext hc)
        {
            HardwareContext cip = null;
            bool res = false;
            lock (oplocker)
            {
                // Acts only on a running capture that is not already being cancelled, so a second
                // call returns false and does not cancel again.
                if (captureWorker.IsBusy && !captureWorker.CancellationPending)
                {
                    cip = HardwareContextInUse;
                    // Falls back to the caller's context when none is stored.
                    if (cip == null)
                        cip = hc;
                    captureWorker.CancelAsync();
                    Beeper.Stop();
                    res = true;
                }
            }


            // _iscapturerunning is not cleared here; it drops only when RunWorkerCompleted runs,
            // so this publishes the state that still holds.
            if (cip != null)
                cip.LocalEventAggregator.GetEvent<CaptureRunningChanged>().Publish(_iscapturerunning);

            return res;

        }

        public bool MeasurementCapture(HardwareContext hc)
        {
            bool res = false;
            lock (oplocker)
            {
                // Only one capture can run at a time: if the worker is busy, nothing changes and
                // false is returned.
                if (!captureWorker.IsBusy)
                {
                    HardwareContextInUse = hc;
                    // This is set while oplocker is held, so the CaptureRunningChanged it
                    // publishes runs inside this lock.
                    IsCaptureRunning = true;
                    // hc must be non-null; FrozenOptions takes CloneMe of its options, and the
                    // start trigger level is read from that result with 0 passed as the default.
                    FrozenOptions = HardwareContextInUse.HardwareOptions.CloneMe();
                    // Clears any trigger change left over from an earlier capture.
                    IsNewTriggerLevelRequested=false;
                    StartTriggerLevel=FrozenOptions.IntOption("AnalogTriggerLevel", 0);
                    
                    
                    // hc becomes the argument passed to DoWork.
                    captureWorker.RunWorkerAsync(hc);
                    res = true;
                }
            }
            return res;
        }

        public bool ForceTrigger(HardwareContext hc)
        {
            bool res = false;
            lock (oplocker)
            {
                if (captureWorker.IsBusy && !captureWorker.CancellationPending)
                {
                    IsForceTriggerRequested = true;
                    res = true;
                }
            }
            return res;
        }

        public virtual void SetTriggerLevel(HardwareContext hc, int TriggerLevel)
        {
            lock (oplocker)
            {
                if (captureWorker.IsBusy && !captureWorker.CancellationPending)
                {
                    // The level is only stored, together with a flag, in protected fields; outside
                    // a running capture that is not cancelling, the call has no effect.
                    IsNewTriggerLevelRequested = true;
                    NewTriggerLevel=TriggerLevel;
                    
                }
            }

            
        }

        public bool UpgradeOptionsOk(OptionBag bag, int filever, int currentver)
        {
            // Only an exact version match passes; any older or newer file version returns false.
            if (filever == currentver)
                return true;
            return false;
        }

        public LoggerState GetLoggerState()
        {
            LoggerState res;

            // Locks the state object itself, so writers must lock the same object for the clone to
            // see a consistent state; the as cast yields null if Clone returns something other
            // than a LoggerState.
            lock (currentLoggerState)
            {
                res = Helpers.Clone(currentLoggerState) as LoggerState;
            }

            return res;

        }


    }
}
