/*
 * Tests the DAQ service client against an in-memory service: user and device repositories called
 * with a sign-in token, the access-check interception behaviour fed a hand-built invocation and a
 * terminal delegate, and the save and modify device commands. The command tests build a Desk that
 * wires the repositories, the Prism event aggregator, a logged user and a canned prompt answer
 * together and records what the commands publish. Each test makes its own service or Desk, so no
 * stored users, devices or events carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DaqService;
using Infrastructure.DaqService;
using Infrastructure.DaqService.Behaviors;
using Infrastructure.DaqService.Commands;
using Infrastructure.DaqService.Dtos;
using Infrastructure.DaqService.Events;
using Infrastructure.DaqService.Interfaces.Services;
using Infrastructure.DaqService.Interfaces.ViewModels;
using Infrastructure.DaqService.Models;
using Infrastructure.DaqService.ProxyRepositories;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity.InterceptionExtension;
using Xunit;

namespace DAQ.Tests
{
    /// <summary>
    /// The DAQ service client: repositories over the in-memory service stand-in, the access check
    /// behaviour and the device commands.
    /// </summary>
    public class DaqServiceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the invariant culture is set before every
        /// test; the status and validation texts compared below depend on it.
        /// </summary>
        public DaqServiceTests()
        {
            Strings.Culture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void UserRepositoryAddsFindsFiltersAndUpdatesThroughTheService()
        {
            var service = new InMemoryDaqService();
            // A repository needs both Service and Token before its first call; the token comes
            // from the same service instance.
            var users = new UserRepository { Service = service, Token = SignIn(service) };
            users.Add(new User { Login = "anna", AccessLevel = AccessLevel.Admin, IsActive = true });
            users.Add(new User { Login = "piotr", AccessLevel = AccessLevel.Read, IsActive = true });
            users.Add(new User { Login = "ewa", AccessLevel = AccessLevel.ReadWrite, IsActive = false });

            var login = "piotr";
            var piotr = users.FindBy(u => u.Login == login);
            // Piotr was the second user added, and the test expects him to get Id 2.
            Assert.Equal(2, piotr.Id);
            Assert.Equal(AccessLevel.Read, piotr.AccessLevel);
            Assert.Null(users.FindBy(u => u.Login == "nobody"));
            // Ewa is inactive, so only anna and piotr pass the filter; the expected order is the
            // order they were added.
            Assert.Equal(new[] { "anna", "piotr" },
                users.FilterBy(u => u.IsActive && u.AccessLevel >= AccessLevel.Read).Select(u => u.Login));

            piotr.AccessLevel = AccessLevel.ReadWrite;
            // Reading the user back by Id shows the change reached the service, and the count of 3
            // shows Update added no new record.
            users.Update(piotr);
            Assert.Equal(AccessLevel.ReadWrite, users.GetById(2).AccessLevel);
            Assert.Equal(3, users.All().Count());

            // What the service throws comes through unwrapped: a token it did not issue is refused.
            users.Token = "a token of my own";
            Assert.Throws<UnauthorizedAccessException>(() => users.All());
        }

        [Fact]
        public void AccessCheckLetsASufficientLevelThroughAndRefusesALowerOne()
        {
            // The policy flag is false here, so the check is enforced; test 179 shows that true
            // lets a call through without a user.
            var check = new AccessCheckBehavior(new AccessPolicy(false), Operator(AccessLevel.ReadWrite, true));

            // [AccessCheck(ReadWrite)] stands on the property, the call comes to its getter.
            Assert.Equal("called", check.Invoke(Call(typeof(IDeviceViewModel), "get_SaveNew"), Next).ReturnValue);
            // [AccessCheck(Admin)] on the method.
            Assert.Throws<UnauthorizedAccessException>(() => check.Invoke(Call(typeof(IUsersViewModel), "RefreshUsersList"), Next));
            // The Users getter is refused like the Admin method, so a ReadWrite operator cannot
            // read the user list either.
            Assert.Throws<UnauthorizedAccessException>(() => check.Invoke(Call(typeof(IUsersViewModel), "get_Users"), Next));
        }

        [Fact]
        public void AccessCheckRefusesNoUserAndAnInactiveOneUnlessForced()
        {
            var saveNew = Call(typeof(IDeviceViewModel), "get_SaveNew");
            // A LoggedUser whose User is null stands for nobody logged in.
            var nobody = new AccessCheckBehavior(new AccessPolicy(false), new LoggedUser());
            // An Admin level alone is not enough: the user is inactive, so the call is refused.
            var inactive = new AccessCheckBehavior(new AccessPolicy(false), Operator(AccessLevel.Admin, false));

            Assert.Throws<UnauthorizedAccessException>(() => nobody.Invoke(saveNew, Next));
            Assert.Throws<UnauthorizedAccessException>(() => inactive.Invoke(saveNew, Next));
            // A member without the attribute needs no user.
            Assert.Equal("called", nobody.Invoke(Call(typeof(IDeviceViewModel), "get_Events"), Next).ReturnValue);
            // With the policy flag true, the guarded getter runs even with no user logged in.
            Assert.Equal("called", new AccessCheckBehavior(new AccessPolicy(true), new LoggedUser()).Invoke(saveNew, Next).ReturnValue);
        }

        [Fact]
        public void SaveNewDeviceStoresTheDeviceLogsTheEventAndReportsTheStatus()
        {
            // With true, every confirmation prompt from the commands is answered yes.
            var desk = new Desk(true);
            var dto = NewDeviceDto("0042");
            var command = new SaveNewDeviceDataCommand(desk.Devices, desk.Aggregator, desk.Events, desk.Operator, desk.Dialog);

            // CanExecute passes here because the form is complete and no device holds serial 0042
            // yet.
            Assert.True(command.CanExecute(dto));
            command.Execute(dto);

            var stored = desk.Devices.FindBy(d => d.Serial == "0042" && d.IsActive);
            Assert.Equal("LogicDAQ", stored.Name);
            Assert.Equal(2.1, stored.Version);
            Assert.Equal(RamSize.Mw1, stored.RamSize);
            Assert.Equal(KeyPattern.Rental, stored.Pattern);
            // Exactly one event is logged for the new device, and its author is the operator set
            // in the Desk.
            var logged = (DeviceEvent)desk.Events.GetEventsForDevice(stored.Id).Single();
            Assert.Equal(DeviceEventAction.DeviceAdded, logged.Action);
            Assert.Equal("anna", logged.Author.Login);
            // Pulled holds the serials sent through the pull-device event, and Status holds the
            // status-bar texts; both got exactly one message.
            Assert.Equal(new[] { "0042" }, desk.Pulled);
            Assert.Equal(new[] { "Device 0042 added." }, desk.Status);
            // The serial is taken now.
            Assert.False(command.CanExecute(NewDeviceDto("0042")));
        }

        [Fact]
        public void SaveNewDeviceNeedsAValidFormAndTheUsersYes()
        {
            var declined = new Desk(false);
            var command = new SaveNewDeviceDataCommand(declined.Devices, declined.Aggregator, declined.Events, declined.Operator, declined.Dialog);
            var noCity = NewDeviceDto("0043");
            // A city of only whitespace counts as missing, and the dto's string indexer returns
            // the error text for that property.
            noCity.CustomerCity = " ";

            Assert.False(command.CanExecute(noCity));
            Assert.Equal("Customer city is missing.", noCity["CustomerCity"]);
            // The form is valid, but the prompt is declined, so nothing is stored and no status is
            // published.
            command.Execute(NewDeviceDto("0043"));
            Assert.Equal(0, declined.Devices.Count());
            Assert.Empty(declined.Status);
        }

        [Fact]
        public void ModifyDeviceUpdatesTheStoredDeviceOnlyWhenTheUserAgrees()
        {
            // The same edit runs once with the user agreeing and once declining.
            foreach (var agrees in new[] { true, false })
            {
                var desk = new Desk(agrees);
                // The device is added with its own yes answer, so it is stored in both passes
                // whatever the Desk answers.
                new SaveNewDeviceDataCommand(desk.Devices, desk.Aggregator, desk.Events, desk.Operator, new Answer(true))
                    .Execute(NewDeviceDto("0042"));
                // Clearing the messages from the add leaves only what the modify command
                // publishes.
                desk.Status.Clear();
                desk.Pulled.Clear();
                // ReadDto is the stored state and WriteDto the edited one; only the description
                // differs.
                var edit = new RwDevicesDto { ReadDto = NewDeviceDto("0042"), WriteDto = NewDeviceDto("0042") };
                edit.WriteDto.Description = "returned from rental";
                var command = new ModifyDeviceData(desk.Devices, desk.Events, desk.Operator, desk.Dialog, desk.Aggregator);

                Assert.True(command.CanExecute(edit));
                command.Execute(edit);

                var stored = desk.Devices.FindBy(d => d.Serial == "0042");
                // On a yes there are 2 events (added, then changed); on a no the added event stays
                // alone and the description stays empty.
                Assert.Equal(agrees ? "returned from rental" : "", stored.Description);
                Assert.Equal(agrees ? 2 : 1, desk.Events.GetEventsForDevice(stored.Id).Count());
                Assert.Equal(agrees ? new[] { "Device 0042 changed." } : new string[0], desk.Status);
                Assert.Equal(agrees ? new[] { "0042" } : new string[0], desk.Pulled);
            }
        }

        private static string SignIn(InMemoryDaqService service)
        {
            // The seed is fetched first and turned into a token; the in-memory service accepts the
            // fixed hash.
            return service.GetToken(service.GetSeed(), "hash");
        }

        private static DeviceDto NewDeviceDto(string serial)
        {
            return new DeviceDto
            {
                Name = "LogicDAQ", Version = 2.1, Vendor = "JALRELIX", Serial = serial, Date = new DateTime(2012, 5, 14),
                RamSize = RamSize.Mw1, Options = Options.STANDARD, Pattern = KeyPattern.Rental,
                CustomerName = "Lab", CustomerAddress = "Main St 1", CustomerCity = "Gdansk", CustomerCountry = "PL"
            };
        }

        private static LoggedUser Operator(AccessLevel level, bool active)
        {
            return new LoggedUser { User = new User { Login = "anna", AccessLevel = level, IsActive = active } };
        }

        private static MethodInvocation Call(Type type, string method)
        {
            // The member is looked up by name on the interface, so a property is reached through
            // its getter, as in get_SaveNew.
            return new MethodInvocation(type.GetMethod(method));
        }

        // The end of the interception pipeline: the intercepted member itself.
        private static readonly GetNextInterceptionBehaviorDelegate Next = () => (input, getNext) => input.CreateMethodReturn("called");

        /// <summary>
        /// The device screen's side: repositories signed in to one service, the aggregator, the
        /// logged user and the answer to the prompts, with what the commands published.
        /// </summary>
        private sealed class Desk
        {
            public Desk(bool answer)
            {
                var service = new InMemoryDaqService();
                var token = SignIn(service);
                Devices = new DeviceRepository { Service = service, Token = token };
                Events = new EventsRepository { Service = service, Token = token };
                Operator = DaqServiceTests.Operator(AccessLevel.ReadWrite, true);
                Dialog = new Answer(answer);
                Aggregator = new EventAggregator();
                // The true argument keeps a strong reference to each subscriber, so these lambdas
                // cannot be collected before the commands publish.
                Aggregator.GetEvent<StatusChangedEvent>().Subscribe(Status.Add, true);
                Aggregator.GetEvent<CompositePresentationEvent<PullDeviceBySerialEventArgs>>().Subscribe(e => Pulled.Add(e.Serial), true);
            }

            public DeviceRepository Devices { get; private set; }
            public EventsRepository Events { get; private set; }
            public LoggedUser Operator { get; private set; }
            public Answer Dialog { get; private set; }
            public EventAggregator Aggregator { get; private set; }
            public readonly List<string> Status = new List<string>();
            public readonly List<string> Pulled = new List<string>();
        }

        /// <summary>
        /// Logging in does nothing here; tests set User directly, and a null User means nobody is
        /// logged in.
        /// </summary>
        private sealed class LoggedUser : ILoginService
        {
            public void LogUser(string login, string pass)
            {
            }

            public User User { get; set; }
        }

        /// <summary>
        /// Answers every confirmation prompt with the same fixed value and ignores the message.
        /// </summary>
        private sealed class Answer : IDialogService
        {
            private readonly bool answer;

            public Answer(bool answer)
            {
                this.answer = answer;
            }

            public bool PromptForConfirmation(string message)
            {
                return answer;
            }
        }

        /// <summary>
        /// An invocation that carries only the reflected member, with no target; CreateMethodReturn
        /// wraps the value so a test can read it back as ReturnValue.
        /// </summary>
        private sealed class MethodInvocation : IMethodInvocation
        {
            public MethodInvocation(MethodBase method)
            {
                MethodBase = method;
            }

            public object Target { get { return null; } }

            public MethodBase MethodBase { get; private set; }

            public IMethodReturn CreateMethodReturn(object returnValue)
            {
                return new MethodReturn { ReturnValue = returnValue };
            }
        }

        private sealed class MethodReturn : IMethodReturn
        {
            public object ReturnValue { get; set; }
        }
    }
}
