/*
 * Drives an FFT spectrum panel in WPF: it takes a Measure, runs its FFT, and draws the channel A
 * and B spectra, a dotted grid, frequency and value legends and three sample cursors into an image
 * supplied by an IGraphDrawing presenter. InitViewInterface must run first to hand over the visual
 * elements and create the presenter; InitFromMeasure then loads data and sets the visible bin
 * window XBegin..XEnd. Changes that affect the image OR RenderChangeType bits into
 * PendingRenderingRequests and call RequestRenderGraphs, which draws at once without a measure and
 * otherwise sets the coordinator timer. RenderGraphs then rebuilds only what the bits name and
 * clears them. Zoom, scrollbars, mouse clicks and Ctrl+wheel rewrite the window and Y ranges,
 * cursor moves arrive and leave as event-aggregator tuples, and splitter widths are read from and
 * written to an INI section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ComponentsWPF.Controls;
using CommonServiceLocator;
using Nini.Config;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Calculations;
using Infrastructure.Events;
using Infrastructure.Interfaces;
using CursorType = Infrastructure.CursorType;

namespace ComponentsWPF.Device.ViewModels
{
    /// <summary>
    /// Keeps the whole panel state in fields: the bin window, the per-channel value ranges, the
    /// cached pixel buffers and the WPF element references are all read by RenderGraphs. Any method
    /// that changes one of them must also set the matching RenderChangeType bit, or the image stays
    /// stale until something else forces a redraw.
    /// </summary>
    public class FftViewModel : ViewModelBase
    {
        /// <summary>
        /// Y legend labels are placed YLegendVShift pixels above their grid line. ShiftYALegend and
        /// ShiftYBLegend treat each label as taking 2 * |YLegendVShift| + 2 * YLegendVMargin = 22
        /// pixels when deciding whether it fits inside the graph.
        /// </summary>
        private const int YLegendVMargin = 5;
        private const int YLegendVShift = -6;
        /// <summary>
        /// Width of each frequency label box; PrepareXALegend subtracts half of it so the text
        /// centres on its grid line.
        /// </summary>
        private const int XLegendBoxWidth = 40;
        /// <summary>
        /// Width of a cursor letter box in the cursor legend; CursorLegend uses half of it (5) as
        /// the centring offset.
        /// </summary>
        private const int XCursorLegendBox = 10;
        private const int TriggerLineSegLen = 4;
        private const int TriggerLineGapLen = 2;
        /// <summary>
        /// Pixel inset from the left and right edges used for the first placement of cursors X and
        /// Y when the graph is wider than 30 pixels.
        /// </summary>
        private const int InitialCursorMargin = 5;
        /// <summary>
        /// Minimum image width: PrepareBuffers and RenderAnalogSignal do nothing when the width is
        /// 4 pixels or less.
        /// </summary>
        private const int DigitalChannelSignalPad = 4;
        /// <summary>
        /// Dotted grid pattern: each step of AnalogGridFullDots + AnalogGridEmptyDots = 4 pixels
        /// lights 1 pixel, so a line ending at pixel 9 lights 0, 4 and 8.
        /// </summary>
        private const int AnalogGridFullDots = 1;
        private const int AnalogGridEmptyDots = 3;
        /// <summary>
        /// Interval handed to Coordinator.SetTimerIntervall when a render is requested while a
        /// measure is loaded.
        /// </summary>
        private const int RenderingDelay = 10;

        /// <summary>
        /// Upper bound for the pixel-column helper buffers, which the constructor allocates once
        /// with this many entries plus one.
        /// </summary>
        private static readonly double MaxScreenWidth = SystemParameters.VirtualScreenWidth;
        private static readonly double MaxScreenHeight = SystemParameters.VirtualScreenWidth;

        /// <summary>
        /// Bits describing what changed since the last render. They are ORed together in
        /// PendingRenderingRequests, and casting -1 sets every bit to force a full redraw.
        /// </summary>
        private enum RenderChangeType
        {
            rctNone = 0x000,
            rctAnalogHeight = 0x001,
            rctDigitalHeight = 0x002,
            rctAnalogWidth = 0x004,
            rctXRegion = 0x008,
            rctYRegion = 0x010,
            rctData = 0x20,
            rctYShiftA = 0x40,
            rctYShiftB = 0x80,
            rctYShiftD = 0x100,
            rctAnalogData = 0x200,
            rctDigitalWidth = 0x400
        }

        /// <summary>
        /// Accumulated change bits. RenderGraphs reads them to choose which legends and buffers to
        /// rebuild, and resets them to rctNone only after a pass that got past its early-return
        /// checks.
        /// </summary>
        private RenderChangeType PendingRenderingRequests;

        /// <summary>
        /// Becomes true once OnSetupVisibility runs with ControlsColumn attached. After that,
        /// OnSetupVisibility takes the splitter factor from the live columns instead of rereading
        /// the INI values.
        /// </summary>
        private bool SplittersReaded;

        /// <summary>
        /// Set after the first cursor placement on a graph wider than 30 pixels. Until then every
        /// RequestRenderGraphs retries InitializeCursorPositions.
        /// </summary>
        private bool CursorInitialized;
        /// <summary>
        /// False until the first non-null measure arrives. InitFromMeasure resets the view to the
        /// full buffer on that first measure, and later only when the FFT buffer size changes.
        /// </summary>
        private bool IsContinued;

        #region load viever state parameters

        /// <summary>
        /// One grid cell: a tenth of the graph height and a fifth of its width, recomputed by
        /// RecalculateAnalogSlots.
        /// </summary>
        private double AnalogGridSlotHeight;
        private double AnalogGridSlotWidth;

        /// <summary>
        /// Last cursor bin positions reported through CursorPositionMoved; -1 means none has
        /// arrived yet or the measure was cleared.
        /// </summary>
        private int ActualCursorX;
        private int ActualCursorY;
        private int ActualCursorZ;

        /// <summary>
        /// FFT output of channels 0 and 1 taken from the measure. Either may be null, and the
        /// readers in this class check that before indexing.
        /// </summary>
        private double[] AnalogDataBufferA;
        private double[] AnalogDataBufferB;

        private bool _alloptionsenabled;
        private OptionList _fftbuflengthlist;
        private int _fftbuflengthselectedindex;
        /// <summary>
        /// Drawing surface created once by CreateAnalogGraph. While it is null, rendering, cursor
        /// drawing and legend shifting are skipped.
        /// </summary>
        private IGraphDrawing AnalogGraphPresenter;

        /// <summary>
        /// Suppresses RenderGraphs and RenderAnalogCursors while InitViewInterface and
        /// InitFromMeasure swap in new elements or data.
        /// </summary>
        private bool AnalogDisableRendering;

        /// <summary>
        /// Value rows (10) and frequency columns (5) used for legend spacing and scrollbar steps;
        /// RecalculateAnalogSlots divides by the same 5 and 10 directly.
        /// </summary>
        private int AnalogGraphVerticalSlots;
        private int AnalogGraphHorizontalSlots;

        private Size AnalogGraphSize;

        /// <summary>
        /// Number of FFT bins in the current measure; valid indexes for XBegin, XEnd and cursors
        /// run from 0 to BufferLength - 1.
        /// </summary>
        private int BufferLength;

        /// <summary>
        /// Channel A gain and probe multiplier. When the Y range is not fixed, GainA * ProbeA / 2
        /// is the value step of one grid row, and ProbeA also scales every plotted sample.
        /// </summary>
        private double GainA;
        private int ProbeA;
        private Measure UsedMeasure;

        private double SamplingRate;

        /// <summary>
        /// True after a rectangle zoom sets explicit Y bounds. Zoom-all clears it so the legends go
        /// back to the gain-based range starting at zero.
        /// </summary>
        private bool YRangeFixed;
        private double YALegendWidth;

        private Canvas YALegendCanvas;

        private double YBLegendWidth;

        private double GainB;
        private int ProbeB;

        private Canvas YBLegendCanvas;

        private Canvas XAnalogLegendCanvas;

        private double XAnalogLegendHeight;

        private Canvas XAnalogCursorLegendCanvas;

        private double XAnalogCursorLegendHeight;

        /// <summary>
        /// True from the mouse-down that starts a rectangle selection to the mouse-up that ends it,
        /// while the image holds mouse capture.
        /// </summary>
        private bool ZoomAreaSelectionStarted;

        private bool _zoomareamode;

        /// <summary>
        /// Rectangle corners in image coordinates, clamped to the image size when the button goes
        /// down and up.
        /// </summary>
        private Point StartZoomAreaPoint;

        private Point EndZoomAreaPoint;

        private string _signature;

        /// <summary>
        /// Set by the XBegin setter while it mirrors the value into XBeginVal, so the scrollbar
        /// handler does not call JumpToPos and move the window a second time.
        /// </summary>
        private bool DisableXRangePropagation;

        #endregion

        private Border AnalogGraphContener;

        private Line ALineTriggerY;
        private Line ALineCursorY;
        private Line ALineCursorX;
        private Line ALineSelStartY;
        private Line ALineSelStartX;

        private Line ACursorX;
        private Line ACursorY;
        private Line ACursorZ;

        private FrameworkElement YAContener;
        private FrameworkElement YBContener;
        private FrameworkElement XAContener;
        private FrameworkElement XACContener;

        private ColumnDefinition ControlsColumn;
        private ColumnDefinition GraphsColumn;

        private DeviceModeType CurrentDeviceMode;
        /// <summary>
        /// Share of the horizontal splitter taken by the controls column, from 0 to 1;
        /// RestoreHorizontalFactor turns it back into star widths.
        /// </summary>
        private double HSplitterFactor;

        #region save viewer state parameters

        /// <summary>
        /// Column sizes as stored under FftControlsColumnX and FftGraphsColumnX; the defaults 1500
        /// and 8500 give a factor of 0.15.
        /// </summary>
        private int ControlsColumnX;
        private int GraphsColumnX;

        #endregion

        /// <summary>
        /// Per-pixel-column channel values built by PrepareBuffers. When several bins share a
        /// column these hold the min and max of A, of B and of A+B. When there are fewer bins than
        /// pixels, only the Min arrays are used, with one bin per entry.
        /// </summary>
        private double[] TDataAMin;
        private double[] TDataAMax;
        private double[] TDataBMin;
        private double[] TDataBMax;
        private double[] TDataABMin;
        private double[] TDataABMax;
        /// <summary>
        /// Pixel x of each Min-array entry in the fewer-bins-than-pixels case; IndirectBufLength
        /// counts the valid entries.
        /// </summary>
        private int[] IndirectBuf;
        private int IndirectBufLength;
        /// <summary>
        /// Pixel width used by the last PrepareBuffers call. RenderAnalogSignal compares the bin
        /// count with it so it takes the same branch PrepareBuffers took.
        /// </summary>
        private int TLength;

        /// <summary>
        /// Width and window the buffers were last built for. PrepareBuffers skips rebuilding when
        /// all three match, and InitFromMeasure sets LastTLength to -1 so new data is reprocessed
        /// even when the window is unchanged.
        /// </summary>
        private int LastTLength;
        private int LastXBegin;
        private int LastXEnd;

        /// <summary>
        /// Value range shown for each channel. The Y legend code fills these from gain or fixed
        /// bounds, and RenderAnalogSignal maps samples into the graph height with them.
        /// </summary>
        private double _yamin;
        private double _yamax;
        private double _ybmin;
        private double _ybmax;
        /// <summary>
        /// Which channels RenderGraphs plots; set from the PayLoad of the selected display-set
        /// option.
        /// </summary>
        private ChannelDisplaySetType FftDisplayChannelSet = ChannelDisplaySetType.Both;
        private OptionList _fftchanneldisplaysetslist;
        private int _fftchanneldisplaysetsselectedindex;

        /// <summary>
        /// tg goes to the base class, and a non-zero cdslwm replaces the WorkMode of the channel
        /// display set list. The defaults below are overwritten once the INI section,
        /// InitViewInterface or a measure supplies real values.
        /// </summary>
        public FftViewModel(int tg, int cdslwm = 0)
            : base(tg)
        {
            SamplingRate = 2.0e8;
            GainA = 2000.0;
            GainB = 2000.0;
            ProbeA = 1;
            ProbeB = 1;

            // 0.5 centres each trace vertically: RenderAnalogSignal offsets it by height * (factor
            // - 0.5).
            YAShiftFactor = 0.5;
            YBShiftFactor = 0.5;

            XBeginMax = 0;
            XBeginVal = 0;

            LoggerViewVisibility = Visibility.Collapsed;
            LVBeginMax = 0;
            LVBeginVal = 0;

            AnalogGraphSize = new Size(1, 1);

            CurrentDeviceMode = DeviceModeType.dmtNone;
            IsContinued = false;

            AllOptionsEnabled = true;

            ControlsColumnX = 1500;
            GraphsColumnX = 8500;
            // Controls share of a 10000 total: 1500 / 10000 = 0.15.
            HSplitterFactor = ControlsColumnX/(double) 10000;

            #region allocation helper buffers

            // Sized to the whole virtual screen width, so any image width fits without
            // reallocating during rendering.
            TDataAMin = new double[(int) MaxScreenWidth + 1];
            TDataAMax = new double[(int) MaxScreenWidth + 1];
            TDataBMin = new double[(int) MaxScreenWidth + 1];
            TDataBMax = new double[(int) MaxScreenWidth + 1];
            TDataABMin = new double[(int) MaxScreenWidth + 1];
            TDataABMax = new double[(int) MaxScreenWidth + 1];
            IndirectBuf = new int[(int) MaxScreenWidth + 1];
            ActualCursorX = ActualCursorY = ActualCursorZ = -1;

            #endregion

            // Without a coordinator the view keeps only the defaults above: no option lists, no
            // event subscriptions and no INI values.
            if (Coordinator != null)
            {
                #region pick up last sets

                FftChannelDisplaySetsList = Coordinator.GetOptionList(OptionListKey.olkFftChannelDisplaySet);

                if (cdslwm != 0)
                {
                    FftChannelDisplaySetsList.WorkMode = cdslwm;
                }

                FftBufLengthList = Coordinator.GetOptionList(OptionListKey.olkFftBufLengths);

                // CheckSelected validates the starting index against the list. Assigning through
                // the property also stores the option and applies the channel set when the index
                // changes.
                FftChannelDisplaySetsSelectedIndex = FftChannelDisplaySetsList.CheckSelected(FftChannelDisplaySetsSelectedIndex);

                #endregion

                #region subscriptions

                // Both handlers are removed again in DeregisterComponents.
                Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Subscribe(OnCursorPositionMoved, true);
                Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Subscribe(OnOptionsSyncRequired, true);

                #endregion

                #region splitters restoring

                // Opens the coordinator's INI section, creating it if absent, and derives the
                // splitter factor from the saved column sizes; for example, 2000 and 8000 give
                // 0.2.
                string tmpDefSectName = Coordinator.UsedIniConfigName;
                IniConfigSource cs = ServiceLocator.Current.GetInstance<IniConfigSource>();
                IConfig tmpcfg = cs.Configs[tmpDefSectName];
                if (tmpcfg == null)
                {
                    cs.AddConfig(tmpDefSectName);
                    tmpcfg = cs.Configs[tmpDefSectName];
                }
                if (tmpcfg != null)
                {
                    ControlsColumnX = tmpcfg.GetInt("FftControlsColumnX", 1500);
                    GraphsColumnX = tmpcfg.GetInt("FftGraphsColumnX", 8500);

                    HSplitterFactor = ControlsColumnX/(double) (ControlsColumnX + GraphsColumnX);
                }

                #endregion
            }
        }

        /// <summary>
        /// Detaches the event handlers, lets the base class deregister, then stores the current
        /// splitter widths through SaveIni.
        /// </summary>
        public override void DeregisterComponents()
        {
            Coordinator.LocalEventAggregator.GetEvent<CursorPositionMoved>().Unsubscribe(OnCursorPositionMoved);
            Coordinator.LocalEventAggregator.GetEvent<OptionsSyncRequired>().Unsubscribe(OnOptionsSyncRequired);

            base.DeregisterComponents();
            SaveIni();
        }

        #region elements state properties

        public bool AllOptionsEnabled
        {
            get
            {
                return _alloptionsenabled;
            }

            set
            {
                if (_alloptionsenabled != value)
                {
                    _alloptionsenabled = value;
                    RaisePropertyChanged("AllOptionsEnabled");
                }
            }
        }

        public OptionList FftBufLengthList
        {
            get
            {
                return _fftbuflengthlist;
            }
            private set
            {
                _fftbuflengthlist = value;
                RaisePropertyChanged("FftBufLengthList");
            }
        }

        /// <summary>
        /// Changing the selection stores it as the FftBufferSize option and broadcasts a sync
        /// request. Other views answer in OnOptionsSyncRequired by reading that option back. Their
        /// setter re-broadcasts only when the value differs, so the echo stops after one round.
        /// </summary>
        public int FftBufLengthSelectedIndex
        {
            get
            {
                return _fftbuflengthselectedindex;
            }
            set
            {
                if (!Equals(_fftbuflengthselectedindex, value))
                {
                    _fftbuflengthselectedindex = value;
                    RaisePropertyChanged("FftBufLengthSelectedIndex");
                    SetOption("FftBufferSize", FftBufLengthSelectedIndex);
                    RequestOptionsSync("FftBufLengthSelectedIndex");
                }
            }
        }

        public string Signature
        {
            get { return _signature; }
            set { _signature = value; }
        }

        /// <summary>
        /// Kept in step with the coordinator's zoom toolbar toggle, so the button shows whether the
        /// next mouse-down starts a rectangle selection.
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

        /// <summary>
        /// Cursor set this panel reads and moves; cursor events tagged with another group are
        /// ignored.
        /// </summary>
        public CursorGroup UsedCursorGroup { get; set; }

        public bool IsBalanceDevice { get; set; }

        #endregion

        #region analog view properties

        #region Y axis properties

        public double YAmin
        {
            get
            {
                return _yamin;
            }
            set
            {
                if (_yamin != value)
                {
                    _yamin = value;
                    RaisePropertyChanged("YAmin");
                }
            }
        }

        public double YAmax
        {
            get
            {
                return _yamax;
            }
            set
            {
                if (_yamax != value)
                {
                    _yamax = value;
                    RaisePropertyChanged("YAmax");
                }
            }
        }

        public double YBmin
        {
            get
            {
                return _ybmin;
            }
            set
            {
                if (_ybmin != value)
                {
                    _ybmin = value;
                    RaisePropertyChanged("YBmin");
                }
            }
        }

        public double YBmax
        {
            get
            {
                return _ybmax;
            }
            set
            {
                if (_ybmax != value)
                {
                    _ybmax = value;
                    RaisePropertyChanged("YBmax");
                }
            }
        }

        public OptionList FftChannelDisplaySetsList
        {
            get
            {
                return _fftchanneldisplaysetslist;
            }
            private set
            {
                _fftchanneldisplaysetslist = value;
                RaisePropertyChanged("FftChannelDisplaySetsList");
            }
        }

        /// <summary>
        /// Storing the index also saves it as FftChannelDisplaySets and applies the option's
        /// PayLoad as a ChannelDisplaySetType. The index must be valid for
        /// FftChannelDisplaySetsList.
        /// </summary>
        public int FftChannelDisplaySetsSelectedIndex
        {
            get
            {
                return _fftchanneldisplaysetsselectedindex;
            }
            set
            {
                if (!Equals(_fftchanneldisplaysetsselectedindex, value))
                {
                    _fftchanneldisplaysetsselectedindex = value;
                    RaisePropertyChanged("FftChannelDisplaySetsSelectedIndex");
                    SetOption("FftChannelDisplaySets", FftChannelDisplaySetsSelectedIndex);
                    int iValue = (int)FftChannelDisplaySetsList[_fftchanneldisplaysetsselectedindex].PayLoad;
                    OnFftChannelDisplaySetChanged(iValue);
                }
            }
        }

        private Visibility _analoggraphvisible;
        public Visibility AnalogGraphVisible
        {
            get
            {
                return _analoggraphvisible;
            }
            private set
            {
                if (_analoggraphvisible != value)
                {
                    _analoggraphvisible = value;
                    RaisePropertyChanged("AnalogGraphVisible");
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
                if (_analoggraphimagesource != value)
                {
                    _analoggraphimagesource = value;
                    RaisePropertyChanged("AnalogGraphImageSource");
                }
            }
        }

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

        private double _yashiftfactor;
        /// <summary>
        /// Vertical offset of channel A's trace and legend, where 0.5 is centred. The legend canvas
        /// moves immediately, while the trace waits for the next render pass flagged rctYShiftA.
        /// </summary>
        public double YAShiftFactor
        {
            get
            {
                return _yashiftfactor;
            }
            set
            {
                if (_yashiftfactor != value)
                {
                    _yashiftfactor = value;
                    ShiftYALegend();
                    RaisePropertyChanged("YAShiftFactor");
                    PendingRenderingRequests |= RenderChangeType.rctYShiftA;
                    RequestRenderGraphs();
                }
            }
        }

        private double _ybshiftfactor;
        /// <summary>
        /// Channel B counterpart of YAShiftFactor, flagged as rctYShiftB.
        /// </summary>
        public double YBShiftFactor
        {
            get
            {
                return _ybshiftfactor;
            }
            set
            {
                if (_ybshiftfactor != value)
                {
                    _ybshiftfactor = value;
                    ShiftYBLegend();
                    RaisePropertyChanged("YBShiftFactor");
                    PendingRenderingRequests |= RenderChangeType.rctYShiftB;
                    RequestRenderGraphs();
                }
            }
        }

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
        /// Logger viewer scroll position; each change is forwarded to the coordinator through
        /// JumpToLVBeginVal.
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

        private int _xviewport;
        /// <summary>
        /// Scrollbar bindings for the frequency axis, all recomputed in OnXRangeChanged.
        /// </summary>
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
        /// Scrollbar position. A user change moves the visible window there through JumpToXBeginVal
        /// and JumpToPos, keeping its width.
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
        /// First visible FFT bin. It also updates XBeginVal for the scrollbar with propagation
        /// disabled, then recomputes the scrollbar limits. It does not flag a render, so callers
        /// add rctXRegion themselves.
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
                    DisableXRangePropagation = true;
                    XBeginVal = _xbegin;
                    DisableXRangePropagation = false;
                    OnXRangeChanged();
                    RaisePropertyChanged("XBegin");
                }
            }
        }

        private int _xend;
        /// <summary>
        /// Last visible FFT bin, inclusive. Changes recompute the scrollbar limits but, as with
        /// XBegin, leave render flagging to the caller.
        /// </summary>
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


        #endregion

        #endregion

        #region helper functions

        /// <summary>
        /// Binds the panel to its WPF elements and must run before any rendering. Rendering stays
        /// off while references are stored, container sizes are cached, the presenter is created on
        /// the Image inside acont and the legend canvases inside the four containers are found.
        /// Without a measure, sampling rate, gains and probes come from the hardware options. It
        /// ends by flagging everything for redraw.
        /// </summary>
        public void InitViewInterface(
            Border acont,
            FrameworkElement YAcont,
            FrameworkElement YBcont,
            FrameworkElement XAcont,
            FrameworkElement XACcont,
            Line pALineTriggerY,
            Line pALineCursorY,
            Line pALineCursorX,
            Line pALineSelStartY,
            Line pALineSelStartX,
            Line pACursorX,
            Line pACursorY,
            Line pACursorZ,
            ColumnDefinition pControlsColumn,
            ColumnDefinition pGraphsColumn)
        {
            AnalogDisableRendering = true;

            AnalogGraphSize = new Size(acont.ActualWidth, acont.ActualHeight);
            AnalogGraphContener = acont;
            YAContener = YAcont;
            YBContener = YBcont;
            XAContener = XAcont;
            XACContener = XACcont;

            ControlsColumn = pControlsColumn;
            GraphsColumn = pGraphsColumn;

            RecalcContainers();

            object tmpobj;
            Tuple<int, int> sc;
            // A loaded measure already supplied these values in InitFromMeasure, so the hardware
            // options are read only when there is none.
            if (UsedMeasure == null)
            {
                tmpobj = Coordinator.HardwareOptions.GetItemOption(
                            "SamplingClock",
                            Coordinator.UsedHardware,
                            OptionListKey.olkSamplingRates,
                            null);
                // The SamplingClock option is a pair whose first item is the rate; a rate of 0
                // falls back to the GIFValue option.
                sc = tmpobj as Tuple<int, int>;
                SamplingRate = sc.Item1;
                if (SamplingRate == 0)
                {
                    SamplingRate = Coordinator.HardwareOptions.IntOption("GIFValue");
                }

                GainA = Coordinator.HardwareOptions.IntItemOption(
                            "AnalogChannelGain",
                            0,
                            Coordinator.UsedHardware,
                            OptionListKey.olkChannelGain,
                            null);

                GainB = Coordinator.HardwareOptions.IntItemOption(
                             "AnalogChannelGain",
                             1,
                             Coordinator.UsedHardware,
                             OptionListKey.olkChannelGain,
                             null);

                // Balance devices use a probe multiplier of 1 for both channels, so neither
                // samples nor legend steps are scaled by the probe option.
                if (IsBalanceDevice)
                {
                    ProbeA = ProbeB = 1;
                }
                else
                {
                    ProbeA = Coordinator.HardwareOptions.IntItemOption(
                        "AnalogChannelProbe", 
                        0, 
                        Coordinator.UsedHardware, 
                        OptionListKey.olkChannelProbe, 
                        null);

                    ProbeB = Coordinator.HardwareOptions.IntItemOption(
                        "AnalogChannelProbe",
                        1,
                        Coordinator.UsedHardware,
                        OptionListKey.olkChannelProbe,
                        null);

                }
            }

            Image img = Helpers.FindChildByType(acont, typeof (Image)) as Image;

            RecalculateAnalogSlots();

            // Creates the presenter only on the first call; later size changes go through ReSize
            // in OnAnalogGraphContenerSizeChanged.
            CreateAnalogGraph(img, AnalogGraphSize);

            #region default rendering

            AnalogGraphVerticalSlots = 10;
            AnalogGraphHorizontalSlots = 5;

            YALegendCanvas = Helpers.FindChildByType(YAcont, typeof(Canvas)) as Canvas;
            YBLegendCanvas = Helpers.FindChildByType(YBcont, typeof(Canvas)) as Canvas;
            XAnalogLegendCanvas = Helpers.FindChildByType(XAcont, typeof(Canvas)) as Canvas;
            XAnalogCursorLegendCanvas = Helpers.FindChildByType(XACcont, typeof(Canvas)) as Canvas;
            ALineTriggerY = pALineTriggerY;
            ALineCursorY = pALineCursorY;
            ALineCursorX = pALineCursorX;
            ALineSelStartY = pALineSelStartY;
            ALineSelStartX = pALineSelStartX;
            ACursorX = pACursorX;
            ACursorY = pACursorY;
            ACursorZ = pACursorZ;

            // Casting -1 sets all bits, so the first render rebuilds legends, buffers and image.
            PendingRenderingRequests = (RenderChangeType)(-1); // all
            AnalogDisableRendering = false;
            OnSetupVisibility(CurrentDeviceMode);
            RequestRenderGraphs();

            #endregion
        }

        /// <summary>
        /// Loads a measure, or clears the view when given null. With null it resets shifts, cursors
        /// and the window to 0 and reloads acquisition settings from the hardware options.
        /// Otherwise it sets the window, runs the measure's FFT, takes both channel buffers and the
        /// capture-time rate, gains and probes, places cursors once and forces a full redraw.
        /// </summary>
        public void InitFromMeasure(Measure msr)
        {
            AnalogGraphHorizontalSlots = 5;

            UsedMeasure = msr;
            if (UsedMeasure == null)
            {
                YAShiftFactor = 0.5;
                YBShiftFactor = 0.5;

                XBeginMax = 0;
                XBeginVal = 0;

                ActualCursorX = ActualCursorY = ActualCursorZ = -1;
                BufferLength = 0;

                XBegin = XEnd = 0;

                object tmpobj = Coordinator.HardwareOptions.GetItemOption(
                            "SamplingClock",
                            Coordinator.UsedHardware,
                            OptionListKey.olkSamplingRates,
                            null);
                Tuple<int, int> sc = tmpobj as Tuple<int, int>;
                SamplingRate = sc.Item1;
                if (SamplingRate == 0)
                {
                    SamplingRate = Coordinator.HardwareOptions.IntOption("GIFValue");
                }

                GainA = Coordinator.HardwareOptions.IntItemOption(
                            "AnalogChannelGain",
                            0,
                            Coordinator.UsedHardware,
                            OptionListKey.olkChannelGain,
                            null);

                GainB = Coordinator.HardwareOptions.IntItemOption(
                             "AnalogChannelGain",
                             1,
                             Coordinator.UsedHardware,
                             OptionListKey.olkChannelGain,
                             null);

                if (IsBalanceDevice)
                {
                    ProbeA = ProbeB = 1;
                }
                else
                {
                    ProbeA = Coordinator.HardwareOptions.IntItemOption(
                        "AnalogChannelProbe",
                        0,
                        Coordinator.UsedHardware,
                        OptionListKey.olkChannelProbe,
                        null);

                    ProbeB = Coordinator.HardwareOptions.IntItemOption(
                        "AnalogChannelProbe",
                        1,
                        Coordinator.UsedHardware,
                        OptionListKey.olkChannelProbe,
                        null);
                }

                return;
            }

            int tmpbufl = UsedMeasure.FftBufferSize;
            // After the first measure, the user's zoom survives new data of the same length. A
            // different FFT size resets to the full range: 2048 bins give XBegin 0 and XEnd 2047,
            // and 0 bins give 0 and 0.
            if (IsContinued)
            {
                if (tmpbufl != BufferLength)
                {
                    XBegin = 0;
                    XEnd = tmpbufl - 1;
                    if (XEnd < XBegin)
                    {
                        XEnd = XBegin;
                    }
                }
            }
            else
            {
                XBegin = 0;
                XEnd = tmpbufl - 1;
                if (XEnd < XBegin)
                {
                    XEnd = XBegin;
                }
                IsContinued = true;
            }

            AnalogDisableRendering = true;
            // BufferLength is updated only after XBegin and XEnd were set, so the OnXRangeChanged
            // calls made by those setters used the old length. The explicit OnXRangeChanged below
            // recomputes the scrollbar with the new one.
            BufferLength = tmpbufl;

            UsedMeasure.DoFFT();
            AnalogDataBufferA = UsedMeasure.GetFftDataBuffer(0);
            AnalogDataBufferB = UsedMeasure.GetFftDataBuffer(1);

            // The device mode is read from the capture options the measure was taken with;
            // OnSetupVisibility may also restore the splitter from it.
            OnSetupVisibility((DeviceModeType)UsedMeasure.CaptureOptions.IntItemOption(
                                                "DeviceMode",
                                                Coordinator.UsedHardware,
                                                OptionListKey.olkDeviceMode,
                                                null)
                              );
            
            // Hidden when the measure has no analog channels, which makes RenderGraphs skip
            // drawing.
            AnalogGraphVisible = UsedMeasure.AnalogChannelsCount > 0 ? Visibility.Visible : Visibility.Collapsed;

            // From here on, rate, gains and probes come from the measure's own capture options,
            // not from the current hardware settings.
            SamplingRate = UsedMeasure.SamplingRate;

            GainA = UsedMeasure.CaptureOptions.IntItemOption(
                        "AnalogChannelGain",
                        0,
                        Coordinator.UsedHardware,
                        OptionListKey.olkChannelGain,
                        null);

            GainB = UsedMeasure.CaptureOptions.IntItemOption(
                        "AnalogChannelGain",
                        1,
                        Coordinator.UsedHardware,
                        OptionListKey.olkChannelGain,
                        null);

            if (IsBalanceDevice)
            {
                ProbeA = ProbeB = 1;
            }
            else
            {
                ProbeA = UsedMeasure.CaptureOptions.IntItemOption(
                    "AnalogChannelProbe",
                    0,
                    Coordinator.UsedHardware,
                    OptionListKey.olkChannelProbe,
                    null);

                ProbeB = UsedMeasure.CaptureOptions.IntItemOption(
                    "AnalogChannelProbe",
                    1,
                    Coordinator.UsedHardware,
                    OptionListKey.olkChannelProbe,
                    null);
            }

            InitializeCursorPositions();

            // Setting LastTLength to -1 makes PrepareBuffers rebuild the pixel buffers even when
            // the width and window are unchanged.
            PendingRenderingRequests = (RenderChangeType)(-1);
            LastTLength = -1;
            AnalogDisableRendering = false;
            RequestRenderGraphs();

            OnLVRangeChanged();

            OnXRangeChanged();

            Coordinator.RefreshZoomControls();

        }

        /// <summary>
        /// Applies a device mode and forces a full redraw.
        /// </summary>
        public void InitDeviceMode(DeviceModeType dmt)
        {
            OnSetupVisibility(dmt);

            PendingRenderingRequests = (RenderChangeType)(-1);
            RequestRenderGraphs();

            Coordinator.RefreshZoomControls();
        }

        /// <summary>
        /// Places X, Y and Z once per view on first data: X near the left edge, Y near the right
        /// edge and Z in the middle. With width 600 and bins 0..1023, X at pixel 5 gives bin 8, Y
        /// at 595 gives 1015 and Z at 300 gives 512. Graphs of 30 pixels or less get edge placement
        /// without being marked initialized, so the next call tries again.
        /// </summary>
        private void InitializeCursorPositions()
        {
            if (CursorInitialized || UsedMeasure == null)
            {
                return;
            }

            double gw = AnalogGraphSize.Width;

            if (gw == 0)
            {
                return;
            }

            if (gw > 30)
            {
                InitCursorSamplesPosition(CursorType.X, InitialCursorMargin, gw);
                InitCursorSamplesPosition(CursorType.Y, gw - InitialCursorMargin, gw);
                InitCursorSamplesPosition(CursorType.Z, gw/2, gw);
                CursorInitialized = true;
            }
            else
            {
                InitCursorSamplesPosition(CursorType.X, 0, gw);
                InitCursorSamplesPosition(CursorType.Y, gw - 1, gw);
                InitCursorSamplesPosition(CursorType.Z, gw/2, gw);
            }
        }

        /// <summary>
        /// Records the mode, shows the graph and works out the splitter factor. It reads the factor
        /// from the INI section until the splitters have been read with the columns attached, and
        /// from the live column widths after that. The factor is applied to the columns only when
        /// the mode matches the coordinator's current device mode.
        /// </summary>
        private void OnSetupVisibility(DeviceModeType dmt)
        {
            CurrentDeviceMode = dmt;

            AnalogGraphVisible = Visibility.Visible;

            #region other splitters restoring

            string tmpDefSectName = Coordinator.UsedIniConfigName;
            IniConfigSource cs = ServiceLocator.Current.GetInstance<IniConfigSource>();
            IConfig tmpcfg = cs.Configs[tmpDefSectName];
            if (tmpcfg == null)
            {
                cs.AddConfig(tmpDefSectName);
                tmpcfg = cs.Configs[tmpDefSectName];
            }
            if ((tmpcfg != null) && (!SplittersReaded))
            {
                ControlsColumnX = tmpcfg.GetInt("FftControlsColumnX", 1500);
                GraphsColumnX = tmpcfg.GetInt("FftGraphsColumnX", 8500);

                HSplitterFactor = ControlsColumnX / (double)(ControlsColumnX + GraphsColumnX);
            }
            else
            {
                RecalcFactors();
            }

            if (ControlsColumn != null)
            {
                SplittersReaded = true;
            }

            #endregion

            if ((int)dmt == Coordinator.UsedDeviceMode)
            {
                RestoreHorizontalFactor();
            }
        }

        /// <summary>
        /// Flags only the dimensions that actually changed, resizes the presenter, which supplies a
        /// new image source, and requests a render. The presenter must already exist.
        /// </summary>
        public void OnAnalogGraphContenerSizeChanged(Size newsize)
        {
            if (AnalogGraphSize.Height != newsize.Height)
            {
                PendingRenderingRequests |= RenderChangeType.rctAnalogHeight;
            }
            if (AnalogGraphSize.Width != newsize.Width)
            {
                PendingRenderingRequests |= RenderChangeType.rctAnalogWidth;
            }

            AnalogGraphSize = newsize;
            RecalculateAnalogSlots();
            AnalogGraphImageSource = AnalogGraphPresenter.ReSize(newsize);

            RequestRenderGraphs();
        }

        /// <summary>
        /// ob is the int PayLoad of the selected option; the new set is also reported to the
        /// coordinator before the data is redrawn.
        /// </summary>
        private void OnFftChannelDisplaySetChanged(object ob)
        {
            int iValue = (int)ob;

            FftDisplayChannelSet = (ChannelDisplaySetType)iValue;
            Coordinator.OnChannelDisplaySetChanged(FftDisplayChannelSet);

            PendingRenderingRequests |= RenderChangeType.rctAnalogData;
            RequestRenderGraphs();
        }

        /// <summary>
        /// Recomputes scrollbar limits from the window width. For 4096 bins with XBegin 1000 and
        /// XEnd 2023, the viewport is 1023, the max start 3073 and the small step 204. Viewing the
        /// full range gives a max start of 1, clamped to 0, and a viewport of 1.
        /// </summary>
        private void OnXRangeChanged()
        {
            if (UsedMeasure != null)
            {
                int tmpxviewport = XEnd - XBegin;
                if (tmpxviewport < 0)
                {
                    return;
                }

                // A window width of 0 would make the maximum equal to BufferLength, so it is
                // capped at the last bin.
                int tmpxmax = BufferLength - tmpxviewport;
                if (tmpxmax >= BufferLength)
                {
                    tmpxmax = BufferLength - 1;
                }
                if (tmpxmax <= 1)
                {
                    tmpxmax = 0;
                }

                XBeginMax = tmpxmax;
                XViewPort = tmpxviewport > tmpxmax + 1 ? tmpxmax + 1 : tmpxviewport;
                XLargeChange = XViewPort;               
                XSmallChange = XViewPort / AnalogGraphHorizontalSlots;
            }
        }

        /// <summary>
        /// Sets the logger scrollbar from the coordinator's logger data; for example, 10 buffers
        /// per view with 35 written gives a maximum start of 25. Without logger data the bar
        /// collapses to a single step.
        /// </summary>
        private void OnLVRangeChanged()
        {
            LoggerData msr = Coordinator.UsedLoggerData;
            if (msr == null)
            {
                LVViewPort = 1;
                LVBeginMax = 0;
                LVLargeChange = 1;
                LVSmallChange = 1;
            }
            else
            {
                LVViewPort = msr.BuffersPerViewPort;
                LVBeginMax = msr.BuffersWriten - LVViewPort;
                LVLargeChange = LVViewPort;
                LVSmallChange = 1;

                Coordinator.SendLoggerStateCheck(msr);
            }
        }

        private void JumpToLVBeginVal()
        {
            if (Coordinator != null)
            {
                Coordinator.OnLogViewerLVChanged(LVBeginVal);
            }
        }

        /// <summary>
        /// ob is a Tuple of (valid flag, cursor, bin, group). Invalid tuples and other groups are
        /// ignored, and a null group applies to every panel. Cursors are redrawn only when the
        /// position changed and the old or new position lies inside XBegin..XEnd. With a window of
        /// 100..200, moving 50 to 80 draws nothing, 50 to 150 draws the cursor and 150 to 250 hides
        /// it.
        /// </summary>
        private void OnCursorPositionMoved(Object ob)
        {
            var tmpob = ob as Tuple<bool, CursorType, int, CursorGroup>;

            if (tmpob == null || !tmpob.Item1)
            {
                return;
            }

            CursorGroup ucg = tmpob.Item4;

            if (ucg != null && !Equals(ucg, UsedCursorGroup))
            {
                return;
            }

            bool bRender = false;

            int iPosition = tmpob.Item3;

            switch (tmpob.Item2)
            {
                case CursorType.X:
                    {
                        bRender = (ActualCursorX != iPosition) && ((ActualCursorX >= XBegin && ActualCursorX <= XEnd) || (iPosition >= XBegin && iPosition <= XEnd));
                        ActualCursorX = iPosition;
                        break;
                    }

                case CursorType.Y:
                    {
                        bRender = (ActualCursorY != iPosition) && ((ActualCursorY >= XBegin && ActualCursorY <= XEnd) || (iPosition >= XBegin && iPosition <= XEnd));
                        ActualCursorY = iPosition;
                        break;
                    }

                case CursorType.Z:
                    {
                        bRender = (ActualCursorZ != iPosition) && ((ActualCursorZ >= XBegin && ActualCursorZ <= XEnd) || (iPosition >= XBegin && iPosition <= XEnd));
                        ActualCursorZ = iPosition;
                        break;
                    }

                // Cursor types other than X, Y and Z, such as T, are not shown in this panel.
                default:
                    {
                        return;
                    }
            }

            if (bRender)
            {
                RenderAnalogCursors();
            }

        }

        /// <summary>
        /// Option sync handler
        /// </summary>
        /// <param name="ob">Tuple of sender ViewModel and option name sync required</param>
        private void OnOptionsSyncRequired(Object ob)
        {
            // Requests raised by this instance are skipped, so the setter that raised them is not
            // re-entered.
            var tmpob = ob as Tuple<ViewModelBase, string>;
            if (tmpob == null || tmpob.Item1 == this)
            {
                return;
            }

            if (Coordinator == null || Coordinator.HardwareOptions == null)
            {
                return;
            }

            string tmpstr = tmpob.Item2;
            switch (tmpstr)
            {
                case "FftBufLengthSelectedIndex":
                    {
                        FftBufLengthSelectedIndex = Coordinator.HardwareOptions.IntOption("FftBufferSize");
                        break;
                    }
                default:
                    {
                        // A WM1_ prefix carries a work mode number for the buffer length list;
                        // WM1_3 sets WorkMode 3, and a suffix that is not an integer is ignored.
                        if (tmpstr.StartsWith("WM1_"))
                        {
                            string uIndex = tmpstr.Substring(4);
                            int index;
                            if (int.TryParse(uIndex, out index))
                            {
                                FftBufLengthList.WorkMode = index;
                            }
                        }
                        break;
                    }
            }

        }

        #endregion

        #region analog graph functions

        /// <summary>
        /// Caches the graph and legend container sizes, each only while its cached value is still
        /// 0, so later calls do not overwrite sizes set by resize handling.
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
        }

        /// <summary>
        /// Derives the splitter factor from the live star widths, clamped to 0..1; 15* and 85* give
        /// 0.15. Nothing changes while the graph is hidden or the columns are not attached, and two
        /// zero widths keep the old factor.
        /// </summary>
        private void RecalcFactors()
        {
            double tmpfactor = HSplitterFactor;

            if (AnalogGraphVisible == Visibility.Visible && ControlsColumn != null)
            {
                double tmpwidth = ControlsColumn.Width.Value + GraphsColumn.Width.Value;
                if (tmpwidth != 0)
                {
                    tmpfactor = ControlsColumn.Width.Value / tmpwidth;
                }
                if (tmpfactor < 0)
                {
                    tmpfactor = 0;
                }
                if (tmpfactor > 1)
                {
                    tmpfactor = 1;
                }

                HSplitterFactor = tmpfactor;
            }
        }

        /// <summary>
        /// Turns the factor into star widths that sum to 100: 0.15 gives 15* and 85*.
        /// </summary>
        private void RestoreHorizontalFactor()
        {
            if (ControlsColumn != null && GraphsColumn != null)
            {
                double tmpfullsize = 100;

                double tmpfirstpart = HSplitterFactor * tmpfullsize;
                ControlsColumn.Width = new GridLength(tmpfirstpart, GridUnitType.Star);
                GraphsColumn.Width = new GridLength(tmpfullsize - (tmpfirstpart), GridUnitType.Star);
            }
        }

        /// <summary>
        /// Writes the current column star values, truncated to int, into the INI section. After
        /// RestoreHorizontalFactor these are 15 and 85 rather than 1500 and 8500, and reading them
        /// back still yields 15 / (15 + 85) = 0.15.
        /// </summary>
        public void SaveIni()
        {
            string tmpDefSectName = Coordinator.UsedIniConfigName;
            IniConfigSource cs = ServiceLocator.Current.GetInstance<IniConfigSource>();
            IConfig tmpcfg = cs.Configs[tmpDefSectName];
            if (tmpcfg == null)
            {
                cs.AddConfig(tmpDefSectName);
                tmpcfg = cs.Configs[tmpDefSectName];
            }

            if (tmpcfg != null && ControlsColumn != null && GraphsColumn != null)
            {
                ControlsColumnX = (int)ControlsColumn.Width.Value;
                GraphsColumnX = (int)GraphsColumn.Width.Value;

                tmpcfg.Set("FftControlsColumnX", ControlsColumnX);
                tmpcfg.Set("FftGraphsColumnX", GraphsColumnX);
            }
        }

        /// <summary>
        /// Built only when no presenter exists yet, using the matrix
        /// Helpers.GetElementDPI2PixMatrix returns for the image.
        /// </summary>
        private void CreateAnalogGraph(Image img, Size wh)
        {
            if (AnalogGraphPresenter == null)
            {
                Matrix m = Helpers.GetElementDPI2PixMatrix(img);
                AnalogGraphPresenter = new SimpleGraphPresenter(GraphType.gtAnalog, m);
                AnalogGraphImageSource = AnalogGraphPresenter.ReSize(wh);
            }
        }

        /// <summary>
        /// Also retries cursor placement. Without a measure the empty graph is drawn right away.
        /// With one, drawing is left to the coordinator timer, set to RenderingDelay.
        /// </summary>
        private void RequestRenderGraphs()
        {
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

        /// <summary>
        /// Public entry point that renders only when some change is pending.
        /// </summary>
        public void CheckRenderGraphs()
        {
            if (PendingRenderingRequests != RenderChangeType.rctNone)
            {
                RenderGraphs();
            }
        }

        /// <summary>
        /// render analog/digital graph image as itself, not DrawingBrush (for speed)
        /// </summary>
        private void RenderGraphs()
        {
            // The early returns below keep the pending bits. A panel that is not the coordinator's
            // current zoom panel, or has rendering disabled, therefore redraws everything it
            // missed on a later call.
            if (PendingRenderingRequests == RenderChangeType.rctNone)
            {
                return;
            }

            if (!Equals(Coordinator.CurrentZoomPanel, this))
            {
                return;
            }

            bool norendering = AnalogDisableRendering || AnalogGraphVisible != Visibility.Visible ||
                          AnalogGraphPresenter == null;
            if (norendering)
            {
                return;
            }

            bool reanalogh = (PendingRenderingRequests & RenderChangeType.rctAnalogHeight) != 0;
            bool reanalogw = (PendingRenderingRequests & RenderChangeType.rctAnalogWidth) != 0;

            bool rexrange = (PendingRenderingRequests & RenderChangeType.rctXRegion) != 0;
            bool reyrange = (PendingRenderingRequests & RenderChangeType.rctYRegion) != 0;
            bool redata = (PendingRenderingRequests & RenderChangeType.rctData) != 0;
            bool reyshiftA = (PendingRenderingRequests & RenderChangeType.rctYShiftA) != 0;
            bool reyshiftB = (PendingRenderingRequests & RenderChangeType.rctYShiftB) != 0;

            bool reanalogdata = (PendingRenderingRequests & RenderChangeType.rctAnalogData) != 0;

            // Frequency labels depend only on width and window. Value labels depend on height, Y
            // range and shifts. PrepareYALegend and PrepareYBLegend also set the Y ranges the
            // signal mapping uses, so they must run before the traces.
            if (reanalogw || rexrange)
            {
                if (!norendering)
                {
                    PrepareXALegend();
                }
            }

            if (reanalogh || reyrange || reyshiftA || reyshiftB)
            {
                if (!norendering)
                {
                    PrepareYALegend();
                    PrepareYBLegend();
                }
            }

            if (!norendering)
            {
                if (reanalogh || reanalogw || rexrange || reyrange || redata || reyshiftA || reyshiftB || reanalogdata)
                {
                    // Pixel buffers are rebuilt only for new data, a new window or a new width.
                    // Height and shift changes reuse them and only redo the mapping to y.
                    if (redata || rexrange || reanalogw)
                    {
                        PrepareBuffers((int) AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth), false);
                    }

                    AnalogGraphPresenter.BeginDrawing();
                    AnalogGraphPresenter.Clear(Constants.GraphsBackground);

                    DrawAnalogGridLines();

                    if (UsedMeasure != null)
                    {
                        switch (FftDisplayChannelSet)
                        {
                            // For both channels, B is drawn first so A lies on top where they
                            // overlap.
                            case ChannelDisplaySetType.Both:
                                {
                                    if (AnalogDataBufferB != null)
                                    {
                                        RenderAnalogSignal(TDataBMin, TDataBMax, YBmin, YBmax, YBShiftFactor, Constants.AnalogChannelBColor);
                                    }
                                    if (AnalogDataBufferA != null)
                                    {
                                        RenderAnalogSignal(TDataAMin, TDataAMax, YAmin, YAmax, YAShiftFactor, Constants.AnalogChannelAColor);
                                    }
                                    break;
                                }

                            case ChannelDisplaySetType.A:
                                {
                                    if (AnalogDataBufferA != null)
                                    {
                                        RenderAnalogSignal(TDataAMin, TDataAMax, YAmin, YAmax, YAShiftFactor, Constants.AnalogChannelAColor);
                                    }
                                    break;
                                }

                            case ChannelDisplaySetType.B:
                                {
                                    if (AnalogDataBufferB != null)
                                    {
                                        RenderAnalogSignal(TDataBMin, TDataBMax, YBmin, YBmax, YBShiftFactor, Constants.AnalogChannelBColor);
                                    }
                                    break;
                                }

                        }
                        // Cursor lines are separate overlay elements, repositioned with each image
                        // redraw.
                        RenderAnalogCursors();

                    }

                    AnalogGraphPresenter.EndDrawing();
                }
            }

            PendingRenderingRequests = RenderChangeType.rctNone;
        }

        /// <summary>
        /// 5 columns by 10 rows, measured in AnalogGraphSize units.
        /// </summary>
        private void RecalculateAnalogSlots()
        {
            AnalogGridSlotWidth = AnalogGraphSize.Width / 5;
            AnalogGridSlotHeight = AnalogGraphSize.Height / 10;
        }

        /// <summary>
        /// Draws vertical lines at each column boundary and horizontal lines at each row boundary,
        /// stepping j until both pass the presenter's pixel size. With a 500-pixel width, vertical
        /// lines fall at 100, 200, 300 and 400. Each line runs to the last pixel row or column.
        /// </summary>
        private void DrawAnalogGridLines()
        {
            RecalculateAnalogSlots();

            int iy, ix;
            bool tmpb = true;
            int iyMax = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
            int ixMax = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);

            AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, Constants.GridLinesColor);

            int j = 1;
            while (tmpb)
            {
                tmpb = false;
                ix = (int)Math.Round(AnalogGridSlotWidth * j, 0);
                iy = (int)Math.Round(AnalogGridSlotHeight * j, 0);

                if (ix < ixMax)
                {
                    DrawGridLine(AnalogGraphPresenter, ix, iyMax - 1, true);
                    tmpb = true;
                }

                if (iy < iyMax)
                {
                    DrawGridLine(AnalogGraphPresenter, ixMax - 1, iy, false);
                    tmpb = true;
                }

                j++;
            }
        }

        /// <summary>
        /// Draws a dotted line from 0 to iy (vertical) or from 0 to ix (horizontal) at the given
        /// cross position, lighting AnalogGridFullDots pixels in every 4. With one lit pixel each
        /// dash is a single DrawPoint; longer dashes use line calls clipped at the end.
        /// </summary>
        private void DrawGridLine(IGraphDrawing grp, int ix, int iy, bool vertical)
        {
            int j;

            if (vertical)
            {
                for (j = 0; j <= iy; j += AnalogGridEmptyDots + AnalogGridFullDots)
                {
                    int tmpy = j + AnalogGridFullDots - 1;

                    if (tmpy > iy)
                    {
                        tmpy = iy;
                    }

                    if (tmpy == j)
                    {
                        grp.DrawPoint(ix, j);
                    }
                    else
                    {
                        grp.DrawVerticalLine(ix, j, tmpy);
                    }
                }

            }
            else
            {
                for (j = 0; j <= ix; j += AnalogGridEmptyDots + AnalogGridFullDots)
                {
                    int tmpx = j + AnalogGridFullDots - 1;

                    if (tmpx > ix)
                    {
                        tmpx = ix;
                    }
                    
                    if (tmpx == j)
                    {
                        grp.DrawPoint(j, iy);
                    }
                    else
                    {
                        grp.DrawHorizontalLine(j, tmpx, iy);
                    }
                }
            }
        }

        /// <summary>
        /// Maps each value so that, at shift 0.5, ymax sits at the top and ymin at the bottom, then
        /// moves everything by height * (shift - 0.5). With height 400 and range 0..10000, value
        /// 5000 lands at y 200 and 10000 at y 0; shift 0.7 moves both 80 pixels down. Ranges under
        /// 10 units and widths of 4 pixels or less are not drawn.
        /// </summary>
        private void RenderAnalogSignal(double[] DataMin, double[] DataMax, double ymin, double ymax, double yshiftfactor, Color clr)
        {
            AnalogGraphPresenter.SetParameter(IGraphDrawingParameters.igdpDrawColor, clr);

            int tmplen = TLength;
            int tmpdatalen = XEnd + 1 - XBegin;
            if (tmplen <= DigitalChannelSignalPad || tmpdatalen <= 0)
            {
                return;
            }

            double ydelta = ymax - ymin;

            if (Math.Abs(ydelta) < 10)
            {
                return;
            }

            double ycoefval = (ymax + ymin) / 2;


            double gh = AnalogGraphSize.Height;
            double gy0 = gh / 2;
            double gct = gh * (yshiftfactor - 0.5);

            int ox = 0;
            int oy = 0;
            int curX = 0;
            double sy = 0;
            double vy = 0;
            int scurY = 0;

            int i;

            #region less points

            // Fewer bins than pixels: draws a polyline through each bin at its IndirectBuf x. The
            // first point is joined to itself because ox starts at 0 and oy takes its own y.
            if (tmpdatalen <= tmplen)
            {
                for (i = 0; i < IndirectBufLength; i++)
                {
                    curX = IndirectBuf[i];
                    sy = DataMin[i];
                    vy = gy0 - ((sy - ycoefval) * gh / ydelta) + gct;
                    scurY = (int)Math.Floor(vy);
                    if (i == 0)
                    {
                        oy = scurY;
                    }

                    AnalogGraphPresenter.DrawLine(ox, oy, curX, scurY);
                    ox = curX;
                    oy = scurY;
                }
                return;
            }

            #endregion

            #region more points

            // More bins than pixels: draws one segment per pixel column. Each segment ends at
            // whichever of the column's min or max is farther from the previous y, so spikes
            // inside a column still reach their extreme.
            double sminy = 0;
            double smaxy = 0;
            double vminy = 0;
            double vmaxy;
            int scurminY = 0;

            for (curX = 0; curX < tmplen; curX++)
            {
                sminy = DataMin[curX];
                smaxy = DataMax[curX];
                vminy = gy0 - ((sminy - ycoefval) * gh / ydelta) + gct;
                vmaxy = gy0 - ((smaxy - ycoefval) * gh / ydelta) + gct;
                scurminY = (int)Math.Floor(vminy);
                int scurMaxY = (int)Math.Floor(vmaxy);

                if (curX == 0)
                {
                    oy = scurMaxY;
                }

                if (Math.Abs(scurMaxY - oy) < Math.Abs(scurminY - oy))
                {
                    scurMaxY = scurminY;
                }

                AnalogGraphPresenter.DrawLine(ox, oy, curX, scurMaxY);
                ox = curX;
                oy = scurMaxY;
            }
            #endregion
        }

        /// <summary>
        /// Places one vertical cursor line by scaling the bin into w pixels; with bins 0..999 on
        /// 500 pixels, bin 500 lands at x 250. The line is hidden when no measure is loaded or the
        /// cursor is outside the window.
        /// </summary>
        private void RenderOneCursor(Line Ln, CursorType ct, int w, int h)
        {
            int cpos = UsedCursorGroup.GetCursorPositionSamples(ct);
            bool inview = UsedMeasure != null && cpos >= XBegin && cpos <= XEnd;
            if (!inview)
            {
                Ln.Visibility = Visibility.Hidden;
                return;
            }
            int posX = (int)Math.Floor((double)(cpos - XBegin) * (double)w / (XEnd - XBegin + 1));
            int tmppos = 0;

            Ln.X1 = posX + tmppos;
            Ln.X2 = posX + tmppos;
            Ln.Y1 = 0;
            Ln.Y2 = h - 1;
            Ln.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Redraws the cursor letters and the three cursor lines, skipped under the same conditions
        /// as RenderGraphs.
        /// </summary>
        private void RenderAnalogCursors()
        {
            bool norendering = AnalogDisableRendering || AnalogGraphVisible != Visibility.Visible ||
                 AnalogGraphPresenter == null;
            if (norendering)
            {
                return;
            }

            PrepareXACursorLegend();

            int h = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelHeight);
            int w = (int)AnalogGraphPresenter.GetParameter(IGraphDrawingParameters.igdpPixelWidth);

            RenderOneCursor(ACursorX, CursorType.X, w, h);
            RenderOneCursor(ACursorY, CursorType.Y, w, h);
            RenderOneCursor(ACursorZ, CursorType.Z, w, h);
        }

        /// <summary>
        /// Adds one cursor letter centred over the cursor's x. The scaled position is clamped to
        /// 0..w-1, moved left by half the 10-pixel box, then kept at 0 or above and at most w - 5.
        /// Nothing is added for a canvas narrower than the box or a cursor outside the window, and
        /// a one-bin window puts the letter at the left.
        /// </summary>
        private void CursorLegend(Canvas cnv, CursorType ct, string crs, Brush cbr)
        {
            const int cMargin = XCursorLegendBox/2;
            const double cBox = cMargin*2;
            double w = cnv.Width;

            if (w < cBox)
            {
                return;
            }

            int cpos = UsedCursorGroup.GetCursorPositionSamples(ct);
            if (cpos < XBegin || cpos > XEnd)
            {
                return;
            }

            double curPos = 0;

            if (XBegin != XEnd)
            {
                curPos = (cpos - XBegin)*w/(XEnd - XBegin + 1);
                if (curPos < 0)
                {
                    curPos = 0;
                }
                if (curPos > w - 1)
                {
                    curPos = w - 1;
                }
            }

            var tb = new TextBlock
            {
                Height = cnv.ActualHeight,
                Width = cBox,
                Foreground = cbr,
                Text = crs,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };

            cnv.Children.Add(tb);

            curPos -= cMargin;

            if (curPos < 0)
            {
                curPos = 0;
            }
            if (curPos + cMargin > w)
            {
                curPos = w - cMargin;
            }

            Canvas.SetLeft(tb, curPos);
            Canvas.SetTop(tb, 0);
        }

        /// <summary>
        /// Clears previous letters even when no measure is loaded. Letters are added Z, Y, X, so X
        /// is the last child and is drawn on top where letters overlap.
        /// </summary>
        private void PrepareXACursorLegend()
        {
            if (XAnalogCursorLegendCanvas != null)
            {
                if (XAnalogCursorLegendHeight == 0)
                {
                    RecalcContainers();
                }

                XAnalogCursorLegendCanvas.Children.Clear();

                if (UsedMeasure == null || SamplingRate == 0)
                {
                    return;
                }

                XAnalogCursorLegendCanvas.Height = XAnalogCursorLegendHeight;
                XAnalogCursorLegendCanvas.Width = AnalogGraphSize.Width;

                CursorLegend(XAnalogCursorLegendCanvas, CursorType.Z, "Z", Constants.CursorZColor);
                CursorLegend(XAnalogCursorLegendCanvas, CursorType.Y, "Y", Constants.CursorYColor);
                CursorLegend(XAnalogCursorLegendCanvas, CursorType.X, "X", Constants.CursorXColor);
            }
        }

        /// <summary>
        /// Labels the four inner column lines with frequencies from Measure.FftXunitLinear. Values
        /// are scaled by the factor Helpers.GetProperUnit picks for the end frequency, whose prefix
        /// also builds the [..Hz] unit text. Each 40-pixel label is centred on its line: width 500
        /// gives lines at 100..400 and labels starting at 80, 180, 280 and 380.
        /// </summary>
        private void PrepareXALegend()
        {
            if (XAnalogLegendHeight == 0)
            {
                RecalcContainers();
            }

            XAnalogLegendCanvas.Children.Clear();

            if (UsedMeasure == null || SamplingRate == 0)
            {
                return;
            }

            XAnalogLegendCanvas.Height = XAnalogLegendHeight;
            XAnalogLegendCanvas.Width = AnalogGraphSize.Width;

            double d = AnalogGraphSize.Width / AnalogGraphHorizontalSlots;

            string tmpWord;
            double factor;
            double beginUnit =Measure.FftXunitLinear(XBegin, SamplingRate, BufferLength);
            double endUnit = Measure.FftXunitLinear(XEnd, SamplingRate, BufferLength);
            factor = Helpers.GetProperUnit(endUnit, out tmpWord);
            beginUnit *= factor;
            endUnit *= factor;
            double partUnit = (endUnit - beginUnit) / AnalogGraphHorizontalSlots;
            XALegendUnit = string.Concat("[", tmpWord, "Hz]");

            for (int i = 1; i < AnalogGraphHorizontalSlots; i++)
            {
                var tb = new TextBlock
                {
                    Height = XAnalogLegendHeight,
                    Width = XLegendBoxWidth,
                    Foreground = (Brush)Brushes.Black,
                    Text = Helpers.RoundInUnit(beginUnit + i * partUnit).ToString(),
                    TextAlignment = TextAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top
                };

                XAnalogLegendCanvas.Children.Add(tb);

                Canvas.SetLeft(tb, i * d - XLegendBoxWidth/2);
                Canvas.SetTop(tb, 0);
            }
        }

        /// <summary>
        /// Builds the channel A value labels on a canvas 21 rows tall, twice the 10 graph rows plus
        /// one, so they can slide with the shift factor. Without a fixed range one row is GainA *
        /// ProbeA / 2, e.g. 2000 * 1 / 2 = 1000, so YAmin becomes 0 and YAmax 10000. With a fixed
        /// range the bounds are put in order and split into 10 rows from YAmin. Nineteen labels run
        /// from row index 14 down to -4.
        /// </summary>
        private void PrepareYALegend()
        {
            if (YALegendWidth == 0)
            {
                RecalcContainers();
            }

            YALegendCanvas.Children.Clear();
            YALegendCanvas.Width = YALegendWidth;
            double slotheight = AnalogGridSlotHeight;
            YALegendCanvas.Height = slotheight * (2 * AnalogGraphVerticalSlots + 1);

            double hDelta;
            string tmpWord;
            double factor;
            double hRef = 0;
            if (YRangeFixed)
            {
                if (YAmax <= YAmin)
                {
                    double tmp = YAmin;
                    YAmin = YAmax;
                    YAmax = tmp;
                }
                hDelta = (YAmax - YAmin) / AnalogGraphVerticalSlots;
                hRef = YAmin;
            }
            else
            {
                hDelta = GainA * ProbeA / 2;
                YAmax = hDelta * AnalogGraphVerticalSlots;
                YAmin = 0;
            }
            // The unit prefix is chosen from YAmax / 1000, and the same factor and division by
            // 1000 are applied to every label value.
            factor = Helpers.GetProperUnit(YAmax / 1000, out tmpWord);
            YALegendUnit = string.Concat("[", tmpWord, "V]");
            int hIndex = (int)(AnalogGraphVerticalSlots * 1.5 - 1);
            int voffIndex = 1;
            while (hIndex >= -(AnalogGraphVerticalSlots * 0.5 - 1))
            {
                var tb = new TextBlock
                    {
                        Width = YALegendWidth - 2,
                        Foreground = (Brush) Brushes.Black,
                        Text = Helpers.RoundInUnit((hRef + hIndex * hDelta) * factor / 1000).ToString(),
                        TextAlignment = TextAlignment.Right,
                        VerticalAlignment = VerticalAlignment.Top
                    };

                YALegendCanvas.Children.Add(tb);

                Canvas.SetLeft(tb, 0);
                Canvas.SetTop(tb, voffIndex * slotheight + YLegendVShift);
                hIndex--;
                voffIndex++;
            }

            ShiftYALegend();
        }

        /// <summary>
        /// Same construction as PrepareYALegend, for channel B, with labels left-aligned two pixels
        /// from the edge.
        /// </summary>
        private void PrepareYBLegend()
        {
            if (YBLegendWidth == 0)
            {
                RecalcContainers();
            }

            YBLegendCanvas.Children.Clear();
            YBLegendCanvas.Width = YBLegendWidth;
            double slotheight = AnalogGridSlotHeight;
            YBLegendCanvas.Height = slotheight * (2 * AnalogGraphVerticalSlots + 1);

            double hDelta;
            string tmpWord;
            double factor;
            double hRef = 0;
            if (YRangeFixed)
            {
                if (YBmax <= YBmin)
                {
                    double tmp = YBmin;
                    YBmin = YBmax;
                    YBmax = tmp;
                }
                hDelta = (YBmax - YBmin) / AnalogGraphVerticalSlots;
                hRef = YBmin;
            }
            else
            {
                hDelta = GainB * ProbeB / 2;
                YBmax = hDelta * AnalogGraphVerticalSlots;
                YBmin = 0;
            }
            factor = Helpers.GetProperUnit(YBmax / 1000, out tmpWord);
            YBLegendUnit = string.Concat("[", tmpWord, "V]");
            int hIndex = (int)(AnalogGraphVerticalSlots * 1.5 - 1);
            int voffIndex = 1;
            while (hIndex >= -(AnalogGraphVerticalSlots * 0.5 - 1))
            {
                var tb = new TextBlock
                {
                    Width = YBLegendWidth - 2,
                    Foreground = (Brush)Brushes.Black,
                    Text = Helpers.RoundInUnit((hRef + hIndex * hDelta) * factor / 1000).ToString(),
                    TextAlignment = TextAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top
                };

                YBLegendCanvas.Children.Add(tb);

                Canvas.SetLeft(tb, 2);
                Canvas.SetTop(tb, voffIndex * slotheight + YLegendVShift);
                hIndex--;
                voffIndex++;
            }

            ShiftYBLegend();
        }

        /// <summary>
        /// Moves the label canvas by height * (shift - 0.5) - height / 2 and shows only labels that
        /// fit wholly inside the graph. With height 400 and shift 0.5, the canvas rises by 200 and
        /// the visible band is 200..600 in canvas units. The label at row 6 (top 234) shows, while
        /// rows 5 (top 194) and 15 (top 594) are hidden, leaving indexes 9 down to 1.
        /// </summary>
        private void ShiftYALegend()
        {
            if (AnalogGraphPresenter != null)
            {
                double slotheight = AnalogGridSlotHeight;
                double gh = slotheight * AnalogGraphVerticalSlots;
                double gct = gh * (YAShiftFactor - 0.5);
                double up = gct - gh / 2;

                YALegendCanvas.Margin = new Thickness(0, up, 0, 0);

                up = -up;
                double low = up + gh;

                foreach (object o in YALegendCanvas.Children)
                {
                    var tb = o as TextBlock;
                    if (tb != null)
                    {
                        double tbtop = Canvas.GetTop(tb) - YLegendVMargin;
                        double tmph = tbtop + 2 * Math.Abs(YLegendVShift) + 2 * YLegendVMargin;
                        if (tbtop > up && tmph < low)
                        {
                            tb.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            tb.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Channel B counterpart of ShiftYALegend, driven by YBShiftFactor.
        /// </summary>
        private void ShiftYBLegend()
        {
            if (AnalogGraphPresenter != null)
            {
                double slotheight = AnalogGridSlotHeight;
                double gh = slotheight * AnalogGraphVerticalSlots;
                double gct = gh * (YBShiftFactor - 0.5);
                double up = gct - gh / 2;

                YBLegendCanvas.Margin = new Thickness(0, up, 0, 0);

                up = -up;
                double low = up + gh;

                foreach (object o in YBLegendCanvas.Children)
                {
                    var tb = o as TextBlock;
                    if (tb != null)
                    {
                        double tbtop = Canvas.GetTop(tb) - YLegendVMargin;
                        double tmph = tbtop + 2 * Math.Abs(YLegendVShift) + 2 * YLegendVMargin;
                        if (tbtop > up && tmph < low)
                        {
                            tb.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            tb.Visibility = Visibility.Hidden;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the visible bins into per-pixel values for iwidth columns, scaled by the probe
        /// multipliers. It rebuilds only when force is set or the width or window changed.
        /// </summary>
        private void PrepareBuffers(int iwidth, bool force)
        {
            if (UsedMeasure == null)
            {
                return;
            }

            TLength = iwidth;
            int tmpdatalen = XEnd + 1 - XBegin;
            if (iwidth <= DigitalChannelSignalPad || tmpdatalen <= 0)
            {
                return;
            }

            if (force || TLength != LastTLength || XBegin != LastXBegin || XEnd != LastXEnd)
            {
                LastTLength = TLength;
                LastXBegin = XBegin;
                LastXEnd = XEnd;

                #region prepare screenbuffers

                IndirectBufLength = 0;

                int currentx;
                int i;
                double asample = 0;
                double bsample = 0;

                double wd = iwidth;
                double wt = tmpdatalen;

                #region less samples, than pixels

                // Fewer bins than pixels: bin i gets x = floor(i * width / bins). The loop runs
                // one entry past the window, so the line reaches the right edge, and past the
                // buffer end ExtraPosOffset pulls the index back to the last bin.
                if (tmpdatalen <= iwidth)
                {
                    int ExtraPosOffset = 0;
                    for (i = 0; i <= tmpdatalen; i++)
                    {
                        if ((i + XBegin) >= BufferLength)
                        {
                            ExtraPosOffset = BufferLength - (i + XBegin + 1);
                        }
                        currentx = (int)Math.Floor(i * wd / wt);

                        // If a buffer is null, the previous asample/bsample value is stored again,
                        // so TDataA/TDataB may hold stale values for a missing channel.
                        if (AnalogDataBufferA != null)
                        {
                            asample = ProbeA * AnalogDataBufferA[i + XBegin + ExtraPosOffset];
                        }

                        if (AnalogDataBufferB != null)
                        {
                            bsample = ProbeB * AnalogDataBufferB[i + XBegin + ExtraPosOffset];
                        }

                        TDataAMin[IndirectBufLength] = asample;
                        TDataBMin[IndirectBufLength] = bsample;
                        TDataABMin[IndirectBufLength] = asample + bsample;

                        IndirectBuf[IndirectBufLength] = currentx;
                        IndirectBufLength++;
                    }
                    return;
                }

                #endregion

                #region more samples, than pixels

                // More bins than pixels: column c covers bins from the previous boundary up to
                // XBegin + floor((c + 1) * bins / width), capped at XEnd. With 1000 bins on 400
                // pixels, column 0 takes bins 0 and 1 and column 1 takes bins 2 to 4. Min and max
                // start from the column's first bin and are widened by the rest.
                double amin = 0;
                double amax = 0;
                double bmin = 0;
                double bmax = 0;

                double abmin, abmax;
                int xtmp;

                int[] stmpx = new int[32];
                int[] stmpy = new int[32];

                currentx = 0;

                xtmp = XBegin;

                for (; currentx < iwidth; currentx++)
                {
                    Array.Clear(stmpx, 0, 32);
                    Array.Clear(stmpy, 0, 32);

                    if (AnalogDataBufferA != null)
                    {
                        amin = amax = ProbeA * (AnalogDataBufferA[xtmp]);
                    }

                    if (AnalogDataBufferB != null)
                    {
                        bmin = bmax = ProbeB * (AnalogDataBufferB[xtmp]);
                    }

                    abmin = abmax = amin + bmin;

                    i = XBegin + (int)
                        (Math.Floor((currentx + 1) * wt / wd));

                    if (i > XEnd)
                    {
                        i = XEnd;
                    }

                    for (int k = xtmp + 1; k < i; k++)
                    {
                        if (AnalogDataBufferA != null)
                        {
                            asample = ProbeA * AnalogDataBufferA[k];
                        }

                        if (AnalogDataBufferB != null)
                        {
                            bsample = ProbeB * AnalogDataBufferB[k];
                        }

                        if (asample < amin)
                        {
                            amin = asample;
                        }
                        else if (asample > amax)
                        {
                            amax = asample;
                        }

                        if (bsample < bmin)
                        {
                            bmin = bsample;
                        }
                        else if (bsample > bmax)
                        {
                            bmax = bsample;
                        }

                        if (asample + bsample < abmin)
                        {
                            abmin = asample + bsample;
                        }
                        else if (asample + bsample > abmax)
                        {
                            abmax = asample + bsample;
                        }
                    }

                    TDataAMin[currentx] = amin;
                    TDataAMax[currentx] = amax;
                    TDataBMin[currentx] = bmin;
                    TDataBMax[currentx] = bmax;
                    TDataABMin[currentx] = abmin;
                    TDataABMax[currentx] = abmax;

                    xtmp = i;
                }

                #endregion

                #endregion
            }
        }

        /// <summary>
        /// Reports whether rectangle selection mode is armed.
        /// </summary>
        public override bool ZoomAreaChecked()
        {
            return ZoomAreaMode;
        }

        /// <summary>
        /// Without a measure nothing can zoom. Zooming in and rectangle zoom need a window wider
        /// than 10 bins, zooming out needs a window short of the full buffer, and zooming to
        /// cursors needs a positive X-to-Y difference from the cursor group.
        /// </summary>
        public override bool CanZoom(ZoomType zt)
        {
            if (UsedMeasure == null)
            {
                return false;
            }

            switch (zt)
            {
                case ZoomType.ztAll:
                    {
                        return true;
                    }

                case ZoomType.ztIn:
                    {
                        return (XEnd - XBegin) > 10;
                    }

                case ZoomType.ztOut:
                    {
                        return XBegin > 0 || XEnd < BufferLength - 1;
                    }

                case ZoomType.ztInXY:
                    {
                        return UsedCursorGroup.GetCursorDifferenceSamples(CursorType.X,CursorType.Y) > 0;
                    }

                case ZoomType.ztArea:
                    {
                        return (XEnd - XBegin) > 10;
                    }
            }
            return false;
        }

        /// <summary>
        /// Zoom in halves the window around its midpoint: 0..1000 with mult 1 becomes 250..750.
        /// Zoom out doubles it, so 500 ± 1000 is then clamped to the buffer. Zoom to cursors spans
        /// X to Y in order, zoom all restores the full buffer and gain-based Y ranges, and area
        /// only toggles selection mode without a redraw. Results are clamped, edge-snapped and
        /// flagged, and the base class is told in every case.
        /// </summary>
        public override void Zoom(ZoomType zt, int mult)
        {
            RenderChangeType rc = RenderChangeType.rctNone;

            int tmpviewport = XEnd - XBegin;
            int tmpxmid = XBegin + tmpviewport / 2;
            int tmpMargin = tmpviewport / (4 * mult);
            int tmpHalfMargin = tmpviewport * mult;

            switch (zt)
            {
                case ZoomType.ztAll:
                    {
                        XBegin = 0;
                        XEnd = BufferLength - 1;
                        YRangeFixed = false;
                        rc = RenderChangeType.rctXRegion |
                             RenderChangeType.rctYRegion;
                        break;
                    }

                case ZoomType.ztIn:
                    {
                        XBegin = tmpxmid - tmpMargin;
                        XEnd = tmpxmid + tmpMargin;
                        rc = RenderChangeType.rctXRegion;
                        break;
                    }

                case ZoomType.ztOut:
                    {
                        XBegin = tmpxmid - tmpHalfMargin;
                        XEnd = tmpxmid + tmpHalfMargin;
                        rc = RenderChangeType.rctXRegion;
                        break;
                    }
                case ZoomType.ztInXY:
                    {
                        XBegin = UsedCursorGroup.GetCursorPositionSamples(CursorType.X);
                        XEnd = UsedCursorGroup.GetCursorPositionSamples(CursorType.Y);
                        if (XBegin > XEnd)
                        {
                            int tmp = XEnd;
                            XEnd = XBegin;
                            XBegin = tmp;
                        }
                        rc = RenderChangeType.rctXRegion;
                        break;
                    }
                case ZoomType.ztArea:
                    {
                        ZoomAreaMode = !ZoomAreaMode;
                        break;
                    }
            }

            // Clamping goes through the XBegin and XEnd setters, so each adjustment also refreshes
            // the scrollbar.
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

            rc |= RoundZoomBounds(zt);

            if (rc != RenderChangeType.rctNone)
            {
                PendingRenderingRequests |= rc;
                RequestRenderGraphs();
            }

            base.Zoom(zt, mult);
        }

        /// <summary>
        /// Converts the selected rectangle into a new bin window and new Y ranges for both
        /// channels, with image y flipped so the top of the rectangle maps to the larger value.
        /// With w 500, h 400, bins 0..1000 and YA 0..10000, x 100..300 gives bins 200..600 and y
        /// 100..200 gives YA 5000..7500. Degenerate rectangles or ranges leave the view unchanged;
        /// success fixes the Y range so the legends keep these bounds.
        /// </summary>
        private void ZoomToArea(double w, double h)
        {
            if (w <= 0 || h <= 0)
            {
                return;
            }

            if (XEnd <= XBegin)
            {
                return;
            }

            if (YAmax <= YAmin)
            {
                return;
            }

            if (YBmax <= YBmin)
            {
                return;
            }

            double x1, x2, y1, y2, oy1, oy2;

            if (StartZoomAreaPoint.X < EndZoomAreaPoint.X)
            {
                x1 = StartZoomAreaPoint.X;
                x2 = EndZoomAreaPoint.X;
            }
            else
            {
                x2 = StartZoomAreaPoint.X;
                x1 = EndZoomAreaPoint.X;
            }

            if (StartZoomAreaPoint.Y < EndZoomAreaPoint.Y)
            {
                oy1 = StartZoomAreaPoint.Y;
                oy2 = EndZoomAreaPoint.Y;
            }
            else
            {
                oy2 = StartZoomAreaPoint.Y;
                oy1 = EndZoomAreaPoint.Y;
            }

            y1 = h - oy1;
            y2 = h - oy2;

            if (x1 >= w)
            {
                x1 = w - 1;
            }
            if (x2 >= w)
            {
                x2 = w - 1;
            }

            if (y2 >= h)
            {
                y2 = h - 1;
            }
            if (y1 >= h)
            {
                y1 = h - 1;
            }

            if (x1 < 0)
            {
                x1 = 0;
            }
            if (x2 < 0)
            {
                x2 = 0;
            }

            if (y2 < 0)
            {
                y2 = 0;
            }
            if (y1 < 0)
            {
                y1 = 0;
            }

            if (x1 >= x2 || y2 >= y1)
            {
                return;
            }

            int newXBegin = (int)Math.Round(XBegin + (XEnd - XBegin) * x1 / w, 0);
            int newXEnd = (int)Math.Round(XBegin + (XEnd - XBegin) * x2 / w, 0);
            
            // Y bounds are rounded to whole units.
            double newYAmin = (int)Math.Round(YAmin + (YAmax - YAmin) * y2 / h, 0);
            double newYAmax = (int)Math.Round(YAmin + (YAmax - YAmin) * y1 / h, 0);

            double newYBmin = (int)Math.Round(YBmin + (YBmax - YBmin) * y2 / h, 0);
            double newYBmax = (int)Math.Round(YBmin + (YBmax - YBmin) * y1 / h, 0);

            if (newYAmin >= newYAmax)
            {
                return;
            }

            if (newYBmin >= newYBmax)
            {
                return;
            }

            if (newXBegin >= newXEnd)
            {
                return;
            }

            if (newXBegin >= BufferLength)
            {
                newXBegin = BufferLength - 1;
            }
            if (newXBegin < 0)
            {
                newXBegin = 0;
            }

            if (newXEnd >= BufferLength)
            {
                newXEnd = BufferLength - 1;
            }
            if (newXEnd < 0)
            {
                newXEnd = 0;
            }

            if (newXBegin >= newXEnd)
            {
                return;
            }

            XBegin = newXBegin;
            XEnd = newXEnd;

            YAmin = newYAmin;
            YAmax = newYAmax;
            YBmin = newYBmin;
            YBmax = newYBmax;

            YRangeFixed = true;

            PendingRenderingRequests |= RenderChangeType.rctXRegion |
                                        RenderChangeType.rctYRegion;
            RequestRenderGraphs();
        }

        /// <summary>
        /// Once a measure is loaded, every cursor except T can be jumped to.
        /// </summary>
        public override bool CanJumpToCursor(CursorType ct)
        {
            if (UsedMeasure == null)
            {
                return false;
            }

            if (ct == CursorType.T)
            {
                return false;
            }

            return true;
        }

        public override void JumpToCursor(CursorType ct)
        {
            JumpToPos(UsedCursorGroup.GetCursorPositionSamples(ct), true);
        }

        private void JumpToXBeginVal()
        {
            if (!DisableXRangePropagation)
            {
                JumpToPos(XBeginVal, false);
            }
        }

        /// <summary>
        /// Moves the window while keeping its width, starting at cpos or centred on it when adj is
        /// set, and slides it back inside the buffer. With 1000 bins, a window width of 200 and
        /// cpos 950 centred, 850..1050 becomes 799..999. A window wider than the buffer ends up
        /// clamped to 0..BufferLength - 1.
        /// </summary>
        public override void JumpToPos(int cpos, bool adj)
        {
            int tmpViewPort = XEnd - XBegin;
            int newXBegin = adj ? cpos - tmpViewPort / 2 : cpos;
            int newXEnd = newXBegin + tmpViewPort;

            if (newXBegin < 0)
            {
                newXEnd += -newXBegin;
                newXBegin = 0;
            }

            if (newXEnd >= BufferLength)
            {
                newXBegin -= newXEnd - BufferLength + 1;
                newXEnd = BufferLength - 1;
            }

            if (newXBegin < 0)
            {
                newXBegin = 0;
            }

            if (newXEnd >= BufferLength)
            {
                newXEnd = BufferLength - 1;
                if (newXEnd < newXBegin)
                {
                    newXEnd = newXBegin;
                }
            }

            XBegin = newXBegin;
            XEnd = newXEnd;

            PendingRenderingRequests |= RenderChangeType.rctXRegion;
            RequestRenderGraphs();
        }

        /// <summary>
        /// Snaps window edges to the buffer ends when they fall within a thousandth of its length.
        /// This applies only to buffers of 2000 bins or more and not to rectangle zoom. With 8192
        /// bins the snap distance is 8, so XBegin 5 becomes 0 and an XEnd above 8183 becomes 8191.
        /// </summary>
        private RenderChangeType RoundZoomBounds(ZoomType zt)
        {
            int SideBoundSnapArea = BufferLength / 1000;
            int SideBoundSnapMinimalLength = 2000;

            RenderChangeType rt = RenderChangeType.rctNone;

            if (BufferLength < SideBoundSnapMinimalLength)
            {
                return rt;
            }

            if (zt == ZoomType.ztArea)
            {
                return rt;
            }

            if (XBegin < SideBoundSnapArea)
            {
                XBegin = 0;
                rt |= RenderChangeType.rctXRegion;
            }

            if (XEnd > BufferLength - 1 - SideBoundSnapArea)
            {
                XEnd = BufferLength - 1;
                if (XEnd < XBegin)
                {
                    XEnd = XBegin;
                }
                rt |= RenderChangeType.rctXRegion;
            }

            return rt;
        }

        /// <summary>
        /// Maps a pixel x to a bin by flooring and sets the cursor in the group directly; x 5 on
        /// 600 pixels over 1024 bins gives bin 8. Positions outside 0..w are ignored.
        /// </summary>
        private void InitCursorSamplesPosition(CursorType ct, double rpos, double w)
        {
            if (w <= 0 || rpos < 0 || rpos >= w)
            {
                return;
            }

            int len = XEnd - XBegin + 1;
            var current = (int) Math.Floor(rpos*len/w);
            if (current >= len)
            {
                current = len - 1;
            }
            if (current < 0)
            {
                current = 0;
            }

            int seteddata = XBegin + current;
            if (seteddata < XBegin)
            {
                seteddata = XBegin;
            }
            if (seteddata > XEnd)
            {
                seteddata = XEnd;
            }

            UsedCursorGroup.SetCursorPositionSamples(ct, seteddata);
        }

        /// <summary>
        /// Works like InitCursorSamplesPosition but adds half a bin's pixel width before flooring,
        /// so a click picks the bin whose start is nearest; 10 bins on 500 pixels turn x 40 into
        /// bin 1 rather than 0. The position is not stored here but published as NewCursorPosition.
        /// </summary>
        private void SetCursorSamplesPosition(CursorType ct, double rpos, double w)
        {
            if (w <= 0 || rpos < 0 || rpos >= w)
            {
                return;
            }

            int len = XEnd - XBegin + 1;
            double halfUpperInterval = w/len/2;
            double tmp = rpos + halfUpperInterval;
            if (tmp >= w)
            {
                tmp = w - 1;
            }
            if (tmp < 0)
            {
                tmp = 0;
            }
            int current = (int) Math.Floor(tmp*len/w);
            if (current >= len)
            {
                current = len - 1;
            }
            if (current < 0)
            {
                current = 0;
            }

            int seteddata = XBegin + current;
            if (seteddata < XBegin)
            {
                seteddata = XBegin;
            }
            if (seteddata > XEnd)
            {
                seteddata = XEnd;
            }

            Coordinator.LocalEventAggregator.GetEvent<NewCursorPosition>().Publish(new Tuple<bool, CursorType, int, CursorGroup>(true, ct, seteddata,UsedCursorGroup));
        }

        /// <summary>
        /// A release during a rectangle selection clamps the end point, zooms if allowed and ends
        /// the selection. Other releases set cursors: left moves X (Z with Ctrl), right moves Y
        /// unless Ctrl is held, and middle moves Z. A press with selection mode armed on the graph
        /// image records the start, captures the mouse and shows the start lines.
        /// </summary>
        public void MouseButton(object sender, MouseButtonEventArgs e, bool up)
        {
            var img = sender as Image;
            if (img != null)
            {
                bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

                if (up)
                {
                    if (ZoomAreaSelectionStarted)
                    {
                        if (img.Source == AnalogGraphImageSource)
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

                            if (CanZoom(ZoomType.ztArea))
                            {
                                ZoomToArea(img.ActualWidth, img.ActualHeight);
                            }
                        }

                        // Capture is released and the mode disarmed even when the release landed
                        // on another image.
                        Mouse.Capture(null);
                        ZoomAreaSelectionStarted = false;
                        ZoomAreaMode = false;               
                        CalculateSelectionArea(1);

                        return;
                    }

                    double w = img.ActualWidth;

                    if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                    {
                        if (ctrl)
                        {
                            SetCursorSamplesPosition(CursorType.Z, e.GetPosition(img).X, w);
                        }
                        else
                        {
                            SetCursorSamplesPosition(CursorType.X, e.GetPosition(img).X, w);
                        }
                    }
                    if (e.ChangedButton == System.Windows.Input.MouseButton.Right && !ctrl)
                    {
                        SetCursorSamplesPosition(CursorType.Y, e.GetPosition(img).X, w);
                    }
                    if (e.ChangedButton == System.Windows.Input.MouseButton.Middle)
                    {
                        SetCursorSamplesPosition(CursorType.Z, e.GetPosition(img).X, w);
                    }


                }
                else
                {
                    if (ZoomAreaMode && !ZoomAreaSelectionStarted)
                    {
                        if (img.Source == AnalogGraphImageSource)
                        {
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

                            Mouse.Capture(img);
                            ZoomAreaSelectionStarted = true;
                            // Selection mode is disarmed at once, so one armed toggle yields a
                            // single rectangle.
                            ZoomAreaMode = false;
                            CalculateSelectionArea(-1);
                            return;
                        }
                    }
                }
            }

            // Reached by every press or release that did not start or finish a selection, cursor
            // clicks included. Any such click therefore disarms selection mode and hides the start
            // lines.
            ZoomAreaMode = false;

            if (ZoomAreaSelectionStarted)
            {
                Mouse.Capture(null);
            }
            ZoomAreaSelectionStarted = false;                
            CalculateSelectionArea(1);
        }

        /// <summary>
        /// Ctrl+wheel zooms by one step when CanZoom allows: wheel up zooms in, wheel down zooms
        /// out. Without Ctrl the event is ignored.
        /// </summary>
        public void MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var img = sender as Image;
            if (img != null)
            {
                bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

                if (!ctrl)
                {
                    return;
                }

                int delta = e.Delta;

                if (delta > 0)
                {
                    if (CanZoom(ZoomType.ztIn))
                    {
                        Zoom(ZoomType.ztIn, 1);
                    }
                }
                else if (delta < 0)
                {
                    if (CanZoom(ZoomType.ztOut))
                    {
                        Zoom(ZoomType.ztOut, 1);
                    }
                }

            }
        }

        /// <summary>
        /// Moves the crosshair lines to the pointer over the graph and, during a rectangle
        /// selection, updates its end point; Leave hides the crosshair.
        /// </summary>
        public void MouseMovement(object sender, MouseEventArgs e, MouseMoveType mmt)
        {
            var img = sender as Image;
            if (img != null)
            {
                if (img.Source == AnalogGraphImageSource)
                {
                    Point imgPosition = e.GetPosition(AnalogGraphContener);

                    if (ZoomAreaSelectionStarted)
                    {
                        EndZoomAreaPoint = imgPosition;
                        CalculateSelectionArea(0);
                    }

                    switch (mmt)
                    {
                        case MouseMoveType.Enter:
                            {
                                ALineCursorY.X1 = 0;
                                ALineCursorY.X2 = AnalogGraphContener.ActualWidth;
                                ALineCursorY.Y1 = ALineCursorY.Y2 = imgPosition.Y;

                                ALineCursorX.Y1 = 0;
                                ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
                                ALineCursorX.X1 = ALineCursorX.X2 = imgPosition.X;

                                ALineCursorY.Visibility = ALineCursorX.Visibility = Visibility.Visible;
                                break;
                            }

                        case MouseMoveType.Leave:
                            {
                                ALineCursorY.Visibility = ALineCursorX.Visibility = Visibility.Hidden;
                                break;
                            }

                        case MouseMoveType.Move:
                            {
                                ALineCursorY.X1 = 0;
                                ALineCursorY.X2 = AnalogGraphContener.ActualWidth;
                                ALineCursorY.Y1 = ALineCursorY.Y2 = imgPosition.Y;

                                ALineCursorX.Y1 = 0;
                                ALineCursorX.Y2 = AnalogGraphContener.ActualHeight;
                                ALineCursorX.X1 = ALineCursorX.X2 = imgPosition.X;

                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// md &gt; 0 hides the selection start lines, md &lt; 0 draws them through the start point,
        /// and 0 leaves them unchanged.
        /// </summary>
        private void CalculateSelectionArea(int md)
        {
            if (md > 0)
            {
                ALineSelStartY.Visibility = ALineSelStartX.Visibility = Visibility.Hidden;
                return;
            }

            if (md < 0)
            {
                ALineSelStartY.X1 = 0;
                ALineSelStartY.X2 = AnalogGraphContener.ActualWidth;
                ALineSelStartY.Y1 = ALineSelStartY.Y2 = StartZoomAreaPoint.Y;

                ALineSelStartX.Y1 = 0;
                ALineSelStartX.Y2 = AnalogGraphContener.ActualHeight;
                ALineSelStartX.X1 = ALineSelStartX.X2 = StartZoomAreaPoint.X;

                ALineSelStartY.Visibility = ALineSelStartX.Visibility = Visibility.Visible;
                return;
            }
        }

        #endregion


        // override OS defaults

        public override void SetDefaults(OptionBag bag)
        {
            // New option bags start with channel display set index 0.
            bag.SetOption("FftChannelDisplaySets", 0);
            base.SetDefaults(bag);
        }

        /// <summary>
        /// Read IEnumerable into internal variables
        /// </summary>
        /// <param name="bag">Options enumerator</param>
        public override void ReadOptions(OptionBag bag)
        {
            int i = bag.IntOption("FftChannelDisplaySets");
            // A stored index that is out of range is corrected by CheckSelected before it is
            // applied.
            FftChannelDisplaySetsSelectedIndex = FftChannelDisplaySetsList.CheckSelected(i);
            base.ReadOptions(bag);
        }

        /// <summary>
        /// Set IEnumerable with internal variables values
        /// </summary>
        /// <param name="bag">Options enumerator</param>
        public override void WriteOptions(OptionBag bag)
        {
            bag.SetOption("FftChannelDisplaySets", FftChannelDisplaySetsSelectedIndex);
            base.WriteOptions(bag);
        }
    }
}
