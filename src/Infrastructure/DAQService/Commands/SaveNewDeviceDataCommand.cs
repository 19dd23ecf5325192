/*
 * Adds a device from a DTO after the user confirms, records a DeviceAdded event for the logged-in
 * user, then publishes a request to pull the device by serial and a status message. Execute reads
 * the DTO without null or duplicate checks, so it relies on CanExecute having returned true for
 * the same parameter.
 */
using System;
using Infrastructure.DaqService.Dtos;
using Infrastructure.DaqService.Events;
using Infrastructure.DaqService.Extensions;
using Infrastructure.DaqService.Interfaces.Repositories;
using Infrastructure.DaqService.Interfaces.Services;
using Infrastructure.DaqService.Models;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;

namespace Infrastructure.DaqService.Commands
{
   
    public class SaveNewDeviceDataCommand : CommandBase<DeviceDto> {

        private readonly IRepository<Device> deviceRepo;
        private readonly IEventAggregator aggregator;
        private readonly IEventsRepository eventsRepo;
        private readonly ILoginService service;
        private readonly IDialogService dialService;

        public SaveNewDeviceDataCommand(IDeviceRepository deviceRepo, IEventAggregator aggregator, 
            IEventsRepository eventsRepo, ILoginService service, IDialogService dialService)
        {
            this.dialService = dialService;
            this.service = service;
            this.eventsRepo = eventsRepo;
            this.aggregator = aggregator;
            this.deviceRepo = deviceRepo;
        }

        public override void Execute(DeviceDto parameter)
        {
            // Declining the prompt returns before anything is saved or published.
            if (!dialService.PromptForConfirmation(Strings.DAQServiceDeviceAddPromptMsg)) 
                return;
            var dto = parameter;
            var action = DeviceEventAction.DeviceAdded; 
            // A null Description is stored as an empty string; Pattern is copied through the
            // object initializer.
            var device = new Device(dto.Name, dto.Version, dto.Vendor, dto.Serial, 
                dto.Date, dto.RamSize, dto.Options, dto.Description ?? "", 
                dto.CustomerName, dto.CustomerAddress, dto.CustomerCity, dto.CustomerCountry)
            { Pattern = dto.Pattern };

            deviceRepo.Add(device);

            if (service.User != null)
            {
                // The device is read back as the active record with this serial so the event
                // refers to the stored instance; without a logged-in user the device is still
                // saved but no event is written.
                var serial = device.Serial;
                var d = deviceRepo.FindBy(x => x.Serial == serial && x.IsActive);
                eventsRepo.Add(new DeviceEvent(d, service.User, action));
            }

            // Both events are published whether or not a user is logged in.
            aggregator.GetEvent<CompositePresentationEvent<PullDeviceBySerialEventArgs>>().Publish(
                new PullDeviceBySerialEventArgs(parameter.Serial));
            
            aggregator.GetEvent<StatusChangedEvent>().Publish(
                string.Format(Strings.DAQServiceDeviceAddedStatus, dto.Serial));
        }

        public override bool CanExecute(DeviceDto parameter)
        {
            var isParameterValid = parameter != null && parameter.Serial.NotNullOrWhitespace() && parameter.IsValid();
            if (!isParameterValid) 
                return false;
            var serial = parameter.Serial;
            // Only active devices count as duplicates, so a serial held only by inactive records
            // can be added again.
            var existingDevice = deviceRepo.FindBy(d => d.Serial == serial && d.IsActive);
            return existingDevice == null;
        }

    }
}
