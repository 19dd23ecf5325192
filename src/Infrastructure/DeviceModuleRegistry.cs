/*
 * Holds device module descriptions keyed by name, lets callers add, test and fetch them, and
 * enumerates the stored values.
 */
using System.Collections;
using System.Collections.Generic;

namespace Infrastructure
{
    public class DeviceModuleRegistry : IEnumerable<DeviceModuleInfo>
    {
        private const int InitialRegistryCapacity = 20;

        private Dictionary<string, DeviceModuleInfo> registry;

        public DeviceModuleRegistry()
        {
            registry = new Dictionary<string, DeviceModuleInfo>(InitialRegistryCapacity);
        }

        /// <summary>
        /// The first module registered under a name is kept; a later one with the same name is
        /// ignored without error.
        /// </summary>
        public void Register(DeviceModuleInfo dmi)
        {
            var key = dmi.Name;

            if (!registry.ContainsKey(key))
            {
                registry.Add(key, dmi);
            }
        }

        public bool Contains(DeviceModuleInfo dmi)
        {
            return registry.ContainsKey(dmi.Name);
        }

        /// <summary>
        /// An unknown name yields null instead of a KeyNotFoundException.
        /// </summary>
        public DeviceModuleInfo this[string k]
        {
            get
            {
                if (!registry.ContainsKey(k))
                {
                    return null;
                }
                return registry[k];
            }
        }

        /// <summary>
        /// Values come in dictionary order, so callers should not rely on it matching the order of
        /// registration.
        /// </summary>
        public IEnumerator<DeviceModuleInfo> GetEnumerator()
        {
            return registry.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return registry.Values.GetEnumerator();
        }
    }
}
