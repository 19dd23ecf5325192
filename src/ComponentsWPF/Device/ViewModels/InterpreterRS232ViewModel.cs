/*
 * Backs the modal dialog that edits one RS232 interpreter entry. The constructor loads six option
 * lists from the coordinator. RunDialog copies the interpreter's name, format, brushes, target
 * channel and serial settings into bindable properties, turning each stored setting into a list
 * index, and then blocks in ShowDialog. The Ok command checks the name against the other entries
 * of the interpreter list and writes every selection back through the chosen option's PayLoad.
 * When ItemNumber is negative, it also adds the prepared channel to both channel lists. Cancel
 * closes without writing anything.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Resources;
using Infrastructure.Interfaces;

using ComponentsWPF.Device.Views;

namespace ComponentsWPF.Device.ViewModels
{
  public class InterpreterRS232ViewModel : ViewModelInterpreterBase
  {
    #region Constructors

    /// <summary>
    /// The option lists are loaded once here and have private setters, so RunDialog and
    /// SaveOkDialog index the same lists the view binds to.
    /// </summary>
    public InterpreterRS232ViewModel()
      : base()
    {
      BaudRateList = Coordinator.GetOptionList(OptionListKey.olkRS232BaudRate);
      DataLengthList = Coordinator.GetOptionList(OptionListKey.olkRS232Length);
      ParityList = Coordinator.GetOptionList(OptionListKey.olkRS232Parity);
      StopBitsList = Coordinator.GetOptionList(OptionListKey.olkRS232StopBits);
      OrderList = Coordinator.GetOptionList(OptionListKey.olkRS232Order);
      TypeList = Coordinator.GetOptionList(OptionListKey.olkRS232Type);
    }

    #endregion

    #region Public Methods

    public override void DeregisterComponents()
    {
      base.DeregisterComponents();
    }

    #endregion

    #region Public Properties


    /// <summary>
    /// Set by RunDialog from its untyped arguments. InterpreterList is searched for duplicate
    /// names, and it receives NewDigitalChannel together with InActiveInterpreterList when a new
    /// entry is saved.
    /// </summary>
    private ObservableCollection<DigitalChannelViewModel> InterpreterList;
    private ObservableCollection<DigitalChannelViewModel> InActiveInterpreterList;
    private DigitalChannelViewModel NewDigitalChannel;

    private ObservableCollection<DigitalChannelViewModel> _targetdigitalchannellist;
    /// <summary>
    /// Rebuilt by RunDialog from the channel list passed in; SaveOkDialog takes the PinID at
    /// TargetDigitalChannelListDataSelectedIndex as the interpreter's first channel.
    /// </summary>
    public ObservableCollection<DigitalChannelViewModel> TargetDigitalChannelList
    {
      get { return _targetdigitalchannellist; }
      set
      {
        _targetdigitalchannellist = value;
        RaisePropertyChanged("TargetDigitalChannelList");
      }
    }

    /// <summary>
    /// Each entry's PayLoad holds the value that SaveOkDialog casts back into the interpreter
    /// setting, and GetIndex maps a stored setting to the entry's position; the five lists below
    /// work the same way.
    /// </summary>
    private OptionList _baudratelist;
    public OptionList BaudRateList
    {
      get { return _baudratelist; }
      private set
      {
        _baudratelist = value;
        RaisePropertyChanged("BaudRateList");
      }
    }

    private OptionList _datalengthlist;
    public OptionList DataLengthList
    {
      get { return _datalengthlist; }
      private set
      {
        _datalengthlist = value;
        RaisePropertyChanged("DataLengthList");
      }
    }

    private OptionList _paritylist;
    public OptionList ParityList
    {
      get { return _paritylist; }
      private set
      {
        _paritylist = value;
        RaisePropertyChanged("ParityList");
      }
    }

    private OptionList _stopbitslist;
    public OptionList StopBitsList
    {
      get { return _stopbitslist; }
      private set
      {
        _stopbitslist = value;
        RaisePropertyChanged("StopBitsList");
      }
    }

    private OptionList _orderlist;
    public OptionList OrderList
    {
      get { return _orderlist; }
      private set
      {
        _orderlist = value;
        RaisePropertyChanged("OrderList");
      }
    }

    private OptionList _typelist;
    public OptionList TypeList
    {
      get { return _typelist; }
      private set
      {
        _typelist = value;
        RaisePropertyChanged("TypeList");
      }
    }

    private int _targetdigitalchannellistdataselectedindex;
    /// <summary>
    /// Like the other selected-index properties, it raises a change only when the value differs,
    /// and it stays 0 on a fresh instance until RunDialog sets it.
    /// </summary>
    public int TargetDigitalChannelListDataSelectedIndex
    {
      get
      {
        return _targetdigitalchannellistdataselectedindex;
      }
      set
      {
        if (object.Equals(_targetdigitalchannellistdataselectedindex, value))
          return;
        _targetdigitalchannellistdataselectedindex = value;
        RaisePropertyChanged("TargetDigitalChannelListDataSelectedIndex");
      }
    }

    private int _baudratelistselectedindex;
    public int BaudRateListSelectedIndex
    {
      get
      {
        return _baudratelistselectedindex;
      }
      set
      {
        if (object.Equals(_baudratelistselectedindex, value))
          return;
        _baudratelistselectedindex = value;
        RaisePropertyChanged("BaudRateListSelectedIndex");
      }
    }

    private int _datalengthlistselectedindex;
    public int DataLengthListSelectedIndex
    {
      get
      {
        return _datalengthlistselectedindex;
      }
      set
      {
        if (object.Equals(_datalengthlistselectedindex, value))
          return;
        _datalengthlistselectedindex = value;
        RaisePropertyChanged("DataLengthListSelectedIndex");
      }
    }

    private int _paritylistselectedindex;
    public int ParityListSelectedIndex
    {
      get
      {
        return _paritylistselectedindex;
      }
      set
      {
        if (object.Equals(_paritylistselectedindex, value))
          return;
        _paritylistselectedindex = value;
        RaisePropertyChanged("ParityListSelectedIndex");
      }
    }

    private int _stopbitslistselectedindex;
    public int StopBitsListSelectedIndex
    {
      get
      {
        return _stopbitslistselectedindex;
      }
      set
      {
        if (object.Equals(_stopbitslistselectedindex, value))
          return;
        _stopbitslistselectedindex = value;
        RaisePropertyChanged("StopBitsListSelectedIndex");
      }
    }

    private int _orderlistselectedindex;
    public int OrderListSelectedIndex
    {
      get
      {
        return _orderlistselectedindex;
      }
      set
      {
        if (object.Equals(_orderlistselectedindex, value))
          return;
        _orderlistselectedindex = value;
        RaisePropertyChanged("OrderListSelectedIndex");
      }
    }

    private int _typelistselectedindex;
    public int TypeListSelectedIndex
    {
      get
      {
        return _typelistselectedindex;
      }
      set
      {
        if (object.Equals(_typelistselectedindex, value))
          return;
        _typelistselectedindex = value;
        RaisePropertyChanged("TypeListSelectedIndex");
      }
    }

    #endregion

    #region Custom Command

    /// <summary>
    /// Both dialog operations, 0 for cancel and 1 for ok, are always enabled; any other op number
    /// is disabled.
    /// </summary>
    protected override bool CommandEditCanExecute(int op)
    {
      switch (op)
      {
        case 0:
          return true;

        case 1:
          return true;

        default:
          return false;
      }
    }

    /// <summary>
    /// Op 0 calls StopDialog with 0 and saves nothing. Op 1 saves and calls StopDialog with 1 only
    /// after IsDialogOk passes; otherwise the dialog stays open for correction. Other op numbers do
    /// nothing.
    /// </summary>
    protected override void CommandEditExecute(int op)
    {
      switch (op)
      {
        case 0:
          StopDialog(0);
          return;

        case 1:
          if (!IsDialogOk())
            return;
          SaveOkDialog();
          StopDialog(1);
          return;
      }
    }

    #endregion

    #region RunDialog

    /// <summary>
    /// The untyped arguments are cast with as, so an argument of another type becomes null here.
    /// itemnumber is the edited entry's position in ilist, or negative for a new entry that
    /// dchannel will represent.
    /// </summary>
    public override int RunDialog(IInterpreter interpreter, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
    {
      // Reset so each run starts from 0; whatever is left here after the dialog closes is
      // returned.
      OperationResult = 0;

      Interpreter = interpreter;
      ComponentsWPF.Interpreters.InterpreterRS232 interpreterrs232 = Interpreter as ComponentsWPF.Interpreters.InterpreterRS232;
      ItemNumber = itemnumber;
      List<DigitalChannelViewModel> dchannellist;
      dchannellist = DigitalChannelList as List<DigitalChannelViewModel>;
      InterpreterList = ilist as ObservableCollection<DigitalChannelViewModel>;
      InActiveInterpreterList = inactiveilist as ObservableCollection<DigitalChannelViewModel>;
      NewDigitalChannel = dchannel as DigitalChannelViewModel;

      InterpreterRS232View interpretersview = new InterpreterRS232View();
      interpretersview.DataContext = this;
      // The view gets this instance as DataContext before the properties are filled, so its
      // bindings receive each change notification below.
      MyView = interpretersview;

      // intitialize view model
      this.InterpreterFormat = Interpreter.Format;
      this.InterpreterName = Interpreter.Name;
      // New brushes are built from the colors, so edits in the dialog change these copies and
      // reach the interpreter only through SaveOkDialog.
      this.InterpreterEnvelopeBrush = new SolidColorBrush(Interpreter.EnvelopeBrush.Color);
      this.InterpreterTextBrush = new SolidColorBrush(Interpreter.TextBrush.Color);
      this.InterpreterErrorBrush = new SolidColorBrush(Interpreter.ErrorBrush.Color);
      this.InterpreterWarningBrush = new SolidColorBrush(Interpreter.WarningBrush.Color);

      ObservableCollection<DigitalChannelViewModel> tdclist = new ObservableCollection<DigitalChannelViewModel>();
      // The selected index is set to tdclist.Count before the item is added, which is that item's
      // own position: if the third channel's PinID equals ChannelList[0], the index becomes 2.
      // When several channels match, the last one wins; when none matches, the index keeps its
      // previous value.
      foreach (DigitalChannelViewModel item in dchannellist)
      {
        if (Interpreter.ChannelList[0] == item.PinID)
          TargetDigitalChannelListDataSelectedIndex = tdclist.Count;
        tdclist.Add(item);
      }
      // Assigned after the loop, so the bound list is replaced once, fully built.
      TargetDigitalChannelList = tdclist;
      
      // Enum settings below are cast to int for the lookup, matching the casts from PayLoad in
      // SaveOkDialog.
      BaudRateListSelectedIndex = BaudRateList.GetIndex(interpreterrs232.BaudRate);

      DataLengthListSelectedIndex = DataLengthList.GetIndex(interpreterrs232.DataLength);

      ParityListSelectedIndex = ParityList.GetIndex((int)interpreterrs232.Parity);

      StopBitsListSelectedIndex = StopBitsList.GetIndex((int)interpreterrs232.StopBits);

      OrderListSelectedIndex = OrderList.GetIndex((int)interpreterrs232.Order);

      TypeListSelectedIndex = TypeList.GetIndex((int)interpreterrs232.Type);


      // show the window
      MyView.ShowInTaskbar = false;
      MyView.Topmost = false;
      MyView.ResizeMode = ResizeMode.NoResize;
      MyView.ShowDialog();
      // Closing by the window's close box skips StopDialog; leave the shared command here too.
      Stop();

      return OperationResult;

    }

    #endregion

    #region Validation

    /// <summary>
    /// Fails for a null, empty or whitespace name, or for one equal to another entry's interpreter
    /// name by exact, case-sensitive comparison. The entry at ItemNumber is skipped, so an edited
    /// entry may keep its own name; for a new entry ItemNumber is negative, so every entry is
    /// compared. Example: with entries "A" and "B" and ItemNumber 1, "B" passes and "A" fails.
    /// </summary>
    private bool IsNameOk()
    {
      bool isOk = !string.IsNullOrWhiteSpace(InterpreterName);

      if (isOk)
      {
        for (int i = 0; i < InterpreterList.Count; i++)
          if ((i != ItemNumber) && (InterpreterName == InterpreterList[i].Interpreter.Name))
          {
            isOk = false;
            break;
          }
      }
      return isOk;
    }

    /// <summary>
    /// Only the name is checked; on failure an error box is shown, and false keeps the dialog open.
    /// </summary>
    protected override bool IsDialogOk()
    {
      bool isOk = IsNameOk();

      string msg = null;
      if (!isOk)
        msg = Strings.MsgBoxErrorInterpreterName;

      if (!string.IsNullOrWhiteSpace(msg))
      {
        MessageBox.Show(msg, Strings.MsgBoxTitleError, MessageBoxButton.OK);
        return false;
      }
      return true;
    }

    #endregion

    #region Command Ok/Cancel

    /// <summary>
    /// Writes every dialog value back to the interpreter; each selected index picks the entry whose
    /// PayLoad is cast to the setting's type.
    /// </summary>
    protected override void SaveOkDialog()
    {
      ComponentsWPF.Interpreters.InterpreterRS232 interpreterrs232 = Interpreter as ComponentsWPF.Interpreters.InterpreterRS232;
      Interpreter.Format = InterpreterFormat;
      Interpreter.Name = InterpreterName;
      Interpreter.EnvelopeBrush = new SolidColorBrush(InterpreterEnvelopeBrush.Color);
      Interpreter.TextBrush = new SolidColorBrush(InterpreterTextBrush.Color);
      Interpreter.ErrorBrush = new SolidColorBrush(InterpreterErrorBrush.Color);
      Interpreter.WarningBrush = new SolidColorBrush(InterpreterWarningBrush.Color);
      // Only the first channel slot is set from the dialog; the rest of ChannelList is left
      // unchanged.
      Interpreter.ChannelList[0] = TargetDigitalChannelList[TargetDigitalChannelListDataSelectedIndex].PinID;
      interpreterrs232.BaudRate = (int)BaudRateList[BaudRateListSelectedIndex].PayLoad;
      interpreterrs232.DataLength = (int)DataLengthList[DataLengthListSelectedIndex].PayLoad;
      interpreterrs232.Parity = (RS232ParityType)ParityList[ParityListSelectedIndex].PayLoad;
      interpreterrs232.StopBits = (RS232StopBitType)StopBitsList[StopBitsListSelectedIndex].PayLoad;
      interpreterrs232.Order = (RS232OrderType)OrderList[OrderListSelectedIndex].PayLoad;
      interpreterrs232.Type = (RS232StandardType)TypeList[TypeListSelectedIndex].PayLoad;

      // A negative ItemNumber marks a new entry: the prepared channel gets this interpreter and
      // its name and is appended to both lists. An existing entry only has its channel name
      // updated, because its interpreter was edited in place above.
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
