/*
 * Shows one captured measure as two bitmap graphs: an analog plot of channels A and B, and a
 * digital plot of bit lanes or interpreter blocks. Around them it keeps axis legends, cursor
 * lines, trigger lines and zoom state. InitViewInterface must run first to collect the view
 * elements and create the presenters. InitFromMeasure then loads the buffers, sets the visible
 * sample range XBegin..XEnd and runs auto-range. Each change ORs a RenderChangeType bit into
 * PendingRenderingRequests and calls RequestRenderGraphs; RenderGraphs reads those bits, rebuilds
 * the shared per-pixel caches through PrepareBuffers when needed, and clears them. Splitter sizes
 * are read from and written to an ini section named by the coordinator.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Globalization;
using Nini.Config;
using ComponentsWPF.Controls;
using Unity;
using CommonServiceLocator;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using CursorType = Infrastructure.CursorType;

namespace ComponentsWPF
{
namespace Device
{
namespace ViewModels
{
/// <summary>
/// One instance serves one signal panel. RenderGraphs draws only while the coordinator's
/// CurrentZoomPanel is this instance, so a panel that is not current keeps its pending flags until
/// it becomes current.
/// </summary>
public class SignalViewModel : ViewModelBase
{
  /// <summary>
  /// Read once, when the class is first used, because the field is static readonly. The cache
  /// arrays built in the constructor take their length from this value.
  /// </summary>
  private static readonly double MaxScreenWidth = SystemParameters.VirtualScreenWidth;
  private static readonly double MaxScreenHeight = SystemParameters.VirtualScreenWidth;
  //
  private const int YLegendVMargin = 5;
  private const int YLegendVShift = -6;
  /// <summary>
  /// Width of each X tick label box. PrepareXALegend and PrepareXDLegend place a label at its tick
  /// x minus half of this width, that is 20 px to the left.
  /// </summary>
  private const int XLegendBoxWidth = 40;
  /// <summary>
  /// Width of one cursor letter label in CursorLegend. The label is centred on the cursor and
  /// clamped so at least half of it stays inside the canvas.
  /// </summary>
  private const int XCursorLegendBox = 10;
  private const int TriggerLineSegLen = 4;
  private const int TriggerLineGapLen = 2;
  /// <summary>
  /// Pixel inset used by InitializeCursorPositions for the first X and Y cursor placement, counted
  /// from the left and right edges.
  /// </summary>
  private const int InitialCursorMargin = 5;
  /// <summary>
  /// Pixels cut from the top and bottom of each digital lane. The same value is the minimum width:
  /// at or below it, PrepareBuffers, RenderAnalogSignal and RenderDigitalSignal do nothing.
  /// </summary>
  private const int DigitalChannelSignalPad = 4;
  /// <summary>
  /// Grid lines are dotted with one pixel on and three pixels off. DrawGridLine steps by the sum of
  /// these two values.
  /// </summary>
  private const int AnalogGridFullDots = 1;
  private const int AnalogGridEmptyDots = 3;
  /// <summary>
  /// Index of the digital channel list instance whose scroll viewer and row height this view
  /// follows. Height events for any other instance are ignored.
  /// </summary>
  private const int DigitalChannelsListInstanceNumber = 0;
  private const int DigitalRenderAlgo = 1;
  /// <summary>
  /// Interval handed to Coordinator.SetTimerIntervall by RequestRenderGraphs when a measure is
  /// loaded, so that several changes can merge into one render.
  /// </summary>
  private const int RenderingDelay = 10;

  /// <summary>
  /// Bit flags collected in PendingRenderingRequests. Each one tells RenderGraphs which legends,
  /// caches or graphs must be redrawn. Callers OR bits in, and casting -1 to this type sets them
  /// all for a full redraw.
  /// </summary>
  private enum RenderChangeType
  {
    rctNone = 0,
    rctAnalogHeight = (1 << 0),
    rctDigitalHeight = (1 << 1),
    rctAnalogWidth = (1 << 2),
    rctXRegion = (1 << 3),
    rctYRegion = (1 << 4),
    rctData = (1 << 5),
    rctYShiftA = (1 << 6),
    rctYShiftB = (1 << 7),
    rctYShiftD = (1 << 8),
    rctAnalogData = (1 << 9),
    rctDigitalWidth = (1 << 10),
  }
  
  /// <summary>
  /// Ratio of the new probe to the previous probe for each channel. CalculateProbeDif sets it in
  /// InitFromMeasure, and OnAnalogTriggerMoved passes it to HandleAnalogTriggerMoved to decide
  /// whether clamping applies.
  /// </summary>
  private double probeDifA;
  private double probeDifB;
  /// <summary>
  /// Auto-range setting as it was seen on the previous measure. When it changes from false to true,
  /// DoAutoRange clears the over-range latch.
  /// </summary>
  private bool prevAutoSettingA;
  private bool prevAutoSettingB;

  /// <summary>
  /// Over-range latch for each channel. DoAutoRange sets it on an over-range and stops raising the
  /// gain while it is set. A probe change or a small peak-to-peak ratio clears it again.
  /// </summary>
  private bool hadOverRangeA;
  private bool hadOverRangeB;
  /// <summary>
  /// Sets default acquisition values and allocates the caches. When a coordinator is available, it
  /// also loads the channel display set list, subscribes to local events and reads the splitter
  /// sizes from the ini section. A nonzero cdslwm becomes the list's WorkMode.
  /// </summary>
  public SignalViewModel(int tg, int cdslwm = 1) : base(tg)
  {
    // These defaults stand until InitViewInterface reads the hardware options or InitFromMeasure
    // reads a measure's capture options.
    samplingRate = 200000000;
    GainA = 2000;
    GainB = 2000;
    ProbeA = 1;
    ProbeB = 1;
    YAShiftFactor = .5;
    YBShiftFactor = .5;
    XBeginMax = 0;
    XBeginVal = 0;
    LoggerViewVisibility = Visibility.Collapsed;
    LVBeginMax = 0;
    LVBeginVal = 0;
    quietTrigger = true;
    quietTriggerB = true;
    TriggerMinLevel = -1;
    TriggerMaxLevel = 1;
    TriggerLevel = 0;
    triggerEnabled = false;
    TriggerMinLevelB = -1;
    TriggerMaxLevelB = 1;
    TriggerLevelB = 0;
    triggerEnabledB = false;
    quietTrigger = false;
    quietTriggerB = false;
    dragMode = TriggerDragModeType.tdmtNone;
    dragModeB = TriggerDragModeType.tdmtNone;
    // Placeholder sizes. InitViewInterface replaces them with the containers' actual sizes, and
    // the size-changed handlers keep them current after that.
    AnalogGraphSize = new Size(1,1);
    DigitalGraphSize = new Size(1,1);
    // Current and pending modes start equal and not dmtNone. Because of that, InitDeviceMode only
    // records later modes until InitViewInterface consumes the pending one.
    CurrentDeviceMode = DeviceModeType.dmtBasicAx2Dx16Rx1;
    PendingDeviceMode = DeviceModeType.dmtBasicAx2Dx16Rx1;
    // IsContinued false makes the first InitFromMeasure reset the zoom to the full buffer. Later
    // measures keep the zoom when their buffer length matches.
    IsContinued = false;
    AnalogGraphRowY = 5000;
    DigitalGraphRowY = 5000;
    ControlsColumnX = 1500;
    GraphsColumnX = 8500;
    // With the defaults, 5000/(5000+5000) = 0.5 for the row split and 1500/(1500+8500) = 0.15 for
    // the column split. The ini values below replace these when present.
    VSplitterFactor = (double)AnalogGraphRowY / (double)(AnalogGraphRowY + DigitalGraphRowY);
    HSplitterFactor = (double)ControlsColumnX / (double)(ControlsColumnX + GraphsColumnX);
    // Every cache is sized to the virtual screen width plus one. The cache loops index these
    // arrays by pixel column, so graph widths beyond that would run past them.
    TDataAMin = new double[(int)MaxScreenWidth + 1];
    TDataAMax = new double[(int)MaxScreenWidth + 1];
    TDataBMin = new double[(int)MaxScreenWidth + 1];
    TDataBMax = new double[(int)MaxScreenWidth + 1];
    TDataABMin = new double[(int)MaxScreenWidth + 1];
    TDataABMax = new double[(int)MaxScreenWidth + 1];
    TDataD = new int[(int)MaxScreenWidth + 1];
    TDataV = new int[(int)MaxScreenWidth + 1];
    IndirectBuf = new int[(int)MaxScreenWidth + 1];
    //
    ActualCursorX = ActualCursorY = ActualCursorZ = ActualCursorT = -1;
    //
    if (Coordinator != null)
    {
    //
      ChannelDisplaySetsList = Coordinator.GetOptionList(OptionListKey.olkChannelDisplaySet, null, true);
      // A cdslwm of 0 keeps whatever WorkMode the list already has.
      if (cdslwm != 0)
      {
        ChannelDisplaySetsList.WorkMode = cdslwm;
      }
      // CheckSelected maps the stored index to one valid for this list. If the result differs from
      // the current index, the setter stores it, publishes the change and applies the display set.
      ChannelDisplaySetsSelectedIndex = ChannelDisplaySetsList.CheckSelected(ChannelDisplaySetsSelectedIndex);
      // Seven handlers are subscribed here. DeregisterComponents unsubscribes the same seven, so
      // any handler added here must also be removed there.
      Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Subscribe(OnCursorPositionMoved, true);
      Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>().Subscribe(OnDigitalChannelsItemHeightChanged, true);
      Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Subscribe(OnDigitalChannelsVisualChanged, true);
      Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Subscribe(OnAnalogTriggerMoved, true);
      Coordinator.LocalEventAggregator.GetEvent<InterpreterActivated>().Subscribe(OnInterpreterActivated, true);
      Coordinator.LocalEventAggregator.GetEvent<RefreshScrollBars>().Subscribe(OnRefreshScrollBars, true);
      Coordinator.LocalEventAggregator.GetEvent<RequestSCursorSet>().Subscribe(OnCursorSRequest, true);
      // A missing section is created. This way, the reads below and a later SaveIni always work on
      // the same named section.
      string iniName = Coordinator.UsedIniConfigName;
      IniConfigSource iniSource = ServiceLocator.Current.GetInstance<IniConfigSource>();
      IConfig iniSec = iniSource.Configs[iniName];
      if(iniSec == null)
      {
        iniSource.AddConfig(iniName);
        iniSec = iniSource.Configs[iniName];
      }
      if (iniSec != null)
      {
        // Missing keys fall back to the same defaults as the constructor values above. With those
        // defaults, the factors come out as 0.5 and 0.15.
        AnalogGraphRowY = iniSec.GetInt("AnalogGraphRowY", 5000);
        DigitalGraphRowY = iniSec.GetInt("DigitalGraphRowY", 5000);
        ControlsColumnX = iniSec.GetInt("ControlsColumnX", 1500);
        GraphsColumnX = iniSec.GetInt("GraphsColumnX", 8500);
        VSplitterFactor = (double)AnalogGraphRowY / (double)(AnalogGraphRowY + DigitalGraphRowY);
        HSplitterFactor = (double)ControlsColumnX / (double)(ControlsColumnX + GraphsColumnX);
      }
    }
  }
  /// <summary>
  /// Unsubscribes the constructor's handlers, lets the base class deregister, and then saves the
  /// current splitter sizes to the ini section.
  /// </summary>
  public override void DeregisterComponents()
  {
    Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Unsubscribe(OnCursorPositionMoved);
    Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>().Unsubscribe(OnDigitalChannelsItemHeightChanged);
    Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Unsubscribe(OnDigitalChannelsVisualChanged);
    Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Unsubscribe(OnAnalogTriggerMoved);
    Coordinator.LocalEventAggregator.GetEvent<InterpreterActivated>().Unsubscribe(OnInterpreterActivated);
    Coordinator.LocalEventAggregator.GetEvent<RefreshScrollBars>().Unsubscribe(OnRefreshScrollBars);
    Coordinator.LocalEventAggregator.GetEvent<RequestSCursorSet>().Unsubscribe(OnCursorSRequest);
    base.DeregisterComponents();
    SaveIni();
  }
  private string _signature;
  public string Signature
  {
    get
    {
      return _signature;
    }
    set
    {
      _signature = value;
    }
  }
  /// <summary>
  /// Bitmap drawers for the two graphs. CreateAnalogGraph and CreateDigitalGraph build them once,
  /// and rendering and cursor drawing are skipped while either is null.
  /// </summary>
  private IGraphDrawing AnalogGraphPresenter;
  private IGraphDrawing DigitalGraphPresenter;
  /// <summary>
  /// Current measure. Null means no data, and most drawing, trigger and zoom paths test it first.
  /// </summary>
  private Measure UsedMeasure;
  //
  public DigitalChannelListViewModel UsedDigitalChannelsList;
  //
  private int DigitalGridVerticalSlots = Constants.DigitalGraphVerticalSlotsCount;
  //
  public ChannelDisplaySetType DisplayChannelSet = ChannelDisplaySetType.Both;
  //
  private RenderChangeType PendingRenderingRequests = RenderChangeType.rctNone;
  //
  private int ActualCursorX;
  /// <summary>
  /// Cursor positions in samples, as last received through CursorPositionMoved. A value of -1 means
  /// no position has arrived yet.
  /// </summary>
  private int ActualCursorY;
  private int ActualCursorZ;
  private int ActualCursorT;
  //
  private double[] AnalogDataBufferA;
  /// <summary>
  /// Sample buffers of the current measure, indexed by absolute sample number. Any of them may be
  /// null, and PrepareBuffers then keeps 0 or the previous value for that channel.
  /// </summary>
  private double[] AnalogDataBufferB;
  private int[] DigitalDataBuffer;
  /// <summary>
  /// Sample count of the current measure, or 0 when there is none. XEnd is kept at most
  /// BufferLength - 1 by the zoom and jump code.
  /// </summary>
  private int BufferLength
  {
    get;
    set;
  }
  /// <summary>
  /// Set while view parts or buffers are being replaced, so RenderGraphs and the cursor renderers
  /// skip the graph in question.
  /// </summary>
  private bool AnalogDisableRendering;
  private bool DigitalDisableRendering;
  /// <summary>
  /// Slot counts for the analog grid and X legend, taken from Constants. The Y legends span twice
  /// the vertical count plus one slot.
  /// </summary>
  private int AnalogGraphVerticalSlots;
  private int AnalogGraphHorizontalSlots;
  private int DigitalGraphHorizontalSlots;
  private Size AnalogGraphSize;
  private Size DigitalGraphSize;
  /// <summary>
  /// Rate passed to Measure.GetTimeForSampleCount to turn sample indexes into times for the X
  /// legends. A value of 0 suppresses the X and cursor legends.
  /// </summary>
  private double samplingRate;
  /// <summary>
  /// True after an area zoom sets the Y ranges explicitly. While it is set, the legends use those
  /// ranges instead of computing a symmetric axis. Zoom with ztAll clears it.
  /// </summary>
  private bool YRangeFixed;
  private double YALegendWidth;
  /// <summary>
  /// Gain and probe per channel, refreshed from the hardware options or the measure's capture
  /// options. On balance devices, the probe is forced to 1.
  /// </summary>
  private double GainA;
  private int ProbeA;
  private Canvas YALegendCanvas;
  private double YBLegendWidth;
  private double GainB;
  private int ProbeB;
  private Canvas YBLegendCanvas;
  private Canvas XAnalogLegendCanvas;
  private double XAnalogLegendHeight;
  private Canvas XDigitalLegendCanvas;
  private double XDigitalLegendHeight;
  private Canvas XAnalogCursorLegendCanvas;
  private double XAnalogCursorLegendHeight;
  private Canvas XDigitalCursorLegendCanvas;
  private double XDigitalCursorLegendHeight;
  /// <summary>
  /// Area zoom state. ZoomAreaMode arms the selection, a button press sets ZoomAreaSelectionStarted
  /// and records StartZoomAreaPoint, and the release records EndZoomAreaPoint and calls ZoomToArea.
  /// </summary>
  private bool ZoomAreaSelectionStarted = false;
  private bool _zoomareamode = false;
  /// <summary>
  /// Keeps the coordinator's zoom-area toggle in step with this flag. Only real changes are
  /// forwarded.
  /// </summary>
  private bool ZoomAreaMode
  {
    get
    {
      return _zoomareamode;
    }
    set
    {
      if (_zoomareamode != value)
      {
        _zoomareamode = value;
        Coordinator.Zoomer.ZoomAreaIsChecked = _zoomareamode;
      }
    }
  }
  private System.Windows.Point StartZoomAreaPoint;
  private System.Windows.Point EndZoomAreaPoint;
  // Containers
  private bool DisableXRangePropagation = false;
  // Cache for rendering data
  private bool quietTrigger;
  /// <summary>
  /// While true, TriggerValMoved does not publish AnalogTriggerMoved, although it still builds the
  /// hint text.
  /// </summary>
  private bool quietTriggerB;
  // M-V
  private Border AnalogGraphContener;
  /// <summary>
  /// View elements handed over by InitViewInterface. They stay null until then, which is why
  /// rendering is disabled before that call.
  /// </summary>
  private Border DigitalGraphContener;
  /// <summary>
  /// Overlay lines for 0 V and the saturation levels of A and B. ShiftYALegend and ShiftYBLegend
  /// position them or hide them.
  /// </summary>
  private Line ALine0V;
  private Line ALine0VB;
  private Line ASaturationHigh;
  private Line ASaturationLow;
  private Line ASaturationHighB;
  private Line ASaturationLowB;
  /// <summary>
  /// Trigger level lines. They are visible only between the start and the stop of a trigger slider
  /// drag.
  /// </summary>
  private Line aLineTriggerY;
  private Line aLineTriggerYB;
  //
  private Line ALineCursorY;
  /// <summary>
  /// Crosshair lines that follow the mouse, positioned in MouseMovement. The digital X line mirrors
  /// the analog X line so that both graphs show one position.
  /// </summary>
  private Line ALineCursorX;
  private Line DLineCursorX;
  //
  private Line ALineSelStartY;
  /// <summary>
  /// Start-of-selection lines for area zoom. CalculateSelectionArea shows them or hides them.
  /// </summary>
  private Line ALineSelStartX;
  //
  private Line ACursorX;
  /// <summary>
  /// Cursor lines for each graph. RenderOneCursor places them from the cursor group's sample
  /// positions, or hides them when the position lies outside XBegin..XEnd.
  /// </summary>
  private Line ACursorY;
  private Line ACursorZ;
  private Line ACursorT;
  private Line DCursorX;
  private Line DCursorY;
  private Line DCursorZ;
  private Line DCursorT;
  /// <summary>
  /// Selection cursor S. It is drawn only on the digital graph and set through OnCursorSRequest.
  /// </summary>
  protected Line DigitalCursorS { get; set; }
  /// <summary>
  /// Source of every cursor sample position. It must be set before cursors are drawn, placed or
  /// used for zooming.
  /// </summary>
  public CursorGroup UsedCursorGroup { get; set; }
  
  private Line DLineSelStartX;
  //
  private FrameworkElement YAContener;
  private FrameworkElement YBContener;
  private FrameworkElement XAContener;
  private FrameworkElement XACContener;
  private FrameworkElement XDContener;
  private FrameworkElement XDCContener;
  private UserControl SignalViewUserControl;
  private RowDefinition AnalogGraphRow;
  private RowDefinition DigitalGraphRow;
  private ColumnDefinition ControlsColumn;
  private ColumnDefinition GraphsColumn;
  //
  private DeviceModeType CurrentDeviceMode;
  public bool IsBalanceDevice { get; set; }
  /// <summary>
  /// A mode still waiting to be applied, where dmtNone means none. RenderGraphs applies it after
  /// drawing, and InitViewInterface consumes it on the first wiring.
  /// </summary>
  private DeviceModeType PendingDeviceMode;
  //
  private double VSplitterFactor;
  /// <summary>
  /// Splitter positions as fractions. VSplitterFactor is the analog row's share of both rows, and
  /// HSplitterFactor is the controls column's share of both columns.
  /// </summary>
  private double HSplitterFactor;
  /// <summary>
  /// Star sizes in the form they are stored in and loaded from the ini section.
  /// </summary>
  private int AnalogGraphRowY;
  private int DigitalGraphRowY;
  private int ControlsColumnX;
  private int GraphsColumnX;
  private bool IsContinued;
  //
  private double stepA;
  /// <summary>
  /// Value per vertical grid slot from the last Y legend build. HandleTrigger multiplies it by the
  /// shift to offset the trigger limits.
  /// </summary>
  private double stepB;
  /// <summary>
  /// Set once the first cursor placement has succeeded at a width above 30 px. After that,
  /// InitializeCursorPositions returns at once.
  /// </summary>
  private bool CursorInitialized;
  //
  private double AnalogGridSlotHeight;
  /// <summary>
  /// Grid slot sizes in pixels. AnalogGridSlotHeight also converts a shift factor into a pixel
  /// offset in RenderTrigger and ShiftYALegend.
  /// </summary>
  private double AnalogGridSlotWidth;
  private double DigitalGridSlotHeight;
  private double DigitalGridSlotWidth;
  /// <summary>
  /// Grid that holds the analog image and its overlay lines. SaveAnalogBitmap renders it as a
  /// whole.
  /// </summary>
  private Grid analogGraphGrid;
  /// <summary>
  /// Set by an area zoom and cleared by ztAll. While it is set, TriggerEnabled and TriggerEnabledB
  /// read false, and OnAnalogTriggerMoved ignores events.
  /// </summary>
  private bool triggersLocked;
  //
  private double[] TDataAMin;
  /// <summary>
  /// Per-pixel caches filled by PrepareBuffers. A compressed range stores a min and a max per
  /// column. An uncompressed range stores one sample per entry in the Min arrays, with IndirectBuf
  /// holding its x. TDataD holds digital bits and TDataV the bits that toggled.
  /// </summary>
  private double[] TDataAMax;
  private double[] TDataBMin;
  private double[] TDataBMax;
  private double[] TDataABMin;
  private double[] TDataABMax;
  private int[] TDataD;
  private int[] TDataV;
  //
  public double YAmin
  {
    get
    {
      return yaMin;
    }
    set
    {
      if(yaMin!=value)
      {
        yaMin = value;
        RaisePropertyChanged("YAmin");
      }
    }
  }
  public double YAmax
  {
    get
    {
      return yaMax;
    }
    set
    {
      if(yaMax!=value)
      {
        yaMax = value;
        RaisePropertyChanged("YAmax");
      }
    }
  }
  public double YBmin
  {
    get
    {
      return ybMin;
    }
    set
    {
      if(ybMin!=value)
      {
        ybMin = value;
        RaisePropertyChanged("YBmin");
      }
    }
  }
  public double YBmax
  {
    get
    {
      return ybMax;
    }
    set
    {
      if(ybMax!=value)
      {
        ybMax = value;
        RaisePropertyChanged("YBmax");
      }
    }
  }
  /// <summary>
  /// Analog Y ranges in the same units as the sample values. The legends compute them, or an area
  /// zoom sets them, and traces, saturation lines and triggers all map through them.
  /// </summary>
  private double yaMin;
  private double yaMax;
  private double ybMin;
  private double ybMax;
  //
  private OptionList _channeldisplaysetslist;
  /// <summary>
  /// Options for the channel display set selector. The payload of each entry is cast to
  /// ChannelDisplaySetType when the entry is selected.
  /// </summary>
  public OptionList ChannelDisplaySetsList
  {
    get
    {
      return _channeldisplaysetslist;
    }
    private set
    {
      _channeldisplaysetslist = value;
      RaisePropertyChanged("ChannelDisplaySetsList");
    }
  }
  private int _channeldisplaysetsselectedindex;
  /// <summary>
  /// Writes the index to the options before applying it, so the stored option and the shown traces
  /// change together. Setting the same index again does nothing.
  /// </summary>
  public int ChannelDisplaySetsSelectedIndex
  {
    get
    {
      return _channeldisplaysetsselectedindex;
    }
    set
    {
      if (!object.Equals(_channeldisplaysetsselectedindex, value))
      {
        _channeldisplaysetsselectedindex = value;
        RaisePropertyChanged("ChannelDisplaySetsSelectedIndex");
        SetOption("ChannelDisplaySets", ChannelDisplaySetsSelectedIndex);
        // The payload of the selected entry is the ChannelDisplaySetType value as an int.
        int t = (int)ChannelDisplaySetsList[_channeldisplaysetsselectedindex].PayLoad;
        OnChannelDisplaySetChanged(t);
      }
    }
  }
  private Visibility _analoggraphvisible;
  /// <summary>
  /// Set only by OnSetupVisibility. HSplitterEnabled and the rendering guards read it.
  /// </summary>
  public Visibility AnalogGraphVisible
  {
    get
    {
      return _analoggraphvisible;
    }
    private set
    {
      if(_analoggraphvisible!=value)
      {
        _analoggraphvisible = value;
        RaisePropertyChanged("AnalogGraphVisible");
      }
    }
  }
  private Visibility _digitalgraphvisible;
  public Visibility DigitalGraphVisible
  {
    get
    {
      return _digitalgraphvisible;
    }
    private set
    {
      if(_digitalgraphvisible!=value)
      {
        _digitalgraphvisible = value;
        RaisePropertyChanged("DigitalGraphVisible");
      }
    }
  }
  private ImageSource _analoggraphimagesource;
  public ImageSource AnalogGraphImageSource
  {
    get
    {
      return _analoggraphimagesource;
    }
    set
    {
      if(_analoggraphimagesource!=value)
      {
        _analoggraphimagesource = value;
        RaisePropertyChanged("AnalogGraphImageSource");
      }
    }
  }
  private ImageSource _digitalgraphimagesource;
  public ImageSource DigitalGraphImageSource
  {
    get
    {
      return _digitalgraphimagesource;
    }
    set
    {
      if(_digitalgraphimagesource!=value)
      {
        _digitalgraphimagesource = value;
        RaisePropertyChanged("DigitalGraphImageSource");
      }
    }
  }
  /// <summary>
  /// The parameter panel for A is hidden only when B alone is shown, and the panel for B only when
  /// A alone is shown. Sum and Diff keep both panels visible.
  /// </summary>
  public Visibility SignalParametersAVisibility
  {
    get
    {
      return DisplayChannelSet==ChannelDisplaySetType.B?Visibility.Hidden:Visibility.Visible;
    }
  }
  public Visibility SignalParametersBVisibility
  {
    get
    {
      return DisplayChannelSet==ChannelDisplaySetType.A?Visibility.Hidden:Visibility.Visible;
    }
  }
  private ScrollViewer _digitalscrollviewer;
  public ScrollViewer DigitalScrollViewer
  {
    get
    {
      return _digitalscrollviewer;
    }
    set
    {
      if(_digitalscrollviewer!=value)
      {
        _digitalscrollviewer = value;
        RaisePropertyChanged("DigitalScrollViewer");
      }
    }
  }
  /// <summary>
  /// The splitter between the graphs works only when both are shown. OnSetupVisibility raises its
  /// change notification at the end of each call.
  /// </summary>
  public bool HSplitterEnabled
  {
    get 
    {
      return DigitalGraphVisible==Visibility.Visible && AnalogGraphVisible==Visibility.Visible;
    }
  }
  /// <summary>
  /// Unit label text in brackets. The legend builders create it from the prefix returned by
  /// Helpers.GetProperUnit.
  /// </summary>
  private string _xalegendunit;
  public string XALegendUnit
  {
    get
    {
      return _xalegendunit;
    }
    set
    {
      if (_xalegendunit != value)
      {
        _xalegendunit = value;
        RaisePropertyChanged("XALegendUnit");
      }
    }
  }
  private string _xdlegendunit;
  public string XDLegendUnit
  {
    get
    {
      return _xdlegendunit;
    }
    set
    {
      if (_xdlegendunit != value)
      {
        _xdlegendunit = value;
        RaisePropertyChanged("XDLegendUnit");
      }
    }
  }
  private string _yalegendunit;
  public string YALegendUnit
  {
    get
    {
      return _yalegendunit;
    }
    set
    {
      if (_yalegendunit != value)
      {
        _yalegendunit = value;
        RaisePropertyChanged("YALegendUnit");
      }
    }
  }
  private string _yblegendunit;
  public string YBLegendUnit
  {
    get
    {
      return _yblegendunit;
    }
    set
    {
      if (_yblegendunit != value)
      {
        _yblegendunit = value;
        RaisePropertyChanged("YBLegendUnit");
      }
    }
  }
  /// <summary>
  /// Slider bounds for trigger A. HandleTrigger sets them to the shifted axis limits divided by the
  /// probe, so they track the visible Y range.
  /// </summary>
  private int triggerMinLevel;
  public int TriggerMinLevel
  {
    get
    {
      return triggerMinLevel;
    }
    set
    {
      if (triggerMinLevel != value)
      {
        triggerMinLevel = value;
        RaisePropertyChanged("TriggerMinLevel");
      }
    }
  }
  private int triggerMaxLevel;
  public int TriggerMaxLevel
  {
    get
    {
      return triggerMaxLevel;
    }
    set
    {
      if (triggerMaxLevel != value)
      {
        triggerMaxLevel = value;
        RaisePropertyChanged("TriggerMaxLevel");
      }
    }
  }
  private int triggerLevel;
  /// <summary>
  /// A change publishes AnalogTriggerMoved unless quietTrigger is set. It also rebuilds the hint
  /// and stores the level in the options under channel A's index.
  /// </summary>
  public int TriggerLevel
  {
    get
    {
      return triggerLevel;
    }
    set
    {
      if (triggerLevel != value)
      {
        triggerLevel = value;
        TriggerValMoved(Channel.A, quietTrigger, triggerMinLevel, triggerMaxLevel, triggerLevel, ProbeA, out triggerLevelHint);
        // Both names are raised because TriggerValMoved has just written the hint field through
        // its out parameter, which bypasses the hint setter.
        RaisePropertyChanged("TriggerLevel", "TriggerLevelHint");
        SetOption("AnalogTriggerLevel", (int)Channel.A, TriggerLevel);
      }
    }
  }
  private string triggerLevelHint;
  public string TriggerLevelHint
  {
    get
    {
      return triggerLevelHint;
    }
    private set
    {
      if (triggerLevelHint != value)
      {
        triggerLevelHint = value;
        RaisePropertyChanged("TriggerLevelHint");
      }
    }
  }
  
  private bool triggerEnabled;
  /// <summary>
  /// Reads false while an area zoom has locked the triggers, whatever the stored flag says.
  /// </summary>
  public bool TriggerEnabled
  {
    get
    {
      return triggerEnabled && !triggersLocked;
    }
    set
    {
      triggerEnabled = value;
      RaisePropertyChanged("TriggerEnabled");
    }
  }
  private int triggerMinLevelB;
  public int TriggerMinLevelB
  {
    get
    {
      return triggerMinLevelB;
    }
    set
    {
      if (triggerMinLevelB != value)
      {
        triggerMinLevelB = value;
        RaisePropertyChanged("TriggerMinLevelB");
      }
    }
  }
  private int triggerMaxLevelB;
  public int TriggerMaxLevelB
  {
    get
    {
      return triggerMaxLevelB;
    }
    set
    {
      if (triggerMaxLevelB != value)
      {
        triggerMaxLevelB = value;
        RaisePropertyChanged("TriggerMaxLevelB");
      }
    }
  }
  private int triggerLevelB;
  public int TriggerLevelB
  {
    get
    {
      return triggerLevelB;
    }
    set
    {
      if(triggerLevelB!=value)
      {
        triggerLevelB = value;
        TriggerValMoved(Channel.B, quietTriggerB, triggerMinLevelB, triggerMaxLevelB, triggerLevelB, ProbeB, out triggerLevelHintB);
        RaisePropertyChanged("TriggerLevelB", "TriggerLevelHintB");
        SetOption("AnalogTriggerLevel", (int)Channel.B, TriggerLevelB);
      }
    }
  }
  private string triggerLevelHintB;
  public string TriggerLevelHintB
  {
    get
    {
      return triggerLevelHintB;
    }
    private set
    {
      if (triggerLevelHintB != value)
      {
        triggerLevelHintB = value;
        RaisePropertyChanged("TriggerLevelHintB");
      }
    }
  }
  
  private bool triggerEnabledB;
  public bool TriggerEnabledB
  {
    get
    {
      return triggerEnabledB && !triggersLocked;
    }
    set
    {
      triggerEnabledB = value;
      RaisePropertyChanged("TriggerEnabledB");
    }
  }
  /// <summary>
  /// Vertical offset of trace A as a fraction of the height, where 0.5 is centred. A change moves
  /// the legend and overlay lines at once and recomputes the trigger limits when a measure exists.
  /// It then queues a redraw.
  /// </summary>
  public double YAShiftFactor
  {
    get
    {
      return yaShiftFactor;
    }
    set
    {
      if(yaShiftFactor!=value)
      {
        yaShiftFactor = value;
        ShiftYALegend();
        RaisePropertyChanged("YAShiftFactor");
        if(UsedMeasure!=null)
        {
          HandleTrigger(yaShiftFactor, stepA, yaMax, yaMin, Channel.A, ref triggerEnabled, ref triggerMinLevel, ref triggerMaxLevel, ref triggerLevel, ref quietTrigger, ref triggerLevelHint, ProbeA, "TriggerLevel", "TriggerMaxLevel", "TriggerMinLevel", "TriggerEnabled", "TriggerLevelHint");
        }
        PendingRenderingRequests|=RenderChangeType.rctYShiftA;
        RequestRenderGraphs();
      }
    }
  }
  public double YBShiftFactor
  {
    get
    {
      return ybShiftFactor;
    }
    set
    {
      if(ybShiftFactor!=value)
      {
        ybShiftFactor = value;
        ShiftYBLegend();
        RaisePropertyChanged("YBShiftFactor");
        if(UsedMeasure!=null)
        {
          HandleTrigger(ybShiftFactor, stepB, ybMax, ybMin, Channel.B, ref triggerEnabledB, ref triggerMinLevelB, ref triggerMaxLevelB, ref triggerLevelB, ref quietTriggerB, ref triggerLevelHintB, ProbeB, "TriggerLevelB", "TriggerMaxLevelB", "TriggerMinLevelB", "TriggerEnabledB", "TriggerLevelHintB");
        }
        PendingRenderingRequests|=RenderChangeType.rctYShiftB;
        RequestRenderGraphs();
      }
    }
  }
  private double yaShiftFactor;
  private double ybShiftFactor;
  /// <summary>
  /// Logger view scrollbar values. OnLVRangeChanged fills them from the coordinator's logger data.
  /// </summary>
  private int _lvviewport;
  public int LVViewPort
  {
    get
    {
      return _lvviewport;
    }
    set
    {
      if (_lvviewport != value)
      {
        _lvviewport = value;
        RaisePropertyChanged("LVViewPort");
      }
    }
  }
  private int _lvsmallchange;
  public int LVSmallChange
  {
    get
    {
      return _lvsmallchange;
    }
    set
    {
      if (_lvsmallchange != value)
      {
        _lvsmallchange = value;
        RaisePropertyChanged("LVSmallChange");
      }
    }
  }
  private int _lvlargechange;
  public int LVLargeChange
  {
    get
    {
      return _lvlargechange;
    }
    set
    {
      if (_lvlargechange != value)
      {
        _lvlargechange = value;
        RaisePropertyChanged("LVLargeChange");
      }
    }
  }
  private int _lvbeginmax;
  public int LVBeginMax
  {
    get
    {
      return _lvbeginmax;
    }
    set
    {
      if (_lvbeginmax != value)
      {
        _lvbeginmax = value;
        RaisePropertyChanged("LVBeginMax");
      }
    }
  }
  private int _lvbeginval;
  /// <summary>
  /// A change tells the coordinator which logger position to show.
  /// </summary>
  public int LVBeginVal
  {
    get
    {
      return _lvbeginval;
    }
    set
    {
      if (_lvbeginval != value)
      {
        _lvbeginval = value;
        JumpToLVBeginVal();
        RaisePropertyChanged("LVBeginVal");
      }
    }
  }
  private Visibility _loggerviewvisibility;
  public Visibility LoggerViewVisibility
  {
    get
    {
      return _loggerviewvisibility;
    }
    set
    {
      if (_loggerviewvisibility != value)
      {
        _loggerviewvisibility = value;
        RaisePropertyChanged("LoggerViewVisibility");
      }
    }
  }
  
  /// <summary>
  /// X scrollbar values. OnXRangeChanged fills them from XBegin, XEnd and BufferLength.
  /// </summary>
  private int _xviewport;
  public int XViewPort
  {
    get
    {
      return _xviewport;
    }
    set
    {
      if (_xviewport != value)
      {
        _xviewport = value;
        RaisePropertyChanged("XViewPort");
      }
    }
  }
  private int _xsmallchange;
  public int XSmallChange
  {
    get
    {
      return _xsmallchange;
    }
    set
    {
      if (_xsmallchange != value)
      {
        _xsmallchange = value;
        RaisePropertyChanged("XSmallChange");
      }
    }
  }
  private int _xlargechange;
  public int XLargeChange
  {
    get
    {
      return _xlargechange;
    }
    set
    {
      if (_xlargechange != value)
      {
        _xlargechange = value;
        RaisePropertyChanged("XLargeChange");
      }
    }
  }
  private int _xbeginmax;
  public int XBeginMax
  {
    get
    {
      return _xbeginmax;
    }
    set
    {
      if (_xbeginmax != value)
      {
        _xbeginmax = value;
        RaisePropertyChanged("XBeginMax");
      }
    }
  }
  private int _xbeginval;
  /// <summary>
  /// Scrollbar position. A user change moves the view through JumpToPos and keeps its width. A
  /// change made by the XBegin setter is not passed on.
  /// </summary>
  public int XBeginVal
  {
    get
    {
      return _xbeginval;
    }
    set
    {
      if (_xbeginval != value)
      {
        _xbeginval = value;
        JumpToXBeginVal();
        RaisePropertyChanged("XBeginVal");
      }
    }
  }
  private int _xbegin;
  /// <summary>
  /// First visible sample. XEnd is the last one and is inclusive. Setting either one refreshes the
  /// scrollbar values but queues no redraw, so callers add rctXRegion themselves.
  /// </summary>
  public int XBegin
  {
    get
    {
      return _xbegin;
    }
    set
    {
      if (_xbegin != value)
      {
        _xbegin = value;
        // XBeginVal is updated without jumping, so the XBeginVal setter does not call JumpToPos
        // back into XBegin.
        DisableXRangePropagation = true;
        XBeginVal = _xbegin;
        DisableXRangePropagation = false;
        OnXRangeChanged();
        RaisePropertyChanged("XBegin");
      }
    }
  }
  private int _xend;
  public int XEnd
  {
    get
    {
      return _xend;
    }
    set
    {
      if (_xend != value)
      {
        _xend = value;
        OnXRangeChanged();
        RaisePropertyChanged("XEnd");
      }
    }
  }
  //
  public void InitViewInterface( 
                                 Border acont, 
                                 Border dcont,
                                 
                                 FrameworkElement YAcont,
                                 FrameworkElement YBcont,
                                 FrameworkElement XAcont,
                                 FrameworkElement XDcont,
                                 FrameworkElement XACcont,
                                 FrameworkElement XDCcont,
                               
                                 Line pALineTriggerY,
                                 Line pALineTriggerYB,
                                 Line pALineCursorY,
                                 Line pALineCursorX,
                                 Line pALineSelStartY,
                                 Line pALineSelStartX,
                                 Line pDLineCursorX,
                                 Line pACursorX,
                                 Line pACursorY,
                                 Line pACursorZ,
                                 Line pACursorT,
                                 Line pDCursorX,
                                 Line pDCursorY,
                                 Line pDCursorZ,
                                 Line pDCursorT,
                                 UserControl usrctrl,
                                 Line pDLineSelStartX,
                                 
                                 RowDefinition pAnalogGraphRow,
                                 RowDefinition pDigitalGraphRow,
                                 ColumnDefinition pControlsColumn,
                                 ColumnDefinition pGraphsColumn,
                                 Line pALine0V,
                                 Line pALine0VB,
                                 Line pASaturationHigh, 
                                 Line pASaturationLow,
                                 Line pASaturationHighB,
                                 Line pASaturationLowB,
                                 Grid analogGraphGrid,
                                 Line dCursorS
                                 )
  {
    // Wiring happens only on the first call, while YAContener is still null. Later calls only
    // reapply visibility and force a full redraw.
    if (YAContener == null)
    {
      // Stored first, because SaveAnalogBitmap renders this grid and needs it even when no later
      // step runs.
      this.analogGraphGrid = analogGraphGrid;
      // Rendering stays off while the view pieces are being collected. Otherwise a render could
      // reach legends or lines that are still null.
      AnalogDisableRendering = true;
      DigitalDisableRendering = true;
      AnalogGraphSize = new Size(acont.ActualWidth, acont.ActualHeight);
      DigitalGraphSize = new Size(dcont.ActualWidth, dcont.ActualHeight);
      AnalogGraphContener = acont;
      DigitalGraphContener = dcont;
      YAContener = YAcont;
      YBContener = YBcont;
      XAContener = XAcont;
      XACContener = XACcont;
      XDContener = XDcont;
      XDCContener = XDCcont;
      SignalViewUserControl = usrctrl;
      AnalogGraphRow = pAnalogGraphRow;
      DigitalGraphRow = pDigitalGraphRow;
      ControlsColumn = pControlsColumn;
      GraphsColumn = pGraphsColumn;
      // Reads the container fields assigned just above, so it must stay after them.
      RecalcContainers();
      // Initialize static properties on dummy measure here
      if (UsedMeasure == null)
      {
        Tuple<int, int> val;
        // The sampling clock option is a pair whose first item is the rate. A rate of 0 falls back
        // to the GIFValue option.
        val = Coordinator.HardwareOptions.GetItemOption("SamplingClock", Coordinator.UsedHardware, OptionListKey.olkSamplingRates) as Tuple<int, int>;
        samplingRate = val.Item1;
        if (samplingRate == 0)
        {
          samplingRate = Coordinator.HardwareOptions.IntOption("GIFValue");
        }
        //
        GainA = Coordinator.HardwareOptions.IntItemOption("AnalogChannelGain", 0, Coordinator.UsedHardware, OptionListKey.olkChannelGain);
        GainB = Coordinator.HardwareOptions.IntItemOption("AnalogChannelGain", 1, Coordinator.UsedHardware, OptionListKey.olkChannelGain);
        if (IsBalanceDevice)
        {
          ProbeA = ProbeB = 1;
        }
        else
        {
          ProbeA = Coordinator.HardwareOptions.IntItemOption("AnalogChannelProbe", 0, Coordinator.UsedHardware, OptionListKey.olkChannelProbe);
          ProbeB = Coordinator.HardwareOptions.IntItemOption("AnalogChannelProbe", 1, Coordinator.UsedHardware, OptionListKey.olkChannelProbe);
        }
      }
      Image img;
      img = Helpers.FindChildByType(acont, typeof(Image)) as Image;
      // Slot sizes are computed from the container size just read. The grid and legends use them.
      RecalculateAnalogSlots();
      CreateAnalogGraph(img, AnalogGraphSize);
      AnalogGraphVerticalSlots = Constants.AnalogGraphVerticalSlotsCount;
      AnalogGraphHorizontalSlots = Constants.AnalogGraphHorizontalSlotsCount;
      // The legend canvases are looked up inside the containers passed in. Later legend builds
      // draw on these canvases.
      YALegendCanvas = Helpers.FindChildByType(YAcont, typeof(Canvas)) as Canvas;
      YBLegendCanvas = Helpers.FindChildByType(YBcont, typeof(Canvas)) as Canvas;
      XAnalogLegendCanvas = Helpers.FindChildByType(XAcont, typeof(Canvas)) as Canvas;
      XAnalogCursorLegendCanvas = Helpers.FindChildByType(XACcont, typeof(Canvas)) as Canvas;
//
      Image dimg;
      dimg = Helpers.FindChildByType(acont, typeof(Image)) as Image;
      RecalculateDigitalSlots();
      CreateDigitalGraph(dimg, DigitalGraphSize);
      DigitalGraphHorizontalSlots = 5;
      XDigitalLegendCanvas = Helpers.FindChildByType(XDcont, typeof(Canvas)) as Canvas;
      XDigitalCursorLegendCanvas = Helpers.FindChildByType(XDCcont, typeof(Canvas)) as Canvas;
      //
      aLineTriggerY = pALineTriggerY;
      aLineTriggerYB = pALineTriggerYB;
      //
      ALineCursorY = pALineCursorY;
      ALineCursorX = pALineCursorX;
      ALineSelStartY = pALineSelStartY;
      ALineSelStartX = pALineSelStartX;
      DLineSelStartX = pDLineSelStartX;
      DLineCursorX = pDLineCursorX;
      //
      ACursorX = pACursorX;
      ACursorY = pACursorY;
      ACursorZ = pACursorZ;
      ACursorT = pACursorT;
      DCursorX = pDCursorX;
      DCursorY = pDCursorY;
      DCursorZ = pDCursorZ;
      DCursorT = pDCursorT;
      DigitalCursorS = dCursorS;
      ALine0V = pALine0V;
      ALine0VB = pALine0VB;
      ASaturationHigh = pASaturationHigh;
      ASaturationLow = pASaturationLow;
      ASaturationHighB = pASaturationHighB;
      ASaturationLowB = pASaturationLowB;
      //
      if (UsedDigitalChannelsList != null)
      {
        // The scroll viewer may not exist yet. OnRefreshScrollBars repeats the lookup while the
        // field is still null.
        DigitalScrollViewer = UsedDigitalChannelsList.DigitalChannelsScrollViewer(DigitalChannelsListInstanceNumber);
      }
      // The pending mode is consumed and cleared here. After that, InitDeviceMode stops deferring
      // and applies modes directly.
      DeviceModeType dmt = PendingDeviceMode;
      PendingDeviceMode = DeviceModeType.dmtNone;
      CurrentDeviceMode = DeviceModeType.dmtNone;
      // OnSetupVisibility also stores dmt as CurrentDeviceMode, so the call just below applies the
      // same mode a second time on first wiring.
      OnSetupVisibility(dmt);
    }
    // On later calls this reapplies the current mode. That restores the visibility and, for the
    // coordinator's mode, the saved splitter sizes.
    OnSetupVisibility(CurrentDeviceMode);
    // Casting -1 sets every RenderChangeType bit, so the next render redraws legends, grids and
    // data.
    PendingRenderingRequests = (RenderChangeType)(-1);
    AnalogDisableRendering = false;
    DigitalDisableRendering = false;
    RequestRenderGraphs();
  }
  //
  // We can not request Render()'s but only RequestRender()'s
  // 
  public void InitFromMeasure(Measure msr)
  {
    // Reset first, because OnXRangeChanged divides by it.
    AnalogGraphHorizontalSlots = Constants.AnalogGraphHorizontalSlotsCount;
    UsedMeasure = msr;
    // A null measure resets to the hardware defaults and returns before any buffer is read.
    if (UsedMeasure == null)
    {
      // These go through property setters. Since UsedMeasure is already null, each setter that
      // requests a render draws at once.
      YAShiftFactor = 0.5;
      YBShiftFactor = 0.5;
      XBeginMax = 0;
      XBeginVal = 0;
      quietTrigger = true;
      quietTriggerB = true;
      TriggerMinLevel = -1;
      TriggerMaxLevel = 1;
      TriggerLevel = 0;
      triggerEnabled = false;
      TriggerMinLevelB = -1;
      TriggerMaxLevelB = 1;
      TriggerLevelB = 0;
      triggerEnabledB = false;
      quietTrigger = false;
      quietTriggerB = false;
      dragMode = TriggerDragModeType.tdmtNone;
      dragModeB = TriggerDragModeType.tdmtNone;
      //
      ActualCursorX = ActualCursorY = ActualCursorZ = ActualCursorT = -1;
      //
      BufferLength = 0;
      // With no buffer both ends are 0. OnXRangeChanged returns early because UsedMeasure is null.
      XBegin = XEnd = 0;
      Tuple<int, int> val;
      val = Coordinator.HardwareOptions.GetItemOption("SamplingClock", Coordinator.UsedHardware, OptionListKey.olkSamplingRates) as Tuple<int, int>;
      samplingRate = val.Item1;
      if(samplingRate==0)
      {
        samplingRate = Coordinator.HardwareOptions.IntOption("GIFValue");
      }
      //
      GainA = Coordinator.HardwareOptions.IntItemOption("AnalogChannelGain", 0, Coordinator.UsedHardware, OptionListKey.olkChannelGain);
      GainB = Coordinator.HardwareOptions.IntItemOption("AnalogChannelGain", 1, Coordinator.UsedHardware, OptionListKey.olkChannelGain);
      if (IsBalanceDevice)
      {
        ProbeA = ProbeB = 1;
      }
      else
      {
        ProbeA = Coordinator.HardwareOptions.IntItemOption("AnalogChannelProbe", 0, Coordinator.UsedHardware, OptionListKey.olkChannelProbe);
        ProbeB = Coordinator.HardwareOptions.IntItemOption("AnalogChannelProbe", 1, Coordinator.UsedHardware, OptionListKey.olkChannelProbe);
      }
      //
      return;
    }
    //
    int bufferSize = UsedMeasure.BufferSize;
    // Once a first measure has been shown, the zoom range is kept for later measures. It is reset
    // to the full buffer only when the buffer length changes.
    if(IsContinued)
    {
      if (bufferSize != BufferLength)
      {
        XBegin = 0;
        XEnd = bufferSize - 1;
        // An empty buffer gives XEnd = -1. This clamps it to a zero-width range at 0.
        if (XEnd < XBegin)
        {
          XEnd = XBegin;
        }
      }
    }
    else
    {
      XBegin = 0;
      XEnd = bufferSize - 1;
      if (XEnd < XBegin)
      {
        XEnd = XBegin;
      }
      IsContinued = true;
    }
    //
    AnalogDisableRendering = true;
    DigitalDisableRendering = true;
    BufferLength = bufferSize;
    //
    AnalogDataBufferA = UsedMeasure.GetAnalogDataBuffer(0);
    AnalogDataBufferB = UsedMeasure.GetAnalogDataBuffer(1);
    DigitalDataBuffer = UsedMeasure.GetDigitalDataBuffer(0);
    // Visibility follows the device mode stored in the measure's capture options, not the mode
    // currently selected on the hardware.
    OnSetupVisibility((DeviceModeType)UsedMeasure.CaptureOptions.IntItemOption("DeviceMode", Coordinator.UsedHardware, OptionListKey.olkDeviceMode));
    //
    samplingRate = UsedMeasure.SamplingRate;
    GainA = UsedMeasure.CaptureOptions.IntItemOption("AnalogChannelGain", 0, Coordinator.UsedHardware, OptionListKey.olkChannelGain);
    GainB = UsedMeasure.CaptureOptions.IntItemOption("AnalogChannelGain", 1, Coordinator.UsedHardware, OptionListKey.olkChannelGain);
    if (IsBalanceDevice)
    {
      ProbeA = ProbeB = 1;
    }
    else
    {
      // A probe change resets the over-range latch, so auto-ranging may raise the gain again.
      CalculateProbeDif(Channel.A, ref probeDifA, ref ProbeA, ref hadOverRangeA);
      CalculateProbeDif(Channel.B, ref probeDifB, ref ProbeB, ref hadOverRangeB);
    }
    // Interpreters decode the whole digital buffer once per measure. RenderDigitalSignal then only
    // reads their results.
    if (DigitalDataBuffer != null)
    {
      //
      foreach (DigitalChannelViewModel dcm in UsedDigitalChannelsList.InterpreterList)
      {
        if (dcm.Interpreter != null)
        {
          dcm.Interpreter.InterpretData(DigitalDataBuffer, 0, BufferLength - 1, UsedMeasure);
        }
      }
    }
    // Cursors get their first placement now that a measure and a range exist. This does nothing if
    // they were placed before.
    InitializeCursorPositions();
    // Trigger limits use stepA and stepB from the last legend build. CheckRenderGraphs recomputes
    // them after a Y-region change has rebuilt the legends.
    HandleTrigger(yaShiftFactor, stepA, yaMax, yaMin, Channel.A, ref triggerEnabled, ref triggerMinLevel, ref triggerMaxLevel, ref triggerLevel, ref quietTrigger, ref triggerLevelHint, ProbeA, "TriggerLevel", "TriggerMaxLevel", "TriggerMinLevel", "TriggerEnabled", "TriggerLevelHint");
    HandleTrigger(ybShiftFactor, stepB, ybMax, ybMin, Channel.B, ref triggerEnabledB, ref triggerMinLevelB, ref triggerMaxLevelB, ref triggerLevelB, ref quietTriggerB, ref triggerLevelHintB, ProbeB, "TriggerLevelB", "TriggerMaxLevelB", "TriggerMinLevelB", "TriggerEnabledB", "TriggerLevelHintB");
    // Auto-range runs only while the analog graph is shown. TestPkVsSatRatio runs afterwards and
    // may clear the latch that DoAutoRange just set.
    if (AnalogGraphVisible == Visibility.Visible)
    {
      DoAutoRange(Channel.A, ref prevAutoSettingA, ref hadOverRangeA);
      DoAutoRange(Channel.B, ref prevAutoSettingB, ref hadOverRangeB);
      TestPkVsSatRatio(Channel.A, ref hadOverRangeA);
      TestPkVsSatRatio(Channel.B, ref hadOverRangeB);
    }
    //

    PendingRenderingRequests = (RenderChangeType)(-1);
    // LastTLength of -1 forces PrepareBuffers to rebuild even when the width and range match the
    // previous measure.
    LastTLength = -1;
    AnalogDisableRendering = false;
    DigitalDisableRendering = false;
    RequestRenderGraphs();
    // Scrollbars are refreshed after the render request, using the XBegin and XEnd decided above.
    OnLVRangeChanged();
    OnXRangeChanged();
    Coordinator.RefreshZoomControls();
  }
  /// <summary>
  /// Clears the over-range latch when the signal's peak-to-peak is a small share of the saturation
  /// span. For example, with a span of 2000 and pk_pk 300 the ratio is 15 percent, compared against
  /// Constants.AutoRangePkSatDifTrigger.
  /// </summary>
  private void TestPkVsSatRatio(Channel channel, ref bool hadOverRange)
  {
    // The auto-range option is read per channel, using the enum's value as the index, and unboxed
    // to bool.
    bool auto = (bool)Coordinator.HardwareOptions.GetOption("AnalogChannelGainAutoRange", (int)channel);
    if (UsedMeasure != null)
    {
      if (auto)
      {
        double max = UsedMeasure.GetSaturationHigh((int)channel);
        double min = UsedMeasure.GetSaturationLow((int)channel);
        double amplitude, pk, pk_pk, rms, freq;
        UsedMeasure.CalculateAnalogValues((int)channel, out amplitude, out pk, out pk_pk, out rms, out freq);
        double dif;
        dif = max - min;
        // Percentage of the saturation span that the signal's peak-to-peak uses.
        if (100 * pk_pk / dif < Constants.AutoRangePkSatDifTrigger)
        {
          hadOverRange = false;
        }
      }
    }
  }
  
  /// <summary>
  /// One auto-range step per measure. The gain index goes down by one when the channel is
  /// over-ranged. It goes up by one only if no over-range has been seen since auto-range was
  /// switched on. The latch keeps the gain from toggling back and forth.
  /// </summary>
  private void DoAutoRange(Channel channel, ref bool prevSettings, ref bool hadOverRange)
  {
    bool auto = (bool)Coordinator.HardwareOptions.GetOption("AnalogChannelGainAutoRange", (int)channel);
    // Turning auto-range on (previous setting off, now on) starts with a clear latch.
    if (!prevSettings)
    {
      if (auto)
      {
        hadOverRange = false;
      }
    }
    prevSettings = auto;
    if (auto)
    {
      // The current index comes from this measure's capture options, so each measure moves the
      // gain by at most one step.
      int gainSel = UsedMeasure.CaptureOptions.IntOption("AnalogChannelGain", (int)channel);
      int gainCnt = Coordinator.UsedHardware.GetOptionList(OptionListKey.olkChannelGain, null, false).Count;
      if (!UsedMeasure.IsOverRanged((int)channel))
      {
        // gainCnt - 1 is the highest index in the gain list, so the index never steps past it.
        if (!hadOverRange && gainSel < gainCnt - 1)
        {
          SetOption("AnalogChannelGain", (int)channel, gainSel + 1);
          RequestOptionsSync("ChannelGainSelectedIndex");
        }
      }
      else
      {
        hadOverRange = true;
        // Index 0 is the lowest setting. An over-range there leaves the gain unchanged.
        if (gainSel > 0)
        {
          SetOption("AnalogChannelGain", (int)channel, gainSel - 1);
          RequestOptionsSync("ChannelGainSelectedIndex");
        }
      }
    }
  }
  /// <summary>
  /// probeDif is the new probe divided by the previous one. A value of 1 means unchanged.
  /// HandleAnalogTriggerMoved clamps the trigger to its range only when the value is 1.
  /// </summary>
  private void CalculateProbeDif(Channel channel, ref double probeDif, ref int probe, ref bool hadOverRange)
  {
    int local_probe;
    local_probe = UsedMeasure.CaptureOptions.IntItemOption("AnalogChannelProbe", (int)channel, Coordinator.UsedHardware, OptionListKey.olkChannelProbe);
    // For example, a probe that goes from 1 to 10 gives 10, and one that goes from 10 to 1 gives
    // 0.1.
    probeDif = (double)local_probe / (double)probe;
    if (probeDif != 1)
    {
      hadOverRange = false;
    }
    probe = local_probe;
  }
  //
  private void HandleTrigger(double shiftFactor, double step, double yMax, double yMin, Channel channel, 
    ref bool triggerEnabled, ref int triggerMinLevel, ref int triggerMaxLevel, ref int triggerLevel, ref bool quietTrigger, ref string triggerLevelHint, int probe, params string[] propertyNames)
  {
    // A shift factor of 0.5 is centred. Each 0.1 of shift moves the trigger range by one step. For
    // example, shift 0.7 with step 200 adds 400 to both limits before dividing by the probe.
    double myShiftFactor = shiftFactor - 0.5;
    double tmp_yshift = myShiftFactor / 0.1 * step;
    int trigLow = 0;
    int trigHigh = 0;
    // Casts truncate toward zero. For example, yMax 2000 and yMin -2000 with no shift and probe 10
    // give limits of 200 and -200.
    trigHigh += (int)((yMax + tmp_yshift) / probe);
    trigLow += (int)((yMin + tmp_yshift) / probe);
    // The stored capture level is used only when the trigger is first enabled. Otherwise the
    // current level is kept.
    int tmp_triggerlevel = UsedMeasure.CaptureOptions.IntOption("AnalogTriggerLevel", (int)channel);
    // Limits and level are rewritten only when the trigger is first enabled or when the computed
    // range changed. Otherwise only the property notifications are raised.
    if (!triggerEnabled || trigLow != triggerMinLevel || trigHigh != triggerMaxLevel)
    {
      // quietTrigger is held true while the ref fields change. It is cleared just before
      // TriggerValMoved, so exactly one AnalogTriggerMoved is published.
      quietTrigger = true;
      if (!triggerEnabled || trigLow != triggerMinLevel)
      {
        triggerMinLevel = trigLow;
      }
      if (!triggerEnabled || trigHigh != triggerMaxLevel)
      {
        triggerMaxLevel = trigHigh;
      }
      // On first enabling, the level is taken from the capture options and written back, so both
      // sides agree.
      if (!triggerEnabled)
      {
        triggerLevel = tmp_triggerlevel;
        SetOption("AnalogTriggerLevel", (int)channel, tmp_triggerlevel);
      }
      triggerEnabled = true;
      quietTrigger = false;
      TriggerValMoved(channel, quietTrigger, triggerMinLevel, triggerMaxLevel, triggerLevel, probe, out  triggerLevelHint);
    }
    // The notifications go out even when nothing changed, so the bindings always refresh.
    RaisePropertyChanged(propertyNames);
  }
  // для загрузки и записи graph visibility, controls visibility и real-time axis grid
  public void InitDeviceMode(DeviceModeType dmt)
  {
    // While InitViewInterface has not consumed a pending mode, later modes only replace that
    // pending value. dmtNone never overwrites it.
    if (PendingDeviceMode != DeviceModeType.dmtNone)
    {
      if (dmt != DeviceModeType.dmtNone)
      {
        PendingDeviceMode = dmt;
      }
      return;
    }
    // Applied at once, followed by a full redraw and a refresh of the zoom controls.
    OnSetupVisibility(dmt);
    PendingRenderingRequests = (RenderChangeType)(-1);
    RequestRenderGraphs();
    Coordinator.RefreshZoomControls();
  }
  //
  private void InitializeCursorPositions()
  {
    // Cursors are placed once per view. This needs both a measure and a nonzero width. Widths of
    // 30 pixels or less place them without the margin and do not set the flag, so placement is
    // retried.
    if (CursorInitialized)
    {
      return;
    }
    if (UsedMeasure == null)
    {
      return;
    }
    double w;
    // The analog width is used for placement even when only the digital graph is visible.
    w = AnalogGraphSize.Width;
    if (w == 0)
    {
      return;
    }
    // X sits 5 px from the left, Y 5 px from the right, and Z at one third of the width.
    if (w > 30)
    {
      InitCursorSamplesPosition(CursorType.X, InitialCursorMargin, w);
      InitCursorSamplesPosition(CursorType.Y, w - InitialCursorMargin, w);
      InitCursorSamplesPosition(CursorType.Z, w / 3, w);
      CursorInitialized = true;
    }
    else
    {
      InitCursorSamplesPosition(CursorType.X, 0, w);
      InitCursorSamplesPosition(CursorType.Y, w - 1, w);
      InitCursorSamplesPosition(CursorType.Z, w / 3, w);
    }
  }
  //
  private void OnSetupVisibility(DeviceModeType dmt)
  {
    // Works out which graphs are visible for a device mode. It then narrows that by the channel
    // counts in the measure, and sets the splitter rows to match.
    CurrentDeviceMode = dmt;
    // The previous visibility is kept so a graph coming back into view can be detected further
    // down.
    bool OldAnalogGraphVisible = AnalogGraphVisible == Visibility.Visible;
    bool OldDigitalGraphVisible = DigitalGraphVisible == Visibility.Visible;
    // devicemode handling!
    string iniName = Coordinator.UsedIniConfigName;
    IniConfigSource iniSource = ServiceLocator.Current.GetInstance<IniConfigSource>();
    IConfig iniSec = iniSource.Configs[iniName];
    if(iniSec == null)
    {
      iniSource.AddConfig(iniName);
      iniSec = iniSource.Configs[iniName];
    }
    // Splitter sizes are read from the ini file only until the rows and columns exist. After that,
    // the live star sizes are turned back into factors.
    if(iniSec!=null && !SplittersReaded)
    {
      AnalogGraphRowY = iniSec.GetInt("AnalogGraphRowY", 5000);
      DigitalGraphRowY = iniSec.GetInt("DigitalGraphRowY", 5000);
      ControlsColumnX = iniSec.GetInt("ControlsColumnX", 1500);
      GraphsColumnX = iniSec.GetInt("GraphsColumnX", 8500);
      VSplitterFactor = (double)AnalogGraphRowY / (double)(AnalogGraphRowY + DigitalGraphRowY);
      HSplitterFactor = (double)ControlsColumnX / (double)(ControlsColumnX + GraphsColumnX);
    }
    else
    {
      // Reads the live row and column sizes before the switch below can force a 0/100 split.
      RecalcFactors();
    }
    if (ControlsColumn != null && AnalogGraphRow != null)
    {
      // Once the grid definitions exist, later calls take the factors from the live grid instead
      // of the ini values, so dragged splitters survive mode changes.
      SplittersReaded = true;
    }
    // The mode sets the starting visibility. Modes not listed here, dmtNone included, show both
    // graphs.
    switch (CurrentDeviceMode)
    {
      case DeviceModeType.dmtBasicAx2Dx16Rx1:
        AnalogGraphVisible = Visibility.Visible;
        DigitalGraphVisible = Visibility.Visible;
        break;
      case DeviceModeType.dmtBasicAx2Dx0Rx2:
      case DeviceModeType.dmtBasicAx2Dx0Rx2Pl1:
      case DeviceModeType.dmtBasicAx2Dx0Rx2Pl2:
        AnalogGraphVisible = Visibility.Visible;
        DigitalGraphVisible = Visibility.Collapsed;
        break;
      case DeviceModeType.dmtStandardAx0Dx16Rx2:
        AnalogGraphVisible = Visibility.Collapsed;
        DigitalGraphVisible = Visibility.Visible;
        break;
      case DeviceModeType.dmtAdvancedAx2PGx16Rx1:
      case DeviceModeType.dmtAdvancedAx2PGx8Dx8Rx1:
        AnalogGraphVisible = Visibility.Visible;
        DigitalGraphVisible = Visibility.Visible;
        break;
      case DeviceModeType.dmtBasicAx0Dx32Rx1:
        AnalogGraphVisible = Visibility.Collapsed;
        DigitalGraphVisible = Visibility.Visible;
        break;
      case DeviceModeType.dmtAdvancedAx0PGx16Dx16Rx1:
        AnalogGraphVisible = Visibility.Collapsed;
        DigitalGraphVisible = Visibility.Visible;
        break;
      case DeviceModeType.dmtAdvancedAx0PGx32Dx0Rx1:
        AnalogGraphVisible = Visibility.Collapsed;
        DigitalGraphVisible = Visibility.Visible;
        break;
      case DeviceModeType.dmtV_Envelope_V:
        AnalogGraphVisible = Visibility.Visible;
        DigitalGraphVisible = Visibility.Visible;
        break;
      case DeviceModeType.dmtZ:
        AnalogGraphVisible = Visibility.Visible;
        DigitalGraphVisible = Visibility.Collapsed;
        break;
      case DeviceModeType.dmtFFT:
        AnalogGraphVisible = Visibility.Visible;
        DigitalGraphVisible = Visibility.Collapsed;
        break;
      default:
        AnalogGraphVisible = Visibility.Visible;
        DigitalGraphVisible = Visibility.Visible;
        break;
    }
    if (AnalogGraphVisible == Visibility.Visible && UsedMeasure != null)
    {
      // A mode that shows a graph still hides it when the measure has no channels of that kind.
      AnalogGraphVisible = UsedMeasure.AnalogChannelsCount <= 0 ? Visibility.Collapsed : Visibility.Visible;
    }
    if (DigitalGraphVisible == Visibility.Visible && UsedMeasure != null)
    {
      DigitalGraphVisible = UsedMeasure.DigitalChannelsCount + UsedMeasure.PGChannelsCount <= 0 ? Visibility.Collapsed : Visibility.Visible;
    }
    // If the mode hid the only graph that has data, visibility falls back to what the measure's
    // channel counts allow.
    if (AnalogGraphVisible != Visibility.Visible && DigitalGraphVisible != Visibility.Visible)
    {
      if (UsedMeasure != null)
      {
        AnalogGraphVisible = UsedMeasure.AnalogChannelsCount <= 0 ? Visibility.Collapsed : Visibility.Visible;
        DigitalGraphVisible = UsedMeasure.DigitalChannelsCount + UsedMeasure.PGChannelsCount <= 0 ? Visibility.Collapsed : Visibility.Visible;
      }
    }
    // If both graphs would be hidden, both are shown, so the view never goes blank.
    if (AnalogGraphVisible != Visibility.Visible && DigitalGraphVisible != Visibility.Visible)
    {
      AnalogGraphVisible = Visibility.Visible;
      DigitalGraphVisible = Visibility.Visible;
    }
    if (AnalogGraphVisible != Visibility.Visible && AnalogGraphRow != null && DigitalGraphRow != null)
    {
      // A hidden graph gets a 0* row and the other gets 100*, which gives the visible one the full
      // height.
      VSplitterFactor = 0;
      AnalogGraphRow.Height = new GridLength(0, GridUnitType.Star);
      DigitalGraphRow.Height = new GridLength(100, GridUnitType.Star);
    }
    if (DigitalGraphVisible != Visibility.Visible && AnalogGraphRow != null && DigitalGraphRow != null)
    {
      // A factor of 100 lies outside 0..1. RestoreVerticalFactor clamps it to 1 if it is applied
      // later.
      VSplitterFactor = 100;
      DigitalGraphRow.Height = new GridLength(0, GridUnitType.Star);
      AnalogGraphRow.Height = new GridLength(100, GridUnitType.Star);
    }
    if (AnalogGraphVisible == Visibility.Visible && DigitalGraphVisible == Visibility.Visible)
    {
      // When a graph comes back from hidden, the saved vertical factor is applied again instead of
      // the 0/100 split.
      if (!OldAnalogGraphVisible || !OldDigitalGraphVisible)
      {
        RestoreVerticalFactor();
      }
    }
    // Saved splitter positions are applied only for the coordinator's current device mode.
    // Failures while restoring are ignored.
    if (dmt == (DeviceModeType)Coordinator.UsedDeviceMode)
    {
      try
      {
        RestoreHorizontalFactor();
        RestoreVerticalFactor();
      }
      catch
      {
      }
    }
    RaisePropertyChanged("HSplitterEnabled");
  }
  //
  public void OnAnalogGraphContenerSizeChanged(Size newsize)
  {
    if (AnalogGraphSize.Height != newsize.Height)
    {
      // Only a size change in a given direction adds its render flag. ReSize always replaces the
      // bitmap, though.
      PendingRenderingRequests |= RenderChangeType.rctAnalogHeight;
    }
    if (AnalogGraphSize.Width != newsize.Width)
    {
      PendingRenderingRequests |= RenderChangeType.rctAnalogWidth;
    }
    // Stored before recalculating the slots, which read AnalogGraphSize.
    AnalogGraphSize = newsize;
    RecalculateAnalogSlots();
    // The returned source replaces the bound image source. The setter only notifies when the
    // reference differs.
    AnalogGraphImageSource = AnalogGraphPresenter.ReSize(newsize);
    RequestRenderGraphs();
  }
  //
  public void OnDigitalGraphContenerSizeChanged(Size newsize)
  {
    if (DigitalGraphSize.Height != newsize.Height)
    {
      // если высоты не совпадают, то придется перенарисовываться
      PendingRenderingRequests |= RenderChangeType.rctDigitalHeight;
    }
    if (DigitalGraphSize.Width != newsize.Width)
    {
      PendingRenderingRequests |= RenderChangeType.rctDigitalWidth;
    }
    DigitalGraphSize = newsize;
    RecalculateDigitalSlots();
    DigitalGraphImageSource = DigitalGraphPresenter.ReSize(newsize);
    RequestRenderGraphs();
  }
  //
  private void OnDigitalChannelsItemHeightChanged(object ob)
  {
    // The payload is the list instance and the row height. Any other payload type, or any other
    // instance, is ignored.
    Tuple<int, double> tp = ob as Tuple<int, double>;
    if (tp != null)
    {
      int instanceno = tp.Item1;
      if (instanceno == DigitalChannelsListInstanceNumber)
      {
        double newht = tp.Item2;
        // Re-renders only when the row height of list instance 0 actually changed.
        if (DigitalGridSlotHeight != newht)
        {
          DigitalGridSlotHeight = newht;
          PendingRenderingRequests |= RenderChangeType.rctYShiftD;
          RequestRenderGraphs();
        }
      }
    }
  }
  //
  private void OnDigitalChannelsVisualChanged(object ob)
  {
    // Any visual change in the channel list redraws the digital lanes. The payload is not read.
    PendingRenderingRequests |= RenderChangeType.rctYShiftD;
    RequestRenderGraphs();
  }
  //
  private void OnChannelDisplaySetChanged(int t)
  {
    // The int comes from the list entry's payload and is cast straight to the enum.
    DisplayChannelSet = (ChannelDisplaySetType)t;
    RaisePropertyChanged("SignalParametersAVisibility", "SignalParametersBVisibility");
    Coordinator.OnChannelDisplaySetChanged(DisplayChannelSet);
    // Changing the channel set needs new analog traces and both Y legends, because gains and
    // saturation lines depend on the set.
    PendingRenderingRequests |= (RenderChangeType.rctAnalogData | RenderChangeType.rctYShiftA | RenderChangeType.rctYShiftB);
    RequestRenderGraphs();
  }
  /// <summary>
  /// Updates the scrollbar for the current range. For example, a 10000-sample buffer with XBegin 0
  /// and XEnd 999 gives viewport 999, XBeginMax 9001 and a small change of 999/5 = 199.
  /// </summary>
  private void OnXRangeChanged()
  {
    if (UsedMeasure != null)
    {
      int viewportSize = XEnd - XBegin;
      if(viewportSize<0)
      {
        return;
      }
      int maxXBeginVal = BufferLength - viewportSize;
      // This happens only for a zero viewport, where the whole buffer would otherwise count as
      // scroll range.
      if (maxXBeginVal >= BufferLength)
      {
        maxXBeginVal = BufferLength - 1;
      }
      // A maximum of 1 or less is forced to 0, so tiny or full-range views scroll not at all.
      if (maxXBeginVal <= 1)
      {
        maxXBeginVal = 0;
      }
      XBeginMax = maxXBeginVal;
      // The thumb size never exceeds the scroll range plus one.
      XViewPort = viewportSize > maxXBeginVal + 1 ? maxXBeginVal + 1 : viewportSize;
      XLargeChange = XViewPort;
      XSmallChange = XViewPort / AnalogGraphHorizontalSlots;
    }
  }
  private void OnLVRangeChanged()
  {
    LoggerData ld = Coordinator.UsedLoggerData;
    if (ld != null)
    {
      LVViewPort = ld.BuffersPerViewPort;
      // Goes negative when fewer buffers have been written than fit in the view. The value is
      // stored as it is.
      LVBeginMax = ld.BuffersWriten - LVViewPort;
      LVLargeChange = LVViewPort;
      LVSmallChange = 1;
      Coordinator.SendLoggerStateCheck(ld);
    }
    else
    {
      LVViewPort = 1;
      LVBeginMax = 0;
      LVLargeChange = 1;
      LVSmallChange = 1;
    }
  }
  private void JumpToLVBeginVal()
  {
    if (Coordinator != null)
    {
      Coordinator.OnLogViewerLVChanged(LVBeginVal);
    }
  }
  private void OnCursorPositionMoved(object ob)
  {
    // The payload is a flag, a cursor type, a sample position and a group. Only events whose flag
    // is false are handled, and only if they carry no group or this view's group.
    Tuple<bool, CursorType, int, CursorGroup> tp = ob as Tuple<bool, CursorType, int, CursorGroup>;
    if (tp != null)
    {
      if (!tp.Item1)
      {
        CursorGroup cg = tp.Item4;
        if (cg == null || object.Equals(cg, UsedCursorGroup))
        {
          bool RenderRequired = false;
          int new_pos = tp.Item3;
          switch (tp.Item2)
          {
            case CursorType.X:
              // A cursor move redraws only if the old or new position lies inside XBegin..XEnd.
              // Moves that stay entirely off screen cost nothing.
              RenderRequired = ActualCursorX != new_pos && ((ActualCursorX >= XBegin && ActualCursorX <= XEnd) || (new_pos >= XBegin && new_pos <= XEnd));
              ActualCursorX = new_pos;
              break;
            case CursorType.Y:
              RenderRequired = ActualCursorY != new_pos && ((ActualCursorY >= XBegin && ActualCursorY <= XEnd) || (new_pos >= XBegin && new_pos <= XEnd));
              ActualCursorY = new_pos;
              break;
            case CursorType.Z:
              RenderRequired = ActualCursorZ != new_pos && ((ActualCursorZ >= XBegin && ActualCursorZ <= XEnd) || (new_pos >= XBegin && new_pos <= XEnd));
              ActualCursorZ = new_pos;
              break;
            case CursorType.T:
              RenderRequired = ActualCursorT != new_pos && ((ActualCursorT >= XBegin && ActualCursorT <= XEnd) || (new_pos >= XBegin && new_pos <= XEnd));
              ActualCursorT = new_pos;
              break;
            // A selection-cursor move always redraws, because it is drawn on the digital graph.
            case CursorType.S:
              RenderRequired = true;
              break;
          }
          if (RenderRequired)
          {
            RenderAnalogCursors();
            RenderDigitalCursors();
          }
        }
      }
    }
  }
  private void OnAnalogTriggerMoved(AnalogTriggerMovedEventArgs args)
  {
    // Events for a channel whose trigger is disabled or locked are ignored.
    if (args != null && (args.Channel == Channel.A ? TriggerEnabled : TriggerEnabledB))
    {
      Channel channel = args.Channel;
      switch (channel)
      {
        case Channel.A:
          if (HandleAnalogTriggerMoved(ref quietTrigger, args.TriggerLevel, ref triggerLevel, triggerMaxLevel, triggerMinLevel, probeDifA, "TriggerLevel"))
          {
            RequestRenderTrigger(dragMode, aLineTriggerY, triggerLevel, yaMax, yaMin, yaShiftFactor, ProbeA);
          }
          break;
        case Channel.B:
          if (HandleAnalogTriggerMoved(ref quietTriggerB, args.TriggerLevel, ref triggerLevelB, triggerMaxLevelB, triggerMinLevelB, probeDifB, "TriggerLevelB"))
          {
            RequestRenderTrigger(dragModeB, aLineTriggerYB, triggerLevelB, ybMax, ybMin, ybShiftFactor, ProbeB);
          }
          break;
      }
    }
  }
  /// <summary>
  /// Writes the level field directly, not through the property, so no option write or event publish
  /// happens here. The value is clamped to the min/max only while the probe ratio is 1.
  /// </summary>
  private bool HandleAnalogTriggerMoved(ref bool quietTrigger, int newTriggerLevel, ref int triggerLevel, int triggerMaxLevel, int triggerMinLevel, double currentDif, params string[] propertyNames)
  {
    bool oldquiet = quietTrigger;
    int newtlevel = newTriggerLevel;
    // For example, with limits -200..200 and a ratio of 1, a level of 350 becomes 200. With a
    // ratio of 10 it stays 350.
    if (newtlevel > triggerMaxLevel && currentDif == 1)
    {
      newtlevel = triggerMaxLevel;
    }
    if (newtlevel < triggerMinLevel && currentDif == 1)
    {
      newtlevel = triggerMinLevel;
    }
    quietTrigger = true;
    triggerLevel = newtlevel;
    quietTrigger = oldquiet;
    RaisePropertyChanged(propertyNames);
    return triggerLevel != newtlevel;
  }
  private void OnCursorSRequest(int obj)
  {
    // Sets S on the cursor group directly and also publishes NewCursorPosition with the same
    // values.
    UsedCursorGroup.SetCursorPositionSamples(CursorType.S, obj);
    Coordinator.LocalEventAggregator.GetEvent<NewCursorPosition>().Publish(new Tuple<bool, CursorType, int, CursorGroup>(false, CursorType.S, obj, UsedCursorGroup));
  }
  //
  private void OnRefreshScrollBars(object ob)
  {
    if(DigitalScrollViewer==null && UsedDigitalChannelsList!=null)
    {
      DigitalScrollViewer = UsedDigitalChannelsList.DigitalChannelsScrollViewer(DigitalChannelsListInstanceNumber);
    }
  }
  //
  private void OnInterpreterActivated(object ob)
  {
    IInterpreter ip = ob as IInterpreter;
    if (ip != null)
    {
      if (UsedMeasure != null)
      {
        // A newly activated interpreter decodes the current buffer at once. The digital graph is
        // then queued for a redraw.
        ip.InterpretData(DigitalDataBuffer, 0, BufferLength - 1, UsedMeasure);
        OnDigitalChannelsVisualChanged(ob);
      }
    }
  }
  //
  public void TriggerSlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
  {
    HintedSlider hs = sender as HintedSlider;
    if (hs != null)
    {
      // The slider named TriggerSlider drives channel A. Any other HintedSlider drives channel B.
      if (hs.Name == "TriggerSlider")
      {
        ProcessTriggerSliderDragging(TriggerDragModeType.tdmtStart);
      }
      else
      {
        ProcessTriggerSliderDraggingB(TriggerDragModeType.tdmtStart);
      }
    }
  }
  public void TriggerSlider_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
  {
    HintedSlider hs = sender as HintedSlider;
    if (hs != null)
    {
      if (hs.Name == "TriggerSlider")
      {
        ProcessTriggerSliderDragging(TriggerDragModeType.tdmtContinue);
      }
      else
      {
        ProcessTriggerSliderDraggingB(TriggerDragModeType.tdmtContinue);
      }
    }
  }
  public void TriggerSlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
  {
    HintedSlider hs = sender as HintedSlider;
    if (hs != null)
    {
      if (hs.Name == "TriggerSlider")
      {
        ProcessTriggerSliderDragging(TriggerDragModeType.tdmtStop);
        // The drag mode returns to none only after the stop has hidden the line.
        dragMode = TriggerDragModeType.tdmtNone;
      }
      else
      {
        ProcessTriggerSliderDraggingB(TriggerDragModeType.tdmtStop);
        dragModeB = TriggerDragModeType.tdmtNone;
      }
    }
  }
  private void ProcessTriggerSliderDragging(TriggerDragModeType mode)
  {
    dragMode = mode;
    RequestRenderTrigger(dragMode, aLineTriggerY, triggerLevel, yaMax, yaMin, yaShiftFactor, ProbeA);
  }
  private void ProcessTriggerSliderDraggingB(TriggerDragModeType mode)
  {
    dragModeB = mode;
    RequestRenderTrigger(dragModeB, aLineTriggerYB, triggerLevelB, ybMax, ybMin, ybShiftFactor, ProbeB);
  }
  private void TriggerValMoved(Channel channel, bool quietTrigger, int triggerMinLevel, int triggerMaxLevel, int triggerLevel, int probe, out string triggerLevelHint)
  {
    if (!quietTrigger)
    {
      Coordinator.LocalEventAggregator.GetEvent<AnalogTriggerMoved>().Publish(new AnalogTriggerMovedEventArgs(channel, triggerMinLevel, triggerMaxLevel, triggerLevel));
    }
    // The level is in millivolts at the input, so level * probe / 1000 gives volts at the probe
    // tip. For example, 250 with probe 10 gives 2.5 V.
    double val = (double)triggerLevel * probe / 1000.0;
    string unit;
    // GetProperUnit returns a scale factor and a unit prefix. The hint is the scaled, rounded
    // value followed by that prefix and V.
    double coef = Helpers.GetProperUnit(val, out unit);

    val *= coef;
    triggerLevelHint = (Helpers.RoundInUnit(val).ToString() + " " + unit + "V");
  }
  
  private bool SplittersReaded = false;
  //
  public bool SaveAnalogBitmap(Stream stream, string fmt)
  {
    // PNG is used unless fmt is JPG in any letter case. The method returns true once the encoder
    // has saved.
    BitmapEncoder encoder = new PngBitmapEncoder();
    PixelFormat format = PixelFormats.Default;
    if (fmt.ToUpper() == "JPG")
    {
      encoder = new JpegBitmapEncoder();
    }
    // Renders the grid with its overlaid lines at 96 DPI. The bitmap size is the grid's
    // whole-pixel size.
    RenderTargetBitmap bmp = new RenderTargetBitmap((int)analogGraphGrid.ActualWidth, (int)analogGraphGrid.ActualHeight, 96, 96, format);
    bmp.Render(analogGraphGrid);
    BitmapFrame frm = BitmapFrame.Create(bmp);
    encoder.Frames.Add(frm);
    encoder.Save(stream);
    return true;
  }
  /// <summary>
  /// Only sizes still at 0 are read from the live elements. Sizes already known are kept until
  /// something else updates them.
  /// </summary>
  private void RecalcContainers()
  {
    if (AnalogGraphSize.Height == 0)
    {
      AnalogGraphSize.Height = AnalogGraphContener.ActualHeight;
    }
    if (AnalogGraphSize.Width == 0)
    {
      AnalogGraphSize.Width = AnalogGraphContener.ActualWidth;
    }
    if (DigitalGraphSize.Height == 0)
    {
      DigitalGraphSize.Height = DigitalGraphContener.ActualHeight;
    }
    if (DigitalGraphSize.Width == 0)
    {
      DigitalGraphSize.Width = DigitalGraphContener.ActualWidth;
    }
    if (YALegendWidth == 0)
    {
      YALegendWidth = YAContener.ActualWidth;
    }
    if (YBLegendWidth == 0)
    {
      YBLegendWidth = YBContener.ActualWidth;
    }
    if (XAnalogLegendHeight == 0)
    {
      XAnalogLegendHeight = XAContener.ActualHeight;
    }
    if (XAnalogCursorLegendHeight == 0)
    {
      XAnalogCursorLegendHeight = XACContener.ActualHeight;
    }
    if (XDigitalLegendHeight == 0)
    {
      XDigitalLegendHeight = XDContener.ActualHeight;
    }
    if (XDigitalCursorLegendHeight == 0)
    {
      XDigitalCursorLegendHeight = XDCContener.ActualHeight;
    }
  }
  /// <summary>
  /// Turns the current star sizes back into factors clamped to 0..1. A zero total leaves the old
  /// factor unchanged.
  /// </summary>
  private void RecalcFactors()
  {
    double H1 = VSplitterFactor, H2 = HSplitterFactor, HH;
    if (AnalogGraphVisible == Visibility.Visible || DigitalGraphVisible == Visibility.Visible)
    {
      if (AnalogGraphRow != null)
      {
        HH = AnalogGraphRow.Height.Value + DigitalGraphRow.Height.Value;
        if (HH != 0)
        {
          H1 = AnalogGraphRow.Height.Value / HH;
        }
        if (H1 < 0)
        {
          H1 = 0;
        }
        if (H1 > 1)
        {
          H1 = 1;
        }
        VSplitterFactor = H1;
      }
    }
    if (AnalogGraphVisible == Visibility.Visible || DigitalGraphVisible == Visibility.Visible)
    {
      if (ControlsColumn != null)
      {
        HH = ControlsColumn.Width.Value + GraphsColumn.Width.Value;
        if (HH != 0)
        {
          H2 = ControlsColumn.Width.Value / HH;
        }
        if (H2 < 0)
        {
          H2 = 0;
        }
        if (H2 > 1)
        {
          H2 = 1;
        }
        HSplitterFactor = H2;
      }
    }
  }
  //
  private void RestoreVerticalFactor()
  {
    if (AnalogGraphRow != null && DigitalGraphRow != null)
    {
      // Rows are set as parts of 100*. For example, a factor of 0.3 gives analog 30* and digital
      // 70*.
      double h = 100;
      if (VSplitterFactor < 0)
      {
        VSplitterFactor = 0;
      }
      if (VSplitterFactor > 1)
      {
        VSplitterFactor = 1;

      }
      double hca = VSplitterFactor * h;
      AnalogGraphRow.Height = new GridLength(hca, GridUnitType.Star);
      DigitalGraphRow.Height = new GridLength(h - hca, GridUnitType.Star);
    }
  }
  //
  private void RestoreHorizontalFactor()
  {
    double w = 100;
    // For example, a factor of 0.15 gives controls 15* and graphs 85*. The columns must already
    // exist; OnSetupVisibility calls this inside a try block.
    double wc = HSplitterFactor * w;
    ControlsColumn.Width = new GridLength(wc, GridUnitType.Star);
    GraphsColumn.Width = new GridLength(w - wc, GridUnitType.Star);
  }
  /// <summary>
  /// Writes the current star sizes back as integers. DeregisterComponents calls it after
  /// unsubscribing.
  /// </summary>
  public void SaveIni()
  {
    string iniName = Coordinator.UsedIniConfigName;
    IniConfigSource iniSource = ServiceLocator.Current.GetInstance<IniConfigSource>();
    IConfig iniSec = iniSource.Configs[iniName];
    if(iniSec == null)
    {
      iniSource.AddConfig(iniName);
      iniSec = iniSource.Configs[iniName];
    }
    if(iniSec!=null)
    {
      if (AnalogGraphVisible == Visibility.Visible && DigitalGraphVisible == Visibility.Visible)
      {
        if (AnalogGraphRow != null && DigitalGraphRow != null)
        {
          // Row sizes are saved only when both graphs are visible. That way the 0/100 split of a
          // hidden graph is never stored.
          AnalogGraphRowY = (int)AnalogGraphRow.Height.Value;
          DigitalGraphRowY = (int)DigitalGraphRow.Height.Value;
          iniSec.Set("AnalogGraphRowY", AnalogGraphRowY);
          iniSec.Set("DigitalGraphRowY", DigitalGraphRowY);
        }
      }
      if (ControlsColumn != null && GraphsColumn != null)
      {
        // Column sizes are saved whenever the columns exist, whatever the graph visibility.
        ControlsColumnX = (int)ControlsColumn.Width.Value;
        GraphsColumnX = (int)GraphsColumn.Width.Value;
        iniSec.Set("ControlsColumnX", ControlsColumnX);
        iniSec.Set("GraphsColumnX", GraphsColumnX);
      }
    }
  }
  
  private void CreateAnalogGraph(Image img, Size wh)
  {
    if (AnalogGraphPresenter == null)
    {
      // The presenter is built once with the element's DPI-to-pixel matrix. Later size changes go
      // through ReSize.
      System.Windows.Media.Matrix mx = Helpers.GetElementDPI2PixMatrix(img);
      AnalogGraphPresenter = new SimpleGraphPresenter(GraphType.gtAnalog, mx);
      AnalogGraphImageSource = AnalogGraphPresenter.ReSize(wh);
    }
  }
  private void CreateDigitalGraph(Image img, Size wh)
  {
    if (DigitalGraphPresenter == null)
    {
      System.Windows.Media.Matrix mx = Helpers.GetElementDPI2PixMatrix(img);
      DigitalGraphPresenter = new SimpleGraphPresenter(GraphType.gtDigital, mx);
      DigitalGraphImageSource = DigitalGraphPresenter.ReSize(wh);
    }
  }
  
  /// <summary>
  /// Without a measure, drawing happens at once. With a measure, a short timer is armed so that
  /// several changes merge into one CheckRenderGraphs pass.
  /// </summary>
  private void RequestRenderGraphs()
  {
    // Placement is tried before every render request, so it happens as soon as a measure and a
    // nonzero width both exist.
    InitializeCursorPositions();
    if (UsedMeasure == null)
    {
      RenderGraphs();
    }
    else
    {
      Coordinator.SetTimerIntervall(RenderingDelay);
    }
  }
  //
  public void CheckRenderGraphs()
  {
    // The Y-region flag is read before RenderGraphs clears the pending flags. Trigger limits are
    // recomputed afterwards, from the new stepA and stepB that the legends just set.
    bool YRegionChange = ((PendingRenderingRequests & RenderChangeType.rctYRegion) != 0);
    // With no pending bits no drawing happens, but a Y-region flag read above still leads to the
    // trigger recomputation.
    if (PendingRenderingRequests != 0)
    {
      RenderGraphs();
    }
    if (YRegionChange && UsedMeasure != null)
    {
      HandleTrigger(yaShiftFactor, stepA, yaMax, yaMin, Channel.A, ref triggerEnabled, ref triggerMinLevel, ref triggerMaxLevel, ref triggerLevel, ref quietTrigger, ref triggerLevelHint, ProbeA, "TriggerLevel", "TriggerMaxLevel", "TriggerMinLevel", "TriggerEnabled", "TriggerLevelHint");
      HandleTrigger(ybShiftFactor, stepB, ybMax, ybMin, Channel.B, ref triggerEnabledB, ref triggerMinLevelB, ref triggerMaxLevelB, ref triggerLevelB, ref quietTriggerB, ref triggerLevelHintB, ProbeB, "TriggerLevelB", "TriggerMaxLevelB", "TriggerMinLevelB", "TriggerEnabledB", "TriggerLevelHintB");
    }
  }
  /// <summary>
  /// The analog graph is drawn before the digital one, and both read the same TData caches.
  /// </summary>
  private void RenderGraphs()
  {
    if (PendingRenderingRequests == 0)
    {
      return;
    }
    // Only the panel that is the coordinator's current zoom panel draws. Pending flags stay set
    // until it does.
    if (!object.Equals(Coordinator.CurrentZoomPanel, this))
    {
      return;
    }
    bool accant, dccant;
    bool quiet;
    // A graph cannot draw while it is disabled, hidden or without a presenter. If neither graph
    // can draw, the pass returns and the flags are kept.
    accant = AnalogDisableRendering || (AnalogGraphVisible != Visibility.Visible) || AnalogGraphPresenter == null;
    dccant = DigitalDisableRendering || (DigitalGraphVisible != Visibility.Visible) || DigitalGraphPresenter == null;
    quiet = accant && dccant;
    if (quiet)
    {
      return;
    }
    bool AHchanged, DHchanged, AWchanged, DWchagned, XRegionChange, YRegionChange, newData, YShiftChangedA, YShiftChangedB, YShiftChangedD, AnalogDataUpdate;
    AHchanged = (PendingRenderingRequests & RenderChangeType.rctAnalogHeight) != 0;
    DHchanged = (PendingRenderingRequests & RenderChangeType.rctDigitalHeight) != 0;
    AWchanged = (PendingRenderingRequests & RenderChangeType.rctAnalogWidth) != 0;
    DWchagned = (PendingRenderingRequests & RenderChangeType.rctDigitalWidth) != 0;
    XRegionChange = (PendingRenderingRequests & RenderChangeType.rctXRegion) != 0;
    YRegionChange = (PendingRenderingRequests & RenderChangeType.rctYRegion) != 0;
    newData = (PendingRenderingRequests & RenderChangeType.rctData) != 0;
    YShiftChangedA = (PendingRenderingRequests & RenderChangeType.rctYShiftA) != 0;
    YShiftChangedB = (PendingRenderingRequests & RenderChangeType.rctYShiftB) != 0;
    YShiftChangedD = ((PendingRenderingRequests & RenderChangeType.rctYShiftD) != 0);
    AnalogDataUpdate = (PendingRenderingRequests & RenderChangeType.rctAnalogData) != 0;
    // X legends depend on width and range only. Y legends depend on height, Y range and shift.
    if ((AWchanged || XRegionChange) && !accant)
    {
      PrepareXALegend();
    }
    if ((DWchagned || XRegionChange) && !dccant)
    {
      PrepareXDLegend();
    }
    if ((AHchanged || YRegionChange || YShiftChangedA || YShiftChangedB) && !accant)
    {
      PrepareYBLegend();
      PrepareYALegend();
    }
    if (!accant)
    {
      if (AHchanged || AWchanged || XRegionChange || YRegionChange || newData || YShiftChangedA || YShiftChangedB || AnalogDataUpdate)
      {
        // Caches are rebuilt only for new data, a new range or a new width. Shift and height
        // changes reuse them.
        if (newData || XRegionChange || AWchanged)
        {
          // The width comes from the presenter, so the cache columns match the bitmap's pixel
          // columns.
          PrepareBuffers((int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth), false);
        }
        AnalogGraphPresenter.BeginDrawing();
        AnalogGraphPresenter.Clear(Constants.GraphsBackground);
        DrawAnalogGridLines();
        if (UsedMeasure != null)
        {
          switch (DisplayChannelSet)
          {
            case ChannelDisplaySetType.None:
              break;
            // B is drawn before A, so A stays on top where the traces overlap.
            case ChannelDisplaySetType.Both:
              if (AnalogDataBufferB != null)
              {
                RenderAnalogSignal(TDataBMin, TDataBMax, YBmin, YBmax, YBShiftFactor, Constants.AnalogChannelBColor);
              }
              if (AnalogDataBufferA != null)
              {
                RenderAnalogSignal(TDataAMin, TDataAMax, YAmin, YAmax, YAShiftFactor, Constants.AnalogChannelAColor);
              }
              break;
            case ChannelDisplaySetType.A:
              if (AnalogDataBufferA != null)
              {
                RenderAnalogSignal(TDataAMin, TDataAMax, YAmin, YAmax, YAShiftFactor, Constants.AnalogChannelAColor);
              }
              break;
            case ChannelDisplaySetType.B:
              if (AnalogDataBufferB != null)
              {
                RenderAnalogSignal(TDataBMin, TDataBMax, YBmin, YBmax, YBShiftFactor, Constants.AnalogChannelBColor);
              }
              break;
            case ChannelDisplaySetType.Sum:
              if (AnalogDataBufferA != null || AnalogDataBufferB != null)
              {
                RenderAnalogSignal(TDataABMin, TDataABMax, YAmin, YAmax, YAShiftFactor, Constants.AnalogChannelsABColor);
              }
              break;
            case ChannelDisplaySetType.Diff:
              if (AnalogDataBufferA != null || AnalogDataBufferB != null)
              {
                RenderAnalogSignal(TDataABMin, TDataABMax, YBmin, YBmax, YBShiftFactor, Constants.AnalogChannelsBAColor);
              }
              break;
          }
        }
        // Cursor lines are overlay elements. They are repositioned on every analog redraw.
        RenderAnalogCursors();
        AnalogGraphPresenter.EndDrawing();
      }
    }
    if (!dccant)
    {
      if (DHchanged || DWchagned || XRegionChange || newData || YShiftChangedD)
      {
        if (newData || XRegionChange || DWchagned)
        {
          // The digital graph rebuilds the shared caches at its own width. The analog graph's
          // cache content from this pass is replaced by that.
          PrepareBuffers((int)DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth), false);
        }
        DigitalGraphPresenter.BeginDrawing();
        DigitalGraphPresenter.Clear(Constants.GraphsBackground);
        DrawDigitalGridLines();
        if (UsedMeasure != null)
        {
          RenderDigitalSignal();
        }
        RenderDigitalCursors();
        DigitalGraphPresenter.EndDrawing();
      }
    }
    // Flags are cleared even for a graph that could not draw. That graph gets a full request again
    // on its next init or mode change.
    PendingRenderingRequests = RenderChangeType.rctNone;
    // A mode change queued during rendering is applied only after drawing finishes, with the
    // current mode first reset so the change is always treated as new.
    if (PendingDeviceMode != DeviceModeType.dmtNone)
    {
      CurrentDeviceMode = DeviceModeType.dmtNone;
      OnSetupVisibility(PendingDeviceMode);
      PendingDeviceMode = DeviceModeType.dmtNone;
    }
  }
  //
  private void RequestRenderTrigger(TriggerDragModeType dragMode, Line lineTrigger, int triggerLevel, double yMax, double yMin, double yShiftFactor, int probe)
  {
    // Moves or hides the overlay line only. The bitmap is not redrawn.
    if (AnalogGraphPresenter == null)
    {
      return;
    }
    int grw, grh;
    grh = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
    grw = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
    switch (dragMode)
    {
      case TriggerDragModeType.tdmtStart:
        // The level is multiplied back by the probe, so it is compared with the axis range in the
        // same units.
        RenderTrigger(grw, grh, triggerLevel*probe, yMax, yMin, yShiftFactor, lineTrigger);
        lineTrigger.Visibility = Visibility.Visible;
        break;
      case TriggerDragModeType.tdmtContinue:
        RenderTrigger(grw, grh, triggerLevel*probe, yMax, yMin, yShiftFactor, lineTrigger);
        break;
      case TriggerDragModeType.tdmtStop:
        lineTrigger.Visibility = Visibility.Hidden;
        break;
    }
  }
  //
  private void RecalculateAnalogSlots()
  {
    AnalogGridSlotWidth = AnalogGraphSize.Width / Constants.AnalogGraphHorizontalSlotsCount;
    AnalogGridSlotHeight = AnalogGraphSize.Height / Constants.AnalogGraphVerticalSlotsCount;
  }
  //
  private void RecalculateDigitalSlots()
  {
    // Five horizontal slots, the same count as DigitalGraphHorizontalSlots.
    DigitalGridSlotWidth = DigitalGraphSize.Width / 5.0;
    if (DigitalGridSlotHeight <= 0)
    {
      DigitalGridVerticalSlots = Constants.DigitalGraphVerticalSlotsCount;
      // With no list row height known yet, 16 lanes are assumed.
      DigitalGridSlotHeight = AnalogGraphSize.Height / DigitalGridVerticalSlots;
    }
    else
    {
      // The lane count follows from the graph height and the list's row height. For example, a 320
      // px height with 20 px rows gives 16 lanes.
      DigitalGridVerticalSlots = (int)Math.Round(DigitalGraphSize.Height / DigitalGridSlotHeight, 0);
    }
  }
  //
  private void DrawAnalogGridLines()
  {
    RecalculateAnalogSlots();
    bool IsRunning = true;
    int gw, gh, Y, X;
    gh = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
    gw = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
    AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, Constants.GridLinesColor);

    int i = 1;
    while (IsRunning)
    {
      IsRunning = false;
      // Grid lines are drawn at multiples of a slot until both the x and y positions leave the
      // bitmap. The loop therefore ends after the longer axis.
      X = (int)Math.Round(AnalogGridSlotWidth * i, 0);
      Y = (int)Math.Round(AnalogGridSlotHeight * i, 0);
      if (X < gw)
      {
        // Vertical lines run the full height. gh - 1 is the last pixel row.
        DrawGridLine(AnalogGraphPresenter, X, gh - 1, true);
        IsRunning = true;
      }
      if (Y < gh)
      {
        DrawGridLine(AnalogGraphPresenter, gw - 1, Y, false);
        IsRunning = true;
      }
      i++;
    }
  }
  //
  private void DrawGridLine(IGraphDrawing grp, int ix, int iy, bool vertical)
  {
    if (vertical)
    {
      // Dotted pattern: 1 pixel drawn, then 3 skipped, a period of 4. A run of one pixel is drawn
      // as a point.
      for (int j = 0; j <= iy; j += AnalogGridFullDots + AnalogGridEmptyDots)
      {
        // With one pixel on, ey always equals j, so the point branch is taken with the current
        // constants.
        int ey = j + AnalogGridFullDots - 1;
        if (ey > iy)
        {
          ey = iy;
        }
        if (ey == j)
        {
          grp.DrawPoint(ix, j);
        }
        else
        {
          grp.DrawVerticalLine(ix, j, ey);
        }
      }
    }
    else
    {
      for (int j = 0; j <= ix; j += AnalogGridFullDots + AnalogGridEmptyDots)
      {
        int ex = j + AnalogGridFullDots - 1;
        if (ex > ix)
        {
          ex = ix;
        }
        if (ex == j)
        {
          grp.DrawPoint(j, iy);
        }
        else
        {
          grp.DrawHorizontalLine(j, ex, iy);
        }
      }
    }
  }
  //
  private void DrawDigitalGridLines()
  {
    // Same as the analog grid, but with slots from RecalculateDigitalSlots, so the horizontal
    // lines fall on lane boundaries.
    RecalculateDigitalSlots();
    bool IsRunning = true;
    int gw, gh, Y, X;
    gh = (int)DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
    gw = (int)DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
    DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, Constants.GridLinesColor);

    int i = 1;
    while (IsRunning)
    {
      IsRunning = false;
      X = (int)Math.Round(DigitalGridSlotWidth * i, 0);
      Y = (int)Math.Round(DigitalGridSlotHeight * i, 0);
      if (X < gw)
      {
        DrawGridLine(DigitalGraphPresenter, X, gh - 1, true);
        IsRunning = true;
      }
      if (Y < gh)
      {
        DrawGridLine(DigitalGraphPresenter, gw - 1, Y, false);
        IsRunning = true;
      }
      i++;
    }
  }
  //
  private void RenderAnalogSignal(double[] DataMin, double[] DataMax, double ymin, double ymax, double yshiftfactor, System.Windows.Media.Color clr)
  {
    AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, clr);
    // TLength is the width the caches were last filled for. Drawing uses it instead of reading the
    // bitmap width again.
    int w = TLength;
    int bufiw = XEnd - XBegin + 1;
    // Widths at or below the 4 px pad, or an empty range, draw nothing.
    if (w <= DigitalChannelSignalPad || bufiw <= 0)
    {
      return;
    }
    double am = ymax - ymin;
    // A Y span under 10 is skipped, which keeps the division below from exploding.
    if (Math.Abs(am) < 10)
    {
      return;
    }
    double ref_value = (ymax + ymin) / 2;
    int h = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
    double acgh = AnalogGraphSize.Height;
    double acgh2 = acgh / 2;
    double yshift = acgh * (yshiftfactor - 0.5);
    int pt_dataI_x = 0, pt_dataI_y = 0, iX = 0, iYn;
    int pt_dataI_yn = 0;
    double pt_dataF_y = 0, fYn;
    // Takes the same branch as PrepareBuffers for the same width and range, so the caches hold the
    // layout this loop expects.
    if (bufiw <= w)
    {
      // Uncompressed case: one entry per sample, and lines join consecutive samples at their
      // IndirectBuf x. The first segment starts at x 0 with the first value.
      for (int i = 0; i < IndirectBufLength; i++)
      {
        iX = IndirectBuf[i];
        pt_dataF_y = DataMin[i];
        // Value to pixel: the middle of the height is the middle of the Y range, plus the shift.
        // For example, height 400, range -1000..1000, value 500 and shift 0.5 give 200 -
        // 500*400/2000 = 100.
        fYn = acgh2 - ((pt_dataF_y - ref_value) * acgh) / am + yshift;
        iYn = (int)Math.Floor(fYn);
        if (i == 0)
        {
          pt_dataI_y = iYn;
        }
        AnalogGraphPresenter.DrawLine(pt_dataI_x, pt_dataI_y, iX, iYn);
        pt_dataI_x = iX;
        pt_dataI_y = iYn;
      }
    }
    else
    {
      // Compressed case: one column per pixel, each with a min and a max value.
      double Y1 = 0, Y2 = 0, FY2 = 0, FY21 = 0;
      iX = 0;
      for(iX = 0; iX < w; iX++)
      {
        Y1 = DataMin[iX];
        Y2 = DataMax[iX];
        FY2 = acgh2 - ((Y1 - ref_value) * acgh) / am + yshift;
        FY21 = acgh2 - ((Y2 - ref_value) * acgh) / am + yshift;
        pt_dataI_yn = (int)Math.Floor(FY2);
        int pt_dataI_yn2 = (int)Math.Floor(FY21);
        if (iX == 0)
        {
          pt_dataI_y = pt_dataI_yn2;
        }
        // For each column, the vertical line goes to whichever of min or max is closer to the
        // previous end. The envelope stays connected without jumping between extremes.
        if (Math.Abs(pt_dataI_yn2 - pt_dataI_y) < Math.Abs(pt_dataI_yn - pt_dataI_y))
        {
          pt_dataI_yn2 = pt_dataI_yn;
        }
        AnalogGraphPresenter.DrawLine(pt_dataI_x, pt_dataI_y, iX, pt_dataI_yn2);
        pt_dataI_x = iX;
        pt_dataI_y = pt_dataI_yn2;
      }
    }
  }
  //
  private void RenderDigitalSignal()
  {
    double hc;
    int ih, pinID;
    int pt_dataI_y, pt_dataI_x, iXn, i, iXnext, iavi;
    double yg;
    System.Windows.Media.Pen dpen;
    //
    int ch = 0;
    // ch walks the visible channels from the top lane down. The loop ends only through the returns
    // below.
    ih = (int)DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
    int w = TLength;
    int bufiw = XEnd - XBegin + 1;
    if (w <= DigitalChannelSignalPad || bufiw <= 0)
    {
      return;
    }
    //
    if (UsedDigitalChannelsList == null)
    {
      return;
    }
    double deviw = bufiw;
    double devw = w;
    //
    while (true)
    {
      // digital vertical offset for every channel
      yg = DigitalGridSlotHeight;
      // Each lane is one slot high, with 4 px cut from the top and bottom. The top edge is iavi
      // and the bottom edge iavil. Drawing stops at the first lane that starts below the bitmap.
      iavi = (int)Math.Round(yg * ch, 0) + DigitalChannelSignalPad;
      if (iavi >= ih)
      {
        return;
      }
      int iavil = (int)Math.Round(yg * (ch + 1), 0) - DigitalChannelSignalPad;
      // Drawing also stops at the first channel index with no visible active view model.
      DigitalChannelViewModel dcm = UsedDigitalChannelsList.GetVisibleActiveDigitalChannelViewModel(ch);
      if (dcm == null)
      {
        return;
      }
      if (dcm.Interpreter != null)
      {
        IInterpreter it = dcm.Interpreter;
        // Blocks are found by sample index. GetDataIndex gives the sample where a block starts.
        int iind = it.GetInterpreterIndex(XBegin);
        // One index past XEnd's block is included so the block that crosses the right edge is
        // drawn. It is clamped to the last block.
        int iinde = it.GetInterpreterIndex(XEnd) + 1;
        if (iinde >= it.Length)
        {
          iinde = it.Length - 1;
        }
        int halfdheight = (iavi + iavil) / 2;
        int textInterval = iavil - halfdheight;
        
        // Pens and the typeface are rebuilt for every interpreter lane on each render.
        dpen = new Pen(dcm.DigitalChannelBrush, Constants.InterpreterBorderThicknes);
        Pen dpenError = new Pen(it.ErrorBrush, Constants.InterpreterBorderThicknes);
        Pen dpenWarning = new Pen(it.WarningBrush, Constants.InterpreterBorderThicknes);
        System.Windows.Media.Typeface typeface = new Typeface(SignalViewUserControl.FontFamily, SignalViewUserControl.FontStyle, SignalViewUserControl.FontWeight, SignalViewUserControl.FontStretch);
        // Seven x,y pairs: the hexagon's six corners, plus the start point again to close the
        // outline.
        int[] points = new int[14]; 
        //
        int ikey = it.GetDataIndex(iind);
        // The x of a block start is scaled from its sample index. It may be negative when the
        // block began before XBegin, and is clamped to 0 below.
        iXn = (int)Math.Floor((ikey - XBegin) * devw / deviw);
        ++iind;
        bool isdone = false;
        int iXnn = -1;
        // Each pass draws block iind-1 from iXn to pt_dataI_x. Its end x becomes the start of the
        // next pass.
        for (; iXn < w && !isdone; iXn = pt_dataI_x)
        {
          if (iind > iinde)
          {
            // After the last block in range, the final block is stretched to the right edge.
            isdone = true;
            ikey = 0;
            pt_dataI_x = w;
          }
          else
          {
            ikey = it.GetDataIndex(iind);
            pt_dataI_x = (int)Math.Floor((ikey - XBegin) * devw / deviw);
          }
          if (iXn < 0)
          {
            iXn = 0;
          }
          bool IsRepeatingLine = it.IsInterpreterDataEmpty(iind - 1);
          String txt = it.FormattedItemValue(iind - 1);
          string handlingFlag = "";
          if (txt.Length >= 1)
          {
            handlingFlag = txt.Substring(0, 1);
          }
          SolidColorBrush br = dcm.DigitalChannelBrush;
          Pen drawingPen = dpen;
          // A leading "!" marks an error block and "?" a warning block. The mark is removed before
          // the text is shown.
          if (handlingFlag == "!")
          {
            br = it.ErrorBrush;
            txt = txt.Substring(1);
            drawingPen = dpenError;
          }
          if (handlingFlag == "?")
          {
            br = it.WarningBrush;
            txt = txt.Substring(1);
            drawingPen = dpenWarning;
          }
          //
          if (!IsRepeatingLine)
          {
            DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, br.Color);
            if ((pt_dataI_x - iXn) > 1)
            {
              // Blocks are drawn as hexagons. The slanted part tq is capped at half the block
              // width, so narrow blocks turn into diamonds.
              int iq = (pt_dataI_x - iXn) / 2;
              int tq = textInterval / 2;
              if (iq < tq)
              {
                tq = iq;
              }
              points[0] = iXn;
              points[1] = halfdheight;
              points[2] = iXn + tq;
              points[3] = iavi;
              points[4] = pt_dataI_x - tq;
              points[5] = iavi;
              points[6] = pt_dataI_x;
              points[7] = halfdheight;
              points[8] = pt_dataI_x - tq;
              points[9] = iavil;
              points[10] = iXn + tq;
              points[11] = iavil;
              points[12] = iXn;
              points[13] = halfdheight;
              DigitalGraphPresenter.FillPolygon(points);
              DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, it.EnvelopeBrush.Color);
              DigitalGraphPresenter.DrawPolyline(points);
            }
            else if (iXnn != iXn)
            {
              // Blocks one pixel wide or less become a single envelope tick. iXnn keeps the same
              // column from being drawn twice.
              DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, it.EnvelopeBrush.Color);
              DigitalGraphPresenter.DrawVerticalLine(iXn, iavil, iavi);
              iXnn = iXn;
            }
          }
          // Empty interpreter data is drawn as a midline instead of a block, and it gets no text.
          if (IsRepeatingLine)
          {
            DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, it.EnvelopeBrush.Color);
            if ((pt_dataI_x - iXn) > 1)
            {
              DigitalGraphPresenter.DrawHorizontalLine(iXn, pt_dataI_x, halfdheight);
            }
            else if (iXnn != iXn)
            {
              DigitalGraphPresenter.DrawPoint(iXn, halfdheight);
              iXnn = iXn;
            }
          }
          else
          {
            // Text is drawn only in blocks at least 16 px wide whose text fits. It is rendered
            // into a bitmap with the block fill as background and copied in only when it lies
            // fully inside the graph.
            if ((pt_dataI_x - iXn) >= Constants.InterpreterRenderMinBoxWidth)
            {
              SolidColorBrush textBrush = it.TextBrush;
              System.Windows.Media.FormattedText ft = new FormattedText(txt, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, Constants.InterpreterTextFontSize, textBrush);
              int cwidth = (Int32)(Math.Ceiling(ft.Width));
              if (cwidth <= 0)
              {
                cwidth = 1;
              }
              int cheight = (Int32)(Math.Ceiling(ft.Height));
              if (cheight <= 0)
              {
                cheight = 1;
              }
              if (cwidth < (pt_dataI_x - iXn))
              {
                var v = new DrawingVisual();
                var dc = v.RenderOpen();
                var renderTargetBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(cwidth, cheight, 96d, 96d, PixelFormats.Pbgra32);
                dc.DrawRectangle(br, drawingPen, new Rect(0, 0, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight));
                dc.DrawText(ft, new System.Windows.Point(0, 0));
                dc.Close();
                renderTargetBitmap.Clear();
                renderTargetBitmap.Render(v);
                // Stride is bytes per row, rounded up to whole bytes. For Pbgra32 that is 4 *
                // width.
                var rawStride = (renderTargetBitmap.PixelWidth * renderTargetBitmap.Format.BitsPerPixel + 7) / 8;
                int[] rawImage = new int[renderTargetBitmap.PixelHeight * renderTargetBitmap.PixelWidth];
                // The text is centred horizontally in the block and vertically in the lane.
                int iposx = iXn + ((pt_dataI_x - iXn - renderTargetBitmap.PixelWidth) / 2);
                int iposy = iavi + ((iavil - iavi - renderTargetBitmap.PixelHeight) / 2);
                if (iposx >= 0 && iposy >= 0 && iposx + renderTargetBitmap.PixelWidth < w && iposy + renderTargetBitmap.PixelHeight < ih)
                {
                  renderTargetBitmap.CopyPixels(rawImage, rawStride, 0);
                  DigitalGraphPresenter.WritePixels(new Int32Rect(iposx, iposy, renderTargetBitmap.PixelWidth, renderTargetBitmap.PixelHeight), rawImage, rawStride, 0);
                }
              }
            }
          }
          iind++;
        }
      }
      else
      {
        DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, dcm.DigitalChannelBrush.Color);
        // Raw bit lane: the channel's pin number selects one bit of each digital word.
        pinID = 1 << dcm.PinID;
        pt_dataI_x = 0;
        pt_dataI_y = iavil;
        iXn = 0;
        iXnext = 0;
        if(bufiw <= w)
        {
          // Uncompressed case: each sample is drawn as a flat segment from its x to the next
          // sample's x, with a vertical edge where the level changes.
          iXn = IndirectBuf[0];
          for(i = 0; i < IndirectBufLength; i++)
          {
            if (i + 1 < IndirectBufLength)
            {
              iXnext = IndirectBuf[i + 1];
            }
            // A low bit sits at the lane's bottom edge iavil and a high bit at its top edge iavi.
            hc = ((TDataD[i] & pinID) == 0) ? iavil : iavi;
            if (i == 0)
            {
              pt_dataI_y = (int)hc;
            }
            if (pt_dataI_y != hc)
            {
              DigitalGraphPresenter.DrawVerticalLine(pt_dataI_x, iavil, iavi);
            }
            pt_dataI_y = (int)hc;
            DigitalGraphPresenter.DrawHorizontalLine(pt_dataI_x, iXnext, pt_dataI_y);
            pt_dataI_x = iXn = iXnext;
          }
        }
        else
        {
          bool prevEdgebit = false, edgebit;
          iXn = 0;
          for(; iXn < w; iXn++)
          {
            edgebit = false;
            hc = ((TDataD[iXn] & pinID) == 0) ? iavil : iavi;
            if (iXn == 0)
            {
              pt_dataI_y = (int)hc;
            }
            // An edge bit from the cache means the bit toggled within this column, so a
            // full-height line is drawn even when the majority level is the same on both sides.
            if ((TDataV[iXn] & pinID) != 0)
            {
              DigitalGraphPresenter.DrawVerticalLine(iXn, iavil, iavi);
              edgebit = true;
              pt_dataI_y = (int)hc;
            }
            else
            {
              // After an edge column, the level restarts from this column, so no second edge is
              // drawn.
              if (prevEdgebit)
              {
                pt_dataI_y = (int)hc;
              }
              if (pt_dataI_y != hc)
              {
                DigitalGraphPresenter.DrawVerticalLine(iXn, iavil, iavi);
                pt_dataI_y = (int)hc;
              }
              else
              {
                DigitalGraphPresenter.DrawPoint(iXn, pt_dataI_y);
              }
            }
            prevEdgebit = edgebit;
          }
        }
      }
      ch++;
    }
  }
  //
  private void RenderOneCursor(Line Ln, CursorType ct, int w, int h)
  {
    // The sample position is read fresh from the cursor group on each call.
    int sample_pos = UsedCursorGroup.GetCursorPositionSamples(ct);
    if (UsedMeasure != null && sample_pos >= XBegin && sample_pos <= XEnd)
    {
      // Sample to pixel uses XEnd - XBegin + 1 samples across w pixels. For example, sample 150 in
      // range 100..199 on 400 px gives x = 200.
      int pt_dataI_x = (int)Math.Floor((double)(sample_pos - XBegin) * w / (XEnd - XBegin + 1));
      int pt_dataI_off = 0;
      Ln.X1 = Ln.X2 = pt_dataI_x + pt_dataI_off;
      Ln.Y1 = 0;
      Ln.Y2 = h - 1;
      Ln.Visibility = Visibility.Visible;
    }
    else
    {
      Ln.Visibility = Visibility.Hidden;
    }
  }
  //
  private void RenderAnalogCursors()
  {
    bool quiet = AnalogDisableRendering || (AnalogGraphVisible != Visibility.Visible) || (AnalogGraphPresenter == null);
    if (quiet)
    {
      return;
    }
    // The cursor letter legend is rebuilt together with the lines.
    PrepareXACursorLegend();
    //
    int w, h;
    h = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
    w = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
    //
    RenderOneCursor(ACursorX, CursorType.X, w, h);
    RenderOneCursor(ACursorY, CursorType.Y, w, h);
    RenderOneCursor(ACursorZ, CursorType.Z, w, h);
    RenderOneCursor(ACursorT, CursorType.T, w, h);
  }
  //
  private void RenderDigitalCursors()
  {
    // Also draws S, which the analog graph has no line for.
    bool quiet = DigitalDisableRendering || (DigitalGraphVisible != Visibility.Visible) || (DigitalGraphPresenter == null);
    if (quiet)
    {
      return;
    }
    PrepareXDCursorLegend();
    //
    int w, h;
    h = (int)DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
    w = (int)DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
    //
    RenderOneCursor(DCursorX, CursorType.X, w, h);
    RenderOneCursor(DCursorY, CursorType.Y, w, h);
    RenderOneCursor(DCursorZ, CursorType.Z, w, h);
    RenderOneCursor(DCursorT, CursorType.T, w, h);
    RenderOneCursor(DigitalCursorS, CursorType.S, w, h);
  }
  //
  private void RenderTrigger(int w, int h, int triggerLevel, double yMax, double yMin, double yShiftFactor, Line lineTrigger)
  {
    // Uses the same value-to-pixel mapping as the traces, but the level is rounded instead of
    // floored.
    double triggerLevelD = (double)triggerLevel;
    double dif = yMax - yMin;
    double avg = (yMax + yMin) / 2;
    // A Y span under 5 leaves the trigger line where it was.
    if (Math.Abs(dif) < 5)
    {
      return;
    }
    double acgh = AnalogGraphSize.Height;
    double halfAcgh = acgh / 2;
    double l = halfAcgh - ((triggerLevelD - avg) * acgh) / dif;
    int pt_dataI_y = (int)Math.Round(l, 0);
    double myTriggerShiftFactor = yShiftFactor - 0.5;
    // The shift moves the line by one grid slot per 0.1 of shift factor. The checked cast throws
    // instead of wrapping when the value is out of int range.
    double tmp_triggershift = myTriggerShiftFactor / 0.1 * AnalogGridSlotHeight;
    pt_dataI_y += checked((int)tmp_triggershift);
    // Clamped to 0..h, so a level outside the visible range pins the line to an edge.
    if (pt_dataI_y > h)
    {
      pt_dataI_y = h;
    }
    if (pt_dataI_y < 0)
    {
      pt_dataI_y = 0;
    }
    //
    lineTrigger.X1 = 0;
    lineTrigger.X2 = w;
    lineTrigger.Y1 = lineTrigger.Y2 = pt_dataI_y;
  }
  //
  private void CursorLegend(Canvas cnv, CursorType ct, string crs, Brush cbr)
  {
    // A label box is 10 px wide and centred on the cursor. It is clamped so at least half the box
    // stays inside the canvas.
    double halfFontWidth = XCursorLegendBox / 2;
    double fullFontWidth = XCursorLegendBox;
    double w = cnv.Width;
    if (w >= fullFontWidth)
    {
      int sample_pos = UsedCursorGroup.GetCursorPositionSamples(ct);
      if (sample_pos >= XBegin && sample_pos <= XEnd)
      {
        double pt_dataI_x = 0;
        // When XBegin equals XEnd, the label stays at x 0.
        if (XBegin < XEnd)
        {
          pt_dataI_x = ((sample_pos - XBegin) * w / (XEnd - XBegin + 1));
          pt_dataI_x = pt_dataI_x + 0;
          if (pt_dataI_x < 0)
          {
            pt_dataI_x = 0;
          }
          if (pt_dataI_x > (w - 1))
          {
            pt_dataI_x = w - 1;
          }
        }
        // A new TextBlock is created for each cursor. The caller clears the canvas first.
        TextBlock tb = new TextBlock();
        tb.Height = cnv.ActualHeight;
        tb.Width = fullFontWidth;
        tb.Foreground = cbr;
        tb.Text = crs;
        tb.TextAlignment = TextAlignment.Center;
        tb.VerticalAlignment = VerticalAlignment.Center;
        cnv.Children.Add(tb);
        pt_dataI_x -= halfFontWidth;
        if (pt_dataI_x < 0)
        {
          pt_dataI_x = 0;
        }
        if (pt_dataI_x + halfFontWidth > w)
        {
          pt_dataI_x = w - halfFontWidth;
        }
        Canvas.SetLeft(tb, pt_dataI_x);
        Canvas.SetTop(tb, 0);
      }
    }
  }
  private void PrepareXACursorLegend()
  {
    if (XAnalogCursorLegendCanvas != null)
    {
      if (XAnalogCursorLegendHeight == 0)
      {
        RecalcContainers();
      }
      XAnalogCursorLegendCanvas.Children.Clear();
      if (UsedMeasure == null || samplingRate == 0)
      {
        return;
      }
      //
      XAnalogCursorLegendCanvas.Height = XAnalogCursorLegendHeight;
      XAnalogCursorLegendCanvas.Width = AnalogGraphSize.Width;
      //
      CursorLegend(XAnalogCursorLegendCanvas, CursorType.T, "T", Constants.CursorTColor);
      CursorLegend(XAnalogCursorLegendCanvas, CursorType.Z, "Z", Constants.CursorZColor);
      CursorLegend(XAnalogCursorLegendCanvas, CursorType.Y, "Y", Constants.CursorYColor);
      CursorLegend(XAnalogCursorLegendCanvas, CursorType.X, "X", Constants.CursorXColor);
    }
  }
  //
  private void PrepareXDCursorLegend()
  {
    //
    if (XDigitalCursorLegendCanvas != null)
    {
      if (XDigitalCursorLegendHeight == 0)
      {
        RecalcContainers();
      }
      // Cleared even when there is no measure, so old labels disappear.
      XDigitalCursorLegendCanvas.Children.Clear();
      if (UsedMeasure == null || samplingRate == 0)
      {
        return;
      }
      //
      XDigitalCursorLegendCanvas.Height = XDigitalCursorLegendHeight;
      XDigitalCursorLegendCanvas.Width = DigitalGraphSize.Width;
      //
      CursorLegend(XDigitalCursorLegendCanvas, CursorType.T, "T", Constants.CursorTColor);
      CursorLegend(XDigitalCursorLegendCanvas, CursorType.Z, "Z", Constants.CursorZColor);
      CursorLegend(XDigitalCursorLegendCanvas, CursorType.Y, "Y", Constants.CursorYColor);
      CursorLegend(XDigitalCursorLegendCanvas, CursorType.X, "X", Constants.CursorXColor);
    }
  }
  //
  private void PrepareXALegend()
  {
    if (XAnalogLegendHeight == 0)
    {
      RecalcContainers();
    }
    XAnalogLegendCanvas.Children.Clear();
    if (UsedMeasure == null || samplingRate == 0)
    {
      return;
    }
    //
    XAnalogLegendCanvas.Height = XAnalogLegendHeight;
    XAnalogLegendCanvas.Width = AnalogGraphSize.Width;
    //
    double acw = AnalogGraphSize.Width / AnalogGraphHorizontalSlots;
    //
    string unit;
    double coeff;
    // Tick labels use the unit chosen for the end time, so all labels share one unit. There are 4
    // inner ticks for 5 slots.
    double time_offset = Measure.GetTimeForSampleCount(XBegin, samplingRate);
    double time_end = Measure.GetTimeForSampleCount(XEnd, samplingRate);
    coeff = Helpers.GetProperUnit(time_end, out unit);
    time_offset *= coeff;
    time_end *= coeff;
    double time_step = (time_end - time_offset) / AnalogGraphHorizontalSlots;
    XALegendUnit = "[" + unit + "s]";
    for (int i = 1; i < AnalogGraphHorizontalSlots; i++)
    {
      TextBlock tb = new TextBlock();
      tb.Height = XAnalogLegendHeight;
      tb.Width = XLegendBoxWidth;
      tb.Foreground = Brushes.Black;
      tb.Text = Helpers.RoundInUnit(time_offset + i * time_step).ToString();
      tb.TextAlignment = TextAlignment.Center;
      tb.VerticalAlignment = VerticalAlignment.Top;
      XAnalogLegendCanvas.Children.Add(tb);
      // For example, 5 slots on 500 px put ticks at 100, 200, 300 and 400. Each label starts 20 px
      // to the left of its tick.
      Canvas.SetLeft(tb, (i * acw) - XLegendBoxWidth / 2);
      Canvas.SetTop(tb, 0);
    }
  }
  //
  private void PrepareXDLegend()
  {
    if (XDigitalLegendHeight == 0)
    {
      RecalcContainers();
    }
    XDigitalLegendCanvas.Children.Clear();
    if (UsedMeasure == null || samplingRate == 0)
    {
      return;
    }
    XDigitalLegendCanvas.Height = XDigitalLegendHeight;
    XDigitalLegendCanvas.Width = DigitalGraphSize.Width;
    // Same layout as the analog X legend, using the digital graph's width and slot count.
    double xslotwidth = DigitalGraphSize.Width / DigitalGraphHorizontalSlots;
    string unit;
    double coeff;
    double time_offset = Measure.GetTimeForSampleCount(XBegin, samplingRate);
    double time_end = Measure.GetTimeForSampleCount(XEnd, samplingRate);
    coeff = Helpers.GetProperUnit(time_end, out unit);
    time_offset *= coeff;
    time_end *= coeff;
    double time_step = (time_end - time_offset) / DigitalGraphHorizontalSlots;
    XDLegendUnit = "[" + unit + "s]";
    for (int i = 1; i < DigitalGraphHorizontalSlots; i++)
    {
      TextBlock tb = new TextBlock();
      tb.Height = XDigitalLegendHeight;
      tb.Width = XLegendBoxWidth;
      tb.Foreground = Brushes.Black;
      tb.Text = Helpers.RoundInUnit(time_offset + i * time_step).ToString();
      tb.TextAlignment = TextAlignment.Center;
      tb.VerticalAlignment = VerticalAlignment.Center;
      XDigitalLegendCanvas.Children.Add(tb);
      Canvas.SetLeft(tb, (i * xslotwidth) - XLegendBoxWidth / 2);
      Canvas.SetTop(tb, 0);
    }
  }
  //
  private double GetAxisMaxValue(Channel channel, ref double step)
  {
    // Returns the top of the axis and sets step to the value per vertical slot. Both legends call
    // it unless the range is fixed.
    double max = 0;
    double axismax = 0;
    double gain = 0;
    double probe = 0;
    if (UsedMeasure != null)
    {
      switch (DisplayChannelSet)
      {
        // None leaves gain, probe and max at 0, which gives an axis and a step of 0.
        case ChannelDisplaySetType.None:
          break;
        case ChannelDisplaySetType.Both:
          // In Both mode, the channel argument picks its own gain, probe and saturation.
          gain = GainA;
          probe = ProbeA;
          if (channel == Channel.B)
          {
            gain = GainB;
            probe = ProbeB;
          }
          max = UsedMeasure.GetSaturationHigh((int)channel);
          break;
        case ChannelDisplaySetType.A:
          gain = GainA;
          probe = ProbeA;
          max = UsedMeasure.GetSaturationHigh(0);
          break;
        case ChannelDisplaySetType.B:
          gain = GainB;
          probe = ProbeB;
          max = UsedMeasure.GetSaturationHigh(1);
          break;
        case ChannelDisplaySetType.Sum:
          gain = GainA;
          probe = ProbeA;
          max = UsedMeasure.GetSaturationHigh(0) + UsedMeasure.GetSaturationHigh(1);
          break;
        case ChannelDisplaySetType.Diff:
          gain = GainB;
          probe = ProbeB;
          max = UsedMeasure.GetSaturationHigh(0) + UsedMeasure.GetSaturationHigh(1);
          break;
      }
    }
    // With no saturation value, one step equals gain*probe and the axis spans half the slots each
    // way.
    if (max == 0)
    {
      step = gain * probe;
      axismax = step * (AnalogGraphVerticalSlots / 2);
    }
    else
    {
      int factor = 1;
      // Rounds the saturation to its leading digit. For max 2047, factor becomes 1000 and t
      // becomes 2, so axismax starts at 2000 plus gain*probe/2.
      while (max / factor > 10)
      {
        factor *= 10;
      }
      double t = Math.Round(max / factor);
      axismax = t * factor + gain * probe / 2;
      while (axismax < max)
      {
        // Grows in steps of gain until it reaches the saturation value.
        axismax += gain;
      }
      step = axismax / (AnalogGraphVerticalSlots / 2);
    }
    return axismax;

  }
  //
  private void PrepareYALegend()
  {
    // Builds the A labels and stepA, then reapplies the shift so the new labels get their
    // visibility.
    if (YALegendWidth == 0)
    {
      RecalcContainers();
    }
    YALegendCanvas.Children.Clear();
    YALegendCanvas.Width = YALegendWidth;
    double acgh = AnalogGridSlotHeight;
    // The canvas is 2*slots+1 slot heights tall and labels run from +(slots-1) to -(slots-1)
    // steps. Shifting the canvas can then show any part of the range.
    YALegendCanvas.Height = acgh * (2 * AnalogGraphVerticalSlots + 1);
    double amult = 0;
    string unit;
    double coeff;
    double ivalue = 0;
    double h;
    if (YRangeFixed)
    {
      // A reversed fixed range is swapped. The swap goes through the setters, which notify.
      if (YAmax <= YAmin)
      {
        h = YAmin;
        YAmin = YAmax;
        YAmax = h;
      }
      // Fixed range: one step per slot across the span, with the labels centred on the span's
      // middle.
      amult = (YAmax - YAmin) / AnalogGraphVerticalSlots;
      ivalue = (YAmax + YAmin) / 2;
    }
    else
    {
      // Unless a zoom fixed the range, the axis is symmetric around 0.
      YAmax = GetAxisMaxValue(Channel.A, ref amult);
      YAmin = -YAmax;
    }
    // The step is kept for HandleTrigger, which converts a shift factor into millivolts.
    stepA = amult;
    // The axis maximum is divided by 1000 to pick the unit prefix, which treats axis values as
    // millivolts.
    coeff = Helpers.GetProperUnit(YAmax / 1000.0, out unit);
    YALegendUnit = "[" + unit + "V]";
    for (int i = AnalogGraphVerticalSlots - 1, n = 1; i >= -(AnalogGraphVerticalSlots - 1); i--, n++)
    {
      TextBlock tb = new TextBlock();
      tb.Width = YALegendWidth - 2;
      tb.Foreground = Brushes.Black;
      // For example, ivalue 0, amult 500, i 3 and coeff 1 give a label of 1.5.
      tb.Text = (Helpers.RoundInUnit(((ivalue + i * amult) * coeff) / 1000.0)).ToString();
      tb.TextAlignment = TextAlignment.Right;
      tb.VerticalAlignment = VerticalAlignment.Top;
      YALegendCanvas.Children.Add(tb);
      Canvas.SetLeft(tb, 0);
      // Label n sits n slot heights down, lifted by 6 px. n starts at 1, so one slot stays free
      // above the top label.
      Canvas.SetTop(tb, n * acgh + YLegendVShift);
    }
    ShiftYALegend();
  }
  //
  private void PrepareYBLegend()
  {
    if (YBLegendWidth == 0)
    {
      RecalcContainers();
    }
    // Mirror of PrepareYALegend for channel B. Its labels are left aligned at x 2.
    YBLegendCanvas.Children.Clear();
    YBLegendCanvas.Width = YBLegendWidth;
    double acgh = AnalogGridSlotHeight;
    YBLegendCanvas.Height = acgh * (2 * AnalogGraphVerticalSlots + 1);
    double amult;
    string unit;
    double coeff;
    double ivalue = 0;
    double h;
    //
    if (YRangeFixed)
    {
      if (YBmax <= YBmin)
      {
        h = YBmin;
        YBmin = YBmax;
        YBmax = h;
      }
      amult = (YBmax - YBmin) / AnalogGraphVerticalSlots;
      ivalue = (YBmax + YBmin) / 2;
    }
    else
    {
      amult = GainB * ProbeB;
      YBmax = GetAxisMaxValue(Channel.B, ref amult);
      YBmin = -YBmax;
    }
    stepB = amult;
    //
    coeff = Helpers.GetProperUnit(YBmax / 1000.0, out unit);
    YBLegendUnit = "[" + unit + "V]";
    for (int i = AnalogGraphVerticalSlots - 1, n = 1; i >= -(AnalogGraphVerticalSlots - 1); i--, n++)
    {
      TextBlock tb = new TextBlock();
      tb.Width = YBLegendWidth - 2;
      tb.Foreground = Brushes.Black;
      tb.Text = (Helpers.RoundInUnit(((ivalue + i * amult) * coeff) / 1000.0)).ToString();
      tb.TextAlignment = TextAlignment.Left;
      tb.VerticalAlignment = VerticalAlignment.Top;
      YBLegendCanvas.Children.Add(tb);
      Canvas.SetLeft(tb, 2);
      Canvas.SetTop(tb, n * acgh + YLegendVShift);
    }
    ShiftYBLegend();
  }

  /// <summary>
  /// Moves the A legend canvas by the shift and hides labels that fall outside the plot height. It
  /// then places the 0 V and saturation lines for A, or for the A+B sum.
  /// </summary>
  private void ShiftYALegend()
  {
    if (AnalogGraphPresenter != null)
    {
      double acgh = AnalogGridSlotHeight;
      double fch = acgh * AnalogGraphVerticalSlots;
      // For example, 8 slots of 50 px give fch 400. A shift of 0.6 then gives yshift 40 and a
      // canvas margin of 40 - 200 = -160.
      double yshift = fch * (YAShiftFactor - 0.5);
      double pshift = (yshift - fch / 2);
      YALegendCanvas.Margin = new Thickness(0, pshift, 0, 0);
      pshift = -pshift;
      // After the negation, pshift..yshift2h is the band of canvas coordinates that is visible in
      // the plot.
      double yshift2h = pshift + fch;
      foreach (var o in YALegendCanvas.Children)
      {
        TextBlock tb = o as TextBlock;
        if (tb != null)
        {
          double y1, y2;
          y1 = Canvas.GetTop(tb) - YLegendVMargin;
          // A label counts as inside only when its whole box, including a 5 px margin, fits inside
          // the visible band.
          y2 = y1 + (Math.Abs(YLegendVShift) * 2 + YLegendVMargin * 2);
          if (y1 > pshift && y2 < yshift2h)
          {
            tb.Visibility = Visibility.Visible;
          }
          else
          {
            tb.Visibility = Visibility.Hidden;
          }
        }
      }
      SolidColorBrush bb = null;
      // Saturation lines use channel 0's limits, or the sum of both channels in Sum mode.
      double hs = UsedMeasure == null ? 0 : UsedMeasure.GetSaturationHigh(0);
      double ls = UsedMeasure == null ? 0 : UsedMeasure.GetSaturationLow(0);
      switch(DisplayChannelSet)
      {
      case ChannelDisplaySetType.Both:
        bb = Constants.AnalogChannelABrush; break;
      case ChannelDisplaySetType.A:
        bb = Constants.AnalogChannelABrush; break;
      case ChannelDisplaySetType.Sum:
        bb = Constants.AnalogChannelABBrush;
        hs += (UsedMeasure == null ? 0 : UsedMeasure.GetSaturationHigh(1));
        ls += (UsedMeasure == null ? 0 : UsedMeasure.GetSaturationLow(1));
        break;
      case ChannelDisplaySetType.Diff:
        // Diff, B and None give no brush, so the A-side lines are hidden. ShiftYBLegend draws the
        // Diff lines.
        break;
      case ChannelDisplaySetType.None:
        break;
      }
      if (bb != null)
      {
        int w;
        double ymax, yymax, iy;
        w = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
        ALine0V.X1 = 0;
        ALine0V.X2 = w;
        // The 0 V line sits at the plot middle plus the shift.
        ALine0V.Y1 = ALine0V.Y2 = fch / 2 + yshift;
        ALine0V.Stroke = bb;
        if (ALine0V.Visibility != Visibility.Visible)
        {
          ALine0V.Visibility = Visibility.Visible;
        }
        if (UsedMeasure != null)
        {
          yymax = YAmax - YAmin;
          ymax = (YAmax + YAmin) / 2;
          if (Math.Abs(yymax) >= 1)
          {
            double acgh2 = AnalogGraphSize.Height;
            double ydiv2 = acgh2 / 2;
            // Saturation levels use the same value-to-pixel mapping as the traces, so the lines
            // sit exactly where a clipped signal flattens.
            iy = ydiv2 - ((hs - ymax) * acgh2) / yymax;
            iy += yshift;
            ASaturationHigh.X1 = 0;
            ASaturationHigh.X2 = w;
            ASaturationHigh.Y1 = ASaturationHigh.Y2 = iy;
            ASaturationHigh.Stroke = bb;
            if (ASaturationHigh.Visibility != Visibility.Visible)
            {
              ASaturationHigh.Visibility = Visibility.Visible;
            }
            iy = ydiv2 - ((ls - ymax) * acgh2) / yymax;
            iy += yshift;
            ASaturationLow.X1 = 0;
            ASaturationLow.X2 = w;
            ASaturationLow.Y1 = ASaturationLow.Y2 = iy;
            ASaturationLow.Stroke = bb;
            if (ASaturationLow.Visibility != Visibility.Visible)
            {
              ASaturationLow.Visibility = Visibility.Visible;
            }
          }
        }
        else
        {
          if (ASaturationHigh.Visibility == Visibility.Visible)
          {
            ASaturationHigh.Visibility = Visibility.Hidden;
          }
          if (ASaturationLow.Visibility == Visibility.Visible)
          {
            ASaturationLow.Visibility = Visibility.Hidden;
          }
        }
      }
      else
      {
        if (ALine0V.Visibility == Visibility.Visible)
        {
          ALine0V.Visibility = Visibility.Hidden;
        }
        if (ASaturationHigh.Visibility == Visibility.Visible)
        {
          ASaturationHigh.Visibility = Visibility.Hidden;
        }
        if (ASaturationLow.Visibility == Visibility.Visible)
        {
          ASaturationLow.Visibility = Visibility.Hidden;
        }
      }
    }
  }
  /// <summary>
  /// Mirror of ShiftYALegend for channel B. Both and B use B's brush, and Diff adds channel 0's
  /// limits to channel 1's.
  /// </summary>
  private void ShiftYBLegend()
  {
    if (AnalogGraphPresenter != null)
    {
      double acgh = AnalogGridSlotHeight;
      double fch = acgh * AnalogGraphVerticalSlots;
      double yshift = fch * (YBShiftFactor - 0.5);
      double pshift = (yshift - fch / 2);
      YBLegendCanvas.Margin = new Thickness(0, pshift, 0, 0);
      pshift = -pshift;
      double yshift2h = pshift + fch;
      foreach (var o in YBLegendCanvas.Children)
      {
        TextBlock tb = o as TextBlock;
        if (tb != null)
        {
          double y1, y2;
          y1 = Canvas.GetTop(tb) - YLegendVMargin;
          y2 = y1 + (Math.Abs(YLegendVShift) * 2 + YLegendVMargin * 2);
          if (y1 > pshift && y2 < yshift2h)
          {
            tb.Visibility = Visibility.Visible;
          }
          else
          {
            tb.Visibility = Visibility.Hidden;
          }
        }
      }
      SolidColorBrush bb = null;
      double hs = UsedMeasure == null ? 0 : UsedMeasure.GetSaturationHigh(1);
      double ls = UsedMeasure == null ? 0 : UsedMeasure.GetSaturationLow(1);
      switch(DisplayChannelSet)
      {
      case ChannelDisplaySetType.Both:
        bb = Constants.AnalogChannelBBrush; break;
      case ChannelDisplaySetType.B:
        bb = Constants.AnalogChannelBBrush; break;
      case ChannelDisplaySetType.Diff:
        bb = Constants.AnalogChannelBABrush;
        hs += (UsedMeasure == null ? 0 : UsedMeasure.GetSaturationHigh(0));
        ls += (UsedMeasure == null ? 0 : UsedMeasure.GetSaturationLow(0));
        break;
      case ChannelDisplaySetType.None:
        break;
      }
      if (bb != null)
      {
        int w;
        double ymax, yymax, iy;
        w = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
        ALine0VB.X1 = 0;
        ALine0VB.X2 = w;
        ALine0VB.Y1 = ALine0VB.Y2 = fch / 2 + yshift;
        ALine0VB.Stroke = bb;
        if (ALine0VB.Visibility != Visibility.Visible)
        {
          ALine0VB.Visibility = Visibility.Visible;
        }
        if (UsedMeasure != null)
        {
          yymax = YBmax - YBmin;
          ymax = (YBmax + YBmin) / 2;
          if (Math.Abs(yymax) >= 1)
          {
            double acgh2 = AnalogGraphSize.Height;
            double ydiv2 = acgh2 / 2;
            iy = ydiv2 - ((hs - ymax) * acgh2) / yymax;
            iy += yshift;
            ASaturationHighB.X1 = 0;
            ASaturationHighB.X2 = w;
            ASaturationHighB.Y1 = ASaturationHighB.Y2 = iy;
            ASaturationHighB.Stroke = bb;
            if (ASaturationHighB.Visibility != Visibility.Visible)
            {
              ASaturationHighB.Visibility = Visibility.Visible;
            }
            iy = ydiv2 - ((ls - ymax) * acgh2) / yymax;
            iy += yshift;
            ASaturationLowB.X1 = 0;
            ASaturationLowB.X2 = w;
            ASaturationLowB.Y1 = ASaturationLowB.Y2 = iy;
            ASaturationLowB.Stroke = bb;
            if (ASaturationLowB.Visibility != Visibility.Visible)
            {
              ASaturationLowB.Visibility = Visibility.Visible;
            }
          }
        }
        else
        {
          if (ASaturationHighB.Visibility == Visibility.Visible)
          {
            ASaturationHighB.Visibility = Visibility.Hidden;
          }
          if (ASaturationLowB.Visibility == Visibility.Visible)
          {
            ASaturationLowB.Visibility = Visibility.Hidden;
          }
        }
      }
      else
      {
        if (ALine0VB.Visibility == Visibility.Visible)
        {
          ALine0VB.Visibility = Visibility.Hidden;
        }
        if (ASaturationHighB.Visibility == Visibility.Visible)
        {
          ASaturationHighB.Visibility = Visibility.Hidden;
        }
        if (ASaturationLowB.Visibility == Visibility.Visible)
        {
          ASaturationLowB.Visibility = Visibility.Hidden;
        }
      }
    }
  }
  //
  private int[] IndirectBuf;
  //
  private int IndirectBufLength;
  /// <summary>
  /// Width the caches were last built for. IndirectBufLength is the number of entries in the
  /// uncompressed layout.
  /// </summary>
  private int TLength;
  //
  private void PrepareBuffers(int iwidth, bool force)
  {
    //
    if (UsedMeasure != null)
    {
      int i;
      //
      TLength = iwidth;
      int bufiw = XEnd + 1 - XBegin;
      //
      if (iwidth <= DigitalChannelSignalPad || bufiw <= 0)
      {
        return;
      }
      // The caches are rebuilt only when the width or the visible range changed, or when force is
      // set. InitFromMeasure resets LastTLength to -1 so new data always passes this check.
      if (force || TLength != LastTLength || XBegin != LastXBegin || XEnd != LastXEnd)
      {
        LastTLength = TLength;
        LastXBegin = XBegin;
        LastXEnd = XEnd;
        //
        IndirectBufLength = 0;
        int ipos;
        double aValue = 0;
        double bValue = 0;
        int dValue = 0;
        int edgeBits = 0;
        //
        double va = iwidth;
        double vb = bufiw;
        //
        int iprev_buf = 0;
        if (bufiw <= iwidth)
        {
          // The loop runs to i == bufiw inclusive, so there is one more entry than visible
          // samples. The last line segment then reaches the right edge.
          for (i = 0; i <= bufiw; i++)
          {
            // For the extra entry at i == bufiw when XEnd is the last sample, this turns the read
            // index into BufferLength - 1, which repeats the last sample.
            if (i + XBegin >= BufferLength)
            {
              iprev_buf = BufferLength - (i + XBegin + 1);
            }
            // Pixel x of sample i. For example, 100 samples on 400 pixels puts sample i at x =
            // 4*i.
            ipos = (int)Math.Floor(i * va / vb);
            if(AnalogDataBufferA!=null)
            {
              // A missing channel keeps the previous value, which is 0 at the start.
              aValue = AnalogDataBufferA[i + XBegin + iprev_buf];
            }
            if(AnalogDataBufferB!=null)
            {
              bValue = AnalogDataBufferB[i + XBegin + iprev_buf];
            }
            if(DigitalDataBuffer!=null)
            {
              dValue = DigitalDataBuffer[i + XBegin + iprev_buf];
            }
            //
            TDataAMin[IndirectBufLength] = aValue;
            TDataBMin[IndirectBufLength] = bValue;
            // The sum of A and B is cached for the Sum and Diff display sets. Both of them draw
            // from TDataAB.
            TDataABMin[IndirectBufLength] = aValue + bValue;
            TDataD[IndirectBufLength] = dValue;
            TDataV[IndirectBufLength] = 0;
            IndirectBuf[IndirectBufLength] = ipos;
            IndirectBufLength++;
          }
        }
        else
        {
          double aMax, aMin, bMax, bMin, abMax, abMin;
          int dBits;
          // For each bit, the number of samples in the current column with that bit set and with
          // it clear.
          int[] bitZeros = new int[32];
          int[] bitOnes = new int[32];
          dBits = 0;
          aMax = aMin = aValue;
          bMax = bMin = bValue;
          abMax = abMin = aMax + bMax;
          double dv;
          int prev = XBegin, iprev;
          // Compressed case: each pixel column indx covers the samples from prev up to iprev,
          // exclusive. The first sample seeds both min and max.
          for (int indx = 0; indx < iwidth; indx++)
          {
            System.Array.Clear(bitZeros, 0, 32);
            System.Array.Clear(bitOnes, 0, 32);
            //
            if(AnalogDataBufferA!=null)
            {
              aMin = aMax = AnalogDataBufferA[prev];
            }
            if(AnalogDataBufferB!=null)
            {
              bMin = bMax = AnalogDataBufferB[prev];
            }
            abMin = abMax = aMin + bMin;
            //
            if(DigitalDataBuffer!=null)
            {
              dBits = DigitalDataBuffer[prev];
              for (int k = 0, sh = 1; k < 32; k++, sh <<= 1)
              {
                if ((dBits & sh) != 0)
                {
                  bitOnes[k] += 1;
                }
                else
                {
                  bitZeros[k] += 1;
                }
              }
            }
            //
            iprev = XBegin + (int)Math.Floor((indx + 1) * vb / va);
            if (iprev > XEnd)
            {
              iprev = XEnd;
            }
            for (int tk = prev + 1; tk < iprev; tk++)
            {
              if(AnalogDataBufferA!=null)
              {
                aValue = AnalogDataBufferA[tk];
              }
              if(AnalogDataBufferB!=null)
              {
                bValue = AnalogDataBufferB[tk];
              }
              // A sample that lowers the minimum is not also tested against the maximum. This
              // holds because both start at the same first value.
              if (aValue < aMin)
              {
                aMin = aValue;
              }
              else if (aValue > aMax)
              {
                aMax = aValue;
              }
              //
              if (bValue < bMin)
              {
                bMin = bValue;
              }
              else if (bValue > bMax)
              {
                bMax = bValue;
              }
              //
              dv = aValue + bValue;
              if (dv < abMin)
              {
                abMin = dv;
              }
              else if (dv > abMax)
              {
                abMax = dv;
              }
              //
              if(DigitalDataBuffer!=null)
              {
                dBits = DigitalDataBuffer[tk];
                for (int k = 0, sh = 1; k < 32; k++, sh <<= 1)
                {
                  if ((dBits & sh) != 0)
                  {
                    bitOnes[k] += 1;
                  }
                  else
                  {
                    bitZeros[k] += 1;
                  }
                }
              }
            }
            
            TDataAMin[indx] = aMin;
            TDataAMax[indx] = aMax;
            TDataBMin[indx] = bMin;
            TDataBMax[indx] = bMax;
            TDataABMin[indx] = abMin; 
            TDataABMax[indx] = abMax;
            dBits = edgeBits = 0;
            if(DigitalDataBuffer!=null)
            {
              for (int k = 0, sh = 1; k < 32; k++, sh <<= 1)
              {
                // A digital bit is drawn high when most samples in the column are high. Ties count
                // as low.
                if (bitOnes[k] > bitZeros[k])
                {
                  dBits |= sh;
                }
                // TDataV marks bits that were both 0 and 1 inside one column. RenderDigitalSignal
                // draws a full-height edge there, so pulses narrower than a pixel stay visible.
                if (bitOnes[k] != 0 && bitZeros[k] != 0)
                {
                  edgeBits |= sh;
                }
              }
            }
            TDataD[indx] = dBits;
            TDataV[indx] = edgeBits;
            // The next column starts on this column's end sample. Boundary samples are therefore
            // read by two adjacent columns.
            prev = iprev;
          }
        }
      } 
    }
  }
  //
  private int LastTLength;
  private int LastXBegin;
  private int LastXEnd;
  private TriggerDragModeType dragMode = TriggerDragModeType.tdmtNone;
  private TriggerDragModeType dragModeB = TriggerDragModeType.tdmtNone;
  public override bool ZoomAreaChecked()
  {
    return ZoomAreaMode;
  }
  public override bool CanZoom(ZoomType zt)
  {
    // ztIn and ztArea need a spread of more than 10 samples. ztOut needs some part of the buffer
    // off screen, and ztInXY needs a positive difference between cursors X and Y.
    if (UsedMeasure == null)
    {
      return false;
    }
    switch (zt)
    {
      case ZoomType.ztAll:
        return true;
      case ZoomType.ztIn:
        return XEnd - XBegin > 10;
      case ZoomType.ztOut:
        return XBegin > 0 || XEnd < BufferLength - 1;
      case ZoomType.ztInXY:
        return UsedCursorGroup.GetCursorDifferenceSamples(CursorType.X, CursorType.Y) > 0;
      case ZoomType.ztArea:
        return XEnd - XBegin > 10;
      default:
        return false;
    }
  }
  /// <summary>
  /// ZoomIn narrows the view around its middle to viewport/(2*mult). ZoomOut widens it to
  /// 2*viewport*mult. For example, range 0..1000 with mult 1 gives 250..750 for ZoomIn and a
  /// clamped -500..1500 for ZoomOut.
  /// </summary>
  public override void Zoom(ZoomType zt, int mult)
  {
    RenderChangeType ZoomChanges = RenderChangeType.rctNone;
    // viewport is XEnd - XBegin, one less than the number of samples shown.
    int viewport = XEnd - XBegin;
    int middlepos = XBegin + viewport / 2;
    int halfviewport = viewport / (4 * mult);
    int iViewPort = viewport * mult;
    int jk;
    switch (zt)
    {
      case ZoomType.ztAll:
        XBegin = 0;
        XEnd = BufferLength - 1;
        // Full zoom-out also drops any fixed Y range and unlocks the triggers that an area zoom
        // locked.
        YRangeFixed = false;
        ZoomChanges = RenderChangeType.rctXRegion | RenderChangeType.rctYRegion;
        triggersLocked = false;
        RaisePropertyChanged("TriggerEnabled", "TriggerEnabledB");
        break;
      case ZoomType.ztIn:
        XBegin = middlepos - halfviewport;
        XEnd = middlepos + halfviewport;
        ZoomChanges = RenderChangeType.rctXRegion;
        break;
      case ZoomType.ztOut:
        XBegin = middlepos - iViewPort;
        XEnd = middlepos + iViewPort;
        ZoomChanges = RenderChangeType.rctXRegion;
        break;
      case ZoomType.ztInXY:
        XBegin = UsedCursorGroup.GetCursorPositionSamples(CursorType.X);
        XEnd = UsedCursorGroup.GetCursorPositionSamples(CursorType.Y);
        if (XBegin > XEnd)
        {
          jk = XEnd;
          XEnd = XBegin;
          XBegin = jk;
        }
        ZoomChanges = RenderChangeType.rctXRegion;
        break;
      case ZoomType.ztArea:
        // Area zoom only toggles the mode here. The mouse handlers and ZoomToArea do the rest.
        ZoomAreaMode = !ZoomAreaMode;
        break;
    }
    // Clamping order matters. XBegin is fixed first, because XEnd is then kept at or above it and
    // inside the buffer.
    if (XBegin < 0)
    {
      XBegin = 0;
    }
    if (XBegin >= BufferLength)
    {
      XBegin = BufferLength - 1;
    }
    if (XEnd < XBegin)
    {
      XEnd = XBegin;
    }
    if (XEnd >= BufferLength)
    {
      XEnd = BufferLength - 1;
    }
    // Snapping can add rctXRegion even when the switch set no flag.
    ZoomChanges |= RoundZoomBounds(zt);
    //
    if (ZoomChanges != RenderChangeType.rctNone)
    {
      PendingRenderingRequests |= ZoomChanges;
      RequestRenderGraphs();
    }
    base.Zoom(zt, mult);
  }
  //
  private void ZoomToArea(double w, double h)
  {
    // Triggers stay locked after an area zoom until ztAll.
    triggersLocked = true;
    RaisePropertyChanged("TriggerEnabled", "TriggerEnabledB");
    // рассчитывает новые координаты по X и новые масштабы по y
    double iX1, iX2, iY1, iY2, iY3, iY4;
    // Both Y values negative mark a selection made on the digital graph, which changes only X.
    bool keepYRanges = false;
    // w and h are the size of the image the points were taken in.
    if (w <= 0 || h <= 0)
    {
      return;
    }
    //
    if (XEnd <= XBegin)
    {
      return;
    }
    //
    if (StartZoomAreaPoint.Y < 0 && EndZoomAreaPoint.Y < 0)
    {
      keepYRanges = true;
    }
    else
    {
      if (YAmax <= YAmin)
      {
        return;
      }
      if (YBmax <= YBmin)
      {
        return;
      }
    }
    if (StartZoomAreaPoint.X < EndZoomAreaPoint.X)
    {
      iX1 = StartZoomAreaPoint.X;
      iX2 = EndZoomAreaPoint.X;
    }
    else
    {
      iX2 = StartZoomAreaPoint.X;
      iX1 = EndZoomAreaPoint.X;
    }
    if (StartZoomAreaPoint.Y < 0 && EndZoomAreaPoint.Y < 0)
    {
      keepYRanges = true;
      iY1 = 0;
      iY2 = h;
    }
    else if (StartZoomAreaPoint.Y < EndZoomAreaPoint.Y)
    {
      iY1 = StartZoomAreaPoint.Y;
      iY2 = EndZoomAreaPoint.Y;
    }
    else
    {
      iY2 = StartZoomAreaPoint.Y;
      iY1 = EndZoomAreaPoint.Y;
    }
    // Screen Y grows downward, so it is flipped into value order before mapping.
    iY4 = h - iY1;
    iY3 = h - iY2;
    if (iX1 >= w)
    {
      iX1 = w - 1;
    }
    if (iX2 >= w)
    {
      iX2 = w - 1;
    }
    if (iY3 >= h)
    {
      iY3 = h - 1;
    }
    if (iY4 >= h)
    {
      iY4 = h - 1;
    }
    //
    if (iX1 < 0)
    {
      iX1 = 0;
    }
    if (iX2 < 0)
    {
      iX2 = 0;
    }
    if (iY3 < 0)
    {
      iY3 = 0;
    }
    if (iY4 < 0)
    {
      iY4 = 0;
    }
    // A selection with zero width or height after clamping is ignored.
    if (iX1 >= iX2 || iY3 >= iY4)
    {
      return;
    }
    //
    // Находим итоговые корды окна
    int jX1, jX2;
    double jY1, jY2, jYb1, jYb2;
    //
    jX1 = (int)Math.Round(XBegin + (XEnd - XBegin) * iX1 / w, 0);
    jX2 = (int)Math.Round(XBegin + (XEnd - XBegin) * iX2 / w, 0);
    // Y values are rounded to whole numbers before they are stored.
    jY1 = (int)Math.Round(YAmin + (YAmax - YAmin) * iY3 / h, 0);
    jY2 = (int)Math.Round(YAmin + (YAmax - YAmin) * iY4 / h, 0);
    jYb1 = (int)Math.Round(YBmin + (YBmax - YBmin) * iY3 / h, 0);
    jYb2 = (int)Math.Round(YBmin + (YBmax - YBmin) * iY4 / h, 0);
    //
    if (keepYRanges)
    {
      jY1 = YAmin;
      jY2 = YAmax;
      jYb1 = YBmin;
      jYb2 = YBmax;
    }
    else
    {
      if (jY1 >= jY2)
      {
        return;
      }
      if (jYb1 >= jYb2)
      {
        return;
      }
    }
    if (jX1 >= jX2)
    {
      return;
    }
    if (jX1 >= BufferLength)
    {
      jX1 = BufferLength - 1;
    }
    if (jX1 < 0)
    {
      jX1 = 0;
    }
    if (jX2 >= BufferLength)
    {
      jX2 = BufferLength - 1;
    }
    if (jX2 < 0)
    {
      jX2 = 0;
    }
    if (jX1 >= jX2)
    {
      return;
    }
    //
    XBegin = jX1;
    XEnd = jX2;
    YAmin = jY1;
    YAmax = jY2;
    YBmin = jYb1;
    YBmax = jYb2;
    // YRangeFixed makes the next legend build keep these ranges.
    YRangeFixed = true;
    PendingRenderingRequests |= RenderChangeType.rctXRegion | RenderChangeType.rctYRegion;
    RequestRenderGraphs();
    // Trigger limits are recomputed at once with stepA and stepB from the previous legend build.
    // CheckRenderGraphs repeats this after the legends update.
    if (UsedMeasure != null)
    {
      HandleTrigger(yaShiftFactor, stepA, yaMax, yaMin, Channel.A, ref triggerEnabled, ref triggerMinLevel, ref triggerMaxLevel, ref triggerLevel, ref quietTrigger, ref triggerLevelHint, ProbeA, "TriggerLevel", "TriggerMaxLevel", "TriggerMinLevel", "TriggerEnabled", "TriggerLevelHint");
      HandleTrigger(ybShiftFactor, stepB, ybMax, ybMin, Channel.B, ref triggerEnabledB, ref triggerMinLevelB, ref triggerMaxLevelB, ref triggerLevelB, ref quietTriggerB, ref triggerLevelHintB, ProbeB, "TriggerLevelB", "TriggerMaxLevelB", "TriggerMinLevelB", "TriggerEnabledB", "TriggerLevelHintB");
    }
  }
  //
  public override bool CanJumpToCursor(CursorType ct)
  {
    if (UsedMeasure == null)
    {
      return false;
    }
    return true;
  }
  //
  public override void JumpToCursor(CursorType ct)
  {
    // adj true centres the view on the cursor.
    JumpToPos(UsedCursorGroup.GetCursorPositionSamples(ct), true);
  }
  
  //
  private void JumpToXBeginVal()
  {
    if (!DisableXRangePropagation)
    {
      JumpToPos(XBeginVal, false);
    }
  }
  //
  public override void JumpToPos(int cpos, bool adj)
  {
    // Moves the view to cpos while keeping its width. When adj is set, cpos is centred. The window
    // is slid back inside the buffer, and it shrinks only when the buffer is shorter than the
    // window.
    int dif = XEnd - XBegin;
    int nXBegin = adj ? (cpos - dif / 2) : cpos;
    int nXEnd = nXBegin + dif;
    //
    if(nXBegin<0)
    {
      // For example, with a buffer of 1000, a width of 200 and cpos 900 with adj, the view becomes
      // 800..1000 and is shifted back to 799..999.
      nXEnd += -nXBegin;
      nXBegin = 0;
    }
    if(nXEnd>=BufferLength)
    {
      nXBegin-=(nXEnd-BufferLength+1);
      nXEnd=BufferLength-1;
    }
    if (nXBegin < 0)
    {
      nXBegin = 0;
    }
    //
    if (nXEnd >= BufferLength)
    {
      nXEnd = BufferLength - 1;
      if (nXEnd < nXBegin)
      {
        nXEnd = nXBegin;
      }
    }
    XBegin = nXBegin;
    XEnd = nXEnd;
    PendingRenderingRequests |= RenderChangeType.rctXRegion;
    RequestRenderGraphs();
  }
  //
  private RenderChangeType RoundZoomBounds(ZoomType zt)
  {
    // For buffers of 2000 samples or more, range ends within 0.1 percent of either buffer edge are
    // snapped to that edge. For example, a 100000-sample buffer snaps within 100 samples. Area
    // zoom is never snapped.
    int BoundRange = BufferLength / 1000;
    int RoundBoundRange = 2000;
    RenderChangeType rct = RenderChangeType.rctNone;
    if (BufferLength < RoundBoundRange)
    {
      return rct;
    }
    if (zt == ZoomType.ztArea)
    {
      return rct;
    }
    //
    if (XBegin < BoundRange)
    {
      XBegin = 0;
      rct |= RenderChangeType.rctXRegion;
    }
    if (XEnd > BufferLength - 1 - BoundRange)
    {
      XEnd = BufferLength - 1;
      if (XEnd < XBegin)
      {
        XEnd = XBegin;
      }
      rct |= RenderChangeType.rctXRegion;
    }
    return rct;
  }
  //
  private void InitCursorSamplesPosition(CursorType ct, double rpos, double w)
  {
    if (w <= 0)
    {
      return;
    }
    if (rpos < 0 || rpos >= w)
    {
      return;
    }
    // Initial placement floors the pixel-to-sample mapping. Mouse placement below adds half a
    // sample first.
    int iXcount = (XEnd - XBegin + 1);
    // For example, 400 px showing samples 100..199 puts rpos 5 at sample 101.
    int pt_dataI_x = (int)Math.Floor((rpos * iXcount) / w);
    if (pt_dataI_x >= iXcount)
    {
      pt_dataI_x = iXcount - 1;
    }
    if (pt_dataI_x < 0)
    {
      pt_dataI_x = 0;
    }
    int nx = XBegin + pt_dataI_x;
    if (nx < XBegin)
    {
      nx = XBegin;
    }
    if (nx > XEnd)
    {
      nx = XEnd;
    }
    // Unlike SetCursorSamplesPosition, this writes to the cursor group directly and publishes
    // nothing.
    UsedCursorGroup.SetCursorPositionSamples(ct, nx);
  }
  //
  private void SetCursorSamplesPosition(CursorType ct, double rpos, double w)
  {
    if (w <= 0)
    {
      return;
    }
    if (rpos < 0 || rpos >= w)
    {
      return;
    }
    int iXcount = (XEnd - XBegin + 1);
    // Adding half a sample's width picks the nearest sample instead of the one to the left. For
    // example, 500 px for 100 samples gives 2.5 px.
    double hw = w / iXcount / 2;
    // With the numbers above, rpos 4 gives sample index 1 instead of 0.
    double spos = rpos + hw;
    if (spos >= w)
    {
      spos = w - 1;
    }
    if (spos < 0)
    {
      spos = 0;
    }
    int pt_dataI_x = (int)Math.Floor((spos * iXcount) / w);
    if (pt_dataI_x >= iXcount)
    {
      pt_dataI_x = iXcount - 1;
    }
    if (pt_dataI_x < 0)
    {
      pt_dataI_x = 0;
    }
    int nx = XBegin + pt_dataI_x;
    if (nx < XBegin)
    {
      nx = XBegin;
    }
    if (nx > XEnd)
    {
      nx = XEnd;
    }
    // The cursor is not set directly. The position is published, and the cursor group's handler is
    // expected to move it.
    Coordinator.LocalEventAggregator.GetEvent<NewCursorPosition>().Publish(new Tuple<bool, CursorType, int, CursorGroup>(false, ct, nx, UsedCursorGroup));
  }
  //
  //=======================================================================
  //
  public void MouseButton(object sender, MouseButtonEventArgs e, bool up)
  {
    // Handles both press (up false) and release (up true) on either graph image.
    Image img = sender as Image;
    if (img != null)
    {
      // Control changes which cursor a click sets.
      bool ctrke = ((Keyboard.Modifiers & ModifierKeys.Control) != 0);
      if (up)
      {
        // Zoom Area
        if (ZoomAreaSelectionStarted)
        {
          // The end point is taken only on the graph where the selection started, recognised by
          // its visible start line.
          if ((object.Equals(img.Source, AnalogGraphImageSource) && ALineSelStartX.Visibility == Visibility.Visible) ||
              (object.Equals(img.Source, DigitalGraphImageSource) && DLineSelStartX.Visibility == Visibility.Visible))
          {
            EndZoomAreaPoint = e.GetPosition(img);
            if (EndZoomAreaPoint.X >= img.ActualWidth)
            {
              EndZoomAreaPoint.X = img.ActualWidth;
            }
            if (EndZoomAreaPoint.X < 0)
            {
              EndZoomAreaPoint.X = 0;
            }
            if (EndZoomAreaPoint.Y >= img.ActualHeight)
            {
              EndZoomAreaPoint.Y = img.ActualHeight;
            }
            if (EndZoomAreaPoint.Y < 0)
            {
              EndZoomAreaPoint.Y = 0;
            }
            if (object.Equals(img.Source, DigitalGraphImageSource))
            {
              // On the digital graph, Y is set to -1 so ZoomToArea keeps the Y ranges.
              StartZoomAreaPoint.Y = EndZoomAreaPoint.Y = -1;
            }
            if (CanZoom(ZoomType.ztArea))
            {
              ZoomToArea(img.ActualWidth, img.ActualHeight);
            }
          }
          // Capture is released and area mode ends whether or not a zoom happened.
          Mouse.Capture(null);
          ZoomAreaSelectionStarted = false;
          ZoomAreaMode = false;
          if (object.Equals(img.Source, AnalogGraphImageSource))
          {
            CalculateSelectionArea(1);
          }
          else
          {
            CalculateSelectionArea(2);
          }
          return;
        }
        else
        {
          // Left sets X, or Z with Control. Right without Control sets Y, and middle sets Z.
          double imageActualWidth = img.ActualWidth;
          // set xcursor
          if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
          {
            if (ctrke)
            {
              SetCursorSamplesPosition(CursorType.Z, e.GetPosition(img).X, imageActualWidth);
            }
            else
            {
              SetCursorSamplesPosition(CursorType.X, e.GetPosition(img).X, imageActualWidth);
            }
          }
          // set ycursor
          if (e.ChangedButton == System.Windows.Input.MouseButton.Right && !ctrke)
          {
            SetCursorSamplesPosition(CursorType.Y, e.GetPosition(img).X, imageActualWidth);
          }
          if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
          {
            SetCursorSamplesPosition(CursorType.Z, e.GetPosition(img).X, imageActualWidth);
          }
        }
      }
      else
      {
        // Zoom Area
        if (ZoomAreaMode && !ZoomAreaSelectionStarted)
        {
          // A press while area mode is armed starts a selection. The mode flag drops at once, and
          // ZoomAreaSelectionStarted takes over.
          StartZoomAreaPoint = e.GetPosition(img);
          if (StartZoomAreaPoint.X >= img.ActualWidth)
          {
            StartZoomAreaPoint.X = img.ActualWidth;
          }
          if (StartZoomAreaPoint.X < 0)
          {
            StartZoomAreaPoint.X = 0;
          }
          if (StartZoomAreaPoint.Y >= img.ActualHeight)
          {
            StartZoomAreaPoint.Y = img.ActualHeight;
          }
          if (StartZoomAreaPoint.Y < 0)
          {
            StartZoomAreaPoint.Y = 0;
          }
          EndZoomAreaPoint = StartZoomAreaPoint;
          // Mouse capture keeps move and release events coming even when the pointer leaves the
          // image.
          Mouse.Capture(img);
          ZoomAreaSelectionStarted = true;
          ZoomAreaMode = false;
          if (object.Equals(img.Source, AnalogGraphImageSource))
          {
            CalculateSelectionArea(-1);
          }
          else
          {
            CalculateSelectionArea(-2);
          }
          return;
        }
      }
    }
    // Any other button event, or one from a non-image sender, cancels a pending area selection and
    // releases mouse capture.
    ZoomAreaMode = false;
    if (ZoomAreaSelectionStarted)
    {
      Mouse.Capture(null);
    }
    ZoomAreaSelectionStarted = false;
    // Only the analog start lines are hidden here.
    CalculateSelectionArea(1);
  }
  //
  public void MouseWheel(object sender, MouseWheelEventArgs e)
  {
    Image img = sender as Image;
    if (img != null)
    {
      bool ctrke = ((Keyboard.Modifiers & ModifierKeys.Control) != 0);
      // The wheel zooms only with Control held. Wheel up narrows the view and wheel down widens
      // it.
      if (!ctrke)
      {
        return;
      }
      int d = e.Delta; 
      if (d > 0)
      {
        if(CanZoom(ZoomType.ztIn))
        {
          Zoom(ZoomType.ztIn, 1);
        }
      }
      else if(d<0)
      {
        if(CanZoom(ZoomType.ztOut))
        {
          Zoom(ZoomType.ztOut, 1);
        }
      }
    }
  }
  
  /// <summary>
  /// The crosshair lines are positioned in each graph container's coordinates.
  /// </summary>
  public void MouseMovement(object sender, MouseEventArgs e, MouseMoveType mmt)
  {
    Image img = sender as Image;
    if (img != null)
    {
      Point p;
      // An analog image moves the full crosshair plus the digital X line. A digital image moves
      // only the two X lines, so both graphs share one vertical line.
      if (object.Equals(img.Source, AnalogGraphImageSource))
      {
        p = e.GetPosition(AnalogGraphContener);
        // The selection end follows the pointer only over the analog image.
        if (ZoomAreaSelectionStarted)
        {
          EndZoomAreaPoint = p;
          CalculateSelectionArea(0);
        }
        switch (mmt)
        {
          case MouseMoveType.None:
            break;
          case MouseMoveType.Enter:
            ALineCursorY.X1 = 0;
            ALineCursorY.X2 = AnalogGraphContener.ActualWidth;
            ALineCursorY.Y1 = ALineCursorY.Y2 = p.Y - 0;
            ALineCursorX.Y1 = 0;
            ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
            ALineCursorX.X1 = ALineCursorX.X2 = p.X;
            DLineCursorX.Y1 = 0;
            DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
            DLineCursorX.X1 = DLineCursorX.X2 = p.X;
            ALineCursorY.Visibility = ALineCursorX.Visibility = DLineCursorX.Visibility = Visibility.Visible;
            break;
          case MouseMoveType.Leave:
            ALineCursorY.Visibility = ALineCursorX.Visibility = DLineCursorX.Visibility = Visibility.Hidden;
            break;
          case MouseMoveType.Move:
            ALineCursorY.X1 = 0;
            ALineCursorY.X2 = AnalogGraphContener.ActualWidth;
            ALineCursorY.Y1 = ALineCursorY.Y2 = p.Y - 0;
            ALineCursorX.Y1 = 0;
            ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
            ALineCursorX.X1 = ALineCursorX.X2 = p.X;
            DLineCursorX.Y1 = 0;
            DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
            DLineCursorX.X1 = DLineCursorX.X2 = p.X;
            break;
        }
      }
      else
      {
        p = e.GetPosition(DigitalGraphContener);
        switch (mmt)
        {
          case MouseMoveType.None:
            break;
          case MouseMoveType.Enter:
            ALineCursorX.Y1 = 0;
            ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
            ALineCursorX.X1 = ALineCursorX.X2 = p.X;
            DLineCursorX.Y1 = 0;
            DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
            DLineCursorX.X1 = DLineCursorX.X2 = p.X;
            ALineCursorX.Visibility = DLineCursorX.Visibility = Visibility.Visible;
            break;
          case MouseMoveType.Leave:
            ALineCursorX.Visibility = DLineCursorX.Visibility = Visibility.Hidden;
            break;
          case MouseMoveType.Move:
            ALineCursorX.Y1 = 0;
            ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
            ALineCursorX.X1 = ALineCursorX.X2 = p.X;
            DLineCursorX.Y1 = 0;
            DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
            DLineCursorX.X1 = DLineCursorX.X2 = p.X;
            break;
        }
      }
    }
  }
  /// <summary>
  /// md codes: 1 hides the analog start lines, 2 hides the digital one, -1 shows the analog start
  /// lines and -2 shows the digital one. 0 does nothing.
  /// </summary>
  private void CalculateSelectionArea(int md)
  {
    if (md == 1)
    {
      ALineSelStartY.Visibility = ALineSelStartX.Visibility = Visibility.Hidden;
    }
    else if(md==2)
    {
      DLineSelStartX.Visibility = Visibility.Hidden;
    }
    else if (md == -1)
    {
      ALineSelStartY.X1 = 0;
      ALineSelStartY.X2 = AnalogGraphContener.ActualWidth;
      ALineSelStartY.Y1 = ALineSelStartY.Y2 = StartZoomAreaPoint.Y;
      ALineSelStartX.Y1 = 0;
      ALineSelStartX.Y2 = AnalogGraphContener.ActualHeight;
      ALineSelStartX.X1 = ALineSelStartX.X2 = StartZoomAreaPoint.X;
      ALineSelStartY.Visibility = ALineSelStartX.Visibility = Visibility.Visible;
    }
    if(md==-2)
    {
      DLineSelStartX.Y1 = 0;
      DLineSelStartX.Y2 = DigitalGraphContener.ActualHeight;
      DLineSelStartX.X1 = DLineSelStartX.X2 = StartZoomAreaPoint.X;
      DLineSelStartX.Visibility = Visibility.Visible;
    }
  }
  public override void SetDefaults(OptionBag bag)
  {
    // The ini values override these constant factors whenever the section can be found or created.
    VSplitterFactor = Constants.SignalViewVerticalSplitterFactor;
    HSplitterFactor = Constants.SignalViewHorizontalSplitterFactor;
    //
    string iniName = Coordinator.UsedIniConfigName;
    IniConfigSource iniSource = ServiceLocator.Current.GetInstance<IniConfigSource>();
    IConfig iniSec = iniSource.Configs[iniName];
    if(iniSec == null)
    {
      iniSource.AddConfig(iniName);
      iniSec = iniSource.Configs[iniName];
    }
    if (iniSec != null)
    {
      AnalogGraphRowY = iniSec.GetInt("AnalogGraphRowY", 5000);
      DigitalGraphRowY = iniSec.GetInt("DigitalGraphRowY", 5000);
      ControlsColumnX = iniSec.GetInt("ControlsColumnX", 1500);
      GraphsColumnX = iniSec.GetInt("GraphsColumnX", 8500);
      VSplitterFactor = (double)AnalogGraphRowY / (double)(AnalogGraphRowY + DigitalGraphRowY);
      HSplitterFactor = (double)ControlsColumnX / (double)(ControlsColumnX + GraphsColumnX);
    }
    // The default set index is 0. ReadOptions checks stored indexes against the list through
    // CheckSelected.
    bag.SetOption("ChannelDisplaySets", 0);
    base.SetDefaults(bag);
  }
  public override void ReadOptions(OptionBag bag)
  {
    int val;
    val = bag.IntOption("ChannelDisplaySets");
    // The setter applies the display set only when the index differs from the current one.
    ChannelDisplaySetsSelectedIndex = ChannelDisplaySetsList.CheckSelected(val);
    base.ReadOptions(bag);
  }
  public override void WriteOptions(OptionBag bag)
  {
    // Written under the same key that ReadOptions and SetDefaults use.
    bag.SetOption("ChannelDisplaySets", ChannelDisplaySetsSelectedIndex);
    base.WriteOptions(bag);
  }
}
}
}
}
