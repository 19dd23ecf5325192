/*
 * Builds, wires and drives the view models for one device panel that combines balancing,
 * time-signal and FFT displays, and forwards device events to them. CreateViewModels creates every
 * view model with a tag from ViewModelTags and shares cursor groups, plane headers and the plane
 * count among them; the event handlers then assume those fields are set. SignalNewDeviceMode
 * resets the views through SignalNewMeasure(null), pushes the new mode and plane count, then sends
 * balance command "0". Command strings "0"–"3" go to the balance view model and "100"–"103" to the
 * setup view model, and only while no capture runs.
 */
using System;
using System.Windows;
using System.Xaml;

using ComponentsWPF.Device.ViewModels;
using ComponentsWPF.ViewModels;
using BalanceViewModel = ComponentsWPF.Device.ViewModels.BalanceViewModel;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Interfaces;

using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;


using VibroDAQ.Hardware;
using VibroDAQ.ViewModels;
using VibroDAQ.Views;

using CommonServiceLocator;


namespace VibroDAQ
{
  /// <summary>
  /// Subclass of ViewModelCoordinatorBase that fills in its creation and event hooks; the fields it
  /// reads but does not declare here (UsedHardware, actualPGChannelsCount, digitalEnabled,
  /// IsCaptureRunning and others) come from that base class.
  /// </summary>
  class Coordinator : ViewModelCoordinatorBase
  {
    /// <summary>
    /// Integer tags passed to each view model constructor. Single view models count up from 1;
    /// per-channel kinds start at separate bases spaced ten apart and add the channel index, so the
    /// FFT config for the second channel (i = 1) gets 100 + 1 = 101. Each block therefore fits up
    /// to ten channels.
    /// </summary>
    private enum ViewModelTags
    {
      vmtNone = 0,

      vmtVibroDAQViewModel = 1,
      vmtCaptureViewModel,
      vmtJumpViewModel,
      vmtZoomViewModel,
      vmtVibroDAQsetupViewModel,
      vmtDigitalChannelListViewModel,
      vmtAnalogCursorMeasurementsViewModel,
      vmtBalanceCommandsViewModel,
      vmtFFTAnalogCursorMeasurementsViewModel,
      vmtSignalViewModel,
      vmtFftViewModel,
      vmtCursorGroupViewModel,
      vmtFftCursorGroupViewModel,
      vmtLocalStatusViewModel,
      vmtBalanceSignalParametersViewModelA,
      vmtBalanceSignalParametersViewModelB,
      vmtBalanceSignalParametersViewModelC,
      vmtBalanceSignalParametersViewModelD,
      vmtBalancePlaneViewModelA,
      vmtBalancePlaneViewModelB,
      vmtBalancePlaneViewModelC,
      vmtBalancePlaneViewModelD,
      vmtBalanceViewModel,
      vmtFFTChannelConfigViewModelA = 100,
      vmtCursorDiffViewModelA = 110,
      vmtCursorPosViewModelA = 120,
      vmtFFTCursorDiffViewModelA = 130,
      vmtFFTCursorPosViewModelA = 140,
      vmtSignalParametersViewModelA = 150,
      vmtFftParametersViewModelA = 160
    }


    /// <summary>
    /// Two cursor-difference and two cursor-position readouts are built for the time view and two
    /// of each for the FFT view, lettered A and B in their signatures.
    /// </summary>
    const int CursorDiffControls = 2;
    const int CursorPosControls = 2;

    /// <summary>
    /// These view models stay null until CreateViewModels runs; later handlers dereference most of
    /// them without a null check.
    /// </summary>
    internal VibroDAQViewModel mVibroDAQViewModel = null;

    internal CaptureViewModel mCaptureViewModel = null;
    internal JumpViewModel mJumpViewModel = null;
    internal ZoomViewModel mZoomViewModel = null;
    internal VibroDAQsetupViewModel mVibroDAQsetupViewModel = null;
    internal FFTChannelConfigViewModel[] mFFTChannelConfigViewModel = null;
    internal DigitalChannelListViewModel mDigitalChannelListViewModel = null;
    internal AnalogCursorMeasurementsViewModel mAnalogCursorMeasurementsViewModel = null;
    internal AnalogCursorMeasurementsViewModel mFFTAnalogCursorMeasurementsViewModel = null;
    internal BalanceCommandsViewModel mBalanceCommandsViewModel = null;

    internal SignalViewModel mSignalViewModel = null;
    internal FftViewModel mFftViewModel = null;
    internal CursorGroup mCursorGroupViewModel = null;
    internal CursorGroup mFftCursorGroupViewModel = null;
    internal LocalStatusViewModel mLocalStatusViewModel = null;
    internal BalanceSignalParametersViewModel mBalanceSignalParametersViewModelA = null;
    internal BalanceSignalParametersViewModel mBalanceSignalParametersViewModelB = null;
    internal BalanceSignalParametersViewModel mBalanceSignalParametersViewModelC = null;
    internal BalanceSignalParametersViewModel mBalanceSignalParametersViewModelD = null;
    internal BalancePlaneViewModel mBalancePlaneViewModelA = null;
    internal BalancePlaneViewModel mBalancePlaneViewModelB = null;
    internal BalancePlaneViewModel mBalancePlaneViewModelC = null;
    internal BalancePlaneViewModel mBalancePlaneViewModelD = null;
    internal BalanceViewModel mBalanceViewModel = null;

    internal CursorsDifferenceViewModel[] mCursorDiffViewModel = null;
    internal CursorPositionViewModel[] mCursorPosViewModel = null;
    internal CursorsDifferenceViewModel[] mFFTCursorDiffViewModel = null;
    internal CursorPositionViewModel[] mFFTCursorPosViewModel = null;
    internal SignalParametersViewModel[] mSignalParametersViewModel = null;
    internal SignalParametersViewModel[] mFftParametersViewModel = null;

    /// <summary>
    /// Uses an "as" cast, so it yields null when there is no hardware or when the hardware is not
    /// this module's Hardware type.
    /// </summary>
    internal Hardware.Hardware UsedVibroDaqHardware
    {
      get { return UsedHardware as Hardware.Hardware; }
    }

    /// <summary>
    /// ForceExit calls this with true and ShutDown calls it with false; when it is null, no session
    /// save happens.
    /// </summary>
    public Action<bool> SessionSaveHandler
    {
      get;
      set;
    }

    public Coordinator(DeviceInfo di, int pgchn)
      : this(di, null, pgchn)
    {
    }

    public Coordinator(DeviceInfo di, String fnm, int pgchn)
      : base(di, fnm, pgchn)
    {
    }

    /// <summary>
    /// Runs the save handler, then sets the "VibroMeasurementNumber" option back to 0 when options
    /// exist, and only then hands over to the base exit.
    /// </summary>
    public override void ForceExit(object o)
    {
      if (SessionSaveHandler != null)
        SessionSaveHandler(true);
      if (UsedHardwareContext.HardwareOptions != null)
        UsedHardwareContext.HardwareOptions.SetOption("VibroMeasurementNumber", 0);
      base.ForceExit(o);
    }

    public override void ShutDown(object o)
    {
      if (SessionSaveHandler != null)
        SessionSaveHandler(false);
      // Clearing and then adding null leaves the history with exactly one entry, which is null.
      UsedHardware.History.Clear();
      UsedHardware.History.Add(null);
      if (UsedHardwareContext.HardwareOptions != null)
        UsedHardwareContext.HardwareOptions.SetOption("VibroMeasurementNumber", 0);
      base.ShutDown(o);
    }

    protected override void CreateViewModels()
    {
      // The 2-plane balancing mode gives two planes; any other mode gives one. SignalNewDeviceMode
      // applies the same rule when the mode changes.
      int planesCount = 1;
      if (this.UsedDeviceMode == (int)DeviceModeType.dmtBasicAx2Dx0Rx2Pl2)
      {
        planesCount = 2;
      }

      // The four entries start as Visibility.Visible, the enum's default value. In one-plane mode
      // entry 1 (channel B) is hidden. The channel loop below indexes this array by channel, so it
      // assumes at most four analog channels.
      Visibility[] enableSensorPlaneArray = new Visibility[4];

      if (planesCount == 1)
      {
        enableSensorPlaneArray[1] = Visibility.Hidden;
      }

      // Time-view group "A" and FFT group "B". These must exist before the cursor readouts, the
      // signal views and the setup view model, because those copy the references in their
      // initializers.
      mCursorGroupViewModel = RegisterViewModel(new CursorGroup(
        (int)ViewModelTags.vmtCursorGroupViewModel)
      { Signature = "A" }
      );
      mFftCursorGroupViewModel = RegisterViewModel(new CursorGroup(
        (int)ViewModelTags.vmtFftCursorGroupViewModel,
        true)
      { Signature = "B" }
      );
      mLocalStatusViewModel = RegisterViewModel(new LocalStatusViewModel(
        (int)ViewModelTags.vmtLocalStatusViewModel)
      );

      mCursorDiffViewModel = new CursorsDifferenceViewModel[CursorDiffControls];
      for (int i = 0; i < CursorDiffControls; i++)
      {
        // The letter is computed as 'A' + i, so i = 0 gives signature "A_A" and i = 1 gives "A_B".
        // The false flag and the Time unit mark the time-view readouts; the FFT copies below pass
        // true, use Frequency and take the prefix "B_".
        mCursorDiffViewModel[i] = RegisterViewModel(new CursorsDifferenceViewModel(
          (int)ViewModelTags.vmtCursorDiffViewModelA + i,
          false,
          CursorType.X,
          CursorType.Y,
          CursorUnitType.Time)
        {
          Signature = String.Format("A_{0}", new string((Char)(Convert.ToInt32('A') + i), 1)),
          UsedCursorGroup = mCursorGroupViewModel
        }
          );
      }


      mCursorPosViewModel = new CursorPositionViewModel[CursorPosControls];
      for (int i = 0; i < CursorPosControls; i++)
      {
        mCursorPosViewModel[i] = RegisterViewModel(new CursorPositionViewModel(
          (int)ViewModelTags.vmtCursorPosViewModelA + i,
          false,
          CursorType.X,
          CursorUnitType.Time)
        {
          Signature = String.Format("A_{0}", new string((Char)(Convert.ToInt32('A') + i), 1)),
          UsedCursorGroup = mCursorGroupViewModel
        }
          );
      }

      mFFTCursorDiffViewModel = new CursorsDifferenceViewModel[CursorDiffControls];
      for (int i = 0; i < CursorDiffControls; i++)
      {
        mFFTCursorDiffViewModel[i] = RegisterViewModel(new CursorsDifferenceViewModel(
          (int)ViewModelTags.vmtFFTCursorDiffViewModelA + i,
          true,
          CursorType.X,
          CursorType.Y,
          CursorUnitType.Frequency)
        {
          Signature = String.Format("B_{0}", new string((Char)(Convert.ToInt32('A') + i), 1)),
          UsedCursorGroup = mFftCursorGroupViewModel
        }
          );
      }


      mFFTCursorPosViewModel = new CursorPositionViewModel[CursorPosControls];
      for (int i = 0; i < CursorPosControls; i++)
      {
        mFFTCursorPosViewModel[i] = RegisterViewModel(new CursorPositionViewModel(
          (int)ViewModelTags.vmtFFTCursorPosViewModelA + i,
          true,
          CursorType.X,
          CursorUnitType.Frequency)
        {
          Signature = String.Format("B_{0}", new string((Char)(Convert.ToInt32('A') + i), 1)),
          UsedCursorGroup = mFftCursorGroupViewModel
        }
          );
      }



      // The time and FFT measurement panels both hide their capture-mode control and differ only
      // in signature, "A" and "B".
      mAnalogCursorMeasurementsViewModel = RegisterViewModel(
        new AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtAnalogCursorMeasurementsViewModel)
      {
        Signature = "A",
        CaptureModeVisibility = Visibility.Collapsed,
      }
      );

      mFFTAnalogCursorMeasurementsViewModel = RegisterViewModel(
        new AnalogCursorMeasurementsViewModel((int)ViewModelTags.vmtFFTAnalogCursorMeasurementsViewModel)
      {
        Signature = "B",
        CaptureModeVisibility = Visibility.Collapsed,
      }
      );
      mBalanceCommandsViewModel = RegisterViewModel(
        new BalanceCommandsViewModel((int)ViewModelTags.vmtBalanceCommandsViewModel)
      {
        Signature = "A"
      }
      );
      mCaptureViewModel = RegisterViewModel(new CaptureViewModel(
                  (int)ViewModelTags.vmtCaptureViewModel)
      );
      mJumpViewModel = RegisterViewModel(new JumpViewModel(
                  (int)ViewModelTags.vmtJumpViewModel)
      );
      mZoomViewModel = RegisterViewModel(new ZoomViewModel(
                  (int)ViewModelTags.vmtZoomViewModel)
      );
      // Zoomer takes the zoom view model through an "as" cast, so it is null if that type does not
      // implement IZoomer.
      Zoomer = mZoomViewModel as IZoomer;


      // The channel count comes from a hardware option and must be a boxed Int32. It stays 0 when
      // there is no hardware or no such option; the arrays are then empty and every per-channel
      // loop elsewhere does nothing.
      int cfgChannelsCount = 0;
      if (UsedHardware != null)
      {
        var usd = UsedHardware.GetOption(OptionKey.okAnalogChannelsMaxCount, null);
        if (usd != null)
          cfgChannelsCount = (Int32)usd;
      }
      mFFTChannelConfigViewModel = new FFTChannelConfigViewModel[cfgChannelsCount];
      mSignalParametersViewModel = new SignalParametersViewModel[cfgChannelsCount];
      mFftParametersViewModel = new SignalParametersViewModel[cfgChannelsCount];
      // For each channel i, the tag is the kind's base plus i and the letter is 'A' + i. The FFT
      // parameter signature adds an "F" prefix, so channel A gets "FA", the same signature the FFT
      // view model uses.
      for (int i = 0; i < cfgChannelsCount; i++)
      {
        mFFTChannelConfigViewModel[i] = RegisterViewModel(new FFTChannelConfigViewModel(
          (int)ViewModelTags.vmtFFTChannelConfigViewModelA + i)
        {
          Signature = new string((Char)(Convert.ToInt32('A') + i), 1),
          Channel = new string((Char)(Convert.ToInt32('A') + i), 1)
        }
          );

        mSignalParametersViewModel[i] = RegisterViewModel(new SignalParametersViewModel(
          (int)ViewModelTags.vmtSignalParametersViewModelA + i)
        {
          Signature = new string((Char)(Convert.ToInt32('A') + i), 1),
          Channel = new string((Char)(Convert.ToInt32('A') + i), 1),
          SPVisibility = enableSensorPlaneArray[i],
          ProbeCouplingVisibility = Visibility.Collapsed
        }
          );

        mFftParametersViewModel[i] = RegisterViewModel(new SignalParametersViewModel(
          (int)ViewModelTags.vmtFftParametersViewModelA + i)
        {
          Signature = String.Format("F{0}", Convert.ToChar((Int32)'A' + i)),
          Channel = new string((Char)(Convert.ToInt32('A') + i), 1),
          SPVisibility = enableSensorPlaneArray[i],
          WindowVisibility = Visibility.Visible,
          ProbeCouplingVisibility = Visibility.Collapsed
        }
          );
      }

      // Same pattern as the analog count: the digital channel count falls back to 0 without
      // hardware or without the option.
      int digChnCount = 0;
      if (null != UsedHardware)
      {
        var usd = UsedHardware.GetOption(OptionKey.okDigitalChannelsMaxCount, null);
        if (null != usd)
          digChnCount = (Int32)usd;
      }
      mDigitalChannelListViewModel = RegisterViewModel(new DigitalChannelListViewModel(
          (int)ViewModelTags.vmtDigitalChannelListViewModel,
          digChnCount,
          actualPGChannelsCount)
      {
        LogicOptionsEnabled = digitalEnabled,
        ScopeOptionsEnabled = analogEnabled
      }
      );

      // The four planes are created before the balance signal parameter view models, because each
      // of those copies its plane's PlaneHeader. Swapping the order would dereference a null
      // field.
      mBalancePlaneViewModelA = RegisterViewModel(new BalancePlaneViewModel(
        (int)ViewModelTags.vmtBalancePlaneViewModelA)
      {
        Signature = "A",
        PlaneHeader = "A"
      }
        );

      mBalancePlaneViewModelB = RegisterViewModel(new BalancePlaneViewModel(
        (int)ViewModelTags.vmtBalancePlaneViewModelB)
      {
        Signature = "B",
        PlaneHeader = "B"
      }
        );

      mBalancePlaneViewModelC = RegisterViewModel(new BalancePlaneViewModel(
        (int)ViewModelTags.vmtBalancePlaneViewModelC)
      {
        Signature = "C",
        PlaneHeader = "C"
      }
        );

      mBalancePlaneViewModelD = RegisterViewModel(new BalancePlaneViewModel(
        (int)ViewModelTags.vmtBalancePlaneViewModelD)
      {
        Signature = "D",
        PlaneHeader = "D"
      }
        );

      // Every sensor slot A–D is built whatever the plane count; only PlanesCount tells them how
      // many planes are active, and SignalNewDeviceMode updates it later.
      mBalanceSignalParametersViewModelA = RegisterViewModel(new BalanceSignalParametersViewModel(
        (int)ViewModelTags.vmtBalanceSignalParametersViewModelA)
      {
        Signature = "A",
        PlanesCount = planesCount,
        Plane = mBalancePlaneViewModelA.PlaneHeader
      }
        );

      mBalanceSignalParametersViewModelB = RegisterViewModel(new BalanceSignalParametersViewModel(
        (int)ViewModelTags.vmtBalanceSignalParametersViewModelB)
      {
        Signature = "B",
        PlanesCount = planesCount,
        Plane = mBalancePlaneViewModelB.PlaneHeader
      }
        );

      mBalanceSignalParametersViewModelC = RegisterViewModel(new BalanceSignalParametersViewModel(
        (int)ViewModelTags.vmtBalanceSignalParametersViewModelC)
      {
        Signature = "C",
        PlanesCount = planesCount,
        Plane = mBalancePlaneViewModelC.PlaneHeader
      }
        );

      mBalanceSignalParametersViewModelD = RegisterViewModel(new BalanceSignalParametersViewModel(
        (int)ViewModelTags.vmtBalanceSignalParametersViewModelD)
      {
        Signature = "D",
        PlanesCount = planesCount,
        Plane = mBalancePlaneViewModelD.PlaneHeader
      }
        );

      mBalanceViewModel = RegisterViewModel(new BalanceViewModel((int)ViewModelTags.vmtBalanceViewModel,
        planesCount,
        4));



      // With one plane, both values are 2. With two planes, ExactPlaneA is 1 and ExactPlaneF is 0.
      int ExactPlaneA = 1 == planesCount ? 2 : 1;
      int ExactPlaneF = 1 == planesCount ? 2 : 0;
      // Takes the digital channel list created above, so the list must be registered first.
      mSignalViewModel = RegisterViewModel(new SignalViewModel(
                  (int)ViewModelTags.vmtSignalViewModel,
                  ExactPlaneA)
      {
        Signature = "A",
        UsedCursorGroup = mCursorGroupViewModel,
        UsedDigitalChannelsList = mDigitalChannelListViewModel,
        IsBalanceDevice = true
      }
      );

      mFftViewModel = RegisterViewModel(new FftViewModel(
        (int)ViewModelTags.vmtFftViewModel,
        ExactPlaneF)
      {
        Signature = "FA",
        UsedCursorGroup = mFftCursorGroupViewModel,
        IsBalanceDevice = true
      }
      );

      mVibroDAQViewModel = RegisterViewModel(new VibroDAQViewModel(
                  (int)ViewModelTags.vmtVibroDAQViewModel)
      );
      // The buffer limit comes from the device info. This view model shares the time-view cursor
      // group and gets the same plane count as the balance models.
      mVibroDAQsetupViewModel = RegisterViewModel(new VibroDAQsetupViewModel(
        (int)ViewModelTags.vmtVibroDAQsetupViewModel)
      {
        BufferMaxSize = UsedDeviceInfo.MaxBufferSize,
        UsedCursorGroup = mCursorGroupViewModel,
        PlanesCount = planesCount
      }
      );
    }

    /// <summary>
    /// The main view is resolved from the service locator rather than constructed here.
    /// </summary>
    protected override FrameworkElement CreateMainView()
    {
      return ServiceLocator.Current.GetInstance<VibroDAQView>();
    }


    #region Event handlers

    /// <summary>
    /// Passes one measure, which may be null (as when called from SignalNewDeviceMode), to every
    /// measure-aware view model. The digital list and both cursor groups are initialized before the
    /// views and cursor readouts that reference them. The measurement panels and the balance plane
    /// and signal parameter view models are not included.
    /// </summary>
    public override void SignalNewMeasure(Measure msr)
    {
      #region Measure signal

      mDigitalChannelListViewModel.InitFromMeasure(msr);
      mCursorGroupViewModel.InitFromMeasure(msr);
      mFftCursorGroupViewModel.InitFromMeasure(msr);
      mSignalViewModel.InitFromMeasure(msr);
      mFftViewModel.InitFromMeasure(msr);

      for (int i = 0; i < mSignalParametersViewModel.Length; i++)
      {
        mSignalParametersViewModel[i].InitFromMeasure(msr);
      }
      for (int i = 0; i < mFftParametersViewModel.Length; i++)
      {
        mFftParametersViewModel[i].InitFromMeasure(msr);
      }
      for (int i = 0; i < mCursorPosViewModel.Length; i++)
      {
        mCursorPosViewModel[i].InitFromMeasure(msr);
      }
      for (int i = 0; i < mFFTCursorPosViewModel.Length; i++)
      {
        mFFTCursorPosViewModel[i].InitFromMeasure(msr);
      }
      for (int i = 0; i < mCursorDiffViewModel.Length; i++)
      {
        mCursorDiffViewModel[i].InitFromMeasure(msr);
      }
      for (int i = 0; i < mFFTCursorDiffViewModel.Length; i++)
      {
        mFFTCursorDiffViewModel[i].InitFromMeasure(msr);
      }
      mVibroDAQViewModel.InitFromMeasure(msr);

      mBalanceViewModel.InitFromMeasure(msr);
      #endregion
    }

    /// <summary>
    /// This override is empty and does not call the base, so log-viewer level changes cause no
    /// action on this coordinator.
    /// </summary>
    public override void OnLogViewerLVChanged(int newLV)
    {
    }

    /// <summary>
    /// The mode is stored first so the InitDeviceMode calls read the new value.
    /// SignalNewMeasure(null) then resets the views. dmi and dmd go to the setup view model's mode
    /// selector and header, and dei and aei enable the digital and analog options.
    /// </summary>
    protected override void SignalNewDeviceMode(DeviceModeType dmt, string dmd, int dmi, bool dei, bool aei)
    {
      UsedDeviceMode = (int)dmt;
      SignalNewMeasure(null);

      mSignalViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
      mFftViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
      mVibroDAQViewModel.InitDeviceMode((DeviceModeType)UsedDeviceMode);
      mDigitalChannelListViewModel.NewChannelsCount(actualDigitalChannelsCount, isDigitalChannelsHalfCount, actualPGChannelsCount);

      mVibroDAQsetupViewModel.DeviceModeSelectedIndex = dmi;
      mVibroDAQsetupViewModel.DeviceHeaderModeDescription = dmd;
      mDigitalChannelListViewModel.LogicOptionsEnabled = dei;
      mDigitalChannelListViewModel.ScopeOptionsEnabled = aei;
      // Each FFT channel config takes the analog-enable flag and resyncs its trigger. With zero
      // channels this loop does nothing.
      for (int i = 0; i < mFFTChannelConfigViewModel.Length; i++)
      {
        mFFTChannelConfigViewModel[i].ScopeOptionsEnabled = aei;
        mFFTChannelConfigViewModel[i].ResyncTrigger();
      }

      int planesCount = 1;
      // The 2-plane balancing mode is the only mode that gives two balancing planes. The new count is pushed to
      // every view that depends on it.
      if (dmt == DeviceModeType.dmtBasicAx2Dx0Rx2Pl2)
      {
        planesCount = 2;
      }
      mBalanceSignalParametersViewModelA.PlanesCount = planesCount;
      mBalanceSignalParametersViewModelB.PlanesCount = planesCount;
      mBalanceSignalParametersViewModelC.PlanesCount = planesCount;
      mBalanceSignalParametersViewModelD.PlanesCount = planesCount;
      mBalanceViewModel.PlanesCount = planesCount;
      mVibroDAQsetupViewModel.PlanesCount = planesCount;

      // Sends balance command "0" after the mode change. Through CommandVibro it is dropped while
      // a capture runs or when the balance view model refuses it.
      CommandVibro("0");
    }

    /// <summary>
    /// Both graph views check their rendering on every periodic tick before the base check runs.
    /// </summary>
    protected override void OnPeriodicCheck()
    {
      mSignalViewModel.CheckRenderGraphs();
      mFftViewModel.CheckRenderGraphs();

      base.OnPeriodicCheck();
    }

    /// <summary>
    /// Three cases. Running with logging: options are locked, and FFT is enabled unless fftdi is
    /// set; for example, fftdi = true gives LogFFTDisable = true and IsFftEnabled = false. Running
    /// without logging: options are locked, FFT is enabled, and the balance view model is told a
    /// capture is starting. Stopped: FFT is re-enabled, the balance view model is told the capture
    /// is stopping, and options are unlocked only if no balance session is in progress.
    /// </summary>
    protected override void OnCaptureRunStateChanged(bool iscptrrun, bool logact, bool fftdi)
    {
      if (iscptrrun)
      {
        if (logact)
        {
          SetupAllOptions(false);
          mVibroDAQViewModel.LogFFTDisable = fftdi;
          mVibroDAQViewModel.IsFftEnabled = !fftdi;
        }
      }
      if (iscptrrun && !logact)
      {
        SetupAllOptions(false);
        mVibroDAQViewModel.LogFFTDisable = false;
        mVibroDAQViewModel.IsFftEnabled = true;
        mBalanceViewModel.StartingCapture();
      }
      if (!iscptrrun)
      {
        if (!mBalanceViewModel.VibroSessionInProgress())
        {
          SetupAllOptions(true);
        }
        mVibroDAQViewModel.LogFFTDisable = false;
        mVibroDAQViewModel.IsFftEnabled = true;
        mBalanceViewModel.StoppingCapture();
      }

      base.OnCaptureRunStateChanged(iscptrrun, logact, fftdi);
    }

    /// <summary>
    /// Each target is null-checked, so this can be called before CreateViewModels without throwing;
    /// targets not yet created are skipped.
    /// </summary>
    public override void SetupAllOptions(bool enable)
    {
      if (mVibroDAQsetupViewModel != null)
        mVibroDAQsetupViewModel.AllOptionsEnabled = enable;
      if ((mSignalParametersViewModel != null))
      {
        for (int i = 0; i < mSignalParametersViewModel.Length; i++)
        {
          mSignalParametersViewModel[i].AllOptionsEnabled = enable;
        }
      }
      if ((mFftParametersViewModel != null))
      {
        for (int i = 0; i < mFftParametersViewModel.Length; i++)
        {
          mFftParametersViewModel[i].AllOptionsEnabled = enable;
        }
      }
      if (mAnalogCursorMeasurementsViewModel != null)
        mAnalogCursorMeasurementsViewModel.AllOptionsEnabled = enable;
      if (mFFTAnalogCursorMeasurementsViewModel != null)
        mFFTAnalogCursorMeasurementsViewModel.AllOptionsEnabled = enable;
      if (mFftViewModel != null)
        mFftViewModel.AllOptionsEnabled = enable;
    }

    /// <summary>
    /// Logger views in both graphs are shown only when logger data exists. The start value is reset
    /// to 0 in either case, before the base handles the change.
    /// </summary>
    protected override void OnUsedLoggerDataChanged(LoggerData uld)
    {
      if (null == uld)
      {
        mSignalViewModel.LoggerViewVisibility = Visibility.Collapsed;
        mFftViewModel.LoggerViewVisibility = Visibility.Collapsed;
      }
      else
      {
        mSignalViewModel.LoggerViewVisibility = Visibility.Visible;
        mFftViewModel.LoggerViewVisibility = Visibility.Visible;
      }
      mSignalViewModel.LVBeginVal = 0;
      mFftViewModel.LVBeginVal = 0;

      base.OnUsedLoggerDataChanged(uld);
    }

    #endregion

    /// <summary>
    /// Returns false while any capture runs and for any code not listed. For example, "2" is left
    /// to the balance view model, "101" to the setup view model, and "50" always gives false.
    /// </summary>
    protected override bool CanCommandVibro(string cp)
    {
      if (!IsCaptureRunning)
      {
        switch (cp)
        {
          // Balance
          case "0":
          case "3":
          case "1":
          case "2":
            return mBalanceViewModel.CanCommandVibro(cp);

          // Setup
          case "100":
          case "101":
          case "102":
          case "103":
            return mVibroDAQsetupViewModel.CanCommandVibro(cp);
        }
      }

      return false;
    }

    protected override void CommandVibro(string cp)
    {
      // Goes through CanCommandVibro, so the capture-running check and the owning view model's own
      // check both gate execution.
      if (CanCommandVibro(cp))
      {
        switch (cp)
        {
          case "0":
          case "3":
          case "1":
          case "2":
            mBalanceViewModel.CommandVibro(cp);
            break;

          case "100":
          case "101":
          case "102":
          case "103":
            mVibroDAQsetupViewModel.CommandVibro(cp);
            break;
        }
      }
    }

    /// <summary>
    /// Rotor recalculation is delegated entirely to the setup view model's ISO calculation and its
    /// readiness check.
    /// </summary>
    protected override bool CanRunRotorRecalculate()
    {
      return mVibroDAQsetupViewModel.ISOcalculationOk();
    }

    protected override void RunRotorRecalculate()
    {
      mVibroDAQsetupViewModel.ISOcalculation();
    }


    protected override bool CanStartCapture()
    {
      // The base conditions are checked first; the balance view model can still veto a start the
      // base allows.
      if (!base.CanStartCapture())
        return false;

      return (mBalanceViewModel.CanStartCapture());
    }

    /// <summary>
    /// The analog bitmap is always taken from the time-signal view, whichever tab is shown.
    /// </summary>
    protected override bool SaveAnalogBitmap(System.IO.Stream stream, String fmt)
    {
      return mSignalViewModel.SaveAnalogBitmap(stream, fmt);
    }

    /// <summary>
    /// Multi-channel displays write channel B before channel A. None and unknown sets write
    /// nothing.
    /// </summary>
    protected override Channel[] GetOrderedAnalogChannelsToWrite()
    {
      // The order follows the signal view's current channel set. Only channels A and B are ever
      // listed, even when more analog channels exist.
      switch (mSignalViewModel.DisplayChannelSet)
      {
        case ChannelDisplaySetType.Both:
        case ChannelDisplaySetType.Sum:
        case ChannelDisplaySetType.Diff:
        case ChannelDisplaySetType.XY:
          return new Channel[] { Channel.B, Channel.A };

        case ChannelDisplaySetType.B:
          return new Channel[] { Channel.B };

        case ChannelDisplaySetType.A:
          return new Channel[] { Channel.A };

        case ChannelDisplaySetType.None:
        default:
          return new Channel[] { };
      }
    }

    public override void OnTabPanelChanged(int oldpanel, int newpanel)
    {
      // Both graph views save their settings on every tab change, before the zoom target switches.
      mSignalViewModel.SaveIni();
      mFftViewModel.SaveIni();

      switch (newpanel)
      {
        // Zoom applies only to the signal and FFT tabs. The balance tab syncs balance options only
        // when CanShutDown(null) allows it.
        case VibroDAQViewModel.BalanceTabPanelNumber:
          CurrentZoomPanel = null;
          if (CanShutDown(null))
            mBalanceViewModel.SyncOptions();
          break;

        case VibroDAQViewModel.SignalTabPanelNumber:
          CurrentZoomPanel = mSignalViewModel;
          break;

        case VibroDAQViewModel.FftTabPanelNumber:
          CurrentZoomPanel = mFftViewModel;
          break;

        case VibroDAQViewModel.OptionsTabPanelNumber:
          CurrentZoomPanel = null;
          break;

        default:
          CurrentZoomPanel = null;
          break;
      };

      // The new tab number is stored as the "CaptureStartedOnTabNumber" option only when both the
      // context and its options exist.
      if ((UsedHardwareContext != null) &&
          (UsedHardwareContext.HardwareOptions != null))
        UsedHardwareContext.HardwareOptions.SetOption("CaptureStartedOnTabNumber",
            newpanel);

      base.OnTabPanelChanged(oldpanel, newpanel);
    }

    public override void GeneralNotification(Object sender, Object arg)
    {
      String dmg;
      // Only the string argument "Sensors" is handled here. It copies the balance view model's
      // sensor names into the four balance signal parameter view models, which requires the sensor
      // array to hold at least four entries. The base class receives every notification.
      if ((dmg = (arg as String)) != null)
      {
        if (dmg == "Sensors")
        {
          Sensor[] sensors = mBalanceViewModel.Sensors;
          mBalanceSignalParametersViewModelA.SensorName = GetSensorName(sensors, 0);
          mBalanceSignalParametersViewModelB.SensorName = GetSensorName(sensors, 1);
          mBalanceSignalParametersViewModelC.SensorName = GetSensorName(sensors, 2);
          mBalanceSignalParametersViewModelD.SensorName = GetSensorName(sensors, 3);

        }
      }
      base.GeneralNotification(sender, arg);
    }
    /// <summary>
    /// Returns the sensor's name for the index, or "n.a" when that entry is null.
    /// </summary>
    private String GetSensorName(Sensor[] Sensors, int sensorIdx)
    {
      if (Sensors[sensorIdx] != null)
      {
        return Sensors[sensorIdx].Name;
      }
      else
      {
        return "n.a";
      }
    }
  }
}
