/*
 * Declares an empty view model for the capture view: it only passes its integer argument to the
 * ViewModelBase constructor and adds no state or behaviour of its own.
 */
using Microsoft.Win32;
using Microsoft.Practices.Prism;
using CommonServiceLocator;

using Components;
using Infrastructure;
using Infrastructure.Commands;
using Infrastructure.Resources;
using Infrastructure.Calculations;
using Infrastructure.Base;
using Infrastructure.Events;

using Microsoft.Practices.Prism.Commands;

namespace ComponentsWPF.Device.ViewModels
{
    public class CaptureViewModel: ViewModelBase
    {
        public CaptureViewModel(int tg) :
                                        base(tg)
        {

        }
    }
}
