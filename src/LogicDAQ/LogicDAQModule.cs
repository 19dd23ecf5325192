/*
 * Plugs the logic device into a Prism module host. The constructor reads the module name and
 * versions from the assembly that contains Coordinator, and Initialize registers them with the
 * DeviceModuleRegistry. The module locates firmware HEX files named "Name.version.hex", checking
 * ..\hardware\ first and then hardware\. It also acts as the factory for this device's hardware
 * object and coordinator. The assembly attribute lets the DAQ.Tests assembly reach internal types.
 */
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DAQ.Tests")]

namespace LogicDAQ
{

  using Microsoft.Practices.Prism.Modularity;
  using CommonServiceLocator;
  using Infrastructure;
  using System.IO;
  using System;
  using System.Collections.Generic;
  using System.Reflection;
  using Infrastructure.Interfaces;
  using Infrastructure.Base;

  public class LogicDAQModule : IModule, IDeviceModule
  {

    readonly string DeviceModuleVersion;
    readonly string DeviceModuleVersionLong;
    readonly string DeviceModuleName;

    public LogicDAQModule()
    {
      AssemblyName assemblyInfo = Helpers.RetrieveComponentAssemblyName(typeof(Coordinator));
      DeviceModuleName = assemblyInfo.Name;
      DeviceModuleVersion = Helpers.RetrieveAssemblyVersion(assemblyInfo);
      DeviceModuleVersionLong = Helpers.RetrieveAssemblyVersionLong(assemblyInfo);
    }

    public void Initialize()
    {
      ServiceLocator.Current.GetInstance<DeviceModuleRegistry>().Register(new DeviceModuleInfo(DeviceModuleName, DeviceModuleVersion, typeof(Views.LogicDAQView), this));
    }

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
    /// Returns null for a blank version or when neither relative path exists. Both paths resolve
    /// against the process's current directory.
    /// </summary>
    public string DeviceHEXFile(string deviceversion)
    {
      string hFile = null;
      if (!String.IsNullOrWhiteSpace(deviceversion))
      {
        hFile = String.Format("..\\hardware\\{0}.{1}.hex", DeviceModuleName, deviceversion);
        if (!File.Exists(hFile))
        {
          hFile = String.Format("hardware\\{0}.{1}.hex", DeviceModuleName, deviceversion);
          if (!File.Exists(hFile))
          {
            hFile = null;
          }
        }
      }
      return hFile;
    }

    /// <summary>
    /// Lists major.minor versions parsed from file names. For "LogicDAQ.2.11.hex", the first dot is
    /// at 8 and the last at 13, so the middle is "2.11". Numbers are reformatted after parsing, so
    /// "02.5" becomes "2.5". A difference of at least 4 between the dots admits the shortest form,
    /// "1.2". If neither directory exists, the list is empty.
    /// </summary>
    public List<string> GetUsedVersions()
    {
      char[] vsep = { '.' };
      List<string> strVersions = new List<string>();
      string hexPath = "..\\hardware\\";
      DirectoryInfo di = new DirectoryInfo(hexPath);
      if (!di.Exists)
      {
        hexPath = "hardware\\";
        di = new DirectoryInfo("hardware\\");
        if (!di.Exists)
        {
          return strVersions;
        }
      }
      FileInfo[] hexFiles = di.GetFiles(DeviceModuleName + ".*.*.hex");
      foreach (FileInfo fi in hexFiles)
      {
        int ex = fi.Name.LastIndexOf(".");
        int rx = fi.Name.IndexOf(".");
        if ((ex > 0) && (rx > 0) && (ex - rx >= 4))
        {
          string vsc = fi.Name.Substring(rx + 1, ex - rx - 1);
          String[] vs = vsc.Split(vsep);
          int vMaj, vMin;
          if ((vs.Length == 2) && (int.TryParse(vs[0], out vMaj)) && (int.TryParse(vs[1], out vMin)))
          {
            strVersions.Add(String.Format("{0}.{1}", vMaj, vMin));
          }
        }
      }

      return strVersions;
    }

    public IHardware GetHardware(DeviceInfo dinf)
    {
      return new Hardware.Hardware(dinf);
    }

    public ViewModelCoordinatorBase GetDeviceCoordinator(DeviceInfo dinf, int pgcnt)
    {
      return new Coordinator(dinf, pgcnt);
    }

  }
}
