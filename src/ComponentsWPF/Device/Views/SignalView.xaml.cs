/*
 * Code-behind for the signal display. On Loaded it resolves the SignalViewModel whose Signature
 * matches this control's Signature property, makes it the DataContext and passes it dozens of
 * named graph, legend, cursor, line and layout elements. Size changes of the analog and digital
 * graph areas are forwarded only when they fall within the virtual screen. Mouse, wheel and
 * trigger-slider drag events on the graphs are also forwarded. Resolution waits for Loaded rather
 * than the constructor, so a Signature set in markup is already applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.ComponentModel;
using Infrastructure.Calculations;
using ComponentsWPF.Device.ViewModels;
using Infrastructure;
using Infrastructure.Base;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for SignalView.xaml
    /// </summary>
    public partial class SignalView : UserControl
    {

        /// <summary>
        /// Captured at construction because the static CurrentCoordinator can be replaced or
        /// cleared later, as InterpreterBus.RunConfiguration does.
        /// </summary>
        private ViewModelCoordinatorBase coordinator;

        private SignalViewModel OwnVM;

        public string Signature
        {
            get { return (string)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }
        /// <summary>
        /// Selects which SignalViewModel this view binds to; with the default empty string, it
        /// matches a view model whose Signature is also empty.
        /// </summary>
        public static readonly DependencyProperty SignatureProperty =
                       DependencyProperty.Register("Signature", typeof(string), typeof(SignalView), new UIPropertyMetadata(""));

        public SignalView()
        {
            InitializeComponent();

            coordinator = ViewModelBase.CurrentCoordinator;

            // A local null value overrides any inherited DataContext, so the Loaded handler finds
            // null and resolves its own view model.
            this.DataContext = null;

        
        }

        private void SignalViewUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this) && DataContext == null)
            {
                // Design time code
            }
            else
            { // Runtime code
                if (DataContext == null)
                {
                    // The predicate picks the view model whose Signature equals this view's; once
                    // set, DataContext is no longer null, so a later Loaded does not resolve
                    // again.
                    DataContext = OwnVM = this.coordinator.ResolveViewModel<SignalViewModel>(this , h=>h.Signature == Signature);

                }
            }

            // This runs on every Loaded event, so a view removed and re-added to the tree hands
            // its elements to the same view model again.
            if (this.OwnVM != null)
            {
                this.OwnVM.InitViewInterface(AnalogGraphContener, DigitalGraphContener, LegendYAContainer, LegendYBContainer, XAnalogLegendContainer, XDigitalLegendContainer, XAnalogCursorLegendContainer, XDigitalCursorLegendContainer,
                                             ALineTriggerY, ALineTriggerYB, ALineCursorY, ALineCursorX, ALineSelStartY, ALineSelStartX, DLineCursorX, ACursorX, ACursorY, ACursorZ, ACursorT, DCursorX, DCursorY        , DCursorZ,    DCursorT,SignalViewUserControl,DLineSelStartX, AnalogGraphRow, DigitalGraphRow, ControlsColumn, GraphsColumn, ALine0V,ALine0VB,ASaturationPlus,ASaturationMinus,ASaturationPlusB,ASaturationMinusB, AnalogGraphGrid,DCursorS);
            
            }
        }

        /// <summary>
        /// The virtual screen spans all monitors; these bounds are read once when the type
        /// initializes.
        /// </summary>
        private static readonly double MaxScreenHeight = SystemParameters.VirtualScreenHeight;
        private static readonly double MaxScreenWidth = SystemParameters.VirtualScreenWidth;

        private void AnalogGraphContener_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Sizes that are zero or larger than the whole virtual screen are dropped. For
            // example, a 0-height layout pass, or a width of 5000 on a 3840-wide virtual screen,
            // never reaches the view model.
            if (this.OwnVM != null && e.NewSize.Height > 0 && e.NewSize.Width > 0 && e.NewSize.Height <= MaxScreenHeight && e.NewSize.Width <= MaxScreenWidth)
                this.OwnVM.OnAnalogGraphContenerSizeChanged(e.NewSize);
        }

        private void DigitalGraphContener_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (this.OwnVM != null && e.NewSize.Height > 0 && e.NewSize.Width > 0 && e.NewSize.Height <= MaxScreenHeight && e.NewSize.Width <= MaxScreenWidth)
                this.OwnVM.OnDigitalGraphContenerSizeChanged(e.NewSize);
        }

        private void ShifterA_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sc = sender as ScrollBar;

            if (sc != null)
            {
                // ScrollBar coerces Value into its Minimum..Maximum range, so 0.5 is clamped if it
                // lies outside that range.
                sc.Value = 0.5;
            }

        }

        private void ShifterB_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ScrollBar sc = sender as ScrollBar;

            if (sc != null)
            {
                sc.Value = 0.5;
            }

        }

        /// <summary>
        /// The third argument tells the view model whether the button went down (false) or up
        /// (true); both events share one handler.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.MouseButton(sender, e,false);
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.MouseButton(sender, e, true);
        }

        private void Image_MouseWheel(object sender, MouseWheelEventArgs e)
        {

            if (this.OwnVM != null)
                this.OwnVM.MouseWheel(sender, e);

        }

        /// <summary>
        /// Move, Enter and Leave all go to one view model method and are told apart by
        /// MouseMoveType.
        /// </summary>
        private void Image_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.MouseMovement(sender, e, MouseMoveType.Move);

        }

        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.MouseMovement(sender, e, MouseMoveType.Enter);
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.MouseMovement(sender, e, MouseMoveType.Leave);
        }

        private void TriggerSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Slider sc = sender as Slider;

            if (sc != null)
            {
                // A double-click puts the trigger slider back at zero, subject to the slider's own
                // range coercion.
                sc.Value = 0;
            }

        }

        /// <summary>
        /// The three drag phases are forwarded unchanged, so the view model sees the sequence
        /// started, delta, completed.
        /// </summary>
        private void TriggerSlider_DragStarted(object sender, DragStartedEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.TriggerSlider_DragStarted(sender, e);
        }

        private void TriggerSlider_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.TriggerSlider_DragDelta(sender, e);
        }

        private void TriggerSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (this.OwnVM != null)
                this.OwnVM.TriggerSlider_DragCompleted(sender, e);
        }

     
    }
}
