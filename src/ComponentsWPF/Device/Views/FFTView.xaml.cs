/*
 * Hosts an FFT graph whose drawing and interaction live in FftViewModel. On Loaded the view
 * resolves the view model matching its Signature, then hands it the named graph, legend, cursor
 * and column elements. After that it only forwards graph size changes within screen bounds and
 * image mouse events to the view model, and resets the two shifter scroll bars on double-click.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infrastructure;
using Infrastructure.Base;
using ComponentsWPF.Device.ViewModels;

namespace ComponentsWPF.Device.Views
{
    public partial class FftView : UserControl
    {
        #region Fields

        /// <summary>
        /// Read once per type from the virtual screen, which spans all monitors; container sizes
        /// larger than this are not passed to the view model.
        /// </summary>
        private static readonly double MaxScreenWidth = SystemParameters.VirtualScreenWidth;
        private static readonly double MaxScreenHeight = SystemParameters.VirtualScreenHeight;
        /// <summary>
        /// The coordinator uses this value to pick the FftViewModel whose own Signature is equal,
        /// so the signature set on the view decides which view model it gets.
        /// </summary>
        public static readonly DependencyProperty SignatureProperty =
            DependencyProperty.Register("Signature", typeof(string), typeof(FftView),
            new UIPropertyMetadata(""));
        private FftViewModel OwnVM;
        private ViewModelCoordinatorBase coordinator;

        #endregion

        #region Properties

        public string Signature
        {
            get { return (string)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }
        #endregion

        #region Constructor

        public FftView()
        {
            InitializeComponent();
            coordinator = ViewModelBase.CurrentCoordinator;
            // The local null stops the parent's DataContext being inherited, so Loaded resolves a
            // view model of its own.
            DataContext = null;
        }

        #endregion

        #region Event handlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(!DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
            {
                DataContext = OwnVM = coordinator.
                        ResolveViewModel<FftViewModel>(this, h=>h.Signature==Signature);
            }
            // Runs on every Loaded, not only the first, so a view that is unloaded and reloaded
            // hands its elements over again; if the DataContext was set from outside, OwnVM stays
            // null and nothing is wired.
            if(OwnVM != null)
                OwnVM.InitViewInterface(AnalogGraphContener, LegendYAContainer,
                    LegendYBContainer, XAnalogLegendContainer,XAnalogCursorLegendContainer,
                    ALineTriggerY, ALineCursorY, ALineCursorX,
                    ALineSelStartY, ALineSelStartX,
                    ACursorX, ACursorY, ACursorZ,ControlsColumn,GraphsColumn);
        }

        private void AnalogGraphContener_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(OwnVM != null)
            {
                // Zero sizes and sizes beyond the virtual screen are dropped before reaching the
                // view model.
                if((e.NewSize.Height > 0) && (e.NewSize.Width > 0) &&
                    (e.NewSize.Height <= MaxScreenHeight) && (e.NewSize.Width <= MaxScreenWidth))

                    OwnVM.OnAnalogGraphContenerSizeChanged(e.NewSize);
            }
        }

        #region Shifter double-click handlers

        private void ShifterA_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ScrollBar s = sender as ScrollBar;
            if(s != null)
                s.Value = 0.5;
        }

        private void ShifterB_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ScrollBar s = sender as ScrollBar;
            if(s != null)
                s.Value = 0.5;
        }
        #endregion

        #region Graph mouse handlers

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The last argument tells MouseButton whether the button went up (true) or down
            // (false).
            if(OwnVM != null)
                OwnVM.MouseButton(sender, e, false);
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if(OwnVM != null)
                OwnVM.MouseButton(sender, e, true);
        }

        private void Image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(OwnVM != null)
                OwnVM.MouseWheel(sender, e);
        }

        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if(OwnVM != null)
                OwnVM.MouseMovement(sender, e, MouseMoveType.Move);
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            if(OwnVM != null)
                OwnVM.MouseMovement(sender, e, MouseMoveType.Enter);
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if(OwnVM != null)
                OwnVM.MouseMovement(sender, e, MouseMoveType.Leave);
        }
        #endregion

        #endregion

    }
}
