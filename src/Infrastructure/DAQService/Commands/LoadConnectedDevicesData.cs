/*
 * Fills a list supplied by the caller with the active repository devices whose serial matches an
 * entry in the view model's production list, then publishes a status text with the number found.
 * CanExecute needs a non-null list and at least one production entry.
 */
using System.Collections.Generic;
using System.Linq.Expressions;

using Infrastructure.DaqService.Events;
using Infrastructure.DaqService.Interfaces;
using Infrastructure.DaqService.Interfaces.Repositories;
using Infrastructure.DaqService.Interfaces.ViewModels;
using Infrastructure.DaqService.Models;

using Microsoft.Practices.Prism.Events;
using Infrastructure.Resources;

namespace Infrastructure.DaqService.Commands
{
    public class LoadConnectedDevicesData : CommandBase<IList<Device>>
    {
        private readonly IServiceInfoViewModel vm;
        
        private readonly IDeviceRepository repo;
        
        private readonly IEventAggregator aggregator;

        public LoadConnectedDevicesData(IServiceInfoViewModel vm,
            IDeviceRepository repo, IEventAggregator aggregator)
        {
            this.vm = vm;
            this.repo = repo;
            this.aggregator = aggregator;
        }

        public override void Execute(IList<Device> parameter)
        {
            // The caller's list is emptied first, so its old contents are lost even when nothing
            // matches; Execute does not call CanExecute, so a null list throws here.
            parameter.Clear();
            
            foreach (DeviceInfo info in vm.ProductionList)
            {
                // local copy of the serial for the closure of the query expression
                DeviceInfo localInfo = info;
                string serial = localInfo.Serial;

                // Production entries with no active device of that serial are skipped, so the
                // count can be lower than the size of the production list.
                Device existing = repo.FindBy(d => d.Serial == serial && d.IsActive);

                if (existing != null)
                {
                    parameter.Add(existing);
                }
            }

            aggregator.GetEvent<StatusChangedEvent>()
                .Publish(string.Format(Strings.DAQServiceConnectedDevicesLoaded, parameter.Count));
        }

        public override bool CanExecute(IList<Device> parameter)
        {
            return parameter != null && vm.ProductionList.Count > 0;
        }
    }
}
