/*
 * Applies a user's edit to a stored device. CanExecute admits a RwDevicesDto only when its
 * WriteDto is valid, differs from ReadDto in at least one compared field, and ReadDto's serial
 * still matches an active device. Execute asks for confirmation, then finds that device by the
 * original serial and copies every edited field onto it. It records a DeviceEdited event when a
 * user is logged in, saves the device, and publishes a pull-by-serial event and a status message,
 * both carrying the new serial. Execute does not check the lookup result itself; that non-null
 * check is made in CanExecute.
 */
using Microsoft.Practices.Prism.Events;
using Unity;
using Infrastructure.DaqService.Dtos;
using Infrastructure.DaqService.Events;
using Infrastructure.DaqService.Interfaces.Repositories;
using Infrastructure.DaqService.Interfaces.Services;
using Infrastructure.DaqService.Models;
using Infrastructure.Resources;

namespace Infrastructure.DaqService.Commands
{
    public class ModifyDeviceData
        : CommandBase<RwDevicesDto>
    {
        #region Fields
        private readonly IDeviceRepository deviceRepo;
        private readonly ILoginService service;
        private readonly IEventsRepository eventsRepo;
        private readonly IDialogService dialogService;
        private readonly IEventAggregator aggregator;

        #endregion Fields

        #region Construction

        public ModifyDeviceData(IDeviceRepository deviceRepo, IEventsRepository eventsRepo, ILoginService service, IDialogService dialogService, IEventAggregator aggregator)
        {
            this.aggregator = aggregator;
            this.dialogService = dialogService;
            this.service = service;
            this.eventsRepo = eventsRepo;
            this.deviceRepo = deviceRepo;
        }

        #endregion Construction

        #region Overrides
        public override void Execute(RwDevicesDto parameter)
        {
            if (dialogService.PromptForConfirmation(Strings.DAQServiceDeviceModifyPromptMsg))
            {
                // The lookup uses ReadDto's serial because the stored device still carries its
                // original serial, while WriteDto.Serial differs whenever the serial itself was
                // edited.
                var serial = parameter.ReadDto.Serial;
                var device = deviceRepo.FindBy(d => d.Serial == serial && d.IsActive);
                device.Date = parameter.WriteDto.Date;
                device.Description = parameter.WriteDto.Description;
                device.Locked = parameter.WriteDto.Locked;
                device.Name = parameter.WriteDto.Name;
                device.Options = parameter.WriteDto.Options;
                device.RamSize = parameter.WriteDto.RamSize;
                device.Pattern = parameter.WriteDto.Pattern;
                device.Serial = parameter.WriteDto.Serial;
                device.Vendor = parameter.WriteDto.Vendor;
                device.Version = parameter.WriteDto.Version;
                device.CustomerName = parameter.WriteDto.CustomerName;
                device.CustomerAddress = parameter.WriteDto.CustomerAddress;
                device.CustomerCity = parameter.WriteDto.CustomerCity;
                device.CustomerCountry = parameter.WriteDto.CustomerCountry;

                var action = DeviceEventAction.DeviceEdited;
                // The audit event is added only when a user is logged in, but the device is saved
                // either way.
                if (service.User != null)
                {
                    eventsRepo.Add(new DeviceEvent(device, service.User, action));
                }

                deviceRepo.Update(device);

                // Both published events use WriteDto.Serial, which is the device's serial after
                // this edit.
                aggregator.GetEvent<CompositePresentationEvent<PullDeviceBySerialEventArgs>>().Publish(new PullDeviceBySerialEventArgs(parameter.WriteDto.Serial));
                aggregator.GetEvent<StatusChangedEvent>().Publish(string.Format(Strings.DAQServiceDeviceModifiedStatus, parameter.WriteDto.Serial));
            }
        }

        public override bool CanExecute(RwDevicesDto parameter)
        {
            // Null parts, or a WriteDto whose IsValid fails, disable the command before any
            // comparison or repository access.
            if (parameter == null || parameter.WriteDto == null || !parameter.WriteDto.IsValid() || parameter.ReadDto == null)
                return false;

            var originalDto = parameter.ReadDto;
            var editedDto = parameter.WriteDto;
            // These are the same fourteen fields Execute copies. If all of them match, for example
            // when a device is reopened and nothing is changed, the command stays disabled.
            // Changing only Description makes this false.
            var unchanged =
                originalDto.Name == editedDto.Name &&
                originalDto.Date == editedDto.Date &&
                originalDto.Locked == editedDto.Locked &&
                originalDto.Options == editedDto.Options &&
                originalDto.RamSize == editedDto.RamSize &&
                originalDto.Pattern == editedDto.Pattern &&
                originalDto.Serial == editedDto.Serial &&
                originalDto.Vendor == editedDto.Vendor &&
                originalDto.Version == editedDto.Version &&
                originalDto.Description == editedDto.Description &&
                originalDto.CustomerName == editedDto.CustomerName &&
                originalDto.CustomerAddress == editedDto.CustomerAddress &&
                originalDto.CustomerCity == editedDto.CustomerCity &&
                originalDto.CustomerCountry == editedDto.CustomerCountry;

            if (unchanged)
                return false;

            var serial = parameter.ReadDto.Serial;
            // The command is enabled only when the same active-device query that Execute runs
            // finds a match for the original serial.
            return serial != null && deviceRepo.FindBy(d => d.Serial == serial && d.IsActive) != null;
        }
        #endregion Overrides
    }
}
