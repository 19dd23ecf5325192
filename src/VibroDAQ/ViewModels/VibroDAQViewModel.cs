/*
 * View model for the device's tabbed view, holding the header text from the module name, the
 * selected tab and whether the FFT tab can be used. Changing CurrentTabPanel tells the coordinator
 * the previous and new index, and turning FFT off while the FFT tab is shown switches to the
 * signal tab. Only the constructor and InitDeviceMode set FFTInUse, and both set it true, so
 * IsFftEnabled ends up true after either.
 */
using System.Diagnostics.Contracts;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.ViewModel;
using CommonServiceLocator;
using Unity;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Calculations.Enums;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Infrastructure.SessionFileHandles;
using MEData = Infrastructure.MeasureExtraData;

namespace VibroDAQ.ViewModels
{
    internal class VibroDAQViewModel : ViewModelBase
    {
        /// <summary>
        /// Tab indexes used by CurrentTabPanel and by the FFT redirect.
        /// </summary>
        internal const int BalanceTabPanelNumber = 0,
                            SignalTabPanelNumber = 1,
                            FftTabPanelNumber = 2,
                            OptionsTabPanelNumber = 3;
        private readonly IDeviceModule devicemodule;

        public VibroDAQViewModel( int tg )
            : base( tg )
        {
            // The VibroDAQModule resolved from the container supplies the header text.
            devicemodule = ServiceLocator.Current.GetInstance<VibroDAQModule>();
            HeaderContent = devicemodule.GetModuleName();
            IsFftEnabled = true;
            FFTInUse = true;
        }

        string _headercontent;

        public string HeaderContent
        {
            get
            {
                return _headercontent;
            }
            set
            {
                if ( _headercontent != value )
                {
                    _headercontent = value;
                    RaisePropertyChanged( "HeaderContent" );
                }
            }
        }

        int _currenttabpanel;

        public int CurrentTabPanel
        {
            get
            {
                return _currenttabpanel;
            }
            set
            {
                if ( _currenttabpanel != value )
                {
                    // The coordinator is called after PropertyChanged, only on a real change, with
                    // the old and the new index.
                    var prev = _currenttabpanel;
                    _currenttabpanel = value;
                    RaisePropertyChanged( "CurrentTabPanel" );
                    this.Coordinator.OnTabPanelChanged( prev, _currenttabpanel );
                }
            }
        }

        bool _logfftdisable;

        public bool LogFFTDisable
        {
            get
            {
                return _logfftdisable;
            }
            set
            {
                if ( _logfftdisable != value )
                {
                    _logfftdisable = value;
                    RaisePropertyChanged( "LogFFTDisable" );
                }
            }
        }

        bool _isfftenabled;

        public bool IsFftEnabled
        {
            get
            {
                return _isfftenabled;
            }
            set
            {
                if ( _isfftenabled != value )
                {
                    _isfftenabled = value;
                    RaisePropertyChanged( "IsFftEnabled" );
                    // Example: disabling FFT on tab 2 sets CurrentTabPanel to 1, which notifies
                    // the coordinator of the change from 2 to 1.
                    if ( !IsFftEnabled && CurrentTabPanel == VibroDAQViewModel.FftTabPanelNumber )
                        CurrentTabPanel = VibroDAQViewModel.SignalTabPanelNumber;
                }
            }
        }

        bool FFTInUse;

        /// <summary>
        /// Null measures are ignored.
        /// </summary>
        public void InitFromMeasure( Measure msr )
        {
            if ( msr == null )
                return;
            IsFftEnabled = FFTInUse;
            if ( !IsFftEnabled && CurrentTabPanel == VibroDAQViewModel.FftTabPanelNumber )
                CurrentTabPanel = VibroDAQViewModel.SignalTabPanelNumber;
        }

        public void InitDeviceMode( DeviceModeType dmt )
        {
            FFTInUse = true;
            IsFftEnabled = FFTInUse;
            if ( !IsFftEnabled && CurrentTabPanel == VibroDAQViewModel.FftTabPanelNumber )
                CurrentTabPanel = VibroDAQViewModel.SignalTabPanelNumber;
        }
    }
}
