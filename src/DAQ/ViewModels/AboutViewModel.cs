/*
 * Builds the About dialog's three text blocks once, in the constructor, and then copies them to
 * the clipboard. Version lines come from three component assemblies, every module in
 * DeviceModuleRegistry and every entry in DeviceInfoRegistry, so both registries must be filled
 * before construction. Per-device customer details go into the client block and the fixed vendor
 * fields into the RKS block. FormatInfoText gives both of those blocks the same four-field layout.
 */
using System.Reflection;
using System.Windows;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Resources;
using CommonServiceLocator;
using System;

namespace DAQ.ViewModels
{
    public class AboutViewModel : ViewModelBase
    {
        #region Constructor

        public AboutViewModel()
        {
            // Resolved first because its module list is enumerated later to produce one version
            // line per module.
            DeviceModuleRegistry modulereg = ServiceLocator.Current.GetInstance<DeviceModuleRegistry>();

            // Each type here stands for its assembly, whose name and long version make up one line
            // of the module text below.
            AssemblyName an = Helpers.RetrieveComponentAssemblyName(typeof (MainArenaCoordinator));
            AssemblyName an1 = Helpers.RetrieveComponentAssemblyName(typeof (ComponentsWPF.ComponentsWPFModule));
            AssemblyName an2 = Helpers.RetrieveComponentAssemblyName(typeof(DeviceInfo));

            // Seeds the module text; every following line is appended to it in the order written
            // here.
            _moduleinfotext = String.Format(Strings.AboutRelease);
            _moduleinfotext += String.Format(Helpers.XlatExtendedString(Strings.AboutOptionsFormatVersions),
                                            1);

            _moduleinfotext += String.Format(Helpers.XlatExtendedString(Strings.AboutComponentVersions), an.Name,
                                             Helpers.RetrieveAssemblyVersionLong(an));
            _moduleinfotext += String.Format(Helpers.XlatExtendedString(Strings.AboutComponentVersions), an1.Name,
                                             Helpers.RetrieveAssemblyVersionLong(an1));
            _moduleinfotext += String.Format(Helpers.XlatExtendedString(Strings.AboutComponentVersions), an2.Name,
                                            Helpers.RetrieveAssemblyVersionLong(an2));

            // Adds one line per registered device module, using the version that the module itself
            // reports.
            foreach (DeviceModuleInfo item in modulereg)
            {
                _moduleinfotext += String.Format(Helpers.XlatExtendedString(Strings.AboutDeviceModuleVersions),
                                                 item.Name, item.DeviceModule.GetModuleVersionLong());
            }

            DeviceInfoRegistry deviceinforeg = ServiceLocator.Current.GetInstance<DeviceInfoRegistry>();
            int j = 0;
            // j counts the enumerated devices. _clientinfotext starts as null, but C# string
            // concatenation treats null as empty, so the first append works.
            foreach (DeviceInfo item in deviceinforeg)
            {
                _moduleinfotext += String.Format(Helpers.XlatExtendedString(Strings.AboutDeviceVersionsInfo),
                                             item.FullInfoText, item.Serial, item.HexVersionText, item.IsFPGAPresent);

                _clientinfotext += String.Format(Helpers.XlatExtendedString(Strings.AboutDeviceVersions),
                                             item.FullInfoText);

                _clientinfotext += FormatInfoText(item.CustomerInfoCompany, item.CustomerInfoAddress,
                                                  item.CustomerInfoCity, item.CustomerInfoCountry);
                j++;
            }

            // With no devices, the client block still gets the four-field layout, with each field
            // holding the translated not-available text.
            if (j == 0)
            {
                string temp = Helpers.XlatExtendedString(Strings.AboutNotAvailable);
                _clientinfotext += FormatInfoText(temp, temp, temp, temp);
            }

            _moduleinfotext += "\r\n";
            // _rksinfotext is built only from fixed translated resources and never from device
            // data.
            _rksinfotext += FormatInfoText(Helpers.XlatExtendedString(Strings.AboutRKSCompany),
                                           Helpers.XlatExtendedString(Strings.AboutRKSAddress),
                                           Helpers.XlatExtendedString(Strings.AboutRKSCity),
                                           Helpers.XlatExtendedString(Strings.AboutRKSCountry));
            //пишем всё это в буфер обмена
            string clipboardText = _moduleinfotext + "\r\n";
            clipboardText += _rksinfotext;
            clipboardText += "\r\n";
            clipboardText += _clientinfotext;
            clipboardText += "\r\n";
            // The clipboard text is the module block, the RKS block and the client block,
            // separated by line breaks and ended by the local time of construction.
            clipboardText += "\r\n" + DateTime.Now.ToString();
            clipboardText += "\r\n";
            // Clearing first leaves the clipboard holding only this text, replacing whatever it
            // held before.
            Clipboard.Clear();
            Clipboard.SetData(DataFormats.Text, clipboardText);
        }

        #endregion

        #region property ModuleInfoText + _moduleinfotext

        /// <summary>
        /// backs private member
        /// </summary>
        private string _moduleinfotext;

        /// <summary>
        /// gets/sets module info text
        /// </summary>
        public string ModuleInfoText
        {
            get { return _moduleinfotext; }
            set { _moduleinfotext = value; }
        }

        #endregion

        #region property RksInfoText + _rksinfotext

        /// <summary>
        /// backs private member
        /// </summary>
        private string _rksinfotext;

        /// <summary>
        /// gets/sets rks info text
        /// </summary>
        public string RksInfoText
        {
            get { return _rksinfotext; }
            set { _rksinfotext = value; }
        }

        #endregion

        #region property ClientInfoText +_clientinfotext

        /// <summary>
        /// backs private member
        /// </summary>
        private string _clientinfotext;

        /// <summary>
        /// gets/sets client info text
        /// </summary>
        public string ClientInfoText
        {
            get { return _clientinfotext; }
            set { _clientinfotext = value; }
        }

        #endregion

        /// <summary>
        /// Fills four translated patterns with one value each and adds a trailing blank line, so
        /// that consecutive blocks stay apart. For example, two devices give two client blocks,
        /// each followed by an empty line.
        /// </summary>
        private string FormatInfoText(string company, string adres, string city, string country)
        {
            string str = "";

            str += String.Format(Helpers.XlatExtendedString(Strings.AboutCompany), company);
            str += String.Format(Helpers.XlatExtendedString(Strings.AboutAddress), adres);
            str += String.Format(Helpers.XlatExtendedString(Strings.AboutCity), city);
            str += String.Format(Helpers.XlatExtendedString(Strings.AboutCountry), country);
            str += "\r\n";

            return str;
        }
    }
}
