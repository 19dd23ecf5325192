/*
 * Backs a pattern-generator editor view. It keeps a buffer of int samples in which each bit is one
 * pin's level. It draws the edited channel enlarged on an analog-style image and every visible PG
 * channel on a digital image, and it lets keyboard and mouse input move a highlighted sample and
 * channel and set or clear bits. The view passes its WPF elements to InitViewInterface. After
 * that, size changes, channel-list events, scrolling and edits OR flags into
 * PendingRenderingRequests and call RenderGraphs, which reloads the pattern through
 * PrepareBuffers, redraws grids, signals and sample-number legends, and then clears the flags. The
 * visible window runs from XBegin to XEnd in 30-pixel columns, the horizontal scrollbar counts
 * thousandths of a sample, and splitter proportions are stored in an ini section named by the
 * coordinator.
 */
using Nini.Config;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ComponentsWPF.Controls;
using Infrastructure;
using Infrastructure.Calculations;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using CommonServiceLocator;
using Color = System.Drawing.Color;
using Constants = Infrastructure.Constants;
using Line = System.Windows.Shapes.Line;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using CursorType = Infrastructure.CursorType;

namespace ComponentsWPF.Device.ViewModels
{
  /// <summary>
  /// View model for one PG editor view. The Coordinator used throughout supplies the hardware
  /// options that hold the pattern, the ini section name, the current zoom panel and the local
  /// event aggregator.
  /// </summary>
  public class PGViewModel : ViewModelBase
  {
    // Screen sizes
    private static readonly double MaxScreenWidth = SystemParameters.VirtualScreenWidth;
    private static readonly double MaxScreenHeight = SystemParameters.VirtualScreenWidth;
    /// <summary>
    /// Number of channel rows that fit the digital image. RecalculateDigitalSlots recomputes it,
    /// and 16 is the value used while the row height is still unknown.
    /// </summary>
    private int DigitalGridVerticalSlots = 16;
    /// <summary>
    /// True while the editor image has keyboard focus. FocusMovement sets it, and it decides the
    /// analog background colour and whether the current cell is highlighted.
    /// </summary>
    private bool ImageEditorFocused = false;
    // Splitters values
    private bool SplittersReaded = false;
    /// <summary>
    /// Analog slot height is the whole image height, and the width below is one fifth of the image
    /// width.
    /// </summary>
    private double AnalogGridSlotHeight;

    private double AnalogGridSlotWidth;
    /// <summary>
    /// Height in pixels of one digital channel row. It comes from the channel list's item-height
    /// event, or from the analog height divided by 16 until that event arrives. Mouse hit-testing
    /// and all row drawing multiply or divide by it.
    /// </summary>
    private double DigitalGridSlotHeight;
    private double DigitalGridSlotWidth;
    // Signature of data source (host instance, device number, captured data container class name etc.) 
    private string _signature = null;
    // Cursor initialized flag
    private bool CursorInitialized = false;

    /// <summary>
    /// Pattern samples, one int per sample position, where bit n holds the level of the channel
    /// whose PinID is n. PrepareBuffers loads it from the PGPattern hardware option, and
    /// SetCurrentSignal edits it in place.
    /// </summary>
    int[] TDataD = null;
    private int _bufferchannel;
    private int _bufferlength;

    /// <summary>
    /// Index of the highlighted sample. RecalculatePositions keeps it between XBegin and XEnd.
    /// </summary>
    private int _bufferposition;
    private string _bufferpositiontxt;
    /// <summary>
    /// First and last visible sample indices. Both ends are inclusive, so the visible count is XEnd
    /// - XBegin + 1.
    /// </summary>
    private int _xbegin;
    /// <summary>
    /// Scrollbar maximum and value, both in sample units multiplied by ScrollBarResolution.
    /// </summary>
    private int _xbeginmax;
    private int _xbeginval;
    /// <summary>
    /// Containers handed over by InitViewInterface. Their ActualWidth and ActualHeight fill any
    /// graph size or legend height that is still zero.
    /// </summary>
    private System.Windows.Controls.Border AnalogGraphContener;
    /// <summary>
    /// Drawing surface created once by CreateAnalogGraph. ReSize on it returns the ImageSource that
    /// is bound to the view.
    /// </summary>
    private IGraphDrawing AnalogGraphPresenter;
    private System.Windows.Media.ImageSource _analoggraphimagesource;
    private Visibility _analoggraphvisible;
    /// <summary>
    /// Hairline shapes that MouseMovement places at the pointer's x on both graphs.
    /// </summary>
    private System.Windows.Shapes.Line DLineCursorX;
    private System.Windows.Controls.UserControl PGViewUserControl;
    private System.Windows.Controls.Border DigitalGraphContener;
    private IGraphDrawing DigitalGraphPresenter;
    private System.Windows.Media.ImageSource _digitalgraphimagesource;
    private Visibility _digitalgraphvisible;
    private System.Windows.Controls.ScrollViewer _digitalscrollviewer;
    private int _xend;
    private int _xlargechange;
    private System.Windows.FrameworkElement XAContener;
    private System.Windows.Controls.Canvas XAnalogLegendCanvas;
    private double XAnalogLegendHeight;
    private System.Windows.FrameworkElement XDContener;
    private System.Windows.Controls.Canvas XDigitalLegendCanvas;
    private double XDigitalLegendHeight;
    private string _xalegendunit;
    private string _xdlegendunit;
    private int _xviewport;
    private int _xsmallchange;
    private const int YLegendVMargin = 5;
    private const int YLegendVShift = -6;
    private const int XCursorLegendBox = 10;
    private const int InitialCursorMargin = 5;
    private const int DigitalChannelSignalPad = 4;
    /// <summary>
    /// Scrollbar units per sample: XBeginVal / 1000 is the first visible sample, and an
    /// XSmallChange of 1000 moves by one sample.
    /// </summary>
    private const int ScrollBarResolution = 1000;

    // Visualization grid slots
    private const int AnalogGridFullDots = 1;

    // When grid is shown - empty grid dots spacing (in visualization steps)
    private const int AnalogGridEmptyDots = 3;

    // Visualization step (for one digit)
    private const int HorizontalStep = 30;

    /// <summary>
    /// Channel-list instance this view follows. Height events for other instances are ignored, and
    /// the same number selects the scroll viewer and the list to scroll.
    /// </summary>
    private const int DigitalChannelsListInstanceNumber = 1;

    private const int DigitalRenderAlgo = 1;

    private const int RenderingDelay = 10;
    /// <summary>
    /// Measure passed to InitFromMeasure. Only its capture options are read, to pick the device
    /// mode.
    /// </summary>
    private Measure UsedMeasure;
    /// <summary>
    /// Channel list that says which channels are active, visible and PG, and which pin each one
    /// has. Several drawing methods return early when it is null, but MoveChannel, MouseButton and
    /// PrepareBuffers expect it to be set.
    /// </summary>
    public DigitalChannelListViewModel UsedDigitalChannelsList;
    /// <summary>
    /// Number of PG channels, read from the channel list in PrepareBuffers. It sets how many high
    /// bits of each sample are kept.
    /// </summary>
    private int PGChannelsCount;
    /// <summary>
    /// Set of RenderChangeType flags that says what must be redrawn. Handlers OR flags into it, a
    /// cast of -1 sets them all, and RenderGraphs clears it only after drawing.
    /// </summary>
    private RenderChangeType PendingRenderingRequests = RenderChangeType.rctNone;
    /// <summary>
    /// Column width in pixels actually used for drawing. RecalculateAnalogSlots sets it from
    /// HorizontalStep.
    /// </summary>
    private int EditGridHorizontalStep;
    /// <summary>
    /// Number of whole sample columns that fit the analog width; for example, 800 / 30 gives 26. A
    /// value of zero or less means no layout exists yet, and it stops range and scroll
    /// recalculation.
    /// </summary>
    private int HorizontalDelta = 0;
    /// <summary>
    /// Set while InitViewInterface or InitFromMeasure rearranges state, so that render requests
    /// made during that time draw nothing.
    /// </summary>
    private bool AnalogDisableRendering = false;
    private bool DigitalDisableRendering = false;
    /// <summary>
    /// Last known pixel sizes of the graph containers. They start at 1 by 1 until the view reports
    /// real sizes.
    /// </summary>
    private Size AnalogGraphSize;
    private Size DigitalGraphSize;
    /// <summary>
    /// Defaults to 200e6 and is replaced in InitViewInterface from the SamplingClock hardware
    /// option.
    /// </summary>
    private double SamplingRate = 200 * 1e06;
    private Line ALineCursorX;
    private System.Windows.Controls.ColumnDefinition ControlsColumn = null;
    /// <summary>
    /// Mode currently shown. A non-none PendingDeviceMode makes InitDeviceMode only store new
    /// modes, and RenderGraphs applies the stored mode after drawing.
    /// </summary>
    private DeviceModeType CurrentDeviceMode = DeviceModeType.dmtNone;
    private DeviceModeType PendingDeviceMode = DeviceModeType.dmtNone;
    private System.Windows.Controls.ColumnDefinition GraphsColumn = null;
    private System.Windows.Controls.RowDefinition AnalogGraphRow = null;
    private System.Windows.Controls.RowDefinition DigitalGraphRow = null;
    private System.Windows.Controls.Image AImage;
    /// <summary>
    /// Fractions from 0 to 1 that give the analog row's share of the graph height and the controls
    /// column's share of the width. For example, 0.15 becomes star widths 15 and 85.
    /// </summary>
    private double VSplitterFactor = 0;
    private double HSplitterFactor = 0;

    /// <summary>
    /// Proportion values on a 10000 scale. The two column values are re-read from and written to
    /// the ini section, so only their ratio matters; 1500 and 8500 give 0.15.
    /// </summary>
    private int AnalogGraphRowY;
    private int DigitalGraphRowY;
    private int ControlsColumnX;
    private int GraphsColumnX;
    /// <summary>
    /// Containers of the cursor legends. Only their heights and child canvases are taken from them.
    /// </summary>
    private System.Windows.FrameworkElement XACContener;
    private System.Windows.FrameworkElement XDCContener;
    private Canvas XAnalogCursorLegendCanvas;
    private double XAnalogCursorLegendHeight;
    private Canvas XDigitalCursorLegendCanvas;
    private double XDigitalCursorLegendHeight;

    /// <summary>
    /// Prepares the view model before any view exists. It sets default sizes and modes, subscribes
    /// to channel-list events, loads the column proportions from the ini section and picks the
    /// first active PG channel as the edited one.
    /// </summary>
    public PGViewModel(int tg)
      : base(tg)
    {
      // Set now known properties here
      XBeginMax = 0;
      XBeginVal = 0;
      AnalogGraphSize = new Size(1, 1);
      DigitalGraphSize = new Size(1, 1);
      // Current and pending mode both start as the basic mode, so InitDeviceMode keeps deferring
      // until InitViewInterface consumes the pending mode.
      CurrentDeviceMode = DeviceModeType.dmtBasicAx2Dx16Rx1;
      PendingDeviceMode = DeviceModeType.dmtBasicAx2Dx16Rx1;
      AnalogGraphRowY = 2000; // There is a default value in setdefaults but use this permanently.
      DigitalGraphRowY = 8000; // There is a default value in setdefaults but use this permanently
      // Column defaults match the ini defaults read below, so the horizontal factor is 0.15 with
      // or without a stored section.
      ControlsColumnX = 1500;
      GraphsColumnX = 8500;
      // 2000 / 10000 gives a vertical factor of 0.2, and 1500 / 10000 gives a horizontal factor of
      // 0.15.
      VSplitterFactor = (double)AnalogGraphRowY / 10000;
      HSplitterFactor = (double)ControlsColumnX / 10000;
      // Initialize here
      if (Coordinator != null)
      {
        // Events
        Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>()
          .Subscribe(OnDigitalChannelsItemHeightChanged, true);
        // The true argument of each Subscribe keeps a strong reference to this view model, so
        // these subscriptions last until DeregisterComponents removes them.
        Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Subscribe(
          OnDigitalChannelsVisualChanged, true);
        Coordinator.LocalEventAggregator.GetEvent<InterpreterActivated>().Subscribe(OnInterpreterActivated, true);
        Coordinator.LocalEventAggregator.GetEvent<RefreshScrollBars>().Subscribe(OnRefreshScrollBars, true);
        // Read ini 
        string HExt = Coordinator.UsedIniConfigName;
        // The ini source comes from the service locator, and the section is named by the
        // coordinator's UsedIniConfigName.
        IniConfigSource used_ini_file = ServiceLocator.Current.GetInstance<IniConfigSource>();
        IConfig HConfig = used_ini_file.Configs[HExt];
        // If config not found try to create it
        if (HConfig == null)
        {
          // A missing section is added and looked up again, so there is a section to read from
          // here and to write to in SaveIni.
          used_ini_file.AddConfig(HExt);
          HConfig = used_ini_file.Configs[HExt];
        }
        // If read fails then use default values
        if (HConfig != null)
        {
          ControlsColumnX = HConfig.GetInt("PGControlsColumnX", 1500);
          GraphsColumnX = HConfig.GetInt("PGGraphsColumnX", 8500);
          // The factor is the controls column's share of the total. For example, 1500 / (1500 +
          // 8500) = 0.15.
          HSplitterFactor = (double)ControlsColumnX / ((double)ControlsColumnX + (double)GraphsColumnX);
        }
        // Set buffer position and channel to the first PG channel
        BufferPosition = 0;
        BufferChannel = 0;
        // Scans active channels in list order and stops at the first PG channel, taking its pin as
        // BufferChannel. If none is PG, the lookup returns null past the end and BufferChannel
        // stays 0.
        if (UsedDigitalChannelsList != null)
        {
          int i = 0;
          DigitalChannelViewModel HVm = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
          while (HVm != null)
          {
            if (HVm.IsPG)
            {
              BufferChannel = HVm.PinID;
              // Clearing HVm ends the while loop once a PG channel is found.
              HVm = null;
            }
            else
            {
              i++;
              HVm = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
            } // if (HVm.IsPG)
          } // while (HVm != null))
        } // if (UsedDigitalChannelsList != null)
      } // if (Coordinator != null)
    }

    /// <summary>
    /// Must be called from host to unsubscribe the local events. Here - calls base and saves aoptions
    /// </summary>
    public override void DeregisterComponents()
    {
      // Removes the four strongly held subscriptions made in the constructor, runs the base
      // cleanup, and then stores the current column widths through SaveIni.
      Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsItemHeightChanged>()
        .Unsubscribe(OnDigitalChannelsItemHeightChanged);
      Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>()
        .Unsubscribe(OnDigitalChannelsVisualChanged);
      Coordinator.LocalEventAggregator.GetEvent<InterpreterActivated>().Unsubscribe(OnInterpreterActivated);
      Coordinator.LocalEventAggregator.GetEvent<RefreshScrollBars>().Unsubscribe(OnRefreshScrollBars);
      base.DeregisterComponents();
      SaveIni();
    }
    /// <summary>
    /// Returns or sets current data source signature as string (can be short constant hash string)
    /// </summary>
    public string Signature
    {
      get { return _signature; }
      set { _signature = value; }
    }

    /// <summary>
    /// The backing field starts at default(Visibility), which is Visible, so RenderGraphs treats
    /// the graph as shown unless the private setter changes it.
    /// </summary>
    public Visibility AnalogGraphVisible
    {
      get { return _analoggraphvisible; }
      private set
      {
        if (_analoggraphvisible != value)
        {
          _analoggraphvisible = value;
          RaisePropertyChanged("AnalogGraphVisible");
        }
      }
    }

    public Visibility DigitalGraphVisible
    {
      get { return _digitalgraphvisible; }
      private set
      {
        if (_digitalgraphvisible != value)
        {
          _digitalgraphvisible = value;
          RaisePropertyChanged("DigitalGraphVisible");
        }
      }
    }

    /// <summary>
    /// Bound image of the analog graph. It is replaced whenever the presenter is resized. The mouse
    /// handlers compare it by reference to tell which image was hit.
    /// </summary>
    public ImageSource AnalogGraphImageSource
    {
      get { return _analoggraphimagesource; }
      set
      {
        if (_analoggraphimagesource != value)
        {
          _analoggraphimagesource = value;
          RaisePropertyChanged("AnalogGraphImageSource");
        }
      }
    }

    public ImageSource DigitalGraphImageSource
    {
      get { return _digitalgraphimagesource; }
      set
      {
        if (_digitalgraphimagesource != value)
        {
          _digitalgraphimagesource = value;
          RaisePropertyChanged("DigitalGraphImageSource");
        }
      }
    }

    /// <summary>
    /// Scroll viewer of the channel-list instance this view uses. It is fetched in
    /// InitViewInterface, and again on RefreshScrollBars while it is still null.
    /// </summary>
    public ScrollViewer DigitalScrollViewer
    {
      get { return _digitalscrollviewer; }
      set
      {
        if (_digitalscrollviewer != value)
        {
          _digitalscrollviewer = value;
          RaisePropertyChanged("DigitalScrollViewer");
        }
      }
    }

    /// <summary>
    /// Always false, so the view's horizontal splitter is reported as disabled. OnSetupVisibility
    /// raises its change notification after each mode setup.
    /// </summary>
    public bool HSplitterEnabled
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Text of horizontal measures for Analog Legend
    /// </summary>
    public string XALegendUnit
    {
      get { return _xalegendunit; }
      set
      {
        if (_xalegendunit != value)
        {
          _xalegendunit = value;
          RaisePropertyChanged("XALegendUnit");
        }
      }
    }

    /// <summary>
    /// Text of horizontal measures for Digital Legend
    /// </summary>
    public string XDLegendUnit
    {
      get { return _xdlegendunit; }
      set
      {
        if (_xdlegendunit != value)
        {
          _xdlegendunit = value;
          RaisePropertyChanged("XDLegendUnit");
        }
      }
    }

    /// <summary>
    /// Used to estimate maximum begin bar value. Increased up to 1000 times
    /// </summary>
    public int XViewPort
    {
      // Thumb size for the scrollbar: the visible share of the buffer times XBeginMax.
      get { return _xviewport; }
      set
      {
        if (_xviewport != value)
        {
          _xviewport = value;
          RaisePropertyChanged("XViewPort");
        }
      }
    }

    /// <summary>
    /// Set to ScrollBarResolution, so one small step scrolls one sample.
    /// </summary>
    public int XSmallChange
    {
      get { return _xsmallchange; }
      set
      {
        if (_xsmallchange != value)
        {
          _xsmallchange = value;
          RaisePropertyChanged("XSmallChange");
        }
      }
    }

    /// <summary>
    /// Set to 10000 by OnHorizontalDeltaChanged, which is ten samples at 1000 units per sample.
    /// </summary>
    public int XLargeChange
    {
      get { return _xlargechange; }
      set
      {
        if (_xlargechange != value)
        {
          _xlargechange = value;
          RaisePropertyChanged("XLargeChange");
        }
      }
    }

    /// <summary>
    /// Scroll maximum, equal to (BufferLength - visible count) * 1000. At that value, the last
    /// sample sits in the last visible column.
    /// </summary>
    public int XBeginMax
    {
      get { return _xbeginmax; }
      set
      {
        if (_xbeginmax != value)
        {
          _xbeginmax = value;
          RaisePropertyChanged("XBeginMax");
        }
      }
    }

    /// <summary>
    /// max begin value. Increased up to 1000 times
    /// </summary>
    public int XBeginVal
    {
      get { return _xbeginval; }
      set
      {
        if (_xbeginval != value)
        {
          _xbeginval = value;
          // Moving the scrollbar shifts and redraws the window before listeners are told.
          // OnXRangeChanged writes _xbeginval directly so that this jump does not run again.
          JumpToXBeginVal();
          RaisePropertyChanged("XBeginVal");
        }
      }
    }

    /// <summary>
    /// First displayed position in buffer
    /// </summary>
    public int XBegin
    {
      get { return _xbegin; }
      set
      {
        if (_xbegin != value)
        {
          _xbegin = value;
          RaisePropertyChanged("XBegin");
        }
      }
    }

    /// <summary>
    /// Last displayed position in buffer
    /// </summary>
    public int XEnd
    {
      get { return _xend; }
      set
      {
        if (_xend != value)
        {
          _xend = value;
          RaisePropertyChanged("XEnd");
        }
      }
    }

    /// <summary>
    /// Edited channel (pin number)
    /// </summary>
    public int BufferChannel
    {
      // A pin number, so it is a bit index into each TDataD word rather than a position in the
      // channel list.
      get { return _bufferchannel; }
      set
      {
        if (_bufferchannel != value)
        {
          _bufferchannel = value;
          RaisePropertyChanged("BufferChannel");
        }
      }
    }

    /// <summary>
    /// Buffer length (number of samples)
    /// </summary>
    public int BufferLength
    {
      // Set only by PrepareBuffers, from the PGSequenceLength option capped at the pattern length.
      get { return _bufferlength; }
      set
      {
        if (_bufferlength != value)
        {
          _bufferlength = value;
          RaisePropertyChanged("BufferLength");
        }
      }
    }

    /// <summary>
    /// Highlighted position in buffer
    /// </summary>
    public int BufferPosition
    {
      get { return _bufferposition; }
      set
      {
        if (_bufferposition != value)
        {
          _bufferposition = value;
          RaisePropertyChanged("BufferPosition");
          // Recomputes the time text whenever the highlighted sample changes.
          CalculatePositionTxt();
        }
      }
    }

    /// <summary>
    /// Position text
    /// </summary>
    public string BufferPositionTxt
    {
      get { return _bufferpositiontxt; }
      set
      {
        if (_bufferpositiontxt != value)
        {
          _bufferpositiontxt = value;
          RaisePropertyChanged("BufferPositionTxt");
        }
      }
    }

    /// <summary>
    /// Must be called from view code on init or not to reinit
    /// </summary>
    public void InitViewInterface(System.Windows.Controls.Border acont, System.Windows.Controls.Border dcont,
      System.Windows.FrameworkElement XAcont, System.Windows.FrameworkElement XDcont,
      System.Windows.FrameworkElement XACcont,
      System.Windows.FrameworkElement XDCcont,
      System.Windows.Shapes.Line pALineCursorX, System.Windows.Shapes.Line pDLineCursorX,
      System.Windows.Controls.UserControl usrctrl,
      System.Windows.Controls.RowDefinition pAnalogGraphRow,
      System.Windows.Controls.RowDefinition pDigitalGraphRow, System.Windows.Controls.ColumnDefinition pControlsColumn,
      System.Windows.Controls.ColumnDefinition pGraphsColumn,
      System.Windows.Controls.Image pAImage)
    {
      // Only the first call, while no legend container is stored, captures the elements and builds
      // the presenters. Later calls, for example when the view is loaded again, skip straight to
      // showing the current mode and rerendering.
      if (XAContener == null)
      {
        // Rendering stays off while elements and sizes are being wired up. It is switched back on
        // just before the final render request.
        AnalogDisableRendering = DigitalDisableRendering = true;
        AnalogGraphSize = new Size(acont.ActualWidth, acont.ActualHeight);
        DigitalGraphSize = new Size(dcont.ActualWidth, dcont.ActualHeight);
        AnalogGraphContener = acont;
        DigitalGraphContener = dcont;
        XAContener = XAcont;
        XACContener = XACcont;
        XDContener = XDcont;
        XDCContener = XDCcont;
        PGViewUserControl = usrctrl;
        AnalogGraphRow = pAnalogGraphRow;
        DigitalGraphRow = pDigitalGraphRow;
        ControlsColumn = pControlsColumn;
        GraphsColumn = pGraphsColumn;
        AImage = pAImage;
        // Fills any still-zero graph sizes and legend heights from the containers' actual sizes.
        RecalcContainers();
        // Item1 of the SamplingClock option becomes the sampling rate, and a zero falls back to
        // the GIFValue integer option.
        Tuple<int, int> THardTuple = Coordinator.HardwareOptions.GetItemOption("SamplingClock",
          Coordinator.UsedHardware, OptionListKey.olkSamplingRates) as Tuple<int, int>;
        SamplingRate = THardTuple.Item1;
        if (SamplingRate == 0)
        {
          // Workaround for FT255. We don't have clock list because we don't use variable clock/dots period
          SamplingRate = Coordinator.HardwareOptions.IntOption("GIFValue");
        }
        // Repeats the constructor's scan for the first active PG channel, using the current
        // channel list.
        if (UsedDigitalChannelsList != null)
        {
          int i = 0;
          DigitalChannelViewModel HVm = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
          while (HVm != null)
          {
            if (HVm.IsPG)
            {
              BufferChannel = HVm.PinID;
              HVm = null;
            }
            else
            {
              i++;
              HVm = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
            } // if (HVm.IsPG)
          } // while (HVm != null)
        } // if (UsedDigitalChannelsList != null)
        // Recalc slots
        Image AGraphImage = Infrastructure.Helpers.FindChildByType((DependencyObject)acont, typeof(Image)) as Image;
        // Slots are recalculated before the presenter is created, so HorizontalDelta and the
        // visible range match the stored analog size.
        RecalculateAnalogSlots();
        // Takes the image's DPI-to-pixel matrix for the presenter and publishes the first
        // ImageSource through AnalogGraphImageSource.
        CreateAnalogGraph(AGraphImage, AnalogGraphSize);
        XAnalogLegendCanvas = Infrastructure.Helpers.FindChildByType((DependencyObject)XAcont, typeof(Canvas)) as Canvas;
        XAnalogCursorLegendCanvas = Infrastructure.Helpers.FindChildByType((DependencyObject)XACcont, typeof(Canvas)) as Canvas;
        // Recalc slots
        Image DImage = Infrastructure.Helpers.FindChildByType((DependencyObject)acont, typeof(Image)) as Image;
        RecalculateDigitalSlots();
        CreateDigitalGraph(DImage, DigitalGraphSize);
        XDigitalLegendCanvas = Infrastructure.Helpers.FindChildByType((DependencyObject)XDcont, typeof(Canvas)) as Canvas;
        XDigitalCursorLegendCanvas = Infrastructure.Helpers.FindChildByType((DependencyObject)XDCcont, typeof(Canvas)) as Canvas;
        ALineCursorX = pALineCursorX;
        DLineCursorX = pDLineCursorX;
        if (UsedDigitalChannelsList != null)
        {
          DigitalScrollViewer = UsedDigitalChannelsList.DigitalChannelsScrollViewer(DigitalChannelsListInstanceNumber);
        }
        // Consumes the pending mode. It is cleared before OnSetupVisibility, so InitDeviceMode
        // stops deferring and RenderGraphs has nothing left to apply.
        DeviceModeType DT = PendingDeviceMode;
        PendingDeviceMode = DeviceModeType.dmtNone;
        CurrentDeviceMode = DeviceModeType.dmtNone;
        // Show
        OnSetupVisibility(DT);
      }
      // Let's update each new time view is loaded again!!!
      // Show
      OnSetupVisibility(CurrentDeviceMode);
      // Prepare data, render and replace Image source
      PendingRenderingRequests = (RenderChangeType)(-1);
      // All flags were set just above, so once rendering is re-enabled, the request redraws both
      // graphs and both legends in full.
      AnalogDisableRendering = DigitalDisableRendering = false;
      RequestRenderGraphs();
    }

    /// <summary>
    /// Switches to the device mode stored in the measure's capture options and redraws everything.
    /// It then sets the scrollbar values for the current range and asks the coordinator to refresh
    /// its zoom controls.
    /// </summary>
    public void InitFromMeasure(Measure msr)
    {
      UsedMeasure = msr;
      AnalogDisableRendering = DigitalDisableRendering = true;
      // The DeviceMode capture option is read as an int and cast to the mode enum.
      OnSetupVisibility((DeviceModeType)UsedMeasure.CaptureOptions.IntItemOption("DeviceMode", Coordinator.UsedHardware, OptionListKey.olkDeviceMode));
      // Prepare data, render and replace Image source
      PendingRenderingRequests = (RenderChangeType)(-1);
      AnalogDisableRendering = DigitalDisableRendering = false;
      RequestRenderGraphs();
      OnXRangeChanged();
      Coordinator.RefreshZoomControls();
    }

    /// <summary>
    /// Changes the device mode
    /// </summary>
    /// <param name="dmt"></param>
    public void InitDeviceMode(DeviceModeType dmt)
    {
      // Initializing PendingDeviceMode
      if (PendingDeviceMode != DeviceModeType.dmtNone) // If there is a pending DeviceMode
      {
        // A none mode never overwrites a pending one. A real mode replaces it and waits until
        // RenderGraphs or InitViewInterface applies it.
        if (dmt != DeviceModeType.dmtNone)
        {
          PendingDeviceMode = dmt;
        }
        return;
      }
      // With nothing pending, the mode is applied at once and both graphs are redrawn from
      // scratch.
      OnSetupVisibility(dmt);
      ForceRenderGraph();
      Coordinator.RefreshZoomControls();
    }

    /// <summary>
    /// Sets cursor positions. Call on load, switch or on graph container size changed
    /// </summary>
    private void InitializeCursorPositions()
    {
      // Runs once. The flag is set only after a width above 30 pixels allows the normal margins,
      // so narrower widths are placed again on the next render request, and zero widths are
      // skipped.
      if (CursorInitialized)
        return;
      double HWidth = AnalogGraphSize.Width;
      if (HWidth == 0)
        return;
      // With an 800-pixel width, X sits at 5, Y at 795, and Z at about 266.7, one third of the way
      // across.
      if (HWidth > InitialCursorMargin * 6)
      {
        InitCursorSamplesPosition(CursorType.X, InitialCursorMargin, HWidth);
        InitCursorSamplesPosition(CursorType.Y, HWidth - InitialCursorMargin, HWidth);
        InitCursorSamplesPosition(CursorType.Z, HWidth / 3, HWidth);
        CursorInitialized = true;
      }
      else
      {
        InitCursorSamplesPosition(CursorType.X, 0, HWidth);
        InitCursorSamplesPosition(CursorType.Y, HWidth - 1, HWidth);
        InitCursorSamplesPosition(CursorType.Z, HWidth / 3, HWidth);
      }
    } // void InitializeCursorPositions()

    /// <summary>
    /// Reset view element visibility
    /// </summary>
    private void OnSetupVisibility(DeviceModeType dmt)
    {
      // Records the mode and then refreshes the horizontal splitter factor. It reads the factor
      // from the ini section until the grid definitions are known, and afterwards from the live
      // column widths through RecalcFactors.
      CurrentDeviceMode = dmt;
      string HExt = Coordinator.UsedIniConfigName;
      IniConfigSource used_ini_file = ServiceLocator.Current.GetInstance<IniConfigSource>();
      IConfig HConfig = used_ini_file.Configs[HExt];
      if (HConfig == null)
      {
        used_ini_file.AddConfig(HExt);
        HConfig = used_ini_file.Configs[HExt];
      }
      // Splitters not read yet - use saved values
      if (HConfig != null && !SplittersReaded)
      {
        ControlsColumnX = HConfig.GetInt("PGControlsColumnX", 1500);
        GraphsColumnX = HConfig.GetInt("PGGraphsColumnX", 8500);
        HSplitterFactor = (double)ControlsColumnX / ((double)ControlsColumnX + (double)GraphsColumnX);
      }
      else
      {
        RecalcFactors();
      }
      // Ini reading stops only once the controls column and the analog row exist, which happens
      // after InitViewInterface stores them.
      if (!(ControlsColumn == null || AnalogGraphRow == null))
      {
        SplittersReaded = true;
      }

      // Restore splitter positions
      if ((int)dmt == Coordinator.UsedDeviceMode) // Component parameters mode restore
      {
        // Proportions are pushed back to the grid only when the mode equals the coordinator's used
        // mode.
        RestoreHorizontalFactor();
        RestoreVerticalFactor();
      }
      RaisePropertyChanged("HSplitterEnabled");
    }

    /// <summary>
    /// Analog graph size has changed
    /// </summary>
    /// <param name="newsize"></param>
    public void OnAnalogGraphContenerSizeChanged(Size newsize)
    {
      // A width change flags both widths, because the column count HorizontalDelta comes from the
      // analog width and drives both images and legends.
      if (AnalogGraphSize.Height != newsize.Height)
        PendingRenderingRequests |= RenderChangeType.rctAnalogHeight;
      if (AnalogGraphSize.Width != newsize.Width)
        PendingRenderingRequests |= RenderChangeType.rctAnalogWidth | RenderChangeType.rctDigitalWidth;
      AnalogGraphSize = newsize;
      RecalculateAnalogSlots();
      // ReSize returns a new ImageSource for the new size, and assigning it notifies the bound
      // Image before the redraw.
      AnalogGraphImageSource = AnalogGraphPresenter.ReSize(newsize);
      RequestRenderGraphs();
    }

    /// <summary>
    /// Digital graph size has changed
    /// </summary>
    /// <param name="newsize"></param>
    public void OnDigitalGraphContenerSizeChanged(Size newsize)
    {
      if (DigitalGraphSize.Height != newsize.Height)
        PendingRenderingRequests |= RenderChangeType.rctDigitalHeight;
      if (DigitalGraphSize.Width != newsize.Width)
        PendingRenderingRequests |= RenderChangeType.rctAnalogWidth | RenderChangeType.rctDigitalWidth;
      DigitalGraphSize = newsize;
      // Analog slots are recalculated too, so the visible range is re-clamped. The digital row
      // count then follows the new height.
      RecalculateAnalogSlots();
      RecalculateDigitalSlots();
      DigitalGraphImageSource = DigitalGraphPresenter.ReSize(newsize);
      RequestRenderGraphs();
    }

    /// <summary>
    /// The payload is a Tuple of list instance number and new item height. Other payload types and
    /// other instances are ignored, and an unchanged height does not redraw.
    /// </summary>
    private void OnDigitalChannelsItemHeightChanged(object ob)
    {
      Tuple<int, double> T = ob as Tuple<int, double>;
      if (T != null)
      {
        int Ind = T.Item1;
        if (Ind == DigitalChannelsListInstanceNumber)
        {
          // Height changed
          double HV = T.Item2;
          if (DigitalGridSlotHeight != HV)
          {
            DigitalGridSlotHeight = HV;
            PendingRenderingRequests |= RenderChangeType.rctYShiftD;
            RequestRenderGraphs();
          }
        } // if (Ind == DigitalChannelsListInstanceNumber)
      } // if (T != null)
    } // private void OnDigitalChannelsItemHeightChanged(object ob)

    private void OnDigitalChannelsVisualChanged(object ob)
    {
      // Any visual change of the channel list can move rows, so the digital image is redrawn.
      PendingRenderingRequests |= RenderChangeType.rctYShiftD;
      RequestRenderGraphs();
    } // private void OnDigitalChannelsVisualChanged(object ob)

    /// <summary>
    /// Horiz scrollbar data changed
    /// </summary>
    private void OnXRangeChanged()
    {
      // Writes the backing field and raises the notification directly, so the bound scrollbar
      // follows XBegin without the setter's JumpToXBeginVal running.
      _xbeginval = (XBegin) * ScrollBarResolution;
      RaisePropertyChanged("XBeginVal");
      // First resets the scroll size from HorizontalDelta. Then, if the window is not wider than
      // HorizontalDelta, it sizes the scroll range by the actual visible count.
      OnHorizontalDeltaChanged();
      int HDelta = XEnd - XBegin + 1;
      if (HDelta <= 0)
        return;
      if (HDelta > HorizontalDelta)
        return;
      // For example, with BufferLength 40 and samples 10 to 19 visible, the ratio is 0.25, the
      // maximum is 30 * 1000 = 30000, and the viewport is 7500.
      double ab = ((double)HDelta) / ((double)BufferLength);
      int HBM = BufferLength - HDelta;
      XBeginMax = HBM * (ScrollBarResolution);
      XViewPort = (int)(ab * XBeginMax);
    } // private void OnXRangeChanged()


    /// <summary>
    /// Horiz grid size in samples has changed
    /// </summary>
    private void OnHorizontalDeltaChanged()
    {
      // Does nothing before a layout gives at least one column. An empty buffer zeroes the scroll
      // range and value, and a changed XBeginVal also triggers a jump and redraw.
      if (HorizontalDelta <= 0)
        return;
      if (BufferLength <= 0)
      {
        XBeginMax = 0;
        XViewPort = 0;
        XBeginVal = 0;
        return;
      }
      var HDelta = HorizontalDelta;
      // The visible count cannot exceed the buffer. A 10-sample buffer with 26 columns therefore
      // gives a maximum of 0 and no scrolling.
      if (BufferLength < HDelta)
        HDelta = BufferLength;
      if (HDelta <= 0)
        return;
      // For example, BufferLength 104 with 26 columns gives a ratio of 0.25, a maximum of 78000,
      // and a viewport of 19500.
      double ab = ((double)HDelta) / ((double)BufferLength);
      int HBM = BufferLength - HDelta;
      XBeginMax = HBM * (ScrollBarResolution);
      XViewPort = (int)(ab * XBeginMax);
      XLargeChange = 10000;
      XSmallChange = ScrollBarResolution;
    } // private void OnHorizontalDeltaChanged()

    /// <summary>
    /// Required to redefine view of horiz/vert scrollbars
    /// </summary>
    /// <param name="ob"></param>
    private void OnRefreshScrollBars(object ob)
    {
      // Fills in the scroll viewer only while it is still missing, and only if a channel list
      // exists to ask.
      if (DigitalScrollViewer == null && UsedDigitalChannelsList != null)
      {
        DigitalScrollViewer = UsedDigitalChannelsList.DigitalChannelsScrollViewer(DigitalChannelsListInstanceNumber);
      }
    } // private void OnRefreshScrollBars(object ob)

    /// <summary>
    /// Horiz scroll bar click - focus philosophy
    /// </summary>
    /// <param name="ob"></param>
    private void OnRequestFocus(object ob)
    {
      FrameworkElement FE = ob as FrameworkElement;
      if (FE != null)
      {
        FE.Focus();
      }
      XBeginVal = 0;
    } // private void OnRequestFocus(object ob)

    private void OnInterpreterActivated(object ob)
    {
      // Do nothing - PG does not interpret patterns
    } // private void OnInterpreterActivated(object ob)

    public void FocusMovement(object sender, RoutedEventArgs e, bool entered)
    {
      // Focus changes the analog background colour and the cell highlighting, so everything is
      // redrawn.
      ImageEditorFocused = entered;
      PendingRenderingRequests = (RenderChangeType)(-1);
      RequestRenderGraphs();
    }

    /// <summary>
    /// Acts only on key events from an Image with a negative evtype. Keys map to an optional bit
    /// value HNum and a move code HChange. SetCurrentSignal receives HNum - 1, so 1 clears and 2
    /// sets. Changed data or position triggers a full redraw, and every recognised key, Tab
    /// included, is marked handled.
    /// </summary>
    public void KeyEvent(object sender, KeyEventArgs e, int evtype)
    {
      var HImage = sender as System.Windows.Controls.Image;
      if (HImage == null)
        return;
      var HNum = -1;
      var HChange = -1;
      bool HHandled = false;
      bool HChanged = false;
      if (evtype < 0)
      {
        HHandled = true;
        {
          switch (e.Key)
          {
            // The 0 and 1 keys clear or set the edited channel at the current sample and then step
            // right, so a pattern can be typed sample by sample.
            case Key.D0:
              HNum = 1;
              HChange = 10;
              break;
            case Key.NumPad0:
              HNum = 1;
              HChange = 10;
              break;
            case Key.D1:
              HNum = 2;
              HChange = 10;
              break;
            case Key.NumPad1:
              HNum = 2;
              HChange = 10;
              break;
            // Backspace steps left and then clears the bit at the new position, because HNum stays
            // 1 after the left move and is applied below.
            case Key.Back:
              HNum = 1;
              HChange = 12;
              break;
            case Key.Down:
              HChange = 11;
              break;
            // End and Home use huge steps that MovePosition clamps to the last or first sample,
            // paging the window there.
            case Key.End:
              HChange = 100;
              break;

            case Key.Home:
              HChange = 120;
              break;

            case Key.Left:
              HChange = 12;
              break;

            case Key.Right:
              HChange = 10;
              break;

            case Key.Up:
              HChange = 13;
              break;

            case Key.Tab:
              break;

            default:
              HHandled = false;
              break;
          } // switch (e.Key)
        }
        if (HChange > 0)
        {
          switch (HChange)
          {
            case 10: // Right
              if (HNum > 0)
              {
                // The bit is written before the move, and HNum is reset so the later HNum check
                // does not write again at the new position.
                HChanged = SetCurrentSignal(HNum - 1) || HChanged;
                HNum = -1;
              } // if (HNum > 0)
              HChanged = MovePosition(1) || HChanged;
              break;

            case 12: // Left
              HChanged = MovePosition(-1) || HChanged;
              break;

            case 11: // Down
              HChanged = MoveChannel(1) || HChanged;
              break;

            case 13: // Up
              HChanged = MoveChannel(-1) || HChanged;
              break;

            case 100: // Shift PG End key
              HChanged = MovePosition(1000000000) || HChanged;
              break;

            case 120: // Shift PG Home key
              HChanged = MovePosition(-1000000000) || HChanged;
              break;
            default:
              ;
              break;
          }
        } // if (HChange > 0)
        if (HNum >= 0)
        {
          HChanged = SetCurrentSignal(HNum - 1) || HChanged;
        } // if (HNum >0)
        if (HChanged)
        {
          ForceRenderGraph();
        } // if (HChanged)
        if (HHandled)
        {
          e.Handled = true;
        } // if (HHandled)
      } // if (evtype < 0)   
    } // void KeyEvent(object sender, KeyEventArgs e, int evtype)

    /// <summary>
    /// Fills in the position text once the image has loaded, before any position change has
    /// produced it.
    /// </summary>
    public void AImageLoaded(object sender, RoutedEventArgs e)
    {
      CalculatePositionTxt();
    } // public void AImageLoaded(object sender, RoutedEventArgs e)

    /// <summary>
    /// Turns the highlighted sample index into a time text using the PGResolution option, which is
    /// read as nanoseconds per sample and reduced to a whole number of s, ms, µs or ns.
    /// </summary>
    private void CalculatePositionTxt()
    {
      int HRes = Coordinator.HardwareOptions.IntItemOption("PGResolution", Coordinator.UsedHardware,
        OptionListKey.olkPGResolution);
      string HUnit = "";
      int HImax = 0;
      // An empty buffer, a negative position, or a resolution below 1 leaves the unit empty and
      // the text blank.
      if (BufferLength > 0)
      {
        if (BufferPosition >= 0)
        {
          if (HRes >= 1e09)
          {
            HImax = (int)(HRes / 1e09);
            HUnit = "s";
          }
          else if (HRes >= 1000000.0)
          {
            HImax = (int)(HRes / (long)1000000);
            HUnit = "ms";
          }
          else if (HRes >= 1000)
          {
            HImax = (int)(HRes / (long)1000);
            HUnit = "µs";
          }
          else if (HRes >= 1)
          {
            HImax = HRes;
            HUnit = "ns";
          }
        }
      }
      if (HUnit != "")
      {
        // Multiplies as long, so the product cannot overflow int before the unit step.
        long HLVal = BufferPosition * (long)HImax;
        double HVal = HLVal;
        // Takes one step to a larger unit when the value reaches 1000. With 20 ns per sample,
        // position 100 gives 2000 ns, shown as 2µs. With 5000 the unit is 5 µs per sample, so
        // position 300 shows 1.5ms.
        if (HVal >= 1000d && HUnit != "s")
        {
          HVal /= 1000d;
          if (HUnit == "ns")
            HUnit = "µs";
          else if (HUnit == "µs")
            HUnit = "ms";
          else if (HUnit == "ms")
            HUnit = "s";
        }
        BufferPositionTxt = String.Format("{0}{1}", HVal, HUnit);
      }
      else
      {
        BufferPositionTxt = String.Format("");
      }
    } // private void CalculatePositionTxt()

    /// <summary>
    /// Navigates within visible frame
    /// </summary>
    /// <param name="dx"></param>
    /// <returns></returns>
    private bool MovePosition(int dx)
    {
      // Clamps the target sample to the buffer, so with an empty buffer it becomes 0.
      int HBP = BufferPosition + dx;
      if (HBP >= BufferLength)
        HBP = BufferLength - 1;
      if (HBP < 0)
        HBP = 0;
      // Moving left of the window pages it back, so the target becomes the second-to-last visible
      // column. With 10 to 19 visible and target 9, the window becomes 1 to 10.
      if (HBP < XBegin)
      {
        int HVisLen = XEnd - XBegin + 1;
        int HBegin = HBP - HVisLen + 2;
        if (HBegin < 0)
          HBegin = 0;
        int HEnd = HBegin + HVisLen - 1;
        if (HEnd >= BufferLength)
          HEnd = BufferLength - 1;
        if (HBegin > HEnd)
          HBegin = HEnd;
        XBegin = HBegin;
        XEnd = HEnd;
        BufferPosition = HBP;
        OnXRangeChanged();
        return true;
      }

      // Moving right of the window pages it forward, so the target becomes the second visible
      // column. With 10 to 19 visible and target 20, the window becomes 19 to 28, clipped at the
      // buffer end.
      if (HBP > XEnd)
      {
        int HVisLen = XEnd - XBegin + 1;
        int HEnd = HBP + HVisLen - 2;
        if (HEnd >= BufferLength)
          HEnd = BufferLength - 1;
        int HBegin = HEnd - HVisLen + 1;
        if (HBegin < 0)
          HBegin = 0;
        if (HBegin > HEnd)
          HBegin = HEnd;
        XEnd = HEnd;
        XBegin = HBegin;
        BufferPosition = HBP;
        OnXRangeChanged();
        return true;
      }

      // Inside the window, only the highlight moves. False means nothing changed and no redraw is
      // needed.
      if (HBP == BufferPosition)
        return false;
      BufferPosition = HBP;
      return true;
    } // private bool MovePosition(int dx)

    /// <summary>
    /// Clears the BufferChannel bit in the sample at BufferPosition and sets it again when sigval
    /// is non-zero. Returns true only when the stored word actually changed.
    /// </summary>
    private bool SetCurrentSignal(int sigval)
    {
      int HSigMask = 1 << BufferChannel;
      // Indexes with BufferPosition directly, so the position must lie inside the loaded pattern.
      int HVal = TDataD[BufferPosition];
      int HTmpVal = HVal;
      HVal &= ~HSigMask;
      if (sigval != 0)
        HVal |= HSigMask;
      TDataD[BufferPosition] = HVal;
      if (HVal != HTmpVal)
      {
        // Marks the pattern as edited in the hardware options only when a bit actually flipped.
        Coordinator.HardwareOptions.SetOption("PGPatternEdited", 1);
      }
      return HVal != HTmpVal;
    } // private bool SetCurrentSignal(int sigval)

    /// <summary>
    /// Moves the edited channel to the next or previous PG channel in active-list order and wraps
    /// around at either end. It steps by dy from a start at one end until the current BufferChannel
    /// has been passed, then takes the next PG channel. The loop ends when that channel is found,
    /// when the list lookup returns null at the restart index, for example when the list is empty,
    /// or after two passes over the list without a match.
    /// </summary>
    private bool MoveChannel(int dy)
    {
      // The count of active channels sets the start index at either end and the loop's step limit.
      var HChannelCount = UsedDigitalChannelsList.ActiveDigitalChannelList.Count;
      int i = dy > 0 ? 0 : HChannelCount - 1;
      DigitalChannelViewModel UsedDParams = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
      bool HFnd = false;
      int HSteps = 0;
      // HSteps++ allows at most 2 * count + 1 visits. For example, with PG channels at list
      // indices 1 and 3, the current one at 3, and dy 1, the loop visits 0, 1, 2 and 3 (found),
      // wraps after a null at 4 back to 0, and then selects 1.
      while (UsedDParams != null && HSteps++ <= 2 * HChannelCount)
      {
        if (UsedDParams.IsPG)
        {
          if (HFnd)
          {
            BufferChannel = UsedDParams.PinID;
            // Scrolls the new channel into view in the list instance this view uses.
            UsedDigitalChannelsList.MakeItemVisible(DigitalChannelsListInstanceNumber, UsedDParams);
            UsedDParams = null; // Search end
          } // if (HFnd)
          else
          {
            if (BufferChannel == UsedDParams.PinID)
            {
              HFnd = true; // Next is what we search
            } // if ((BufferChannel == UsedDParams.PinID)
            i += dy;
            UsedDParams = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
            if (UsedDParams == null)
            {
              // Reaching past either end wraps to the starting end for the current direction.
              i = dy > 0 ? 0 : HChannelCount - 1;
              UsedDParams = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
            } // if (UsedDParams == null)          
          }
        } // if (UsedDParams.IsPG)
        else
        {
          i += dy;
          UsedDParams = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
          if (UsedDParams == null)
          {
            i = dy > 0 ? 0 : HChannelCount - 1;
            UsedDParams = UsedDigitalChannelsList.GetActiveDigitalChannelViewModel(i);
          } // if (UsedDParams == null)          
        } // else if (UsedDParams.IsPG)
      } // while (UsedDParams != null)     
      // Returns true even when the channel stayed the same, so Up and Down always cause a redraw.
      return true;
    } // private bool MoveChannel(int dy)

    /// <summary>
    /// Recalculates container sizes
    /// </summary>
    private void RecalcContainers()
    {
      // Fills only zero values from the containers, so sizes already reported by the size-change
      // handlers are kept.
      if (AnalogGraphSize.Height == 0)
        AnalogGraphSize.Height = AnalogGraphContener.ActualHeight;
      if (AnalogGraphSize.Width == 0)
        AnalogGraphSize.Width = AnalogGraphContener.ActualWidth;
      if (DigitalGraphSize.Height == 0)
        DigitalGraphSize.Height = DigitalGraphContener.ActualHeight;
      if (DigitalGraphSize.Width == 0)
        DigitalGraphSize.Width = DigitalGraphContener.ActualWidth;
      if (XAnalogLegendHeight == 0)
        XAnalogLegendHeight = XAContener.ActualHeight;
      if (XAnalogCursorLegendHeight == 0)
        XAnalogCursorLegendHeight = XACContener.ActualHeight;

      if (XDigitalLegendHeight == 0)
        XDigitalLegendHeight = XDContener.ActualHeight;

      if (XDigitalCursorLegendHeight == 0)
        XDigitalCursorLegendHeight = XDCContener.ActualHeight;
    } // private void RecalcContainers()

    private void RecalcFactors()
    {
      double HF = HSplitterFactor;
      // Only while a graph is shown and the column definition exists is the factor re-derived as
      // controls width over both widths, clamped to 0..1. A zero sum keeps the old factor.
      if (AnalogGraphVisible == Visibility.Visible || DigitalGraphVisible == Visibility.Visible)
      {
        // Columns must be from left to right
        if (ControlsColumn != null)
        {
          // A ratio of star widths; for example, 15 and 85 give 0.15.
          double HSum = ControlsColumn.Width.Value + GraphsColumn.Width.Value;
          if (HSum != 0)
            HF = ControlsColumn.Width.Value / HSum;
          if (HF < 0)
            HF = 0;
          if (HF > 1)
            HF = 1;
          HSplitterFactor = HF;
        } // if (ControlsColumn != null)
      } // if (AnalogGraphVisible == Visibility.Visible || DigitalGraphVisible == Visibility.Visible)
    } // private void RecalcFactors()

    /// <summary>
    /// Restore before change mode. Called from OnSetupVisibility.
    /// Sets graph row proportions by vertical splitter factor
    /// </summary>
    private void RestoreVerticalFactor()
    {
      if (AnalogGraphRow != null && DigitalGraphRow != null)
      {
        double HSum = 100; // Limit to 100%+100%
        if (VSplitterFactor < 0)
          VSplitterFactor = 0;
        if (VSplitterFactor > 1)
          VSplitterFactor = 1;
        // For example, a factor of 0.2 gives analog 20* and digital 80*. The factor is clamped
        // first, so the star heights are never negative.
        double HY = VSplitterFactor * HSum;
        AnalogGraphRow.Height = new GridLength(HY, GridUnitType.Star);
        DigitalGraphRow.Height = new GridLength(HSum - HY, GridUnitType.Star);
      } // if (AnalogGraphRow != null && DigitalGraphRow != null)
    } // private void RestoreVerticalFactor()

    /// <summary>
    /// Restore before change mode. ATTENTION: Must be called only if Columns are not null!
    /// Called from OnSetupVisibility.
    /// Sets column proportions by horizontal splitter factor
    /// </summary>
    private void RestoreHorizontalFactor()
    {
      double HSum = 100; // Limit to 100%+100%
      // For example, a factor of 0.15 gives controls 15* and graphs 85*.
      double HY = HSplitterFactor * HSum;
      ControlsColumn.Width = new GridLength(HY, GridUnitType.Star);
      GraphsColumn.Width = new GridLength(HSum - HY, GridUnitType.Star);
    } // private void RestoreHorizontalFactor()

    /// <summary>
    /// Stores the current star widths of both columns, truncated to int, under PGControlsColumnX
    /// and PGGraphsColumnX. Only their ratio is read back, so 15 and 85 restore the same 0.15 as
    /// 1500 and 8500. Nothing is written before both columns are known.
    /// </summary>
    public void SaveIni()
    {
      string HExt = Coordinator.UsedIniConfigName;
      IniConfigSource used_ini_file = ServiceLocator.Current.GetInstance<IniConfigSource>();
      IConfig HConfig = used_ini_file.Configs[HExt];
      if (HConfig == null)
      {
        used_ini_file.AddConfig(HExt);
        HConfig = used_ini_file.Configs[HExt];
      }
      if (HConfig != null)
      {
        if (ControlsColumn != null && GraphsColumn != null)
        {
          ControlsColumnX = (int) ControlsColumn.Width.Value;
          GraphsColumnX = (int) GraphsColumn.Width.Value;
          HConfig.Set("PGControlsColumnX", ControlsColumnX);
          HConfig.Set("PGGraphsColumnX", GraphsColumnX);
        }
      } // if (HConfig != null) 
    } // public void SaveIni()

    /// <summary>
    /// Creates MWD-specific grid visualizer. Physical image is given from view. Presenter - non-vis meet
    /// </summary>
    /// <param name="img"></param>
    /// <param name="wh"></param>
    private void CreateAnalogGraph(Image img, Size wh)
    {
      // Creates the presenter once. Later calls keep the existing presenter and its image source.
      if (AnalogGraphPresenter == null)
      {
        Matrix HMat = Helpers.GetElementDPI2PixMatrix(img);
        AnalogGraphPresenter = new SimpleGraphPresenter(GraphType.gtAnalog, HMat);
        AnalogGraphImageSource = AnalogGraphPresenter.ReSize(wh);
      }
    }

    private void CreateDigitalGraph(Image img, Size wh)
    {
      // Same single creation as CreateAnalogGraph, but for the digital graph type.
      if (DigitalGraphPresenter == null)
      {
        Matrix HMat = Helpers.GetElementDPI2PixMatrix(img);
        DigitalGraphPresenter = new SimpleGraphPresenter(GraphType.gtDigital, HMat);
        DigitalGraphImageSource = DigitalGraphPresenter.ReSize(wh);
      }
    }

    /// <summary>
    /// Runs doRenderGraph (maybe async) called on size change
    /// </summary>
    private void ForceRenderGraph()
    {
      // Sets every flag, so RenderGraphs redraws legends, grids and signals regardless of what
      // changed.
      PendingRenderingRequests = (RenderChangeType)(-1);
      RenderGraphs();
    } // public void ForceRenderGraph()

    /// <summary>
    /// Runs doRenderGraph (maybe async) according PendingRenderingRequests flags
    /// </summary>
    private void RequestRenderGraphs()
    {
      // Tries cursor placement first, which waits for a usable analog width, and then renders
      // whatever flags are pending.
      InitializeCursorPositions();
      RenderGraphs();
    } // private void RequestRenderGraphs()

    /// <summary>
    /// Lets the host retry rendering that an earlier call skipped, for example while this view was
    /// not the current zoom panel, because skipped requests keep their flags.
    /// </summary>
    public void CheckRenderGraphs()
    {
      if (PendingRenderingRequests != RenderChangeType.rctNone)
        RenderGraphs();
    }

    /// <summary>
    /// Real image rendering
    /// </summary>
    private void RenderGraphs()
    {
      if (PendingRenderingRequests == RenderChangeType.rctNone)
        return;
      // Only the coordinator's current zoom panel draws. Returning here leaves the flags set for a
      // later CheckRenderGraphs.
      if (!object.Equals(Coordinator.CurrentZoomPanel, this))
        return; // Inactive view - do not render
      // A graph is skipped when rendering is disabled, when it is not visible, or when its
      // presenter does not exist yet.
      bool HADis = AnalogDisableRendering || AnalogGraphVisible != Visibility.Visible || AnalogGraphPresenter == null;
      bool HDDis = DigitalDisableRendering || DigitalGraphVisible != Visibility.Visible ||
                   DigitalGraphPresenter == null;
      if (HADis && HDDis)
        return;
      // Recalculates the column count and visible range from the current analog size before any
      // flag is acted on.
      RecalculateAnalogSlots();
      bool HAH = (PendingRenderingRequests & RenderChangeType.rctAnalogHeight) != 0;
      bool HDH = (PendingRenderingRequests & RenderChangeType.rctDigitalHeight) != 0;
      bool HAW = (PendingRenderingRequests & RenderChangeType.rctAnalogWidth) != 0;
      bool HDW = (PendingRenderingRequests & RenderChangeType.rctDigitalWidth) != 0;
      bool HX = (PendingRenderingRequests & RenderChangeType.rctXRegion) != 0;
      bool HY = (PendingRenderingRequests & RenderChangeType.rctYRegion) != 0;
      bool HD = (PendingRenderingRequests & RenderChangeType.rctData) != 0;
      bool HYA = (PendingRenderingRequests & RenderChangeType.rctYShiftA) != 0;
      bool HYB = (PendingRenderingRequests & RenderChangeType.rctYShiftB) != 0;
      bool HYD = (PendingRenderingRequests & RenderChangeType.rctYShiftD) != 0;
      bool HAD = (PendingRenderingRequests & RenderChangeType.rctAnalogData) != 0;
      // Legends list sample numbers, so they are rebuilt when the width or the visible range
      // changes.
      if (HAW || HX)
      {
        if (!HADis)
          PrepareXALegend();
      }
      if (HDW || HX)
      {
        if (!HDDis)
          PrepareXDLegend();
      }
      #region Draw grid and signals
      if (!HADis) // Can render
      {
        if (HAH || HAW || HX || HY || HD || HYA || HYB || HAD)
        {
          // Reloads the pattern and buffer length only for data, range or width changes.
          if (HD || HX || HAW)
          {
            PrepareBuffers((int) AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth), false);
          }
          AnalogGraphPresenter.BeginDrawing();
          // The background colour shows whether the editor has focus.
          AnalogGraphPresenter.Clear(
            ImageEditorFocused  
              ? Constants.FocusedPGGraphBackground
              : Constants.GraphsBackground);
          DrawAnalogGridLines();
          if (TDataD != null) // null just in a case of some internal problem (by logic unreal)
          {
            RenderAnalogSignal();
          }

          AnalogGraphPresenter.EndDrawing();
        } // if (HAH || HAW || HX || HY || HD || HYA || HYB || HAD)
      } // if (!HADis)
      if (!HDDis) // Can render
      {
        if (HDH || HDW || HX || HD || HYD)
        {
          if (HDW || HD || HX)
          {
            // The digital redraw also reloads the pattern for data, range or width changes, so
            // when both graphs draw, the pattern is loaded twice in one call.
            PrepareBuffers((int) DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth), false);
          }
          DigitalGraphPresenter.BeginDrawing();
          DigitalGraphPresenter.Clear(
            Constants.GraphsBackground);
          DrawDigitalGridLines();
          // Signals are drawn after the grid and highlight, so they paint over them.
          RenderDigitalSignal();
          DigitalGraphPresenter.EndDrawing();
        }
      } // if (!HDDis)
      #endregion
      // Flags are cleared only after drawing, so any early return above keeps them pending.
      PendingRenderingRequests = RenderChangeType.rctNone;
      // A mode left pending is applied only after a completed draw, and then cleared.
      if (PendingDeviceMode != DeviceModeType.dmtNone)
      {
        CurrentDeviceMode = DeviceModeType.dmtNone;
        OnSetupVisibility(PendingDeviceMode);
        PendingDeviceMode = DeviceModeType.dmtNone;
      }
    }

    private void RecalculatePositions()
    {
      // Clamps XBegin, XEnd and BufferPosition to the buffer and to each other. It then grows or
      // shrinks the window toward HorizontalDelta columns and refreshes the scroll values.
      if (HorizontalDelta <= 0)
        return; // No data

      //limit values
      if (XEnd >= BufferLength - 1)
        XEnd = BufferLength - 1;
      if (XEnd < 0)
        XEnd = 0;
      if (XBegin >= BufferLength - 1)
        XBegin = BufferLength - 1;
      if (XBegin < 0)
        XBegin = 0;
      if (XBegin > XEnd)
        XBegin = XEnd;
      if (BufferPosition > XEnd)
        BufferPosition = XEnd;
      if (BufferPosition < XBegin)
        BufferPosition = XBegin;
      int HVisLen = XEnd - XBegin + 1;
      if (HVisLen < HorizontalDelta)
      {
        // When the whole buffer is already shown, there is nothing to grow into.
        if (XBegin <= 0 && XEnd >= BufferLength - 1)
          return; //Can not do anything - all samples already fit to screen
        //Try to enlarge the view window to maximum, then calc new range
        int HDelta = HorizontalDelta - HVisLen;
        // Grows the end first and then moves the begin back for the rest. With 100 samples, 26
        // columns and window 0..0, the end becomes 25. The length is then taken as 25 - 0 = 25, so
        // the begin moves back by 1 and is clamped to 0, giving 0..25.
        int HNewBegin = XBegin;
        int HNewEnd = XEnd;
        HNewEnd += HDelta;
        if (HNewEnd >= BufferLength)
          HNewEnd = BufferLength - 1;
        HVisLen = HNewEnd - HNewBegin;
        if (HVisLen < HorizontalDelta)
        {
          HDelta = HorizontalDelta - HVisLen;
          HNewBegin -= HDelta;
          if (HNewBegin < 0)
            HNewBegin = 0;
        }
        XBegin = HNewBegin;
        XEnd = HNewEnd;
      } //if (HVisLen < HorizontalDelta)
      else if (HVisLen > HorizontalDelta)
      {
        //Too big range, begin to turn back and recalc
        int HDelta = HVisLen - HorizontalDelta;
        // Shrinks from the left. With 0..29 shown, 26 columns and position 2, XBegin becomes 4,
        // and MovePosition(0) finds position 2 left of it and re-pages the window to 0..25.
        XBegin += HDelta;
        MovePosition(0); // The procedure limits and recalcs x begin and end
      } // if else 
      // Scroll values are refreshed for the final window in every path that reaches here.
      OnXRangeChanged(); // Here z and dlgzoom are recalculated too
    } // private void RecalculatePositions()

    /// <summary>
    /// Recalculates zoom and position related parameters
    /// </summary>
    private void RecalculateAnalogSlots()
    {
      AnalogGridSlotWidth = AnalogGraphSize.Width / (5);
      AnalogGridSlotHeight = AnalogGraphSize.Height;
      EditGridHorizontalStep = HorizontalStep;
      // HorizontalDelta is the truncated number of 30-pixel columns; for example, 800 / 30 gives
      // 26. A changed count resizes the scroll range before the range is re-clamped.
      var ADelta = AnalogGraphSize.Width/EditGridHorizontalStep;
      int HO = HorizontalDelta;
      HorizontalDelta = (int) ADelta;
      if (HorizontalDelta != HO)
        OnHorizontalDeltaChanged();
      // Analog channel uses same logic - data shown = data rendered 
      RecalculatePositions();
    } // private void RecalculateAnalogSlots()

    private void RecalculateDigitalSlots()
    {
      DigitalGridSlotWidth = DigitalGraphSize.Width/(5);
      // With a known row height, the row count is the rounded height ratio; for example, 400 / 25
      // gives 16. Otherwise 16 rows are assumed and the row height is taken from the analog
      // height.
      if (DigitalGridSlotHeight > 0)
      {
        DigitalGridVerticalSlots = (int) Math.Round(
          DigitalGraphSize.Height/DigitalGridSlotHeight, 0);
      }
      else
      {
        DigitalGridVerticalSlots = 16;
        DigitalGridSlotHeight = AnalogGraphSize.Height/(DigitalGridVerticalSlots);
      }
    } // private void RecalculateDigitalSlots()

  #pragma warning restore 1591

  #region Rendering
    /// <summary>
    /// Draws analog grid lines, cells and borders. Analog grid is more fine because it is large
    /// </summary>
    private void DrawAnalogGridLines()
    {
      // Recalculated here as well, so the step and range used for drawing match the current size.
      RecalculateAnalogSlots(); // Recalc slots
      int DestInd = 0;
      int HXUsed;
      bool HDraw = true;
      // Width and height are read from the presenter in pixels, not taken from the stored WPF
      // size.
      int HHeight = (int) AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
      int HWidth = (int) AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
      AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
        Constants.GridLinesColor);
      int idx = 1;
      // Draws a dotted vertical line at each multiple of the column step below the image width;
      // for 800 pixels, that is at 30, 60, ..., 780.
      while (HDraw)
      {
        int CurrBufferPos = BufferPosition - XBegin;
        HDraw = false;
        HXUsed = EditGridHorizontalStep*idx;
        // With focus, the column of the highlighted sample, at index BufferPosition - XBegin, is
        // filled from its left to its right grid line over the full height before its line is
        // drawn.
        if (ImageEditorFocused && (CurrBufferPos == idx - 1))
        {
          AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
            Constants.FocusedPGGraphCell);
          var HX = HXUsed - EditGridHorizontalStep;
          var HY = DestInd;
          var HW = HHeight - 1 - DestInd - DestInd;
          AnalogGraphPresenter.FillPolygon(new int[10]
          {
            HX, HY,
            HXUsed, HY,
            HXUsed, HY + HW,
            HX, HY + HW,
            HX, HY
          });
          AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
            Constants.GridLinesColor);
        }
        if (HXUsed < HWidth)
        {
          DrawGridLine(AnalogGraphPresenter, HXUsed, HHeight - 1, true, 0);
          HDraw = true;
        }
        idx++;
      } // while (HDraw) 
      if (DestInd > 0)
      {
        AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
          Constants.GridBorderPGColor);
        for (int j = 0; j < DestInd; j++)
        {
          AnalogGraphPresenter.DrawVerticalLine(j, 0, HHeight - 1);
          AnalogGraphPresenter.DrawVerticalLine(HWidth - 1 - j, 0, HHeight - 1);
          AnalogGraphPresenter.DrawHorizontalLine(0, HWidth - 1, j);
          AnalogGraphPresenter.DrawHorizontalLine(0, HWidth - 1, HHeight - 1 - j);
        }
      } // if (DestInd > 0)
    } // private void DrawAnalogGridLines()

    /// <summary>
    /// Draws single line (start drawing operation outside)
    /// </summary>
    /// <param name="grp"></param>
    /// <param name="ix"></param>
    /// <param name="iy"></param>
    /// <param name="vertical"></param>
    /// <param name="brd"></param>
    private void DrawGridLine(IGraphDrawing grp,
      Int32 ix,
      Int32 iy,
      Boolean vertical,
      Int32 brd)
    {
      // Walks the line in steps of full plus empty dots. Each run of full dots becomes a point
      // when it is one pixel long and a short line otherwise, and the last run is cut at the end
      // coordinate. With the current constants, iy 10 gives points at 0, 4 and 8.
      if (vertical)
      {
        for (Int32 i = 0; i <= iy; i += AnalogGridEmptyDots + AnalogGridFullDots)
        {
          Int32 j = i + AnalogGridFullDots - 1;
          if (j > iy)
            j = iy;
          if (j == i)
          {
            grp.DrawPoint(ix, i);
          }
          else
          {
            grp.DrawVerticalLine(ix, i, j);
          }
        }
      }
      else
      {
        for (Int32 i = 0; i <= ix; i += AnalogGridEmptyDots + AnalogGridFullDots)
        {
          Int32 j = i + AnalogGridFullDots - 1;
          if (j > ix)
            j = ix;
          if (j == i)
          {
            grp.DrawPoint(i, iy);
          }
          else
          {
            grp.DrawHorizontalLine(i, j, iy);
          }
        }
      }
    } // private void DrawGridLine(...)

    /// <summary>
    /// Draws digital grid lines, cells and borders. Digital grid is more coarse - each channel needs place and we need to see data
    /// </summary>
    private void DrawDigitalGridLines()
    {
      // a is horizontal, b is vertical position
      RecalculateDigitalSlots(); // Recalc slots
      int a, b;
      bool HDraw = true;
      int HHeight = (int) DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
      int HWidth = (int) DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
      // Images smaller than 2 by 2 pixels are left untouched.
      if (HHeight >= 2 && HWidth >= 2)
      {
        // Draw cell responding focused tag
        int i;
        int DestInd;
        int j;
        int HGrSlotH;
        int HGrSlotW;
        int y1;
        int yT;
        if (ImageEditorFocused)
        {
          DestInd = 0;
          HGrSlotH = (int) DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
          HGrSlotW = (int) DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
          var DtLeft = XEnd + 1 - XBegin;
          bool HHighlight = true;
          // Highlighting needs a non-empty buffer, more than 4 pixels of width, a non-empty window
          // and a channel list.
          if (BufferLength <= 0)
            HHighlight = false;
          if (HGrSlotW <= 4 || DtLeft <= 0)
            HHighlight = false;
          if (UsedDigitalChannelsList == null)
            HHighlight = false;
          #region If Signal editor requests focused cell highlighting
          if (HHighlight)
          {
            DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
              Constants.FocusedPGGraphBackground);
            // Walks the visible rows from top to bottom until it finds the row of the edited PG
            // pin, runs past the image, or reaches the end of the list. With a row height of 25,
            // the third row spans y 50 to 75.
            while (true)
            {
              y1 = (int) Math.Round(DigitalGridSlotHeight*DestInd, 0);
              if (y1 < HGrSlotH)
              {
                yT = (int) Math.Round(DigitalGridSlotHeight*(DestInd + 1), 0);
                DigitalChannelViewModel UsedDParams = UsedDigitalChannelsList.GetVisibleActiveDigitalChannelViewModel(DestInd);
                if (UsedDParams == null)
                  break;
                if (UsedDParams.IsPG &&
                    UsedDParams.PinID == BufferChannel)
                {
                  DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
                    Constants.FocusedPGGraphBackground);
                  DigitalGraphPresenter.FillPolygon(new int[10]
                    {
                      0, yT, HWidth - 1, yT, HWidth - 1,
                      y1, 0, y1, 0, yT
                    });
                  DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
                    Constants.FocusedPGGraphCell);
                  // The highlighted cell starts BufferPosition - XBegin columns from the left, is
                  // 30 pixels wide, and spans this row's height.
                  i = (BufferPosition - XBegin); // Relative buffer position
                  a = i*EditGridHorizontalStep;
                  var X = a + EditGridHorizontalStep;
                  DigitalGraphPresenter.FillPolygon(new int[10]
                    {
                      a, yT, X, yT, X,
                      y1, a, y1, a, yT
                    }
                    );
                  DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
                    Constants.GridLinesColor);
                  // Only one row can match, so the scan stops here.
                  break;
                }
                else
                  DestInd++;
              } // if (y1 < HGrSlotH)
              else
                break;
            } // while (true)
          } // if (HHighlight)
          #endregion          
        } // if (ImageEditorFocused)
        DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
          Constants.GridLinesColor);
        int HYUsed = 1;
        // Dotted horizontal lines sit at each row boundary below the image height.
        while (HDraw)
        {
          HDraw = false;
          a = (int) Math.Round(DigitalGridSlotWidth*(HYUsed), 0);
          b = (int) Math.Round(DigitalGridSlotHeight*(HYUsed), 0);
          if (b < HHeight)
          {
            DrawGridLine(DigitalGraphPresenter, HWidth - 1, b, false, 0);
            HDraw = true;
          }
          HYUsed++;
        } // while (HDraw)
        DestInd = 0;
        HDraw = true;
        DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
          Constants.GridLinesColor);
        int idx = 1;
        // Dotted vertical lines sit at each column step, as on the analog image.
        while (HDraw)
        {
          HDraw = false;
          a = EditGridHorizontalStep*idx;
          if (a < HWidth)
          {
            DrawGridLine(DigitalGraphPresenter, a, HHeight - 1, true, DestInd);
            HDraw = true;
          }
          idx++;
        } // while (HDraw) 
        if (DestInd > 0)
        {
          DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
            Constants.GridBorderPGColor);
          for (j = 0; j < DestInd; j++)
          {
            DigitalGraphPresenter.DrawVerticalLine(j, 0, HHeight - 1);
            DigitalGraphPresenter.DrawVerticalLine(HWidth - 1 - j, 0, HHeight - 1);
            DigitalGraphPresenter.DrawHorizontalLine(0, HWidth - 1, j);
            DigitalGraphPresenter.DrawHorizontalLine(0, HWidth - 1, HHeight - 1 - j);
          }
        }
      } // if (HHeight >= 2 && HWidth >= 2)
    } // private void DrawDigitalGridLines()

    /// <summary>
    /// Draws the edited channel as a single enlarged signal on the analog graph
    /// </summary>
    private void RenderAnalogSignal()
    {
      int HHeight = (int) AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
      // Levels use the middle half of the image. With height 200, a quarter is 50, so a set bit
      // draws at y 50 and a cleared bit at y 150.
      int HCapt = HHeight/4;
      int AHWave;
      int AHWaveY1 = 0;
      int AHWaveY2;

      int HWidth = (int) AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
      int AVisStep = XEnd + 1 - XBegin;
      if (BufferLength <= 0)
        return;
      if (HWidth <= 4 || AVisStep <= 0)
        return;
      if (UsedDigitalChannelsList == null)
        return;
      AHWave = HHeight - 3*HCapt;
      AHWaveY2 = HHeight - HCapt;
      // Draws only the edited channel, looked up by pin, in its own brush colour. A missing or
      // non-PG channel leaves only the grid.
      DigitalChannelViewModel UsedDParams = UsedDigitalChannelsList.GetDigitalChannelViewModel(BufferChannel);
      if (UsedDParams == null)
        return;
      if (UsedDParams.IsPG)
      {
        AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
          UsedDParams.DigitalChannelBrush.Color);
        int HSigBits = 1 << UsedDParams.PinID;
        int HX0 = 0;
        int HY0 = AHWaveY2;
        int HYTrg = 0;
        int idx = 0;
        // Sample i covers x from 30 * (i - 1) to 30 * i. The loop ends after the visible samples
        // or once a segment reaches the image width, and it needs TDataD to hold index XEnd.
        for (int i = 1; (idx < HWidth) && (i <= AVisStep); i++)
        {
          idx = EditGridHorizontalStep*i;
          HY0 = ((TDataD[XBegin + i - 1] & HSigBits) == 0) ? AHWaveY2 : AHWave;
          // The first sample only sets the starting level, so no edge is drawn at x 0. Later level
          // changes draw a full-height edge at the segment start.
          if (HX0 == 0)
            AHWaveY1 = HY0;
          if (AHWaveY1 != HY0)
            AnalogGraphPresenter.DrawVerticalLine(HX0, AHWaveY2, AHWave);
          AHWaveY1 = HY0;
          // Each sample draws a horizontal segment at its level, and HX0 then moves to the segment
          // end for the next edge.
          AnalogGraphPresenter.DrawHorizontalLine(HX0, idx, AHWaveY1);
          HYTrg = HX0 = idx;
        } // for (int i = 1;  (idx < WIDTH) && (i <= AVisStep); i++) 
      } // if (UsedDParams.IsPG = true)
    }

    private void RenderDigitalSignal()
    {
      int HGrSlotH = (int) DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);

      int HWidth = (int) DigitalGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);
      int AVisStep = XEnd + 1 - XBegin;
      if (BufferLength <= 0)
        return;
      if (HWidth <= 4 || AVisStep <= 0)
        return;
      if (UsedDigitalChannelsList == null)
        return;
      // Each visible row holds one channel. Non-PG rows are skipped but still take their place, so
      // the rows stay aligned with the channel list.
      int AYInd = 0;
      while (true)
      {
        // The signal is inset by 4 pixels within its row. With a row height of 25, row 1 draws
        // high at y 29 and low at y 46.
        int DV1 = (int) Math.Round(DigitalGridSlotHeight*AYInd, 0) + DigitalChannelSignalPad;
        // Stops at the first row that starts beyond the image, or when no visible channel is left.
        if (DV1 >= HGrSlotH)
          break; // Channels out of visibility
        int DV2 = (int) Math.Round(DigitalGridSlotHeight*(AYInd + 1), 0) - DigitalChannelSignalPad;
        DigitalChannelViewModel UsedDParams = UsedDigitalChannelsList.GetVisibleActiveDigitalChannelViewModel(AYInd);
        if (UsedDParams == null)
          break;
        if (UsedDParams.IsPG)
        {
          DigitalGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor,
            UsedDParams.DigitalChannelBrush.Color);
          int HSigBits = 1 << UsedDParams.PinID;
          int HX0 = 0;
          int HY0 = DV2;
          int HYTrg = 0;
          int idx = 0;
          for (int i = 1; (idx < HWidth) && (i <= AVisStep); i++)
          {
            idx = EditGridHorizontalStep*i;
            HY0 = ((TDataD[XBegin + i - 1] & HSigBits) == 0) ? DV2 : DV1;
            // Same edge logic as the analog signal, drawn within this row's band.
            if (HX0 == 0)
              HYTrg = HY0;
            if (HYTrg != HY0)
              DigitalGraphPresenter.DrawVerticalLine(HX0, DV2, DV1);
            HYTrg = HY0;
            DigitalGraphPresenter.DrawHorizontalLine(HX0, idx, HYTrg);
            HY0 = HX0 = idx;
          } // for (int i = 1;  (idx < WIDTH) && (i <= AVisStep); i++) 
        } // if (UsedDParams.IsPG = true)
        AYInd++;
      }
    } // private void RenderDigitalSignal()
  #pragma warning disable 1591

  #endregion
  #region Legend drawing

    /// <summary>
    /// Rebuilds the sample-number legend from scratch: one centred, 30-pixel-wide TextBlock per
    /// visible sample, showing its absolute buffer index and placed at its column offset. The
    /// legend height is first filled from the container when it is still zero.
    /// </summary>
    private void PrepareXALegend()
    {
      if (XAnalogLegendHeight == 0)
        RecalcContainers();
      XAnalogLegendCanvas.Children.Clear();
      XAnalogLegendCanvas.Height = XAnalogLegendHeight;
      XAnalogLegendCanvas.Width = AnalogGraphSize.Width;
      double HTxtWRel = EditGridHorizontalStep;
      for (int i = XBegin; i <= XEnd; i++)
      {
        TextBlock HTB = new TextBlock();
        HTB.Height = XAnalogLegendHeight;
        HTB.Width = HTxtWRel;
        HTB.Foreground = Brushes.Black;
        HTB.Text = i.ToString();
        HTB.TextAlignment = TextAlignment.Center;
        HTB.VerticalAlignment = VerticalAlignment.Top;
        XAnalogLegendCanvas.Children.Add(HTB);
        Canvas.SetLeft(HTB, (i - XBegin) * EditGridHorizontalStep);
        Canvas.SetTop(HTB, 0);
      } // for (i = XBegin; i <= XEnd; i++)
    }

    /// <summary>
    /// Same legend as PrepareXALegend, sized to the digital graph width and its own legend height.
    /// </summary>
    private void PrepareXDLegend()
    {
      if (XDigitalLegendHeight == 0)
        RecalcContainers();
      XDigitalLegendCanvas.Children.Clear();
      XDigitalLegendCanvas.Height = XDigitalLegendHeight;
      XDigitalLegendCanvas.Width = DigitalGraphSize.Width;
      double HTxtWRel = EditGridHorizontalStep;
      for (int i = XBegin; i <= XEnd; i++)
      {
        TextBlock HTB = new TextBlock();
        HTB.Height = XDigitalLegendHeight;
        HTB.Width = HTxtWRel;
        HTB.Foreground = Brushes.Black;
        HTB.Text = i.ToString();
        HTB.TextAlignment = TextAlignment.Center;
        HTB.VerticalAlignment = VerticalAlignment.Top;
        XDigitalLegendCanvas.Children.Add(HTB);
        Canvas.SetLeft(HTB, (i - XBegin) * EditGridHorizontalStep);
        Canvas.SetTop(HTB, 0);
      } // for (i = XBegin; i <= XEnd; i++)
    }

  #endregion Legend drawing
    /// <summary>
    /// Reads, if need, bitmap representation of data to Int32-based arrays
    /// </summary>
    private void PrepareBuffers(int iwidth, bool force)
    {
      if (Coordinator.HardwareOptions != null)
      {
        // On the first load, the window and highlight start at sample 0.
        if (TDataD == null)
        {
          XBegin = 0; // Buffer state variables
          XEnd = 0;
          BufferPosition = 0;
        } // if (TDataD == null)
        // The buffer length is the PGSequenceLength option capped at the pattern array length, and
        // a capped value is written back to the option. For example, 5000 with a 4096-entry array
        // gives 4096.
        int HBufferLen = BufferLength;
        int HMax = Coordinator.HardwareOptions.IntOption("PGSequenceLength");
        int HNewLength = HMax;
        TDataD = (int[])Coordinator.HardwareOptions.GetOption("PGPattern");
        if (HNewLength > TDataD.Length)
          HNewLength = TDataD.Length;
        BufferLength = HNewLength;
        if (HNewLength != HMax)
          Coordinator.HardwareOptions.SetOption("PGSequenceLength", BufferLength);
        // A new length resizes the scrollbar, and a non-empty buffer re-clamps the visible window.
        if (HBufferLen != BufferLength)
          OnHorizontalDeltaChanged();
        if (BufferLength > 0)
          RecalculatePositions();
        CalculatePositionTxt();
        PGChannelsCount = UsedDigitalChannelsList.PGChannelsCount;
        if (PGChannelsCount > 0)
        {
          // PG channels occupy the top PGChannelsCount bits out of MaxChannels; with 16 channels
          // and 8 PG ones, the mask is 0xFF00. Bits outside the mask are cleared in every sample
          // within the length, and entries past the length are zeroed.
          int HCE = UsedDigitalChannelsList.MaxChannels - PGChannelsCount;
          int HMask = ((1 << PGChannelsCount) - 1) << HCE;
          // A C# int shift uses only the low five bits of its count, so 1 << 32 is 1 and the
          // formula would give 0. All 32 channels therefore use -1, which has every bit set.
          if (PGChannelsCount == 32)
            HMask = -1;
          for (int i = 0; i < TDataD.Length; i++)
          {
            if (i < BufferLength) // Must be cleared
            {
              TDataD[i] &= HMask;
            } // if (i < BufferLength)
            else
            {
              TDataD[i] = 0;
            }
          } // for (i = 0; i < TDataD.Length; i++)        
        } // if (PGChannelsCount > 0)
      } // if (Coordinator.HardwareOptions != null)
    }

  #region IViewOptions implementation
    /// <summary>
    /// Returns if this graph can make zooms   
    /// </summary>
    /// <returns></returns>
    public override bool ZoomAreaChecked()
    {
      // Zooming is not offered by this view: this method and CanZoom return false for any input.
      return false;
    } // public override bool ZoomAreaChecked()

    public override bool CanZoom(ZoomType zt)
    {
      return false;
    } // public override bool CanZoom(ZoomType zt)

    /// <summary>
    /// index to real position
    /// </summary>
    private void JumpToXBeginVal()
    {
      // Converts the scroll value to a first sample and shifts both ends by the difference,
      // keeping the window width. With 10..35 shown and value 20500, the delta is 10 and the
      // window becomes 20..45 before clamping and a full redraw.
      int HXPosDelt = XBeginVal/(ScrollBarResolution) - XBegin;
      XBegin += HXPosDelt;
      XEnd += HXPosDelt;
      RecalculatePositions();
      ForceRenderGraph();
    } // private void JumpToXBeginVal()

    /// <summary>
    /// Just sets cursor initial positions
    /// </summary>
    /// <param name="ct"></param>
    /// <param name="rpos">Relative visualization position</param>
    private void InitCursorSamplesPosition(CursorType ct, double rpos, double w)
    {
    } // private void InitCursorSamplesPosition(CursorType ct, double rpos, double w)

    /// <summary>
    /// Calculates cursor samples, sends messages to measure object, sets image cursor positions
    /// </summary>
    /// <param name="ct"></param>
    /// <param name="rpos"></param>
    /// <param name="w"></param>
    private void SetCursorSamplesPosition(CursorType ct, double rpos, double w)
    {
    } // private void SetCursorSamplesPosition(CursorType ct, double rpos, double w)

  #endregion IViewOptions implementation
  #region Interface implementation
    /// <summary>
    /// Main event routing procedure
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <param name="up"></param>
    public void MouseButton(Object sender, MouseButtonEventArgs e, Boolean up)
    {
      #region Not editors
      Image HImage = sender as Image;
      if (HImage != null)
      {
        if (up)
        {
          // Images are told apart by comparing their Source with the bound ImageSources, and only
          // button release acts.
          if (HImage.Source == DigitalGraphImageSource)
          {
            Point HPos = e.GetPosition(HImage);
            int HX = (int) HPos.X;
            // The column is x / 30 and the row is y over the row height. For example, x 95 is
            // column 3, so with XBegin 40 the highlight moves to sample 43. A PG row also becomes
            // the edited channel.
            int HD = HX/EditGridHorizontalStep;
            int HCY = (int) (HPos.Y/DigitalGridSlotHeight);
            DigitalChannelViewModel UsedDParams = UsedDigitalChannelsList.GetVisibleActiveDigitalChannelViewModel(HCY);
            if (UsedDParams != null && UsedDParams.IsPG)
            {
              BufferChannel = UsedDParams.PinID;
            }
            BufferPosition = XBegin + HD;
            ForceRenderGraph();
          } // if (HImage.Source == DigitalGraphImageSource)
          if (HImage.Source == AnalogGraphImageSource)
          {
            Point HPos = e.GetPosition(HImage);
            int HX = (int) HPos.X;
            // The analog image shows only the edited channel, so a click there moves the highlight
            // only.
            int HD = HX/EditGridHorizontalStep;
            BufferPosition = XBegin + HD;
            ForceRenderGraph();
          } // if (HImage.Source == AnalogGraphImageSource)
        } // if (up)?
      } // if (HImage != null)
      #endregion
    }

    /// <summary>
    /// Mouse wheel is not used by the editor
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public void MouseWheel(Object sender, MouseWheelEventArgs e)
    {
    }

    /// <summary>
    /// Event router and events conductor
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <param name="mmt"></param>
    public void MouseMovement(Object sender,
      MouseEventArgs e,
      MouseMoveType mmt)
    {
      Image HImage = sender as Image;
      if (HImage != null)
      {
        // Shows, moves or hides a vertical hairline at the same x on both graphs. Here x is
        // measured against the analog container; for the other image, it is measured against the
        // digital container.
        if (HImage.Source == AnalogGraphImageSource) // Show white lines if analog graph is visible
        {
          Point HPos = e.GetPosition(AnalogGraphContener);
          switch (mmt)
          {
            case MouseMoveType.Enter:
              ALineCursorX.Y1 = 0;
              // The lines span each container's current height, so they cover the whole graph
              // after resizes.
              ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
              ALineCursorX.X1 = ALineCursorX.X2 = HPos.X;
              DLineCursorX.Y1 = 0;
              DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
              DLineCursorX.X1 = DLineCursorX.X2 = HPos.X;
              ALineCursorX.Visibility = Visibility.Visible;
              DLineCursorX.Visibility = Visibility.Visible;
              break;

            case MouseMoveType.Leave:
              ALineCursorX.Visibility = Visibility.Hidden;
              DLineCursorX.Visibility = Visibility.Hidden;
              break;

            case MouseMoveType.Move:
              ALineCursorX.Y1 = 0;
              ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
              ALineCursorX.X1 = ALineCursorX.X2 = HPos.X;
              DLineCursorX.Y1 = 0;
              DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
              DLineCursorX.X1 = DLineCursorX.X2 = HPos.X;
              break;

            default:
              break;
          } // switch (mmt)          
        } // if (HImage.Source == AnalogGraphImageSource)
        else // Analog not visible - use digital. Or message to editor 
        {
          Point HPos = e.GetPosition(DigitalGraphContener);
          switch (mmt)
          {
            case MouseMoveType.Enter:
              ALineCursorX.Y1 = 0;
              ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
              ALineCursorX.X1 = ALineCursorX.X2 = HPos.X;
              DLineCursorX.Y1 = 0;
              DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
              DLineCursorX.X1 = DLineCursorX.X2 = HPos.X;
              ALineCursorX.Visibility = Visibility.Visible;
              DLineCursorX.Visibility = Visibility.Visible;
              break;

            case MouseMoveType.Leave:
              ALineCursorX.Visibility = Visibility.Hidden;
              DLineCursorX.Visibility = Visibility.Hidden;
              break;

            case MouseMoveType.Move:
              ALineCursorX.Y1 = 0;
              ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
              ALineCursorX.X1 = ALineCursorX.X2 = HPos.X;
              DLineCursorX.Y1 = 0;
              DLineCursorX.Y2 = DigitalGraphContener.ActualHeight;
              DLineCursorX.X1 = DLineCursorX.X2 = HPos.X;
              break;

            default:
              break;
          } // switch (mmt)
        } // else if (HImage.Source == AnalogGraphImageSource)
      } // if (HImage != null)
    }

  #endregion Interface implementation
  #region ISerializable implementation
    /// <summary>
    /// Sets defaults for default settigns ('File-New-X-Default' menu item selected)
    /// </summary>
    /// <param name="bag"></param>
    public override void SetDefaults(OptionBag bag)
    {
      // The factors are first reset to 0.2 and 0.15. Then the columns come from the ini section
      // and the rows from the fixed constructor values, so 2000 / (2000 + 8000) gives 0.2 again.
      VSplitterFactor = 0.2;
      HSplitterFactor = 0.15;
      string HExt = Coordinator.UsedIniConfigName;
      IniConfigSource used_ini_file = ServiceLocator.Current.GetInstance<IniConfigSource>();
      IConfig HConfig = used_ini_file.Configs[HExt];
      if (HConfig == null)
      {
        used_ini_file.AddConfig(HExt);
        HConfig = used_ini_file.Configs[HExt];
      }
      if (HConfig != null)
      {
        ControlsColumnX = HConfig.GetInt("PGControlsColumnX", 1500);
        GraphsColumnX = HConfig.GetInt("PGGraphsColumnX", 8500);
        VSplitterFactor = (double) AnalogGraphRowY/((double) AnalogGraphRowY + (double) DigitalGraphRowY);
        // Splitters
        HSplitterFactor = (double) ControlsColumnX/((double) ControlsColumnX + (double) GraphsColumnX);
      }
      base.SetDefaults(bag);
    }

    /// <summary>
    /// Restores or initiates bag parameters from stream. Bag can be initiated here, if not so
    /// </summary>
    /// <param name="bag">Serializable ItemOptions subsetas OptionBag. Initiated in DataModelGraphView constructor</param>
    public override void ReadOptions(OptionBag bag)
    {
      base.ReadOptions(bag);
    }

    /// <summary>
    /// Saves or retrieves bag parameters to a stream
    /// </summary>
    /// <param name="bag">OptionBag descendant</param>
    public override void WriteOptions(OptionBag bag)
    {
      base.WriteOptions(bag);
    }
  #endregion ISerializable implementation
    /// <summary>
    /// Bit flags for PendingRenderingRequests. Height and width flags come from size changes and
    /// rctYShiftD from channel-list events, and a cast of -1 sets every bit for a full redraw.
    /// </summary>
    private enum RenderChangeType : int
    {
      rctNone = 0x00,
      rctAnalogHeight = 0x01,
      rctDigitalHeight = 0x02,
      rctAnalogWidth = 0x04,
      rctXRegion = 0x08,
      rctYRegion = 0x10,
      rctData = 0x20,
      rctYShiftA = 0x40,
      rctYShiftB = 0x80,
      rctYShiftD = 0x100,
      rctAnalogData = 0x200,
      rctDigitalWidth = 0x400,
    }
  }
} // namespace ComponentsWPF.Device.ViewModels
