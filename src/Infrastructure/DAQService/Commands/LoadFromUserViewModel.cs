/*
 * Copies the current device info from the service view model into both the read and write DTOs of
 * a pair. It then looks up the active stored device with the same serial to fill in its
 * description. Refresh, pull and status events are published through the Prism event aggregator.
 * CanExecute requires both the parameter and the current device info.
 */
using System.Globalization;
using System.Linq.Expressions;
using Infrastructure.DaqService.Dtos;
using Infrastructure.DaqService.Events;
using Infrastructure.DaqService.Interfaces.Repositories;
using Infrastructure.DaqService.Interfaces.ViewModels;
using Infrastructure.DaqService.Models;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;

namespace Infrastructure.DaqService.Commands
{
    public class LoadFromUserViewModel : CommandBase<RwDevicesDto>
    {
        private readonly IServiceInfoViewModel vm;
        private readonly IDeviceRepository repo;
        private readonly IEventAggregator aggregator;

        public LoadFromUserViewModel(IServiceInfoViewModel vm, IDeviceRepository repo, IEventAggregator aggregator)
        {
            this.aggregator = aggregator;
            this.vm = vm;
            this.repo = repo;
        }
        

        public override void Execute(RwDevicesDto parameter)
        {
            var Read = parameter.ReadDto;
            var Write = parameter.WriteDto;
            // Chained assignment gives both DTOs the same value, so read and write start
            // identical.
            Write.Name = Read.Name = vm.CurrentDeviceInfo.Name;
            // Invariant parsing turns "1.5" into 1.5 under any locale; non-numeric text throws and
            // ends the load before any event is published.
            Write.Version = Read.Version = double.Parse(vm.CurrentDeviceInfo.Version, CultureInfo.InvariantCulture);
            Write.Serial = Read.Serial = vm.CurrentDeviceInfo.Serial;
            Write.Vendor = Read.Vendor = vm.CurrentDeviceInfo.Manufacturer;
            // Date is parsed with the invariant culture, like Version, so the same text gives the
            // same date under any locale.
            Write.Date = Read.Date = System.DateTime.Parse(vm.CurrentDeviceInfo.Date, CultureInfo.InvariantCulture);
            // Raw numbers are cast straight to the enums; values outside the defined members pass
            // through unchanged.
            Write.RamSize = Read.RamSize = (RamSize) vm.CurrentDeviceInfo.RamSize;
            Write.Options = Read.Options = (Options) vm.CurrentDeviceInfo.Mode;
            // Copied to a local so the query lambda captures a fixed value.
            var serial = Read.Serial;
            // Device view models are refreshed with a null payload before the repository lookup.
            aggregator.GetEvent<RefreshViewModelEvent<IDeviceViewModel>>().Publish(null);

            // Only an active device with a matching serial counts; no match leaves Description
            // unchanged and skips the pull event.
            var device = repo.FindBy(d => d.Serial == serial && d.IsActive);

            if (device != null)
            {
                Write.Description = device.Description;
                aggregator.GetEvent<CompositePresentationEvent<PullDeviceBySerialEventArgs>>().Publish(new PullDeviceBySerialEventArgs(Read.Serial));
            }
            // A non-null indexer result for Name, Vendor or Serial selects the incomplete status;
            // otherwise the status names the serial.
            if (Write["Name"] != null || Write["Vendor"] != null || Write["Serial"] != null)
            {
                aggregator.GetEvent<StatusChangedEvent>().Publish(Strings.DAQServiceDeviceDataLoadedIncompleteStatus);
            }
            else
            {
                aggregator.GetEvent<StatusChangedEvent>().Publish(string.Format(Strings.DAQServiceDeviceDataLoadedStatus, Write.Serial));
            }
            
        }

        public override bool CanExecute(RwDevicesDto parameter)
        {
            return parameter != null && vm.CurrentDeviceInfo != null;
        }
    }
}
