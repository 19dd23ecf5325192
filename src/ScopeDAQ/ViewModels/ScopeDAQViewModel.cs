/*
 * Holds the header text and the selected tab panel for the scope module, and decides whether the
 * spectrum (FFT) tab may be used. The constructor gets the module from the service locator to set
 * the header, and starts with FFT allowed. InitDeviceMode records whether the device mode permits
 * a spectrum. InitFromMeasure further requires analog channels and no LogFFTDisable. Whenever FFT
 * becomes unavailable while the FFT tab is shown, the selection falls back to the signal tab, and
 * every tab change is passed to Coordinator with its old and new index.
 */
namespace ScopeDAQ.ViewModels
{
    using Infrastructure;
    using Infrastructure.Base;
    using Infrastructure.Calculations;
    using Infrastructure.Interfaces;
    using Microsoft.Practices.Prism.Commands;
    using CommonServiceLocator;

    using System.Windows.Threading;
    using System.Windows;

    internal class ScopeDAQViewModel : ViewModelBase
    {
        /// <summary>
        /// Tab indexes compared against CurrentTabPanel: 0 is the signal tab, 1 the spectrum tab, 2
        /// the options tab.
        /// </summary>
        internal const int SignalTabPanelNumber = 0;
        internal const int FftTabPanelNumber = 1;
        internal const int OptionsTabPanelNumber = 2;

        private readonly IDeviceModule devicemodule;

        public ScopeDAQViewModel(int tg)
            : base(tg)
        {
            // The module is resolved once here and kept for the life of the view model.
            devicemodule = ServiceLocator.Current.GetInstance<ScopeDAQModule>();
            HeaderContent = devicemodule.GetModuleName();
            IsFftEnabled = true;
            // FFTInUse starts true, so InitFromMeasure can enable the spectrum even if
            // InitDeviceMode has not been called yet.
            FFTInUse = true;
        }

        #region Datat descritors
        private string _headercontent;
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

        private int _currenttabpanel;
        public int CurrentTabPanel
        {
            get { return _currenttabpanel; }
            set
            {
                if (_currenttabpanel != value)
                {
                    // The old index is captured before assignment so Coordinator gets both, e.g.
                    // switching from the spectrum to the signal tab passes (1, 0).
                    int oldvalue = _currenttabpanel;
                    _currenttabpanel = value;
                    RaisePropertyChanged("CurrentTabPanel");
                    Coordinator.OnTabPanelChanged(oldvalue, _currenttabpanel);
                }
            }
        }

        private bool _logfftdisable;
        /// <summary>
        /// Setting this does not change IsFftEnabled by itself; it only takes effect at the next
        /// InitFromMeasure or InitDeviceMode call.
        /// </summary>
        public bool LogFFTDisable
        {
            get { return _logfftdisable; }
            set
            {
                if (_logfftdisable != value)
                {
                    _logfftdisable = value;
                    RaisePropertyChanged("LogFFTDisable");
                }
            }
        }

        private bool _isfftenabled;
        public bool IsFftEnabled
        {
            get { return _isfftenabled; }
            set
            {
                if (_isfftenabled != value)
                {
                    _isfftenabled = value;
                    RaisePropertyChanged("IsFftEnabled");
                    // Assigning CurrentTabPanel goes through its setter, so Coordinator is also
                    // told about this forced move away from the spectrum tab.
                    if (!IsFftEnabled && CurrentTabPanel == FftTabPanelNumber) 
                    {
                        CurrentTabPanel = SignalTabPanelNumber;
                    }
                }
            }
        }
        #endregion

        private bool FFTInUse;        

        public void InitFromMeasure(Measure msr)
        {
            // A null measure leaves every setting unchanged.
            if (msr == null)
            {
                return;
            }
            // Example: with FFTInUse true, LogFFTDisable false and 0 analog channels the result is
            // false, so the spectrum tab is closed.
            IsFftEnabled = (FFTInUse && !LogFFTDisable && msr.AnalogChannelsCount > 0);            

            // The setter only moves the tab when IsFftEnabled changes; this check also covers the
            // case where it was already false while the spectrum tab was selected.
            if (!IsFftEnabled && CurrentTabPanel == FftTabPanelNumber)
            {
                CurrentTabPanel = SignalTabPanelNumber;
            }
        }        

        public void InitDeviceMode(DeviceModeType dmt)
        {
            // Both analog modes allow the spectrum; this setting is kept for later calls to
            // InitFromMeasure.
            FFTInUse = (dmt == DeviceModeType.dmtBasicAx2Dx16Rx1) || (dmt == DeviceModeType.dmtBasicAx2Dx0Rx2);
            // Unlike InitFromMeasure, the analog channel count is not checked here.
            IsFftEnabled = (FFTInUse && !LogFFTDisable);

            if (!IsFftEnabled && CurrentTabPanel == FftTabPanelNumber)
            {
                CurrentTabPanel = SignalTabPanelNumber;
            }
        }
    }
}
