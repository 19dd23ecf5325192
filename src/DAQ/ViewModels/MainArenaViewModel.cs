using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Resources;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using System.Windows.Controls;
namespace DAQ.ViewModels
{
    /// <summary>
    /// Keeps one selected device per tab, for two tabs. It mirrors the active tab's device into the
    /// name and mode properties that the device panel binds to.
    /// </summary>
    public class MainArenaViewModel : ViewModelBase
    {
        #region Constructor

        public MainArenaViewModel()
        {
          
        }

        #endregion

        #region Enabled Devices (Production)

        public ObservableCollection<DeviceInfo> ProductionList { get; private set; }

        #endregion

        #region Disabled devices (Demo Mode)

        public List<DeviceInfo> DemoList { get; private set; }

        #endregion

        #region Device Info

        private string _deviceinfoname;

        public string DeviceInfoName
        {
            get { return _deviceinfoname; }
            set
            {
                // Whitespace names are never pushed to the device. Clearing the field, as
                // SwitchTabs does, therefore keeps the device's previous UserName.
                if (_deviceinfoname != value)
                {
                    _deviceinfoname = value;

                    if (SelectedDeviceInfo != null)
                    {
                        if (!string.IsNullOrWhiteSpace(_deviceinfoname))
                            SelectedDeviceInfo.UserName = _deviceinfoname;
                    }

                    RaisePropertyChanged("DeviceInfoName");
                    Coordinator.GPropertyChanged("DeviceInfoName");
                }
            }
        }
        #endregion

        #region Device Mode info

        private OptionList _devicemodelist;

        public OptionList DeviceModeList
        {
            get { return _devicemodelist; }
            private set { _devicemodelist = value; RaisePropertyChanged("DeviceModeList"); }
        }

        private int _devicemodeselectedindex;

        public int DeviceModeSelectedIndex
        {
            get { return _devicemodeselectedindex; }
            set
            {
                if (_devicemodeselectedindex != value)
                {
                    _devicemodeselectedindex = value;

                    // A negative index, such as the -1 a combo reports with nothing selected, is
                    // not stored, so the device keeps its last valid mode.
                    if (SelectedDeviceInfo != null) if (_devicemodeselectedindex >= 0)
                            SelectedDeviceInfo.LastUsedDeviceModeIndex = _devicemodeselectedindex;

                    RaisePropertyChanged("DeviceModeSelectedIndex");
                }
            }
        }

        #endregion
        #region device panel status!
        public bool DevicePanelEnabled
        {
            get
            {
                // Computed with no backing field, so every place that changes the selected device
                // has to raise this notification itself.
                return ((SelectedDeviceInfo != null) && SelectedDeviceInfo.CanStillLink && SelectedDeviceInfo.IsDeviceModuleLinked);
            }
        }
        #endregion

        #region Tab panels 
        private int _currenttabpanel;

        public int CurrentTabPanel
        {
            get { return _currenttabpanel; }
            set
            {
                if (_currenttabpanel != value)
                {
                    // SwitchTabs reads CurrentTabPanel, so the new value must be stored before it
                    // runs. The coordinator is told only after the panel shows the new tab.
                    int old = _currenttabpanel;
                    _currenttabpanel = value;
                    RaisePropertyChanged("CurrentTabPanel");
                    SwitchTabs();
                    Coordinator.OnTabPanelChanged(old, _currenttabpanel);
                }
            }
        }




        private int SelectedTabPanel;

        /// <summary>
        /// Two slots, one per tab. CurrentTabPanel must stay 0 or 1, or FillDeviceInfo and
        /// SwitchTabs throw IndexOutOfRangeException.
        /// </summary>
        private readonly DeviceInfo[] SelectedDeviceInfos = new DeviceInfo[2];

        private readonly int[] SelectedTabPanels = new int[2];
        #endregion

        #region property SelectedDeviceInfo


        
        /// <summary>
        /// selected DeviceInfo!
        /// </summary>
        public DeviceInfo SelectedDeviceInfo { get; set; }

        #endregion

        #region Device Lists

        /// <summary>
        /// Loads production list with entries registered in DeviceInfoRegistry (found in assembly folder during boot, build up by manual browsing later on)
        /// DeviceInfoRegistry was filled with found DeviceInfo objects during boot (and from config file later loaded, so the saved last used device will appear as top entry in production list), OR
        /// during plugin loading at the end of boot cycle,
        /// DeviceInfoRegistry may require an entry update later on for new foud devices.
        /// </summary>
        private void BuildProductionList()
        {
            // A new collection on every call, so earlier entries are dropped before the registry
            // is attached again.
            ProductionList = new ObservableCollection<DeviceInfo>();
            RaisePropertyChanged("ProductionList");

            //coordinator should be fully initialized at the this point
            MainArenaCoordinator coordinator = Coordinator as MainArenaCoordinator;


         
            if (coordinator != null)
            {
                DeviceInfoRegistry registry = ServiceLocator.Current.GetInstance<DeviceInfoRegistry>();

                foreach (DeviceInfo di in registry) coordinator.AttachDeviceRequest(di);
            }

            // Entries arrive only through AttachDeviceRequest. When the coordinator is not a
            // MainArenaCoordinator, nothing is attached and the empty-list message is published.
            if (ProductionList.Count <= 0)
            {
                IEventAggregator eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
                eventAggregator.GetEvent<ConsoleWritelineEvent>().Publish(Strings.MsgProductionListEmpty);
            }
        }

        /// <summary>
        /// Loads list of abandoned device modules (registered but unspecified choice in config file used during boot process)
        /// </summary>
        private void BuildDemoList()
        {
            DemoList = new List<DeviceInfo>();

            DeviceModuleRegistry registry = ServiceLocator.Current.GetInstance<DeviceModuleRegistry>();

            foreach (DeviceModuleInfo di in registry)
            {                
                // Each module gets a fresh DeviceInfo, so a rebuild resets any state held by
                // earlier demo entries.
                DemoList.Add(new DeviceInfo(di.DeviceModule));
            }
            RaisePropertyChanged("DemoList");
        }

        /// <summary>
        /// fills device lists, in the case of demo to refresh the list (reset demo flag)
        /// </summary>
        public void InitDeviceLists()
        {
            BuildProductionList();
            BuildDemoList();
        }

        #endregion

        #region Device Info panel down to device performed only in case of new device assignment

        /// <summary>
        /// Called on new last device selected!
        /// in case of new device assignment 
        /// fills device info panel with data (name, options list for combo)
        /// initiates device mode switch
        /// </summary>
        /// <param name="di">new device</param>
        /// 
        public void FillDeviceInfo(DeviceInfo di)
        {        
            // Raised before the early returns so the panel state is re-evaluated even for a null
            // or unchanged device.
            RaisePropertyChanged("DevicePanelEnabled");
            if (di == null) return;

            // Reselecting the current device leaves its name and mode selection untouched.
            if (object.Equals(di, SelectedDeviceInfo)) return;

          

            SelectedDeviceInfo = di;
            SelectedTabPanel = CurrentTabPanel;

            // Remembered per tab so SwitchTabs can restore this device when the tab is shown
            // again.
            SelectedDeviceInfos[CurrentTabPanel] = SelectedDeviceInfo;
            SelectedTabPanels[CurrentTabPanel] = SelectedTabPanel;

            if (string.IsNullOrWhiteSpace(SelectedDeviceInfo.UserName))
                SelectedDeviceInfo.UserName = SelectedDeviceInfo.DeviceInfoText;

            DeviceInfoName = SelectedDeviceInfo.UserName;
            // Cleared first so bound controls drop the old items and selection before the new list
            // arrives.
            DeviceModeList = null;
            DeviceModeList = SelectedDeviceInfo.DeviceHardware.GetOptionList(OptionListKey.olkDeviceMode, null, true);
            DeviceModeList.WorkMode = SelectedDeviceInfo.DeviceHardware.GetOptionListWorkMode(OptionListKey.olkDeviceMode, new Tuple<string>(SelectedDeviceInfo.OptionsText));

            //bring back last used device mode index of current device (if present
            if (SelectedDeviceInfo.LastUsedDeviceModeIndex >= 0)
                DeviceModeSelectedIndex = SelectedDeviceInfo.LastUsedDeviceModeIndex;

            // The restored index may come from another device or tab. CheckSelected brings it into
            // the range of this device's list.
            DeviceModeSelectedIndex = DeviceModeList.CheckSelected(DeviceModeSelectedIndex);

            RaisePropertyChanged("DevicePanelEnabled");
        }


        /// <summary>
        /// Only re-evaluates panel enablement; the name and the mode list stay as they are.
        /// </summary>
        public void FillDeviceInfoRefresh(DeviceInfo di)
        {
            RaisePropertyChanged("DevicePanelEnabled");
        }
        private void SwitchTabs()
        {
            // A tab that never had a device gets null here.
            SelectedDeviceInfo = SelectedDeviceInfos[CurrentTabPanel];
            SelectedTabPanel = SelectedTabPanels[CurrentTabPanel];

            // A blank name and no modes are what a tab without a usable device shows. The name
            // setter does not pass the blank value on to the device.
            DeviceInfoName = "";
            DeviceModeList = null;

            if (SelectedDeviceInfo != null && SelectedDeviceInfo.DeviceHardware != null)
            {
                DeviceInfoName = SelectedDeviceInfo.UserName;
                DeviceModeList = SelectedDeviceInfo.DeviceHardware.GetOptionList(OptionListKey.olkDeviceMode, null, true);
                DeviceModeList.WorkMode = SelectedDeviceInfo.DeviceHardware.GetOptionListWorkMode(OptionListKey.olkDeviceMode, new Tuple<string>(SelectedDeviceInfo.OptionsText));

                //bring back last used device mode index of current device (if present
                if (SelectedDeviceInfo.LastUsedDeviceModeIndex >= 0)
                    DeviceModeSelectedIndex = SelectedDeviceInfo.LastUsedDeviceModeIndex;

                DeviceModeSelectedIndex = DeviceModeList.CheckSelected(DeviceModeSelectedIndex);
            }
            else
            {
                // A device without hardware is handled as no device, so CurrentDeviceMode reports
                // dmtNone.
                SelectedDeviceInfo = null;
            }

            RaisePropertyChanged("DevicePanelEnabled");
        }

        #endregion

        #region Device mode utils

        public DeviceModeType CurrentDeviceMode()
        {
            if (SelectedDeviceInfo == null) return DeviceModeType.dmtNone;

            if (DeviceModeList == null) return DeviceModeType.dmtNone;

            // Relies on the index having gone through CheckSelected when the list was loaded.
            return (DeviceModeType)DeviceModeList[DeviceModeSelectedIndex].GetIntPayload();
        }

        public string CurrentDeviceModeDescription()
        {
            if (SelectedDeviceInfo == null) return "";

            if (DeviceModeList == null) return "";

            return (string)DeviceModeList[DeviceModeSelectedIndex].DisplayValue;
        }

        #endregion
    }
}
