/*
 * Code-behind for the graph view: it binds itself to the PGViewModel whose Signature equals its
 * own and forwards layout, mouse, focus and key events to it. The constructor captures the current
 * coordinator and clears DataContext. The Loaded handler then resolves the view model and passes
 * it the named graph containers, legends, cursor lines, grid rows and columns and image through
 * InitViewInterface. Every handler does nothing until OwnVM is set, and OwnVM is set only when
 * Loaded finds no DataContext.
 */
namespace ComponentsWPF.Device.Views
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.ComponentModel;

	using Microsoft.Win32;

	using Components;
	using Infrastructure;
	using Infrastructure.Base;
	using Infrastructure.Events;
	using Infrastructure.Calculations;

	using ComponentsWPF.Device.ViewModels;



	/// <summary>
	/// Логика взаимодействия для PGView.xaml
	/// </summary>
    public partial class PGView
    {
        /// <summary>
        /// Bounds of the virtual screen, which spans all monitors. Size changes larger than this,
        /// or with a zero dimension, are not forwarded to the view model.
        /// </summary>
        private static readonly double MaxScreenWidth = SystemParameters.VirtualScreenWidth;
        private static readonly double MaxScreenHeight = SystemParameters.VirtualScreenHeight;
        /// <summary>
        /// View model this view forwards to. It stays null when a DataContext was already present
        /// at Loaded, and then InitViewInterface is never called.
        /// </summary>
        private PGViewModel OwnVM;
        /// <summary>
        /// Captured in the constructor, so Loaded resolves through the coordinator that was current
        /// at construction, even if CurrentCoordinator changes in between.
        /// </summary>
        private ViewModelCoordinatorBase coordinator;

        /// <summary>
        /// Идентификатор тачки
        /// </summary>
        public static readonly DependencyProperty SignatureProperty =
            DependencyProperty.Register("Signature", typeof(string), typeof(PGView), new UIPropertyMetadata(""));

        /// <summary>
        /// Key used at Loaded to pick the PGViewModel with the same Signature. It is backed by a
        /// dependency property with an empty-string default, so it can be set from XAML or
        /// bindings.
        /// </summary>
        public string Signature
        {
            get { return (string)GetValue(SignatureProperty); }
            set { SetValue(SignatureProperty, value); }
        }



        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="PGView"/>.
        /// </summary>
        public PGView ()
        {
            this.InitializeComponent();

            this.coordinator = ViewModelBase.CurrentCoordinator;

            // A local null value also stops a DataContext inherited from the parent, so the Loaded
            // handler's null check passes and the view resolves its view model itself.
            this.DataContext = null; //нужно сбросить стандартный контекст. он будет установлен реально автоматом
        }


        /// <summary>
        /// Handles the Loaded event of the PGViewUserControl control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="RoutedEventArgs"/> instance containing the event data.
        /// </param>
        private void PGViewUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control is re-added to the visual tree. The
            // DataContext check prevents a second resolution, while InitViewInterface below runs
            // on each Loaded as long as OwnVM is set.
            if (DesignerProperties.GetIsInDesignMode(this) == false &&
                    this.DataContext == null)
            {
                // The predicate reads Signature when the coordinator evaluates it, so the value
                // set or bound before Loaded selects the view model.
                this.DataContext = this.OwnVM = coordinator.ResolveViewModel<PGViewModel>(this, h => h.Signature == this.Signature);
            }

            if (this.OwnVM != null)
            {
                this.OwnVM.InitViewInterface(this.AnalogGraphContener,
                                            this.DigitalGraphContener,
                                            this.XAnalogLegendContainer,
                                            this.XDigitalLegendContainer,
                                            this.XAnalogCursorLegendContainer,
                                            this.XDigitalCursorLegendContainer,
                                            this.ALineCursorX,
                                            this.DLineCursorX,
                                            this.PGViewUserControl,
                                            this.AnalogGraphRow,
                                            this.DigitalGraphRow,
                                            this.ControlsColumn,
                                            this.GraphsColumn,
                                            this.AImage
                );
            }
        }



        /// <summary>
        /// Handles the SizeChanged event of the AnalogGraphContener control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="SizeChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void AnalogGraphContener_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forwards only sizes with both dimensions positive and within the virtual screen; for
            // example, a size of 0 by 300 while a row is collapsed is ignored.
            if (this.OwnVM != null)
                if (e.NewSize.Height > 0 && e.NewSize.Width > 0 &&
                    e.NewSize.Height <= PGView.MaxScreenHeight && e.NewSize.Width <= PGView.MaxScreenWidth)
                {
                    this.OwnVM.OnAnalogGraphContenerSizeChanged(e.NewSize);
                }
        }

        /// <summary>
        /// Handles the SizeChanged event of the digitalGraphContener control.
        /// </summary>
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        /// <param name="e">
        /// The <see cref="SizeChangedEventArgs"/> instance containing the event data.
        /// </param>
        private void DigitalGraphContener_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Same size filter as for the analog container.
            if (this.OwnVM != null)
                if (e.NewSize.Height > 0 && e.NewSize.Width > 0 &&
                    e.NewSize.Height <= PGView.MaxScreenHeight && e.NewSize.Width <= PGView.MaxScreenWidth)
                {
                    this.OwnVM.OnDigitalGraphContenerSizeChanged(e.NewSize);
                }
        }



#region Mouse Handling dispatching

		/// <summary>
		/// Focusing the clicked image before forwarding sends later key events to it, where
		/// Image_KeyDown passes them on; the final argument false marks a press.
		/// </summary>
		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Image im = sender as Image;
            if (im != null)
            {
                im.Focus();
            }

            if (this.OwnVM != null) this.OwnVM.MouseButton(sender, e, false);
		}

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The argument true marks a release, pairing with the press sent from Image_MouseDown.
            if (this.OwnVM != null) this.OwnVM.MouseButton(sender, e, true);
		}

		private void Image_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.OwnVM != null) this.OwnVM.MouseWheel(sender, e);
		}

		private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            // Move, Enter and Leave share one view model entry point and are told apart by
            // MouseMoveType.
            if (this.OwnVM != null) this.OwnVM.MouseMovement(sender, e, MouseMoveType.Move);
		}

		private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.OwnVM != null) this.OwnVM.MouseMovement(sender, e, MouseMoveType.Enter);
		}

		private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.OwnVM != null) this.OwnVM.MouseMovement(sender, e, MouseMoveType.Leave);
		}


		private void Image_GotFocus(object sender, RoutedEventArgs e)
        {
            // The flag is true for gained focus and false for lost focus.
            if (this.OwnVM != null) this.OwnVM.FocusMovement(sender, e, true);
		}

		private void Image_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.OwnVM != null) this.OwnVM.FocusMovement(sender, e, false);
		}


		private void Image_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.OwnVM != null) this.OwnVM.KeyEvent(sender, e, -1);
		}

#endregion

		private void AImage_Loaded(object sender, RoutedEventArgs e)
        {
			// Focuses the analog image on load so it can take keyboard input before any click.
			// This happens even when OwnVM is still null; only the forwarding is skipped then.
			this.AImage.Focus();
            if (this.OwnVM != null) this.OwnVM.AImageLoaded(sender, e);
		}


	}
}
