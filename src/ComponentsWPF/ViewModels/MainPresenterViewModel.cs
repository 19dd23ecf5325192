/*
 * Empty view model deriving from ViewModelBase, with no state or behavior of its own.
 */
using Infrastructure;
using Nini.Config;
using Infrastructure.Base;

namespace ComponentsWPF.ViewModels
{
    public class MainPresenterViewModel : ViewModelBase
    {
        public MainPresenterViewModel() { }
    }
}
