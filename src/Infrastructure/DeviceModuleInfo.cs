/*
 * Plain holder grouping a device module with its name, version string and associated view type.
 * All four are set by the constructor and can be reassigned afterwards.
 */
using System;
using Infrastructure.Interfaces;

namespace Infrastructure
{
    public class DeviceModuleInfo
    {
        public DeviceModuleInfo(string nm, string v, Type vt, IDeviceModule dm)
        {
            this.Name = nm;
            this.Vers = v;
            this.ViewType = vt;
            this.DeviceModule = dm;
        }

        public string Name { get; set; }

        public string Vers { get; set; }

        public Type ViewType { get; set; }

        public IDeviceModule DeviceModule { get; set; }
    }
}
