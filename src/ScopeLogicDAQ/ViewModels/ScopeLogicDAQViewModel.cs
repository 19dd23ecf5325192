/*
 * View model for a device module's tabbed panel that tracks the header text, the selected tab and
 * whether the spectrum (FFT) and pattern generator (PG) tabs are available. InitDeviceMode records
 * which of these features the device mode supports in FFTInUse and PGInUse. InitFromMeasure then
 * combines FFTInUse with LogFFTDisable and the measurement's analog channel count. Whenever a tab
 * becomes unavailable while it is selected, the selection falls back to the signal tab, and every
 * tab change is reported to Coordinator with its old and new index.
 */
using System.Windows.Threading;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Interfaces;
using CommonServiceLocator;
using Infrastructure.Calculations;
   
namespace ScopeLogicDAQ.ViewModels
{
    internal class ScopeLogicDAQViewModel : ViewModelBase
    {
        /// <summary>
        /// Indexes compared against CurrentTabPanel; the signal tab at 0 is the fallback whenever
        /// the FFT or PG tab is disabled.
        /// </summary>
        internal const int SignalTabPanelNumber = 0;
        internal const int FftTabPanelNumber = 1;
        internal const int PGTabPanelNumber = 2;
        internal const int OptionsTabPanelNumber = 3;

        private readonly Infrastructure.Interfaces.IDeviceModule devicemodule;
        
        #region Private/Pro/Int variables

        private string _headercontent;
        private int _currenttabpanel;
        private bool _logfftdisable;
        private bool _isfftenabled;
        private bool _ispgenabled;
        /// <summary>
        /// Mode support kept apart from the bound enable flags, so a later InitFromMeasure can
        /// narrow FFT without forgetting what the mode allows.
        /// </summary>
        private bool FFTInUse, PGInUse;

        #endregion
        
        public ScopeLogicDAQViewModel(int tg)
            : base(tg)
        {
            devicemodule = ServiceLocator.Current.GetInstance<ScopeLogicDAQModule>();
            HeaderContent = devicemodule.GetModuleName();

            // FFT starts supported and enabled until InitDeviceMode narrows it; PG stays disabled
            // by the bool default.
            IsFftEnabled = true;
            FFTInUse = true;
        }

        #region Public interface

        public string HeaderContent
        {
            get { return _headercontent; }
            set
            {
                if (_headercontent != value)
                {
                    _headercontent = value;
                    RaisePropertyChanged("HeaderContent"); 
                }
            }
        }

        public int CurrentTabPanel
        {
            get { return _currenttabpanel; }
            set
            {
                if (_currenttabpanel != value)
                {
                    // The old index is captured before it is overwritten so Coordinator receives
                    // both, after bindings have been notified.
                    var oldTab = _currenttabpanel;

                    _currenttabpanel = value; RaisePropertyChanged("CurrentTabPanel");
                    Coordinator.OnTabPanelChanged(oldTab, _currenttabpanel);
                }
            }
        }

        public bool LogFFTDisable
        {
            get { return _logfftdisable; }
            set
            {
                if(_logfftdisable!=value)
                {
                    // Only stored and announced here; it affects FFT availability at the next
                    // InitDeviceMode or InitFromMeasure call.
                    _logfftdisable = value; RaisePropertyChanged("LogFFTDisable"); 
                }
            }
        }

        public bool IsFftEnabled
        {
            get { return _isfftenabled; }
            set
            {
                if(_isfftenabled!=value)
                {
                    _isfftenabled = value; RaisePropertyChanged("IsFftEnabled");
                    // The fallback goes through the CurrentTabPanel setter, so Coordinator is told
                    // of the change from 1 to 0.
                    if (!IsFftEnabled && CurrentTabPanel == FftTabPanelNumber) CurrentTabPanel = SignalTabPanelNumber;
                }
            }
        }

        public bool IsPGEnabled
        {
            get { return _ispgenabled; }
            set
            {
                if (_ispgenabled != value)
                {
                    _ispgenabled = value; RaisePropertyChanged("IsPGEnabled");
                    if (!IsPGEnabled && CurrentTabPanel == PGTabPanelNumber) CurrentTabPanel = SignalTabPanelNumber;
                } 
            }
        }

        public void InitFromMeasure(Measure msr)
        {
            // A null measure leaves all flags and the selected tab unchanged.
            if (msr == null) return;

            // Example: a mode with FFT support, LogFFTDisable false and 0 analog channels gives
            // false, and a selected tab 1 moves to 0.
            IsFftEnabled = FFTInUse && !LogFFTDisable && msr.AnalogChannelsCount > 0;
            // Needed when IsFftEnabled was already false, because the setter then does nothing and
            // the FFT tab could stay selected.
            if (!IsFftEnabled && CurrentTabPanel == FftTabPanelNumber) CurrentTabPanel = SignalTabPanelNumber;
        }

        public void InitDeviceMode(DeviceModeType dmt)
        {
            // Only the four analog modes allow the spectrum tab; FFTInUse is kept so
            // InitFromMeasure can reapply it later.
            FFTInUse = (dmt == DeviceModeType.dmtAdvancedAx2PGx16Rx1) || (dmt == DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1) || (dmt == DeviceModeType.dmtBasicAx2Dx16Rx1) || (dmt == DeviceModeType.dmtBasicAx2Dx0Rx2);
            IsFftEnabled = FFTInUse && !LogFFTDisable;
            if (!IsFftEnabled && CurrentTabPanel == FftTabPanelNumber) CurrentTabPanel = SignalTabPanelNumber;

            // The pattern generator is offered only in the two analog modes with PG.
            PGInUse = (dmt == DeviceModeType.dmtAdvancedAx2PGx16Rx1) || (dmt == DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1);
            // PG has no further condition, so it tracks the mode directly.
            IsPGEnabled = PGInUse;
        }
        #endregion
    }
}
