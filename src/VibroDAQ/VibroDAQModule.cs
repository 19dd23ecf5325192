/*
 * Prism module for this device. Initialize registers it with DeviceModuleRegistry under the name
 * and version of the assembly that contains Coordinator, with VibroDAQView as its view. The module
 * also acts as the factory for Hardware and Coordinator. It finds firmware hex files named
 * "<module>.<major>.<minor>.hex" in "..\hardware\", or failing that in "hardware\", both relative
 * to the current directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.IO;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using CommonServiceLocator;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Interfaces;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DAQ.Tests")]

namespace VibroDAQ
{
    public class VibroDAQModule : IModule, IDeviceModule
    {
        private readonly string DeviceModuleVersion,
                                DeviceModuleVersionLong,
                                DeviceModuleName;

        public VibroDAQModule()
        {
            // The name and versions are read once here, and the getters return them unchanged.
            var assemblyName = Helpers.RetrieveComponentAssemblyName( typeof( Coordinator ) );
            DeviceModuleName = assemblyName.Name;
            DeviceModuleVersion = Helpers.RetrieveAssemblyVersion( assemblyName );
            DeviceModuleVersionLong = Helpers.RetrieveAssemblyVersionLong( assemblyName );
        }

        public void Initialize()
        {
            var registry = ServiceLocator.Current.GetInstance<DeviceModuleRegistry>();
            registry.Register( new DeviceModuleInfo( DeviceModuleName, DeviceModuleVersion,
                        typeof( VibroDAQ.Views.VibroDAQView ), this ) );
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
        /// Example: version "1.2" tries ..\hardware\&lt;name&gt;.1.2.hex, then
        /// hardware\&lt;name&gt;.1.2.hex, and returns null if neither exists; an empty or blank
        /// version returns null at once.
        /// </summary>
        public string DeviceHEXFile( string deviceversion )
        {
            string hextruepath = null;
            if ( !string.IsNullOrWhiteSpace( deviceversion ) )
            {
                hextruepath = string.Format( @"..\hardware\{0}.{1}.hex", DeviceModuleName, deviceversion );
                if ( !File.Exists( hextruepath ) )
                {
                    hextruepath = string.Format( @"hardware\{0}.{1}.hex", DeviceModuleName, deviceversion );
                    if ( !File.Exists( hextruepath ) )
                        hextruepath = null;
                }
            }
            return hextruepath;
        }

        /// <summary>
        /// Lists versions from the hex file names in the first hardware folder that exists; only
        /// that one folder is searched.
        /// </summary>
        public List<string> GetUsedVersions()
        {
            var sep = new char[] { '.' };
            var result = new List<string>();
            var hardwarepath = @"..\hardware\";
            var hardwaredir = new DirectoryInfo( hardwarepath );
            if ( !hardwaredir.Exists )
            {
                hardwarepath = @"hardware\";
                hardwaredir = new DirectoryInfo( hardwarepath );
                if ( !hardwaredir.Exists )
                    return result;
            }
            var files = hardwaredir.GetFiles( DeviceModuleName + @".*.*.hex" );
            foreach ( var f in files )
            {
                var i1 = f.Name.LastIndexOf( "." );
                var i2 = f.Name.IndexOf( "." );
                // The text between the first and last dot must be at least three characters long
                // and split into two integers: "A.01.10.hex" gives "1.10", because integer parsing
                // drops the leading zero.
                if ( i1 > 0 && i2 > 0 && ( i1 - i2 ) >= 4 )
                {
                    var ver = f.Name.Substring( i2 + 1, i1 - i2 - 1 );
                    var vers = ver.Split( sep );
                    int v1, v2;
                    if ( vers.Length == 2 && int.TryParse( vers[0], out v1 ) && int.TryParse( vers[1], out v2 ) )
                        result.Add( string.Format( "{0}.{1}", v1, v2 ) );
                }
            }
            return result;
        }

        public IHardware GetHardware( DeviceInfo dinf )
        {
            return new VibroDAQ.Hardware.Hardware( dinf );
        }

        public ViewModelCoordinatorBase GetDeviceCoordinator( DeviceInfo dinf, int pgcnt )
        {
            return new VibroDAQ.Coordinator( dinf, pgcnt );
        }
    }
}
