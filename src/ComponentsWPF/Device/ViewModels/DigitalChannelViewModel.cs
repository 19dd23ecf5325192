/*
 * Holds the display state of one digital channel: color, name, active flag, cursor readouts, and
 * an edge and pattern choice for each of two levels. The owning list's CurrentLevel picks which
 * level slot EdgeText, PatternText and the font weights read and which slot NextEdge, NextPattern
 * and ResetEdge change. Settings are stored in an OptionBag under keys built by
 * OwnList.OptionNameVersion, indexed by PinID, and by level for edge and pattern. Property setters
 * and the level methods write single options as they go, while SetDefaults, ReadOptions and
 * WriteOptions handle all keys at once using the same key names. When an interpreter is attached,
 * it supplies the channel name and the raw channel view and cursor values are hidden.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CommonServiceLocator;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Interfaces;

using System.Windows.Input;
using Infrastructure.Events;
using Infrastructure.Resources;
using CursorType = Infrastructure.CursorType;

namespace ComponentsWPF.Device.ViewModels
{
    public class DigitalChannelViewModel: ViewModelBase
    {
        /// <summary>
        /// Number of level slots in each per-level array; SetDefaults, ReadOptions and WriteOptions
        /// loop over exactly this many levels.
        /// </summary>
        private const int LevelsCount = 2;

        /// <summary>
        /// Indexed by the integer value of DigitalChannelEdgeType, so the enum values must run 0 to
        /// 3 in the same order as these four symbols.
        /// </summary>
        private static readonly string[] edgeTexts;
        /// <summary>
        /// Indexed by the integer value of DigitalChannelPatternType; value 0 (IGNORE in
        /// SetDefaults) maps to "X".
        /// </summary>
        private static readonly string[] patternTexts;

        static DigitalChannelViewModel()
        {
            edgeTexts = new string[] { "X", "↑", "↓", "↕" };
            patternTexts = new string[] { "X", "1", "0" };
        }

        /// <summary>
        /// The brush is created here so the Color setter can change its Color in place. The active
        /// flag and cursor values are set on their backing fields, so no change notification or
        /// option write happens during construction.
        /// </summary>
        public DigitalChannelViewModel(int tg, int id, DigitalChannelListViewModel own, bool pg):base(tg)
        {
            PinID = id;
            OwnList = own;
            IsPG = pg;
            _digitalchannelbrush = _digitalchannelbrush ?? new SolidColorBrush();

            _isdigitalchannelactive = true;
            _cursorvaluex = _cursorvaluey = _cursorvaluez = _cursorvaluet = "0";
            _cursorvalues = "-";
        }

        // list
        public DigitalChannelListViewModel OwnList { get; set; }

        /// <summary>
        /// Falls back to level 0 when there is no owning list. Any value outside 0..LevelsCount-1
        /// would index past the per-level arrays.
        /// </summary>
        private int CurrentLevel { get { return OwnList != null ? OwnList.CurrentLevel : 0; } }

        // PG
        private bool _ispg;
        public bool IsPG
        {
            get 
            {
                return _ispg;
            }
            set
            {
                if (IsPG != value)
                {
                    _ispg = value;
                    RaisePropertyChanged("IsPG");
                }
            }
        }

        // interpreter
        private IInterpreter interpreter;
        /// <summary>
        /// The handler is detached from the old interpreter before the swap and attached to the new
        /// one afterwards, so only the current interpreter can trigger DataInterpreted. The three
        /// visibility and name properties are derived from Interpreter, so they are raised along
        /// with it.
        /// </summary>
        public IInterpreter Interpreter
        {
            get{return interpreter;}
            set
            {
                if (!Object.Equals(interpreter, value))
                {
                    if (interpreter != null)
                    {
                        interpreter.DataInterpreted -= DataInterpreted;
                    }
   
                    interpreter = value;

                    RaisePropertyChanged(Helpers.GetPropertyName(() => DigitalChannelVisible),
                        Helpers.GetPropertyName(() => InterpreterVisible),
                        Helpers.GetPropertyName(() => InterpreterTypeName),
                        Helpers.GetPropertyName(() => Interpreter));

                    if (interpreter != null)
                    {
                        interpreter.DataInterpreted += DataInterpreted;
                    }

                }
            }
        }

        // view model object
        public DigitalChannelViewModel ThisObject { get { return this; } }

        private int _pinid;
        public int PinID
        {
            get 
            {
                return _pinid;
            }
            private set 
            {
                _pinid = value;
            }
        }

        private Color _color;
        /// <summary>
        /// The setter changes the existing brush's Color instead of replacing the brush, then
        /// raises DigitalChannelBrush so bindings refresh. It also writes the four ARGB bytes as
        /// separate options for this pin. OwnList must be non-null here.
        /// </summary>
        private Color Color
        {
            get 
            {
                return _color;
            }
            set
            {
                if (_color != value)
                {
                    _color = value;

                    // update binding
                    DigitalChannelBrush.Color = _color;
                    RaisePropertyChanged(Helpers.GetPropertyName(() => DigitalChannelBrush));

                    // update options
                    SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "A")), PinID, Color.A);
                    SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "R")), PinID, Color.R);
                    SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "G")), PinID, Color.G);
                    SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "B")), PinID, Color.B);
                }
            }
        }

        private SolidColorBrush _digitalchannelbrush;
        public SolidColorBrush DigitalChannelBrush
        {
            get
            {
                return _digitalchannelbrush;
            }
            set
            {
                if (_digitalchannelbrush != value)
                {
                    _digitalchannelbrush = value;
                    RaisePropertyChanged(Helpers.GetPropertyName(() => DigitalChannelBrush));
                }
            }
        }

        /// <summary>
        /// Exactly one of this and InterpreterVisible is Visible at a time: the raw channel view
        /// shows only without an interpreter.
        /// </summary>
        public Visibility DigitalChannelVisible { get { return Interpreter != null ? Visibility.Collapsed : Visibility.Visible; } }

        public Visibility InterpreterVisible { get { return Interpreter != null ? Visibility.Visible : Visibility.Collapsed; } }

        public string InterpreterTypeName { get { return Interpreter != null ? Interpreter.GetInterpreterTypeName() : ""; } }

        private string _digitalchannelname;
        /// <summary>
        /// Changing the name writes the ChannelName option and copies the name into an attached
        /// interpreter, so both hold the same name.
        /// </summary>
        public string DigitalChannelName
        {
            get
            {
                return _digitalchannelname;
            }
            set
            {
                if (_digitalchannelname != value)
                {
                    _digitalchannelname = value;
                    RaisePropertyChanged(Helpers.GetPropertyName(() => DigitalChannelName));

                    // interpreter
                    SetOption(OwnList.OptionNameVersion("ChannelName"), PinID, DigitalChannelName);
                    if (Interpreter != null)
                    {
                        Interpreter.Name = _digitalchannelname;
                    }
                }
            }
        }
        
        private bool _isdigitalchannelactive;
        /// <summary>
        /// Only the value stored in options changes here. The cursor setters check this flag to
        /// decide whether to raise notifications.
        /// </summary>
        public bool IsDigitalChannelActive
        {
            get
            {
                return _isdigitalchannelactive;
            }
            set
            {
                if (_isdigitalchannelactive != value)
                {
                    _isdigitalchannelactive = value;
                    RaisePropertyChanged(Helpers.GetPropertyName(() => IsDigitalChannelActive));

                    // option
                    SetOption(OwnList.OptionNameVersion("ChannelActive"), PinID, IsDigitalChannelActive);
                }
            }
        }

        public string PinIDString
        {
            get
            {
                // One-based and right-aligned to width 2: PinID 0 gives " 1." and PinID 9 gives
                // "10.".
                return String.Format("{0,2}.", PinID + 1);
            }
        }



        // level representation
        private DigitalChannelEdgeType[] _edge = new DigitalChannelEdgeType[LevelsCount];
        private DigitalChannelPatternType[] _pattern = new DigitalChannelPatternType[LevelsCount];
        private FontWeight[] _edgefontweight = new FontWeight[LevelsCount];
        private FontWeight[] _patternfontweight = new FontWeight[LevelsCount];

        public string EdgeText 
        { 
            get { return edgeTexts[(int)(_edge[CurrentLevel])]; }
        }

        public string PatternText 
        { 
            get { return patternTexts[(int)(_pattern[CurrentLevel])]; }
        }

        private string _cursorvaluex;
        /// <summary>
        /// Returns an empty string whenever an interpreter is attached, but the stored value is
        /// still kept and updated. The setter always stores the new value and raises a notification
        /// only while the channel is active. The Y, Z, T and S properties below follow the same
        /// pattern.
        /// </summary>
        public string CursorValueX 
        { 
            get
            {
                return Interpreter == null ? _cursorvaluex : "";
            }
            private set
            {
                if (_cursorvaluex != value)
                {
                    _cursorvaluex = value;
                    if (IsDigitalChannelActive)
                        RaisePropertyChanged(Helpers.GetPropertyName(() => CursorValueX));
                }
            }
        }

        private string _cursorvaluey;
        public string CursorValueY
        {
            get
            {
                return Interpreter == null ? _cursorvaluey : "";
            }
            private set
            {
                if (_cursorvaluey != value)
                {
                    _cursorvaluey = value;
                    if (IsDigitalChannelActive)
                        RaisePropertyChanged(Helpers.GetPropertyName(() => CursorValueY));
                }
            }
        }

        private string _cursorvaluez;
        public string CursorValueZ
        {
            get
            {
                return Interpreter == null ? _cursorvaluez : "";
            }
            private set
            {
                if (_cursorvaluez != value)
                {
                    _cursorvaluez = value;
                    if (IsDigitalChannelActive)
                        RaisePropertyChanged(Helpers.GetPropertyName(() => CursorValueZ));
                }
            }
        }


        private string _cursorvaluet;
        public string CursorValueT
        {
            get
            {
                return Interpreter == null ? _cursorvaluet : "";
            }
            private set
            {
                if (_cursorvaluet != value)
                {
                    _cursorvaluet = value;
                    if (IsDigitalChannelActive)
                        RaisePropertyChanged(Helpers.GetPropertyName(() => CursorValueT));
                }
            }
        }

        private string _cursorvalues;
        public string CursorValueS
        {
            get
            {
                return Interpreter == null ? _cursorvalues : "";
            }
            private set
            {
                if (_cursorvalues != value)
                {
                    _cursorvalues = value;
                    if (IsDigitalChannelActive)
                        RaisePropertyChanged(Helpers.GetPropertyName(() => CursorValueS));
                }
            }
        }

        /// <summary>
        /// Reads the weight stored for the current level. NextEdge, ResetEdge and ReadOptions each
        /// assign this weight with their own rule.
        /// </summary>
        public FontWeight EdgeFontWeight { get { return _edgefontweight[CurrentLevel]; } }

        public FontWeight PatternFontWeight { get { return _patternfontweight[CurrentLevel]; } }

        internal void ResetEdge()
        {
            // Only the current level's slot is reset; the other level keeps its edge.
            _edge[CurrentLevel] = DigitalChannelEdgeType.NONE;
            _edgefontweight[CurrentLevel] = FontWeights.Normal;

            RaisePropertyChanged(Helpers.GetPropertyName(() => EdgeText), Helpers.GetPropertyName(() => EdgeFontWeight));

            // level option
            SetOption(OwnList.OptionNameVersion("LevelChannelEdge"), CurrentLevel, PinID, _edge[CurrentLevel]);
        }

        internal void NextEdge()
        {
            // Cycles through the four edge values and wraps after the last one. For example, value
            // 3 plus 1 gives 4, which equals edgeTexts.Length, so it goes back to 0 ("X").
            int i = (int)(_edge[CurrentLevel]) + 1;
            if (i >= edgeTexts.Length) i = 0;
            _edge[CurrentLevel] = (DigitalChannelEdgeType)i;

            // Value 0 is shown UltraLight and any other edge value Heavy.
            _edgefontweight[CurrentLevel] = _edge[CurrentLevel] == 0 ? FontWeights.UltraLight : FontWeights.Heavy;

            RaisePropertyChanged(Helpers.GetPropertyName(() => EdgeText), Helpers.GetPropertyName(() => EdgeFontWeight));

            // level option
            SetOption(OwnList.OptionNameVersion("LevelChannelEdge"), CurrentLevel, PinID, _edge[CurrentLevel]);
        }

        internal void NextPattern()
        {
            // Advancing wraps after the last entry of patternTexts. For example, value 2 ("0")
            // plus 1 gives 3, which equals the length, so it becomes 0 ("X", IGNORE).
            int i = (int)(_pattern[CurrentLevel]) + 1;
            if (i >= patternTexts.Length) i = 0;
            _pattern[CurrentLevel] = (DigitalChannelPatternType)i;

            // Value 0 is shown Normal and "1" or "0" is shown Bold.
            _patternfontweight[CurrentLevel] = _pattern[CurrentLevel] == 0 ? FontWeights.Normal : FontWeights.Bold;

            RaisePropertyChanged(Helpers.GetPropertyName(() => PatternText), Helpers.GetPropertyName(() => PatternFontWeight));

            // level option
            SetOption(OwnList.OptionNameVersion("LevelChannelPattern"), CurrentLevel, PinID, _pattern[CurrentLevel]);
        }

        internal void ChangeColor()
        {
            // Uses the Windows Forms color dialog, seeded with the shared custom colors from
            // Helpers.
            System.Windows.Forms.ColorDialog col = new System.Windows.Forms.ColorDialog();

            col.CustomColors = Helpers.GetCustomColors();

            // If the dialog is cancelled, the color, options and custom colors all stay as they
            // were.
            if (System.Windows.Forms.DialogResult.OK == col.ShowDialog())
            {
                // go on
                Helpers.SetCustomColors(col.CustomColors);

                // Color
                col.Color = System.Drawing.Color.FromArgb((int)col.Color.A, (int)col.Color.R, (int)col.Color.G, (int)col.Color.B);
                // Copies the System.Drawing bytes one by one into a WPF Color, because the brush
                // uses the WPF type.
                Color color = new Color();
                color.A = col.Color.A; 
                color.R = col.Color.R; 
                color.G = col.Color.G; 
                color.B = col.Color.B;

                // Goes through the Color setter so the brush and the four ChannelColor options are
                // updated. If the same color is picked, the setter does nothing.
                Color = color;

                // Published with a null payload after every OK, even when the chosen color equals
                // the current one.
                Coordinator.LocalEventAggregator.GetEvent<DigitalChannelsVisualChanged>().Publish(null);
            }
        }



        // list cursor change
        internal void ChangeCursorValue(CursorType ct, int bitVal)
        {
            // update cursor values
            switch (ct)
            {
                case CursorType.X:
                    CursorValueX = bitVal == 0 ? "0" : "1";
                    break;
                case CursorType.Y:
                    CursorValueY = bitVal == 0 ? "0" : "1";
                    break;
                case CursorType.Z:
                    CursorValueZ = bitVal == 0 ? "0" : "1";
                    break;
                case CursorType.T:
                    CursorValueT = bitVal == 0 ? "0" : "1";
                    break;
                case CursorType.S:
                    CursorValueS = bitVal == 0 ? "0" : "1";
                    break;
                default: break;
            }
        }

        void DataInterpreted(object sender, EventArgs e)
        {
            // Re-raising Interpreter makes bindings that read through the interpreter object fetch
            // its newly interpreted data.
            RaisePropertyChanged(Helpers.GetPropertyName(() => Interpreter));
        }

        #region ViewModelBase members

        public override void SetDefaults(OptionBag bag)
        {
            // PG channels default to ARGB 255,255,128,128. Other channels default to the
            // components of Colors.Gray.
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "A")), PinID, IsPG ? (byte)255 : Colors.Gray.A);
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "R")), PinID, IsPG ? (byte)255 : Colors.Gray.R);
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "G")), PinID, IsPG ? (byte)128 : Colors.Gray.G);
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "B")), PinID, IsPG ? (byte)128 : Colors.Gray.B);
            bag.SetOption(OwnList.OptionNameVersion("ChannelActive"), PinID, true);
            // Every level gets NONE for the edge and IGNORE for the pattern, matching the "X"
            // entries at index 0 of both text tables.
            for (int l = 0; l < LevelsCount; l++)
            {
                bag.SetOption(OwnList.OptionNameVersion("LevelChannelEdge"), l, PinID, DigitalChannelEdgeType.NONE);
                bag.SetOption(OwnList.OptionNameVersion("LevelChannelPattern"), l, PinID, DigitalChannelPatternType.IGNORE);
            }

            // With an interpreter, the interpreter writes its own defaults for this pin and the
            // default name is taken from it. Without one, the name comes from the PG or channel
            // format string filled with the one-based pin number.
            if (Interpreter != null)
            {
                Interpreter.SetDefaults(bag, PinID);
                bag.SetOption(OwnList.OptionNameVersion("ChannelName"), PinID, Interpreter.Name);
            }
            else
            {
                bag.SetOption(OwnList.OptionNameVersion("ChannelName"), PinID, string.Format(IsPG ? Strings.PGNameFormat : Strings.ChannelNameFormat, PinID + 1));
            }

            base.SetDefaults(bag);
        }

        public override void ReadOptions(OptionBag bag)
        {
            Color color = new Color();
            // The results are unboxed straight to byte, so the stored objects must be bytes.
            // SetDefaults and WriteOptions store byte values under these keys.
            color.A = (byte)bag.GetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "A")), PinID);
            color.R = (byte)bag.GetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "R")), PinID);
            color.G = (byte)bag.GetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "G")), PinID);
            color.B = (byte)bag.GetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "B")), PinID);

            // Assigning through the setter also updates the brush and writes the same four bytes
            // back to options.
            Color = color;

            // Cast directly to bool, so the ChannelActive option must hold a boxed bool.
            IsDigitalChannelActive = (bool)bag.GetOption(OwnList.OptionNameVersion("ChannelActive"), PinID);

            // level option
            for (int l = 0; l < LevelsCount; l++)
            {
                // Both levels are loaded straight into the arrays, not through NextEdge or
                // NextPattern, so no per-level option writes happen here.
                _edge[l] = (DigitalChannelEdgeType)bag.IntOption(OwnList.OptionNameVersion("LevelChannelEdge"), l, PinID);
                _pattern[l] = (DigitalChannelPatternType)bag.IntOption(OwnList.OptionNameVersion("LevelChannelPattern"), l, PinID);

                // On load, value 0 gets Normal and any other value Bold, for both edges and
                // patterns.
                _edgefontweight[l] = _edge[l] == 0 ? FontWeights.Normal : FontWeights.Bold;
                _patternfontweight[l] = _pattern[l] == 0 ? FontWeights.Normal : FontWeights.Bold;
            }

            // The interpreter reads its options first so that its Name is current before it is
            // copied into DigitalChannelName.
            if (Interpreter != null)
            {
                Interpreter.ReadOptions(bag, PinID);

                // The name setter copies the name back into Interpreter.Name and writes the
                // ChannelName option.
                DigitalChannelName = Interpreter.Name;
            }
            else 
            { 
                DigitalChannelName = bag.StringOption(OwnList.OptionNameVersion("ChannelName"), PinID);
            }

            base.ReadOptions(bag);
        }

        /// <summary>
        /// Writes the same keys and index order that ReadOptions reads, so writing and then reading
        /// restores the color, active flag, both level slots and the name.
        /// </summary>
        public override void WriteOptions(OptionBag bag)
        {
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "A")), PinID, Color.A);
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "R")), PinID, Color.R);
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "G")), PinID, Color.G);
            bag.SetOption(OwnList.OptionNameVersion(string.Format("{0}_{1}", "ChannelColor", "B")), PinID, Color.B);

            bag.SetOption(OwnList.OptionNameVersion("ChannelActive"), PinID, IsDigitalChannelActive);


            // level option
            for (int l = 0; l < LevelsCount; l++)
            {
                bag.SetOption(OwnList.OptionNameVersion("LevelChannelEdge"), l, PinID, _edge[l]);
                bag.SetOption(OwnList.OptionNameVersion("LevelChannelPattern"), l, PinID, _pattern[l]);
            }

            // With an interpreter, the stored name comes from the interpreter, not from
            // DigitalChannelName.
            if (Interpreter != null)
            {
                Interpreter.WriteOptions(bag, PinID);

                bag.SetOption(OwnList.OptionNameVersion("ChannelName"), PinID, Interpreter.Name);
            }
            else
            {
                bag.SetOption(OwnList.OptionNameVersion("ChannelName"), PinID, DigitalChannelName);
            }

            base.WriteOptions(bag);
        }

        #endregion

        
    }
}
