// Stand-in for the DAQ administration server behind IWcfService, a WCF service that can't be had
// here. It keeps devices, users and events in memory. Entities and expression nodes cross its
// boundary through the data contract serializer with the contract's known types, as they would over
// the wire, and entities get their Id when added. Sign-in: GetToken hands a token only for
// a seed that GetSeed issued and that was not used yet; every entity operation needs such a token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using Infrastructure.DaqService.Interfaces;
using Infrastructure.DaqService.Interfaces.Models;
using Infrastructure.DaqService.Models;
using Serialize.Linq.Nodes;

namespace DaqService
{
    public class InMemoryDaqService : IWcfService
    {
        private static readonly Type[] knownTypes = typeof(IWcfService)
            .GetCustomAttributes(typeof(ServiceKnownTypeAttribute), true)
            .Cast<ServiceKnownTypeAttribute>().Select(a => a.Type).ToArray();

        private readonly HashSet<string> seeds = new HashSet<string>();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly List<Device> devices = new List<Device>();
        private readonly List<User> users = new List<User>();
        private readonly List<Event> events = new List<Event>();
        private long lastSerial;

        #region session

        public string GetSeed()
        {
            var seed = Guid.NewGuid().ToString("N");
            seeds.Add(seed);
            return seed;
        }

        /// <summary>
        /// A token for a seed this service issued (each seed serves once); null for any other seed.
        /// </summary>
        public string GetToken(string seed, string hash)
        {
            if (seed == null || !seeds.Remove(seed))
            {
                return null;
            }
            var token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return token;
        }

        public long GetNewSerial()
        {
            return ++lastSerial;
        }

        #endregion

        #region Device

        public Device[] DeviceAll(string token) { return All(token, devices); }

        public Device DeviceFindBy(string token, ExpressionNode expression) { return FilterBy(token, devices, expression).FirstOrDefault(); }

        public Device[] DeviceFilterBy(string token, ExpressionNode expression) { return FilterBy(token, devices, expression); }

        public Device DeviceGetById(string token, int id) { return GetById(token, devices, id); }

        public void DeviceAdd(string token, Device entity) { Add(token, devices, entity); }

        public void DeviceUpdate(string token, Device entity) { Update(token, devices, entity); }

        public int DeviceCount(string token)
        {
            CheckToken(token);
            return devices.Count;
        }

        #endregion

        #region User

        public User[] UserAll(string token) { return All(token, users); }

        public User UserFindBy(string token, ExpressionNode expression) { return FilterBy(token, users, expression).FirstOrDefault(); }

        public User[] UserFilterBy(string token, ExpressionNode expression) { return FilterBy(token, users, expression); }

        public User UserGetById(string token, int id) { return GetById(token, users, id); }

        public void UserAdd(string token, User entity) { Add(token, users, entity); }

        public void UserUpdate(string token, User entity) { Update(token, users, entity); }

        #endregion

        #region Event

        public Event[] EventAll(string token) { return All(token, events); }

        public Event EventFindBy(string token, ExpressionNode expression) { return FilterBy(token, events, expression).FirstOrDefault(); }

        public Event[] EventFilterBy(string token, ExpressionNode expression) { return FilterBy(token, events, expression); }

        public Event EventGetById(string token, int id) { return GetById(token, events, id); }

        public void EventAdd(string token, Event entity) { Add(token, events, entity); }

        public void EventUpdate(string token, Event entity) { Update(token, events, entity); }

        public Event[] EventGetEventsForDevice(string token, int id)
        {
            CheckToken(token);
            return events.OfType<DeviceEvent>().Where(e => e.Device != null && e.Device.Id == id).Select(Copy<Event>).ToArray();
        }

        public uint EventCount(string token, ExpressionNode exp)
        {
            return (uint)FilterBy(token, events, exp).Length;
        }

        public Event[] EventFilterByPaginate(string token, uint startIndex, uint numOfRecords, ExpressionNode exp)
        {
            return FilterBy(token, events, exp).Skip((int)startIndex).Take((int)numOfRecords).ToArray();
        }

        #endregion

        private void CheckToken(string token)
        {
            if (token == null || !tokens.Contains(token))
            {
                throw new UnauthorizedAccessException("Unknown session token.");
            }
        }

        private T[] All<T>(string token, List<T> store) where T : class
        {
            CheckToken(token);
            return store.Select(Copy).ToArray();
        }

        private T[] FilterBy<T>(string token, List<T> store, ExpressionNode expression) where T : class
        {
            CheckToken(token);
            var predicate = Copy(expression).ToBooleanExpression<T>().Compile();
            return store.Where(predicate).Select(Copy).ToArray();
        }

        private T GetById<T>(string token, List<T> store, int id) where T : class
        {
            CheckToken(token);
            return store.Where(e => IdOf(e) == id).Select(Copy).FirstOrDefault();
        }

        private void Add<T>(string token, List<T> store, T entity) where T : class
        {
            CheckToken(token);
            var stored = Copy(entity);
            // The key is assigned as a persistence layer would: through the protected setter.
            stored.GetType().GetProperty("Id").SetValue(stored, store.Select(IdOf).DefaultIfEmpty(0).Max() + 1);
            store.Add(stored);
        }

        private void Update<T>(string token, List<T> store, T entity) where T : class
        {
            CheckToken(token);
            var index = store.FindIndex(e => IdOf(e) == IdOf(entity));
            if (index >= 0)
            {
                store[index] = Copy(entity);
            }
        }

        private static int IdOf<T>(T entity)
        {
            return ((IEntityKey<int>)entity).Id;
        }

        /// <summary>
        /// Sends a value through the data contract serializer, as the wire does.
        /// </summary>
        private static T Copy<T>(T value) where T : class
        {
            var serializer = new DataContractSerializer(typeof(T), knownTypes);
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }
    }
}
