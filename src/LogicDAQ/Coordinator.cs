/*
 * Builds and wires the view models of the logic analyser device screen, then routes runtime events
 * from the coordinator base into them. CreateViewModels registers every view model under a tag
 * from ViewModelTags. One cursor group and one digital channel list are shared by several view
 * models, so those two must be created before the ones that reference them. A new measure fans out
 * through SignalNewMeasure. Device mode, capture run state, logger data and tab changes each
 * update the view models first and then call the base class, which the overrides rely on for their
 * remaining handling.
 */
namespace LogicDAQ
{
  using Common = Infrastructure;
  using CC = Infrastructure.Calculations;
  using CVM = ComponentsWPF.Device.ViewModels;

  using CommonServiceLocator;
  using System.Windows;
  using Infrastructure.Base;
  using Infrastructure;
  using System;
  using System.Linq;
  using ComponentsWPF.Device.ViewModels;
  using Infrastructure.Interfaces;


  class Coordinator : ViewModelCoordinatorBase
  {

    /// <summary>
    /// Integer tags handed to each view model's constructor at registration. The two cursor arrays
    /// take their tag from a base value plus the array index, so they use 110–111 and 120–121.
    /// </summary>
    private enum ViewModelTags
    {
      vmtNone = 0,
      vmtLogicDAQViewModel = 1,
      vmtCaptureViewModel,
      vmtJumpViewModel,
      vmtZoomViewModel,
      vmtTriggerSetupViewModel,
      vmtDigitalChannelListViewModel,
      vmtAnalogCursorMeasurementsViewModel,
      vmtSignalViewModel,
      vmtPGViewModel,
      vmtCursorGroupViewModel,
      vmtLocalStatusViewModel,
      vmtCursorDiffViewModelA = 110,
      vmtCursorPosViewModelA = 120
    }

    /// <summary>
    /// Array lengths for the cursor difference and cursor position controls. The tag offsets and
    /// signature letters in CreateViewModels are derived from these counts.
    /// </summary>
    private const int CursorDiffControls = 2;
    private const int CursorPosControls = 2;

    #region [ data model cache ]

    private LogicDAQ.ViewModels.LogicDAQViewModel mLogicDAQViewModel;

    private CVM.CaptureViewModel mCaptureViewModel;
    private CVM.JumpViewModel mJumpViewModel;
    private CVM.ZoomViewModel mZoomViewModel;

    private LogicDAQ.ViewModels.TriggerSetupViewModel mTriggerSetupViewModel;

    private CVM.DigitalChannelListViewModel mDigitalChannelListViewModel;
    private CVM.AnalogCursorMeasurementsViewModel mAnalogCursorMeasurementsViewModel;

    private CVM.SignalViewModel mSignalViewModel;
    private CVM.PGViewModel mPGViewModel;
    private CC.CursorGroup mCursorGroupViewModel;
    private ComponentsWPF.ViewModels.LocalStatusViewModel mLocalStatusViewModel;
    private CVM.CursorsDifferenceViewModel[] mCursorDiffViewModel;
    private CVM.CursorPositionViewModel[] mCursorPosViewModel;

    #endregion



    #region [ ctor - public ]

    /// <summary>
    /// Delegates with a null file name.
    /// </summary>
    public Coordinator(Common.DeviceInfo di, int pgchn)
      : this(di, null, pgchn)
    {

    }

    public Coordinator(Common.DeviceInfo di, string fnm, int pgchn)
      : base(di, fnm, pgchn)
    {
    }

    #endregion

    #region Create / Init ViewModels

    protected override void CreateViewModels()
    {
      // Created first because the cursor, channel list, signal and trigger view models below
      // receive it through UsedCursorGroup.
      mCursorGroupViewModel = RegisterViewModel(new CC.CursorGroup((int)ViewModelTags.vmtCursorGroupViewModel, false) { Signature = "A" });

      mLocalStatusViewModel = RegisterViewModel(new ComponentsWPF.ViewModels.LocalStatusViewModel((int)ViewModelTags.vmtLocalStatusViewModel));


      mCursorDiffViewModel = new CVM.CursorsDifferenceViewModel[CursorDiffControls];
      for (int cd = 0; cd < CursorDiffControls; cd++)
      {
        // The signature is "A_" followed by the letter 'A' shifted by the index, so cd = 0 gives
        // "A_A" and cd = 1 gives "A_B". The position loop below repeats this scheme.
        mCursorDiffViewModel[cd] = RegisterViewModel(new CVM.CursorsDifferenceViewModel((int)ViewModelTags.vmtCursorDiffViewModelA + cd,
          false, Common.CursorType.X, Common.CursorType.Y, Common.CursorUnitType.Time)
        {
          Signature = string.Format("{0}_{1}", "A", Convert.ToChar(Convert.ToInt32('A') + cd)),
          UsedCursorGroup = mCursorGroupViewModel
        });
      }
      mCursorPosViewModel = new CVM.CursorPositionViewModel[CursorPosControls];
      for (int cp = 0; cp < CursorPosControls; cp++)
      {
        mCursorPosViewModel[cp] = RegisterViewModel(new CVM.CursorPositionViewModel((int)ViewModelTags.vmtCursorPosViewModelA + cp,
          false, Common.CursorType.X, Common.CursorUnitType.Time)
        {
          Signature = string.Format("{0}_{1}", "A", Convert.ToChar(Convert.ToInt32('A') + cp)),
          UsedCursorGroup = mCursorGroupViewModel
        });
        
      }


      mAnalogCursorMeasurementsViewModel = RegisterViewModel(new CVM.AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtAnalogCursorMeasurementsViewModel)
      {
        Signature = "A",
       });

      mCaptureViewModel = RegisterViewModel(new CVM.CaptureViewModel((int)ViewModelTags.vmtCaptureViewModel));
      mJumpViewModel = RegisterViewModel(new CVM.JumpViewModel((int)ViewModelTags.vmtJumpViewModel));
      mZoomViewModel = RegisterViewModel(new CVM.ZoomViewModel((int)ViewModelTags.vmtZoomViewModel));
      // Exposes the zoom view model to the base class as its Zoomer.
      Zoomer = mZoomViewModel;

      object objMaxChn = null;
      // Without hardware the channel list is built with 0 channels; the device mode sets the count
      // in use (NewChannelsCount), which numbers the per-channel trigger options as the hardware
      // reads them.
      if (UsedHardware != null) objMaxChn = UsedHardware.GetOption(Common.OptionKey.okDigitalChannelsMaxCount);
      // The option is unboxed straight to int, so it must be stored as an int. If there is no
      // hardware or no option, the count stays 0.
      int maxchn = 0; if (objMaxChn != null) maxchn = (int)objMaxChn;

      // Registered before the signal and PG view models because both take it as
      // UsedDigitalChannelsList.
      mDigitalChannelListViewModel = RegisterViewModel(new CVM.DigitalChannelListViewModel((int)ViewModelTags.vmtDigitalChannelListViewModel, maxchn, actualPGChannelsCount)
      {
        LogicOptionsEnabled = digitalEnabled,
        ScopeOptionsEnabled = analogEnabled,
        UsedCursorGroup = mCursorGroupViewModel
      });
      mSignalViewModel = RegisterViewModel(new CVM.SignalViewModel((int)ViewModelTags.vmtSignalViewModel, 1)
      {
        Signature = "A",
        UsedCursorGroup = mCursorGroupViewModel,
        UsedDigitalChannelsList = mDigitalChannelListViewModel
      });
      mPGViewModel = RegisterViewModel(new CVM.PGViewModel((int)ViewModelTags.vmtPGViewModel)
      {
        Signature = "PA",
        UsedDigitalChannelsList = mDigitalChannelListViewModel
      });

      mLogicDAQViewModel = RegisterViewModel(new LogicDAQ.ViewModels.LogicDAQViewModel((int)ViewModelTags.vmtLogicDAQViewModel));
      // The buffer limit comes from the device info rather than from the hardware options.
      mTriggerSetupViewModel = RegisterViewModel(new LogicDAQ.ViewModels.TriggerSetupViewModel((int)ViewModelTags.vmtTriggerSetupViewModel)
      {
        BufferMaxSize = UsedDeviceInfo.MaxBufferSize,
        LogicOptionsEnabled = digitalEnabled,
        ScopeOptionsEnabled = analogEnabled,
        UsedCursorGroup = mCursorGroupViewModel
      });
    }

    #endregion

    /// <summary>
    /// Resolves the view through the service locator. The view's constructor then pulls its own
    /// view model from the current coordinator.
    /// </summary>
    protected override FrameworkElement CreateMainView()
    {
      return ServiceLocator.Current.GetInstance<LogicDAQ.Views.LogicDAQView>();
    }


    #region [ public methods ]

    /// <summary>
    /// Pushes one measure into the view models in a fixed order: channel list, cursor group,
    /// signal, cursor positions, cursor differences, then the main view model. SignalNewDeviceMode
    /// calls it with null.
    /// </summary>
    public override void SignalNewMeasure(Common.Calculations.Measure msr)
    {
      mDigitalChannelListViewModel.InitFromMeasure(msr);
      mCursorGroupViewModel.InitFromMeasure(msr);
      mSignalViewModel.InitFromMeasure(msr);
      for (int cp = 0; cp < mCursorPosViewModel.Length; cp++)
      {
        mCursorPosViewModel[cp].InitFromMeasure(msr);
      }
      for (int cd = 0; cd < mCursorDiffViewModel.Length; cd++)
      {
        mCursorDiffViewModel[cd].InitFromMeasure(msr);
      }

      mLogicDAQViewModel.InitFromMeasure(msr);
    }

    /// <summary>
    /// Records the new logger view start on the signal view model. When logger data is attached, it
    /// moves the viewport and feeds the resulting measure through SignalNewMeasure before the base
    /// class runs.
    /// </summary>
    public override void OnLogViewerLVChanged(int newLV)
    {
      mSignalViewModel.LVBeginVal = newLV;
      if (UsedLoggerData != null)
      {
        UsedLoggerData.MoveViewPort(newLV);
        Common.Calculations.Measure msr = UsedLoggerData.GetMeasure();
        SignalNewMeasure(msr);
      }
      base.OnLogViewerLVChanged(newLV);
    }

    /// <summary>
    /// The mode is stored as an int in UsedDeviceMode and cast back for each InitDeviceMode call.
    /// PG options are enabled only when digital is enabled and the mode includes PG.
    /// </summary>
    protected override void SignalNewDeviceMode(Common.DeviceModeType dmt, string dmd, int dmi, bool dei, bool aei)
    {
      UsedDeviceMode = (int)dmt;
      // Control refreshes
      SignalNewMeasure(null);
      mSignalViewModel.InitDeviceMode((Common.DeviceModeType)UsedDeviceMode);
      mPGViewModel.InitDeviceMode((Common.DeviceModeType)UsedDeviceMode);
      mLogicDAQViewModel.InitDeviceMode((Common.DeviceModeType)UsedDeviceMode);
      mDigitalChannelListViewModel.NewChannelsCount(actualDigitalChannelsCount, isDigitalChannelsHalfCount, actualPGChannelsCount);
      mTriggerSetupViewModel.DeviceModeSelectedIndex = dmi;
      mTriggerSetupViewModel.LogicOptionsEnabled = dei;
      mTriggerSetupViewModel.PGOptionsEnabled = (dei && Infrastructure.Helpers.HasModePG(dmt));
      mTriggerSetupViewModel.ScopeOptionsEnabled = aei;
      mTriggerSetupViewModel.DeviceHeaderModeDescription = dmd;
      mDigitalChannelListViewModel.LogicOptionsEnabled = dei; 
      mDigitalChannelListViewModel.ScopeOptionsEnabled = aei; 
    }

    protected override void OnPeriodicCheck()
    {
      // Lets the signal view model redraw its graphs on each periodic tick, before the base class
      // runs its own check.
      mSignalViewModel.CheckRenderGraphs();

      base.OnPeriodicCheck();
    }

    /// <summary>
    /// Handles three disjoint cases. Running with the logger disables all trigger options and sets
    /// FFT from fftdi. Running without the logger turns the logger off, enables the options and
    /// enables FFT. Stopped enables the logger only if the device module is linked, enables the
    /// options and enables FFT.
    /// </summary>
    protected override void OnCaptureRunStateChanged(bool iscptrrun, bool logact, bool fftdi)
    {
      if (iscptrrun)
      {
        if (logact)
        {
          SetupAllOptions(false);
          mLogicDAQViewModel.LogFFTDisable = fftdi;
          mLogicDAQViewModel.IsFftEnabled = !fftdi;
        }
      }

      if (iscptrrun && (!logact))
      {
        mTriggerSetupViewModel.IsLoggerEnabled = false;
        SetupAllOptions(true);
        mLogicDAQViewModel.LogFFTDisable = false;
        mLogicDAQViewModel.IsFftEnabled = true;
      }

      if (!iscptrrun)
      {
        mTriggerSetupViewModel.IsLoggerEnabled = UsedDeviceInfo.IsDeviceModuleLinked;
        SetupAllOptions(true);

        mLogicDAQViewModel.LogFFTDisable = false;
        mLogicDAQViewModel.IsFftEnabled = true;
      }

      base.OnCaptureRunStateChanged(iscptrrun, logact, fftdi);
    }


    /// <summary>
    /// Does nothing if the trigger setup view model has not been created yet.
    /// </summary>
    public override void SetupAllOptions(bool enable)
    {
      if (mTriggerSetupViewModel != null) 
        mTriggerSetupViewModel.AllOptionsEnabled = enable;
    }


    /// <summary>
    /// Shows the logger view only while logger data is attached.
    /// </summary>
    protected override void OnUsedLoggerDataChanged(LoggerData uld)
    {
      if (uld == null)
      {
        mSignalViewModel.LoggerViewVisibility = Visibility.Collapsed;
      }
      else
      {
        mSignalViewModel.LoggerViewVisibility = Visibility.Visible;
      }
      // reset viewmodel local - must be later than all above
      mSignalViewModel.LVBeginVal = 0;
      base.OnUsedLoggerDataChanged(uld);
    }


    protected override bool ShallWriteDigitalCsv()
    {
      // Skips the digital CSV when the current measure holds no digital samples.
      return UsedMeasure.DigitalBuffer.Count > 0;
    }
    /// <summary>
    /// Active channels without an interpreter are dumped raw as a name and a bit mask of 1 &lt;&lt;
    /// PinID, so PinID 3 gives mask 8. Channels with an interpreter are written through
    /// WriteInterpreters first, and only if there is at least one.
    /// </summary>
    protected override void WriteDigitalCsv(string fName, string sep)
    {
      var dumpList = from dcVm in mSignalViewModel.UsedDigitalChannelsList.ActiveDigitalChannelList
                     where dcVm.Interpreter == null
                     select new Tuple<string, int>(dcVm.DigitalChannelName, 1 << dcVm.PinID);
      var interpsList = from dcVm in mSignalViewModel.UsedDigitalChannelsList.ActiveDigitalChannelList
                        where dcVm.Interpreter != null
                        select dcVm.Interpreter;

      if (interpsList.Count() > 0)
      {
        Infrastructure.Helpers.WriteInterpreters(fName, sep, interpsList, UsedMeasure);
      }
      Infrastructure.Helpers.WriteDigitalCsv(fName, sep, UsedMeasure, dumpList);
    }

    /// <summary>
    /// Saves both panels' settings before switching. It then picks the zoom target for the new tab
    /// and sets it before the base call. If the target panel has no scroll viewer yet, it asks for
    /// a scroll bar refresh after the base call has run.
    /// </summary>
    public override void OnTabPanelChanged(int oldpanel, int newpanel)
    {
      bool shallrefreshscrollbars = false;
      mSignalViewModel.SaveIni();
      mPGViewModel.SaveIni();
      switch (newpanel)
      {
        case ViewModels.LogicDAQViewModel.SignalTabPanelNumber: 
          CurrentZoomPanel = mSignalViewModel;
          if (mSignalViewModel.DigitalScrollViewer == null)
          {
            shallrefreshscrollbars = true;
          }
          break;
        case ViewModels.LogicDAQViewModel.PGTabPanelNumber: 
          CurrentZoomPanel = mPGViewModel;
          if (mPGViewModel.DigitalScrollViewer == null)
          {
            shallrefreshscrollbars = true;
          }
          break;
        // The options panel and any other index have no zoomable panel.
        case ViewModels.LogicDAQViewModel.OptionsTabPanelNumber: CurrentZoomPanel = null; break;
        default: CurrentZoomPanel = null; break;
      }
    
      // from this we identify CurrentPanel
      base.OnTabPanelChanged(oldpanel, newpanel);

      if (shallrefreshscrollbars)
      {
        LocalEventAggregator.GetEvent<Infrastructure.Events.RefreshScrollBars>().Publish(null);
      }


    }

    /// <summary>
    /// Only the string "Loaded" triggers work here. It publishes a scroll bar refresh when either
    /// the signal or the PG panel still lacks its scroll viewer. Every argument, including
    /// non-strings, is still passed on to the base class.
    /// </summary>
    public override void GeneralNotification(object sender, object arg)
    {
      string tsk = arg as string;
      if (tsk != null)
        switch (tsk)
        {
          case "Loaded":
            if ((mSignalViewModel.DigitalScrollViewer == null)||(mPGViewModel.DigitalScrollViewer == null))
            {
              LocalEventAggregator.GetEvent<Infrastructure.Events.RefreshScrollBars>().Publish(null);
            }
            break;
        }

      base.GeneralNotification(sender, arg);
    }


    #endregion

  }
}
