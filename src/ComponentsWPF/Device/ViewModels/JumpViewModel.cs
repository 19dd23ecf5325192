namespace ComponentsWPF.Device.ViewModels
{
    using Infrastructure.Base;

    /// <summary>
    /// The jump panel: its buttons and decoded-frame list send the global jump commands, so it
    /// keeps no state of its own.
    /// </summary>
    public class JumpViewModel : ViewModelBase
    {
        public JumpViewModel(int tg)
            : base(tg)
        {
        }
    }
}
