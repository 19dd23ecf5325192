using System.Windows;

using Infrastructure;
using Nini.Config;
using CommonServiceLocator;

namespace DAQ
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// WPF app startup logic: constructor, onstartup, onexit!
	/// application entry: startup event, main,and such.
	/// </summary>
	public partial class App : Application
	{

       /// <summary>
		/// Called in case of WPF application startup
		/// </summary>
		/// <param name="e"></param>
		protected override void OnStartup(StartupEventArgs e)
		{
			//base assembly initialization
			base.OnStartup(e);

			Bootstrapper BS = new Bootstrapper();

			//Kick of the Prism bootstrapping to create and compose the container and shell
			BS.Run();
		}

		/// <summary>
		/// me called in case of WPF app exit, saves module data in ini file
		/// </summary>
		/// <param name="e"></param>
		protected override void OnExit(ExitEventArgs e)
		{
			//base assembly exit
			base.OnExit(e);

			// The registry is shut down before its last-used values are read and written.
			DeviceInfoRegistry registry = ServiceLocator.Current.GetInstance<DeviceInfoRegistry>();
			if (registry != null)
			{
				//disconnect!
				registry.ShutDown();
			}

			//Load IniConfig for this plugin
			IniConfigSource iniconfig = ServiceLocator.Current.GetInstance<IniConfigSource>();
			// The ShellView section exists because InitializeShell creates it whenever the ini
			// file is new.
			IConfig shellconfig = iniconfig.Configs["ShellView"];
			// These defaults are written when there is no complete record, so stale values in the
			// file are overwritten rather than kept.
			string nam = "", ser = "";
			int mode = -1, idx = -1;


			if (registry != null)
			{

				// All four values must be valid; a partial record is saved as the defaults.
				if (!string.IsNullOrWhiteSpace(registry.LastUsedDeviceName) &&
					!string.IsNullOrWhiteSpace(registry.LastUsedDeviceSerial) &&
					registry.LastUsedDeviceMode >= 0 && registry.LastUsedDeviceModeIndex >= 0)
				{
					nam = registry.LastUsedDeviceName;
					ser = registry.LastUsedDeviceSerial;
					mode = registry.LastUsedDeviceMode;
					idx = registry.LastUsedDeviceModeIndex;
				}
			}
			
			shellconfig.Set("LastUsedDeviceName", nam);
			shellconfig.Set("LastUsedDeviceSerial", ser);
			shellconfig.Set("LastUsedDeviceMode", mode);
			shellconfig.Set("LastUsedDeviceModeIndex", idx);

			// Writes to the file this instance was loaded from in InitializeShell.
			iniconfig.Save();
		}
	}
}
