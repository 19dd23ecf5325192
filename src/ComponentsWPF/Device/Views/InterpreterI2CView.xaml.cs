namespace ComponentsWPF.Device.Views {
    /// <summary>
    /// Device I2C Interpreter Window
    /// </summary>
    public partial class InterpreterI2CView : System.Windows.Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public InterpreterI2CView()
        {
            // Builds the XAML tree and assigns the interpreterGeneralSettingsView field; it is
            // null before this call.
            this.InitializeComponent();
        }
    }
}
