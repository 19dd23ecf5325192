namespace ScopeLogicDAQ.ViewModels
{
    /// <summary>
    /// The trigger, sampling, buffer, pattern generator and logger options of this module: those
    /// of the logic analyser, whose view model holds all its callers use.
    /// </summary>
    public class TriggerSetupViewModel : LogicDAQ.ViewModels.TriggerSetupViewModel
    {
        public TriggerSetupViewModel(int tg) : base(tg) { }
    }
}
