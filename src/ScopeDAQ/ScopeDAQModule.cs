using Infrastructure;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Modularity;
using CommonServiceLocator;
using ScopeDAQ.Hardware;
using ScopeDAQ.Views;
using Infrastructure.Base;
using System.Collections.Generic;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DAQ.Tests")]

namespace ScopeDAQ
{
    /// <summary>
    /// The prism main entrance class for the USB-Oscilloscope ScopeDAQ with digital ports
    /// Will be looked up by class name in the app.config file.
    /// </summary>
    public class ScopeDAQModule : IModule, IDeviceModule
    {
        /// <summary>
        /// Name and versions are read once from the assembly holding Coordinator.
        /// </summary>
        private readonly string DeviceModuleVersion;
        private readonly string DeviceModuleVersionLong;
        private readonly string DeviceModuleName;

        public ScopeDAQModule()
        {
            AssemblyName asm_name = Helpers.RetrieveComponentAssemblyName(typeof(Coordinator));
            DeviceModuleName = asm_name.Name;
            DeviceModuleVersion = Helpers.RetrieveAssemblyVersion(asm_name);
            DeviceModuleVersionLong = Helpers.RetrieveAssemblyVersionLong(asm_name);
        }

        #region IModule Member

        /// <summary>
        /// Registers this module with the device module registry under its name, version and main
        /// view type.
        /// </summary>
        public void Initialize()
        {
            // Register the viewregistry with the device module registry
            ServiceLocator.Current.GetInstance<DeviceModuleRegistry>().Register
                (new DeviceModuleInfo(DeviceModuleName, DeviceModuleVersion, typeof(ScopeDAQView), this));
        }

        #endregion

        #region IDeviceModule Member

        public string GetModuleName()
        {
            return DeviceModuleName;
        }

        public string GetModuleVersion()
        {
            return DeviceModuleVersion;
        }

        public string GetModuleVersionLong()
        {
            return DeviceModuleVersionLong;
        }

        /// <summary>
        /// Returns the full pathname to the hex file, that corresponds to given deviceversion.
        /// </summary>
        /// <param name="deviceversion">Version string, like 1.0 at ScopeDAQ 1.0.</param>
        /// <returns>Full path to the hexfile, or null if not existfing.</returns>
        public string DeviceHEXFile(string deviceversion)
        {
            // Null for a null, empty or whitespace version, or when no file is found.
            string hname = null;

            if (!string.IsNullOrWhiteSpace(deviceversion))
            {
                // The parent "..\hardware" is tried before the local "hardware"; both are relative
                // to the current directory, so the same version may resolve to either.
                hname = string.Format(@"..\hardware\{0}.{1}.hex", DeviceModuleName, deviceversion);

                if (!File.Exists(hname))
                {
                    hname = string.Format(@"hardware\{0}.{1}.hex", DeviceModuleName, deviceversion);

                    if (!File.Exists(hname))
                    {
                        hname = null; // not existing, so indicate with null
                    }
                }
            }

            return hname;
        }

        /// <summary>
        /// Returns all versions that are needed/supported by this 
        /// module for the communcations with the subdevice.
        /// The app-hardware directory is searched for hex files. 
        /// The version numbers of those will be collected and returned.
        /// </summary>
        public List<string> GetUsedVersions()
        {
            char[] sep = new char[] { '.' };                      // Separation char for minor,revision

            List<string> vl = new List<string>();

            // Same directory order as DeviceHEXFile: parent first, local only when the parent is
            // absent.
            string hwdir = @"..\hardware\";
            DirectoryInfo di = new DirectoryInfo(hwdir);

            if (!di.Exists)
            {
                hwdir = @"hardware\";
                di = new DirectoryInfo(hwdir);
                if (!di.Exists)
                {
                    return vl; // there was no directory, no files at all
                }
            }

            // Name pattern is module name, two dot parts, then ".hex", e.g. "ScopeDAQ.1.0.hex".
            FileInfo[] fil = di.GetFiles(DeviceModuleName + @".*.*.hex");

            foreach (FileInfo i in fil)
            {
                int idota = i.Name.LastIndexOf(".");      // index of dot in front of "hex"
                int idotb = i.Name.IndexOf(".");            // index of dot in "ScopeDAQ.1.0.hex"
                // The distance of at least 4 between the first and last dots ensures room for
                // "x.y" between them.
                if ((idota > 0) && (idotb > 0) && ((idota - idotb) >= 4))
                {
                    // This relies on the module name having no dot; a dotted name would shift the
                    // first dot.
                    string vstr = i.Name.Substring(idotb + 1, idota - idotb - 1);        // gets "1.0" from "ScopeDAQ.1.0.hex"

                    string[] mnr = vstr.Split(sep);                                           // gets "1" and "0" from "1.0"

                    int mi, mr;

                    // Only two numeric parts are kept; "1.0.2" or "1.b" are skipped.
                    if ((mnr.Length == 2) && Int32.TryParse(mnr[0], out mi) && Int32.TryParse(mnr[1], out mr))
                    {
                        // Reformatting drops leading zeros, so "01.00" is listed as "1.0", which
                        // may not match the file name DeviceHEXFile builds.
                        vl.Add(string.Format("{0}.{1}", mi, mr));                            // "1.0",1",2",...
                    }
                }
            }

            return vl;
        }

        /// <summary>
        /// Returns the hardware for this module - 
        /// this is the actual interface to the device, 
        /// </summary>
        public IHardware GetHardware(DeviceInfo dinf)
        {
            // A new hardware object is created on every call.
            return new Hardware.Hardware(dinf);
        }

        /// <summary>
        /// Returns the viewmodel coordinator instance 
        /// </summary>
        public ViewModelCoordinatorBase GetDeviceCoordinator(DeviceInfo dinf, int pgcnt)
        {
            // Coordinators made here always take the constructor without a file name.
            return new Coordinator(dinf, pgcnt);
        }

        #endregion
    }
}
