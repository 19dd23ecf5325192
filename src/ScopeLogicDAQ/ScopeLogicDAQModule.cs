/*
 * Entry point that registers this device module with the shared registry when initialised. It also
 * serves the module's name and version, finds firmware hex files, and creates its hardware object
 * and Coordinator. Name and version strings are read once in the constructor from the assembly
 * that contains Coordinator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

using Microsoft.Practices.Prism.Modularity;
using CommonServiceLocator;

using ScopeLogicDAQ.Hardware;
using ScopeLogicDAQ.Views;
using ScopeLogicDAQ.ViewModels;

using Infrastructure;
using Infrastructure.Interfaces;
using Infrastructure.Calculations;
using Infrastructure.Base;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DAQ.Tests")]

namespace ScopeLogicDAQ {
	public class ScopeLogicDAQModule : IModule, IDeviceModule {
		#region "Private Fields"
		private readonly string DeviceModuleVersion;
		private readonly string DeviceModuleVersionLong;
		private readonly string DeviceModuleName;
		#endregion

		#region "IModule realization - Too much Prism"
		/// <summary>
		/// Basic constructor.
		/// </summary>
		public ScopeLogicDAQModule() {
			//- Read the version information from this component's assembly
			AssemblyName me = Helpers.RetrieveComponentAssemblyName(typeof(Coordinator));
			DeviceModuleName = me.Name;
			DeviceModuleVersion = Helpers.RetrieveAssemblyVersion(me);
			DeviceModuleVersionLong = Helpers.RetrieveAssemblyVersionLong(me);
		}

		/// <summary>
		/// Registers this device module with the device module registry.
		/// </summary>
		public void Initialize() {
			ServiceLocator.Current.GetInstance<DeviceModuleRegistry>().Register(
				new DeviceModuleInfo(
					DeviceModuleName,
					DeviceModuleVersion,
					typeof(ScopeLogicDAQView),
					this)
				);
		}
		#endregion

		#region "IDeviceModule realization - Which provide master arrangement for DAQ devices"
		public string GetModuleName() {
			return DeviceModuleName;
		}
		public string GetModuleVersion() {
			return DeviceModuleVersion;
		}
		public string GetModuleVersionLong() {
			return DeviceModuleVersionLong;
		}
		/// <summary>
		/// Looks for "&lt;module&gt;.&lt;version&gt;.hex" under ..\hardware\ and then hardware\,
		/// relative to the working directory. Returns null for a blank version or when neither file
		/// exists.
		/// </summary>
		public string DeviceHEXFile(string deviceversion) {
			String fn = null;
			if (!String.IsNullOrWhiteSpace(deviceversion)) {
				fn = String.Format(@"..\hardware\{0}.{1}.hex", DeviceModuleName, deviceversion);
				if (!File.Exists(fn)) {
					fn = String.Format(@"hardware\{0}.{1}.hex", DeviceModuleName, deviceversion);
					if (!File.Exists(fn))
						fn = null;
				}
			}
			return fn;
		}
		/// <summary>
		/// Collects firmware versions from the first hardware folder found. For "Mod.1.05.hex", the
		/// text between the first and last dot is "1.05", which parses to "1.5". Names need at
		/// least three characters between those dots and exactly two integer parts; others are
		/// skipped.
		/// </summary>
		public List<string> GetUsedVersions() {
			char[] spl = { '.' };
			List<String> res = new List<string>();
			string drname = @"..\hardware\";
			DirectoryInfo di = new DirectoryInfo(drname);
			if (!di.Exists) {
				drname=@"hardware\";
				di = new DirectoryInfo(@"hardware\");
				if (!di.Exists)
					return res;
			}
			var fis = di.GetFiles(DeviceModuleName + ".*.*.hex");
			foreach (FileInfo fi in fis) {
				int ei = fi.Name.LastIndexOf(".");
				int si = fi.Name.IndexOf(".");
				if (ei > 0 && si > 0 && ei - si >= 4) {
					string ver = fi.Name.Substring(si + 1, ei - si - 1);
					String[] parts = ver.Split(spl);
					Int32 major, minor;
					if (parts.Length == 2 && Int32.TryParse(parts[0], out major) && Int32.TryParse(parts[1], out minor)) {
						res.Add(String.Format("{0}.{1}", major, minor));
					}
				}
			}
			return res;
		}
		public IHardware GetHardware(DeviceInfo dinf) {
			return new Hardware.Hardware(dinf);
		}
		/// <summary>
		/// Creates the coordinator without a file name.
		/// </summary>
		public ViewModelCoordinatorBase GetDeviceCoordinator(DeviceInfo dinf, int pgcnt) {
			return new Coordinator(dinf, pgcnt);
		}
		#endregion
	}
}
