namespace ComponentsWPF.Device.ViewModels
{
    using System.Windows;

    using Infrastructure.Base;

    /// <summary>
    /// The control and measurements panel of one view group ("A" signal, "B" FFT, "P" pattern
    /// generator). Its views find the cursor readouts by this signature; the capture buttons can
    /// be hidden and the whole panel disabled.
    /// </summary>
    public class AnalogCursorMeasurementsViewModel : ViewModelBase
    {
        private Visibility _capturemodevisibility = Visibility.Visible;
        private bool _alloptionsenabled = true;

        public AnalogCursorMeasurementsViewModel(int tg)
            : base(tg)
        {
        }

        public string Signature { get; set; }

        public Visibility CaptureModeVisibility
        {
            get { return _capturemodevisibility; }
            set
            {
                if (_capturemodevisibility != value)
                {
                    _capturemodevisibility = value;
                    RaisePropertyChanged("CaptureModeVisibility");
                }
            }
        }

        public bool AllOptionsEnabled
        {
            get { return _alloptionsenabled; }
            set
            {
                if (_alloptionsenabled != value)
                {
                    _alloptionsenabled = value;
                    RaisePropertyChanged("AllOptionsEnabled");
                }
            }
        }
    }
}
