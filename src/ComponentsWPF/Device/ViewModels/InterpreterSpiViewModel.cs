/*
 * Edits an SPI protocol decoder in a modal dialog. RunDialog copies the decoder's name, format,
 * brushes, three channel pins (select, data, clock), word size, line-sync flag and four list
 * choices into bindable properties, then shows the view until a command or the close box ends it.
 * Ok runs the name check and, only if it passes, SaveOkDialog writes everything back, turning
 * selected indexes into pin IDs and enum values, and registers a new decoder in the caller's
 * lists. Cancel and the close box leave the decoder untouched.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Resources;
using Infrastructure.Interfaces;

using ComponentsWPF.Interpreters;
using ComponentsWPF.Device.Views;

namespace ComponentsWPF.Device.ViewModels
{
  /// <summary>
  /// Dialog view model for the SPI decoder: select, data and clock channels, word size and the SPI
  /// options. The decoder changes only when Ok passes validation.
  /// </summary>
  public class InterpreterSpiViewModel : ViewModelInterpreterBase
  {
    #region Constructors

    public InterpreterSpiViewModel()
      : base()
    {
      // The lists are fetched before RunDialog, which maps the decoder's values to their indexes.
      BitOrderList = Coordinator.GetOptionList(OptionListKey.olkSPIBitOrder);
      // Each list is fetched once; a position in a list is what its SelectedIndex property holds,
      // and each entry's PayLoad carries the matching enum value.
      DataEdgeList = Coordinator.GetOptionList(OptionListKey.olkSPIDataEdge);
      DataValidSCKList = Coordinator.GetOptionList(OptionListKey.olkSPIDataValidSCK);
      SelectOptionList = Coordinator.GetOptionList(OptionListKey.olkSPISelectOption);
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// The caller's decoder entries: ItemNumber indexes into it, the name check walks it, and a new
    /// decoder is appended to it.
    /// </summary>
    private ObservableCollection<DigitalChannelViewModel> InterpreterList;
    /// <summary>
    /// Receives a new decoder alongside InterpreterList; this class does nothing else with it.
    /// </summary>
    private ObservableCollection<DigitalChannelViewModel> InActiveInterpreterList;
    /// <summary>
    /// The entry the caller prepared for a new decoder; it is filled and added only when ItemNumber
    /// is below zero.
    /// </summary>
    private DigitalChannelViewModel NewDigitalChannel;

    private ObservableCollection<DigitalChannelViewModel> _targetdigitalchannellist;
    public ObservableCollection<DigitalChannelViewModel> TargetDigitalChannelList
    {
      get { return _targetdigitalchannellist; }
      // Raises the change on every set, unlike the other setters, so the three channel combos
      // rebind to each freshly built list.
      set { _targetdigitalchannellist = value; RaisePropertyChanged("TargetDigitalChannelList"); }
    }

    /// <summary>
    /// Read-only to bindings; filled in the constructor and only indexed afterwards.
    /// </summary>
    public OptionList BitOrderList { get; private set; }
    public OptionList DataEdgeList { get; private set; }
    public OptionList DataValidSCKList { get; private set; }
    public OptionList SelectOptionList { get; private set; }

    private int _selectchannelselectedindex;
    public int SelectChannelSelectedIndex
    {
      get { return _selectchannelselectedindex; }
      // Like the other index, flag and size setters, it stays silent when the value is unchanged.
      set { if (_selectchannelselectedindex != value) { _selectchannelselectedindex = value; RaisePropertyChanged("SelectChannelSelectedIndex"); } }
    }

    private int _datachannelselectedindex;
    public int DataChannelSelectedIndex
    {
      get { return _datachannelselectedindex; }
      set { if (_datachannelselectedindex != value) { _datachannelselectedindex = value; RaisePropertyChanged("DataChannelSelectedIndex"); } }
    }

    private int _clockchannelselectedindex;
    public int ClockChannelSelectedIndex
    {
      get { return _clockchannelselectedindex; }
      set { if (_clockchannelselectedindex != value) { _clockchannelselectedindex = value; RaisePropertyChanged("ClockChannelSelectedIndex"); } }
    }

    private bool _spilinesyncpresent;
    public bool SPILineSyncPresent
    {
      get { return _spilinesyncpresent; }
      // Mirrors the decoder's SPILineSyncPresent; copied in by RunDialog and out by SaveOkDialog.
      set { if (_spilinesyncpresent != value) { _spilinesyncpresent = value; RaisePropertyChanged("SPILineSyncPresent"); } }
    }

    private int _spidatasize;
    public int SPIDataSize
    {
      get { return _spidatasize; }
      // The word size passes straight between the decoder and the dialog; this class applies no
      // range to it.
      set { if (_spidatasize != value) { _spidatasize = value; RaisePropertyChanged("SPIDataSize"); } }
    }

    private int _bitorderlistselectedindex;
    public int BitOrderListSelectedIndex
    {
      get { return _bitorderlistselectedindex; }
      set { if (_bitorderlistselectedindex != value) { _bitorderlistselectedindex = value; RaisePropertyChanged("BitOrderListSelectedIndex"); } }
    }

    private int _dataedgelistselectedindex;
    public int DataEdgeListSelectedIndex
    {
      get { return _dataedgelistselectedindex; }
      set { if (_dataedgelistselectedindex != value) { _dataedgelistselectedindex = value; RaisePropertyChanged("DataEdgeListSelectedIndex"); } }
    }

    private int _datavalidscklistselectedindex;
    public int DataValidSCKListSelectedIndex
    {
      get { return _datavalidscklistselectedindex; }
      set { if (_datavalidscklistselectedindex != value) { _datavalidscklistselectedindex = value; RaisePropertyChanged("DataValidSCKListSelectedIndex"); } }
    }

    private int _selectoptionlistselectedindex;
    public int SelectOptionListSelectedIndex
    {
      get { return _selectoptionlistselectedindex; }
      set { if (_selectoptionlistselectedindex != value) { _selectoptionlistselectedindex = value; RaisePropertyChanged("SelectOptionListSelectedIndex"); } }
    }

    #endregion

    #region Custom Command

    /// <summary>
    /// Op 0 is Cancel and op 1 is Ok; any other op is refused.
    /// </summary>
    protected override bool CommandEditCanExecute(int op)
    {
      // Both buttons stay enabled even while the name is invalid; the check runs only when Ok
      // executes.
      return op == 0 || op == 1;
    }

    protected override void CommandEditExecute(int op)
    {
      switch (op)
      {
        case 0:
          // Cancel ends the dialog without touching the decoder or the lists.
          StopDialog(0);
          return;

        case 1:
          // A bad name shows a message and returns, so the dialog stays open for correction and
          // nothing is saved.
          if (!IsDialogOk())
            return;
          // Saving comes before StopDialog(1), so the decoder and the lists are updated by the
          // time RunDialog returns.
          SaveOkDialog();
          StopDialog(1);
          return;
      }
    }

    #endregion

    #region RunDialog

    /// <summary>
    /// Returns 0 for cancel and 1 for saved. An itemnumber below zero means a new decoder.
    /// </summary>
    public override int RunDialog(IInterpreter interpreter, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
    {
      // Starts at 0 so that a dialog closed without any command reports cancel.
      OperationResult = 0;

      Interpreter = interpreter;
      // interpreter must be an InterpreterSpi: the SPI settings are read below through this cast
      // with no null check.
      InterpreterSpi interpreterspi = Interpreter as InterpreterSpi;
      ItemNumber = itemnumber;
      // These as-casts give null for any other type; dchannellist is enumerated below and
      // InterpreterList is read by the name check, so both must be of these types.
      List<DigitalChannelViewModel> dchannellist = DigitalChannelList as List<DigitalChannelViewModel>;
      InterpreterList = ilist as ObservableCollection<DigitalChannelViewModel>;
      InActiveInterpreterList = inactiveilist as ObservableCollection<DigitalChannelViewModel>;
      NewDigitalChannel = dchannel as DigitalChannelViewModel;

      InterpreterSpiView view = new InterpreterSpiView();
      view.DataContext = this;
      MyView = view;

      InterpreterFormat = Interpreter.Format;
      InterpreterName = Interpreter.Name;
      // Brushes are copied, so dialog edits reach the decoder only through SaveOkDialog.
      InterpreterEnvelopeBrush = new SolidColorBrush(Interpreter.EnvelopeBrush.Color);
      InterpreterTextBrush = new SolidColorBrush(Interpreter.TextBrush.Color);
      InterpreterErrorBrush = new SolidColorBrush(Interpreter.ErrorBrush.Color);
      InterpreterWarningBrush = new SolidColorBrush(Interpreter.WarningBrush.Color);

      // ChannelList holds select, data and clock in that order; each combo lists every channel.
      ObservableCollection<DigitalChannelViewModel> tdclist = new ObservableCollection<DigitalChannelViewModel>();
      foreach (DigitalChannelViewModel item in dchannellist)
      {
        // Example: channels with PinIDs 2, 4, 6, 8 and ChannelList {8, 2, 4} give select index 3,
        // data index 0 and clock index 1. A pin that matches no item leaves its index at its
        // earlier value; if two items share a pin, the later one wins.
        if (Interpreter.ChannelList[0] == item.PinID)
          SelectChannelSelectedIndex = tdclist.Count;
        if (Interpreter.ChannelList[1] == item.PinID)
          DataChannelSelectedIndex = tdclist.Count;
        if (Interpreter.ChannelList[2] == item.PinID)
          ClockChannelSelectedIndex = tdclist.Count;
        tdclist.Add(item);
      }
      TargetDigitalChannelList = tdclist;

      SPILineSyncPresent = interpreterspi.SPILineSyncPresent;
      SPIDataSize = interpreterspi.SPIDataSize;
      // GetIndex turns each stored enum value into its position in the matching list; SaveOkDialog
      // maps back through PayLoad.
      BitOrderListSelectedIndex = BitOrderList.GetIndex((int)interpreterspi.SPIBitOrder);
      DataEdgeListSelectedIndex = DataEdgeList.GetIndex((int)interpreterspi.SPIDataEdge);
      DataValidSCKListSelectedIndex = DataValidSCKList.GetIndex((int)interpreterspi.SPIDataValidSCK);
      SelectOptionListSelectedIndex = SelectOptionList.GetIndex((int)interpreterspi.SPISelectOption);

      // Kept out of the taskbar, not topmost and of fixed size.
      MyView.ShowInTaskbar = false;
      MyView.Topmost = false;
      MyView.ResizeMode = ResizeMode.NoResize;
      // Blocks until a command calls StopDialog.
      MyView.ShowDialog();
      // Closing by the window's close box skips StopDialog; leave the shared command here too.
      Stop();

      return OperationResult;
    }

    #endregion

    #region Validation

    /// <summary>
    /// A name must not be blank and must differ from every other decoder's name; the decoder's
    /// own entry is skipped.
    /// </summary>
    private bool IsNameOk()
    {
      // Names are compared with ==, which is case-sensitive, so "Spi1" and "spi1" count as
      // different.
      bool isOk = !string.IsNullOrWhiteSpace(InterpreterName);

      if (isOk)
      {
        // For a new decoder ItemNumber is negative, so every entry is compared. Example: list
        // {"Flash", "Adc"} with ItemNumber 1: "Adc" passes as the decoder's own entry, "Flash"
        // fails.
        for (int i = 0; i < InterpreterList.Count; i++)
          if ((i != ItemNumber) && (InterpreterName == InterpreterList[i].Interpreter.Name))
          {
            isOk = false;
            break;
          }
      }
      return isOk;
    }

    protected override bool IsDialogOk()
    {
      if (!IsNameOk())
      {
        // The message is the only feedback; the caller keeps the dialog open because IsDialogOk
        // returns false.
        MessageBox.Show(Strings.MsgBoxErrorInterpreterName, Strings.MsgBoxTitleError, MessageBoxButton.OK);
        return false;
      }
      return true;
    }

    #endregion

    #region Command Ok/Cancel

    protected override void SaveOkDialog()
    {
      InterpreterSpi interpreterspi = Interpreter as InterpreterSpi;
      // Everything is written back in one pass with no further checks, since IsDialogOk has
      // already run.
      Interpreter.Format = InterpreterFormat;
      Interpreter.Name = InterpreterName;
      // Fresh brushes again, so the decoder never shares a brush object with the dialog's
      // properties.
      Interpreter.EnvelopeBrush = new SolidColorBrush(InterpreterEnvelopeBrush.Color);
      Interpreter.TextBrush = new SolidColorBrush(InterpreterTextBrush.Color);
      Interpreter.ErrorBrush = new SolidColorBrush(InterpreterErrorBrush.Color);
      Interpreter.WarningBrush = new SolidColorBrush(InterpreterWarningBrush.Color);
      // ChannelList must hold at least three entries; each selected index must lie within
      // TargetDigitalChannelList.
      Interpreter.ChannelList[0] = TargetDigitalChannelList[SelectChannelSelectedIndex].PinID;
      Interpreter.ChannelList[1] = TargetDigitalChannelList[DataChannelSelectedIndex].PinID;
      Interpreter.ChannelList[2] = TargetDigitalChannelList[ClockChannelSelectedIndex].PinID;
      interpreterspi.SPILineSyncPresent = SPILineSyncPresent;
      interpreterspi.SPIDataSize = SPIDataSize;
      // Each selected entry's PayLoad is cast to its enum type, the reverse of the GetIndex
      // lookups in RunDialog.
      interpreterspi.SPIBitOrder = (SPIBitOrderType)BitOrderList[BitOrderListSelectedIndex].PayLoad;
      interpreterspi.SPIDataEdge = (SPIDataEdgeType)DataEdgeList[DataEdgeListSelectedIndex].PayLoad;
      interpreterspi.SPIDataValidSCK = (SPIDataValidSCKType)DataValidSCKList[DataValidSCKListSelectedIndex].PayLoad;
      interpreterspi.SPISelectOption = (SPISelectOptionType)SelectOptionList[SelectOptionListSelectedIndex].PayLoad;

      // A new decoder is added to both lists; an existing one only has its shown name refreshed.
      if (ItemNumber < 0)
      {
        // The entry takes the decoder and its saved name before it is added, so both lists show it
        // named.
        NewDigitalChannel.Interpreter = Interpreter;
        NewDigitalChannel.DigitalChannelName = Interpreter.Name;
        InterpreterList.Add(NewDigitalChannel);
        InActiveInterpreterList.Add(NewDigitalChannel);
      }
      else
        InterpreterList[ItemNumber].DigitalChannelName = Interpreter.Name;
    }

    #endregion
  }
}
