using System.Collections.Generic;
using Infrastructure.Base;


namespace Infrastructure.Interfaces
{
    /// <summary>Device module interface</summary>
    public interface IDeviceModule
    {
        /// <summary>Gets the name of the module</summary>
        /// <returns>Name of module</returns>
        string GetModuleName();

        /// <summary>Gets the version of module</summary>
        /// <returns>String with module version</returns>
        string GetModuleVersion();

        /// <summary>
        /// Gets the long version of the module (version, build, date...)
        /// </summary>
        /// <returns>String with log version</returns>
        string GetModuleVersionLong();

        /// <summary>Gets name of the Bootloader file (*.hex)</summary>
        /// <param name="deviceversion">The device version</param>
        /// <returns>File name</returns>
        string DeviceHEXFile(string deviceversion);

        /// <summary>Gets list of versions supported by module</summary>
        /// <returns>List of versions</returns>
        List<string> GetUsedVersions();

        /// <summary>Gets the hardware interface object</summary>
        /// <returns>The hardware interface object</returns>
        IHardware GetHardware(DeviceInfo dinf);

        // Data Logger
        /// <summary>Gets the device coordinator object</summary>
        /// <param name="dinf">The device information (DeviceInfo)</param>
        /// <param name="pgcnt">Page count</param>
        /// <returns>Device coordinator object</returns>
        ViewModelCoordinatorBase GetDeviceCoordinator(DeviceInfo dinf, int pgcnt);
    }
}
