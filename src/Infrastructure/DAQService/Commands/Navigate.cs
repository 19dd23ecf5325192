/*
 * Navigates Prism's "MainRegion" region to the view named by the string parameter and ignores the
 * navigation result passed to the callback. It is enabled only when the NotNullOrWhitespace
 * extension accepts the string.
 */
using Microsoft.Practices.Prism.Regions;
using Infrastructure.DaqService.Extensions;

namespace Infrastructure.DaqService.Commands
{
    public class Navigate
        : CommandBase<string>
    {
        #region Fields
        private readonly IRegionManager manager;
        #endregion Fields

        #region Construction
        public Navigate(IRegionManager manager) { this.manager = manager; }
        #endregion Construction

        #region Overrides
        public override void Execute(string parameter) { manager.RequestNavigate("MainRegion", parameter, callback); }
        private void callback(NavigationResult obj) { }
        public override bool CanExecute(string parameter) { return parameter.NotNullOrWhitespace(); }
        #endregion Overrides
    }
}
