namespace ComponentsWPF.Device.Views {
    public partial class BalancePlaneView : System.Windows.Controls.UserControl {
        public static readonly System.Windows.DependencyProperty SignatureProperty = System.Windows.DependencyProperty.Register("Signature", typeof(string), typeof(BalancePlaneView), new System.Windows.UIPropertyMetadata(""));

        private Infrastructure.Base.ViewModelCoordinatorBase coordinator;
        private ComponentsWPF.Device.ViewModels.BalancePlaneViewModel OwnVM;
        private double ViewSize;

        public string Signature {
            get {
                return ((string)(this.GetValue(SignatureProperty)));
            }
            set {
                this.SetValue(SignatureProperty, value);
            }
        }
        public BalancePlaneView() {
            this.InitializeComponent();
            this.coordinator = Infrastructure.Base.ViewModelBase.CurrentCoordinator;
            this.SizeChanged += this.BalancePlaneView_SizeChanged;
            this.DataContext = null;
        }
        private void BalancePlaneView_SizeChanged(System.Object sender, System.Windows.SizeChangedEventArgs e) {
            if (System.Object.Equals(sender, this)) {
                this.ViewSize = System.Math.Min(e.NewSize.Height, e.NewSize.Width);
                this.LayoutRoot.Width = this.ViewSize;
                this.LayoutRoot.Height = this.ViewSize;
                if ((this.OwnVM != null)) {
                    this.OwnVM.ViewSize = this.ViewSize;
                }
            }
        }
        private void UserControl_Loaded(System.Object sender, System.Windows.RoutedEventArgs e) {
            this.ResyncWithParent(this.Signature);
        }
        public void ResyncWithParent(string signat) {
            if ((this.DataContext == null)) {
                if (System.String.IsNullOrWhiteSpace(signat)) {
                    return;
                }
                this.Signature = signat;
                if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this)) {
                    new Infrastructure.Calculations.BalanceMass(0);
                    new Infrastructure.Calculations.BalanceMass(1);
                    new Infrastructure.Calculations.BalanceMass(2);
                    this.OwnVM = new ComponentsWPF.Device.ViewModels.BalancePlaneViewModel(100000) {Signature = this.Signature, PlaneHeader = this.Signature, PlaneData = null};
                }
                else {
                    this.OwnVM = this.coordinator.ResolveViewModel<ComponentsWPF.Device.ViewModels.BalancePlaneViewModel>(this, ((vmplane) => {
                            return (vmplane.Signature == Signature);
                        }));
                }
                this.DataContext = this.OwnVM;
                if (((this.OwnVM != null) 
                            && (this.OwnVM.ViewSize <= 0))) {
                    this.OwnVM.ViewSize = this.ViewSize;
                }
            }
        }
        private void LayoutRoot_MouseDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if ((this.OwnVM != null)) {
                this.OwnVM.ChangeRotationDirection();
            }
        }
    }
}
