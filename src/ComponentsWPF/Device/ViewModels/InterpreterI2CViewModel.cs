/*
 * Edits an I2C protocol decoder in a modal dialog. RunDialog copies the decoder's name, format,
 * brushes, two channel pins, address mode and four flags into bindable properties, then shows the
 * view until a command or the close box ends it. Ok runs the name check and, only if it passes,
 * SaveOkDialog writes every property back, turning the selected indexes into pin IDs and an enum
 * value, and registers a new decoder in the caller's lists. Cancel and the close box leave the
 * decoder as it was.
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
  /// Dialog view model for the I2C decoder: SDA and SCL channels, address mode and the four
  /// decoding flags. The decoder changes only when Ok passes validation.
  /// </summary>
  public class InterpreterI2CViewModel : ViewModelInterpreterBase
  {
    #region Constructors

    public InterpreterI2CViewModel()
      : base()
    {
      // Fetched before RunDialog, which maps the decoder's address mode to its index.
      AddressModeList = Coordinator.GetOptionList(OptionListKey.olkI2CAddressMode);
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
      // Raises the change on every set, unlike the index and flag properties, so the combos rebind
      // to each freshly built list.
      set { _targetdigitalchannellist = value; RaisePropertyChanged("TargetDigitalChannelList"); }
    }

    /// <summary>
    /// Set once in the constructor; its positions are the values of AddressModeListSelectedIndex,
    /// and each entry's PayLoad carries the matching address mode.
    /// </summary>
    public OptionList AddressModeList { get; private set; }

    private int _sdachannelselectedindex;
    public int SDAChannelSelectedIndex
    {
      get { return _sdachannelselectedindex; }
      // Like the other index and flag setters, it stays silent when the value is unchanged.
      set { if (_sdachannelselectedindex != value) { _sdachannelselectedindex = value; RaisePropertyChanged("SDAChannelSelectedIndex"); } }
    }

    private int _sclchannelselectedindex;
    public int SCLChannelSelectedIndex
    {
      get { return _sclchannelselectedindex; }
      set { if (_sclchannelselectedindex != value) { _sclchannelselectedindex = value; RaisePropertyChanged("SCLChannelSelectedIndex"); } }
    }

    private int _addressmodelistselectedindex;
    public int AddressModeListSelectedIndex
    {
      get { return _addressmodelistselectedindex; }
      set { if (_addressmodelistselectedindex != value) { _addressmodelistselectedindex = value; RaisePropertyChanged("AddressModeListSelectedIndex"); } }
    }

    private bool _showincompletedata;
    public bool ShowIncompleteData
    {
      get { return _showincompletedata; }
      set { if (_showincompletedata != value) { _showincompletedata = value; RaisePropertyChanged("ShowIncompleteData"); } }
    }

    private bool _ignorestopwhiledatainterpreting;
    public bool IgnoreStopWhileDataInterpreting
    {
      get { return _ignorestopwhiledatainterpreting; }
      set { if (_ignorestopwhiledatainterpreting != value) { _ignorestopwhiledatainterpreting = value; RaisePropertyChanged("IgnoreStopWhileDataInterpreting"); } }
    }

    private bool _ignorerestartcondition;
    public bool IgnoreRestartCondition
    {
      get { return _ignorerestartcondition; }
      set { if (_ignorerestartcondition != value) { _ignorerestartcondition = value; RaisePropertyChanged("IgnoreRestartCondition"); } }
    }

    private bool _ignorenackerrors;
    public bool IgnoreNackErrors
    {
      get { return _ignorenackerrors; }
      set { if (_ignorenackerrors != value) { _ignorenackerrors = value; RaisePropertyChanged("IgnoreNackErrors"); } }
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
      // interpreter must be an InterpreterI2C: the address mode and flags are read below through
      // this cast with no null check.
      InterpreterI2C interpreteri2c = Interpreter as InterpreterI2C;
      ItemNumber = itemnumber;
      // These as-casts give null for any other type; dchannellist is enumerated below and
      // InterpreterList is read by the name check, so both must be of these types.
      List<DigitalChannelViewModel> dchannellist = DigitalChannelList as List<DigitalChannelViewModel>;
      InterpreterList = ilist as ObservableCollection<DigitalChannelViewModel>;
      InActiveInterpreterList = inactiveilist as ObservableCollection<DigitalChannelViewModel>;
      NewDigitalChannel = dchannel as DigitalChannelViewModel;

      InterpreterI2CView view = new InterpreterI2CView();
      view.DataContext = this;
      MyView = view;

      InterpreterFormat = Interpreter.Format;
      InterpreterName = Interpreter.Name;
      // Brushes are copied, so dialog edits reach the decoder only through SaveOkDialog.
      InterpreterEnvelopeBrush = new SolidColorBrush(Interpreter.EnvelopeBrush.Color);
      InterpreterTextBrush = new SolidColorBrush(Interpreter.TextBrush.Color);
      InterpreterErrorBrush = new SolidColorBrush(Interpreter.ErrorBrush.Color);
      InterpreterWarningBrush = new SolidColorBrush(Interpreter.WarningBrush.Color);

      // ChannelList holds SDA then SCL; each combo lists every channel.
      ObservableCollection<DigitalChannelViewModel> tdclist = new ObservableCollection<DigitalChannelViewModel>();
      foreach (DigitalChannelViewModel item in dchannellist)
      {
        // Example: channels with PinIDs 3, 5, 7 and ChannelList {5, 7} give SDA index 1 and SCL
        // index 2. A pin that matches no item leaves its index at its earlier value; if two items
        // share a pin, the later one wins.
        if (Interpreter.ChannelList[0] == item.PinID)
          SDAChannelSelectedIndex = tdclist.Count;
        if (Interpreter.ChannelList[1] == item.PinID)
          SCLChannelSelectedIndex = tdclist.Count;
        tdclist.Add(item);
      }
      TargetDigitalChannelList = tdclist;

      // GetIndex turns the stored mode value into its position in AddressModeList; SaveOkDialog
      // maps back through PayLoad.
      AddressModeListSelectedIndex = AddressModeList.GetIndex((int)interpreteri2c.AddressMode);
      ShowIncompleteData = interpreteri2c.ShowIncompleteData;
      IgnoreStopWhileDataInterpreting = interpreteri2c.IgnoreStopWhileDataInterpreting;
      IgnoreRestartCondition = interpreteri2c.IgnoreRestartCondition;
      IgnoreNackErrors = interpreteri2c.IgnoreNackErrors;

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
      // Names are compared with ==, which is case-sensitive, so "Bus" and "bus" count as
      // different.
      bool isOk = !string.IsNullOrWhiteSpace(InterpreterName);

      if (isOk)
      {
        // For a new decoder ItemNumber is negative, so every entry is compared. Example: list
        // {"Bus", "Mem"} with ItemNumber 0: "Bus" passes as the decoder's own entry, "Mem" fails.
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
        MessageBox.Show(Strings.MsgBoxErrorInterpreterName, Strings.MsgBoxTitleError, MessageBoxButton.OK);
        return false;
      }
      return true;
    }

    #endregion

    #region Command Ok/Cancel

    protected override void SaveOkDialog()
    {
      InterpreterI2C interpreteri2c = Interpreter as InterpreterI2C;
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
      // The selected indexes turn back into pin IDs; both must lie within
      // TargetDigitalChannelList.
      Interpreter.ChannelList[0] = TargetDigitalChannelList[SDAChannelSelectedIndex].PinID;
      Interpreter.ChannelList[1] = TargetDigitalChannelList[SCLChannelSelectedIndex].PinID;
      // The selected entry's PayLoad is cast to I2CAddressModeType, the reverse of the GetIndex
      // lookup in RunDialog.
      interpreteri2c.AddressMode = (I2CAddressModeType)AddressModeList[AddressModeListSelectedIndex].PayLoad;
      interpreteri2c.ShowIncompleteData = ShowIncompleteData;
      interpreteri2c.IgnoreStopWhileDataInterpreting = IgnoreStopWhileDataInterpreting;
      interpreteri2c.IgnoreRestartCondition = IgnoreRestartCondition;
      interpreteri2c.IgnoreNackErrors = IgnoreNackErrors;

      // A new decoder is added to both lists; an existing one only has its shown name refreshed.
      if (ItemNumber < 0)
      {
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
