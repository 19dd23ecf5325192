/*
 * Drives the modal dialog that edits an InterpreterOneWire's settings. RunDialog copies the
 * interpreter's name, format, brushes, overdrive and bit modes and its data pin into bindable
 * properties, then shows the view with this object as DataContext and blocks until it closes.
 * Command 1 checks the name through IsDialogOk and IsNameOk. SaveOkDialog then writes the
 * properties back and either adds a new channel entry to both interpreter lists or renames the
 * existing one. Command 0 closes without saving. The lists and the new channel passed to RunDialog
 * are kept in fields for that save step.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using Infrastructure.Base;
using Infrastructure.Interfaces;
using Infrastructure.Resources;
using Infrastructure;
using ComponentsWPF.Device.Views;
using ComponentsWPF.Interpreters;

namespace ComponentsWPF.Device.ViewModels
{
    public class InterpreterOneWireViewModel : ViewModelInterpreterBase
    {
        /// <summary>
        /// The caller's interpreter list: IsNameOk checks names against it, and SaveOkDialog adds
        /// or renames entries in it.
        /// </summary>
        private ObservableCollection<DigitalChannelViewModel>
            InterpreterList;

        private ObservableCollection<DigitalChannelViewModel>
            InActiveInterpreterList;

        /// <summary>
        /// Used only when ItemNumber is negative: SaveOkDialog fills this entry and adds it to both
        /// lists.
        /// </summary>
        private DigitalChannelViewModel
            NewDigitalChannel;

        #region ViewModel Properties

        private ObservableCollection<DigitalChannelViewModel>
                _targetdigitalchannellist;

        public ObservableCollection<DigitalChannelViewModel>
            TargetDigitalChannelList
        {
            get { return _targetdigitalchannellist; }
            set
            {
                _targetdigitalchannellist =
                    value;
                RaisePropertyChanged(
                    "TargetDigitalChannelList");
            }
        }


        /// <summary>
        /// Index into TargetDigitalChannelList of the chosen data pin; SaveOkDialog stores that
        /// entry's PinID as the interpreter's first channel.
        /// </summary>
        private int
            _targetdigitalchannellistdataselectedindex;
        public int
            TargetDigitalChannelListOneWireDataSelectedIndex
        {
            get { return _targetdigitalchannellistdataselectedindex; }
            set
            {
                if (!object.Equals(
                    _targetdigitalchannellistdataselectedindex, value))
                {
                    _targetdigitalchannellistdataselectedindex =
                        value;
                    RaisePropertyChanged(
                       "TargetDigitalChannelListOneWireDataSelectedIndex");
                }
            }
        }


        private bool
            _overdrivemode;
        public bool
            OverdriveMode
        {
            get { return _overdrivemode; }
            set
            {
                if (_overdrivemode != value)
                {
                    _overdrivemode =
                        value;
                    RaisePropertyChanged(
                        "OverdriveMode");
                }
            }
        }


        private bool
            _interpretbitsmode;
        public bool
            InterpretBitsMode
        {
            get { return _interpretbitsmode; }
            set
            {
                if (_interpretbitsmode != value)
                {
                    _interpretbitsmode =
                        value;
                    RaisePropertyChanged(
                        "InterpretBitsMode");
                }
            }
        }

        #endregion

        #region Constructors

        public InterpreterOneWireViewModel() : base()
        {
            // Nothing to do.
        }


        public override void DeregisterComponents()
        {
            base.DeregisterComponents();

            // Nothing to do.
        }
        #endregion


        #region Commands

        /// <summary>
        /// Only commands 0 and 1 are enabled; any other number is disabled.
        /// </summary>
        protected override bool CommandEditCanExecute(int op)
        {
            switch (op)
            {
                case 1:
                    return true;

                case 0:
                    return true;

                default:
                    return false;
            }
        }


        /// <summary>
        /// Command 1 saves and closes only when the checks pass, so a rejected name leaves the
        /// dialog open for correction. Command 0 closes without saving anything.
        /// </summary>
        protected override void CommandEditExecute(int op)
        {
            switch (op)
            {
                case 1:
                    if (!IsDialogOk())
                    {
                        return;
                    }
                    SaveOkDialog();
                    StopDialog(1);
                    break;

                case 0:
                    StopDialog(0);
                    break;

                default:
                    break;
            }
        }

        #endregion


        #region Configuration Dialog Handling

        public override int RunDialog(IInterpreter interpreter,
            int itemnumber, object DigitalChannelList,
            object ilist, object inactiveilist, object dchannel)
        {
          // Reset so this call returns 0 unless something sets OperationResult while the dialog is
          // open.
          OperationResult = 0;
          Interpreter = interpreter;
          // interpreter must be an InterpreterOneWire; otherwise the as-cast yields null and
          // reading OverdriveMode below throws.
          var iOneWireInterpreter =
              Interpreter as InterpreterOneWire;
          ItemNumber = itemnumber;
          // The untyped arguments must be a List and ObservableCollections of
          // DigitalChannelViewModel and a DigitalChannelViewModel. A mismatch leaves the local or
          // field null.
          var dclist =
              DigitalChannelList as
              System.Collections.Generic.List<
                  DigitalChannelViewModel>;
          InterpreterList =
              ilist as
              ObservableCollection<
                  DigitalChannelViewModel>;
          InActiveInterpreterList =
              inactiveilist as
                  ObservableCollection<
                      DigitalChannelViewModel>;
          NewDigitalChannel =
              dchannel as DigitalChannelViewModel;

          // Construct the View that will
          // work with this ViewModel
          var newview =
              new
                  InterpreterOneWireView();

          // Assign the View's DataContext to this ViewModel
          newview.DataContext = this;

          // Assign the View to the Property
          // of the same ViewModel
          MyView = newview;

          // Set current properties from
          // Interpreter and its target Display
          InterpreterFormat =
              Interpreter.Format;
          InterpreterName =
              Interpreter.Name;
          // Brushes are copied by color, so edits made in the dialog do not reach the
          // interpreter's brushes until SaveOkDialog copies them back.
          InterpreterEnvelopeBrush =
              new SolidColorBrush(
                  Interpreter.EnvelopeBrush.Color);
          InterpreterTextBrush =
              new SolidColorBrush(
                  Interpreter.TextBrush.Color);
          InterpreterErrorBrush =
              new SolidColorBrush(
                  Interpreter.ErrorBrush.Color);
          InterpreterWarningBrush =
              new SolidColorBrush(
                  Interpreter.WarningBrush.Color);
          OverdriveMode = iOneWireInterpreter.OverdriveMode;
          InterpretBitsMode = iOneWireInterpreter.InterpretBitsMode;

          var dchannellist =
              new
                  ObservableCollection<
                        DigitalChannelViewModel>();
          // Copies the channels and selects the one whose PinID equals the interpreter's first
          // channel, using the count before the add as its index. A match on the third entry, for
          // example, sets index 2. With no match the index keeps its earlier value.
          foreach (DigitalChannelViewModel dchn in dclist)
          {
            if (Interpreter.ChannelList[0] == dchn.PinID)
            {
              TargetDigitalChannelListOneWireDataSelectedIndex =
                  dchannellist.Count;
            }
            dchannellist.Add(dchn);
          }
          TargetDigitalChannelList = dchannellist;

          MyView.ShowInTaskbar = false;
          MyView.Topmost = false;
          MyView.ResizeMode = ResizeMode.NoResize;
          // ShowDialog blocks until the window closes, so the value returned below reflects this
          // session.
          MyView.ShowDialog();
          // Closing by the window's close box skips StopDialog; leave the shared command here too.
          Stop();

          return OperationResult;
        }


        /// <summary>
        /// A name is accepted when it is not blank and no other entry in InterpreterList has the
        /// same name, compared case-sensitively. The entry at ItemNumber is skipped so an edited
        /// interpreter may keep its own name; a new one has a negative ItemNumber and is compared
        /// with every entry.
        /// </summary>
        bool IsNameOk()
        {
          bool status =
              !string.IsNullOrWhiteSpace(InterpreterName);
          if (status)
          {
            for (int i = 0;
                i < InterpreterList.Count;
                i++)
            {
              if ((i != ItemNumber) &&
                  (InterpreterName ==
                      InterpreterList[i].Interpreter.Name))
              {
                status = false;
                break;
              }
            }
          }
          return status;
        }


        /// <summary>
        /// Only the name is validated; a failure shows the error text in a message box and keeps
        /// the dialog open.
        /// </summary>
        protected override bool IsDialogOk()
        {
            bool status = IsNameOk();
            string error = null;

            if (!status)
            {
              error =
                  Strings.MsgBoxErrorInterpreterName;
            }

            if (!string.IsNullOrWhiteSpace(error))
            {
                MessageBox.Show(error,
                    Strings.MsgBoxTitleError,
                    MessageBoxButton.OK);

                return (false);
            }

            // By default everything is OK
            return (true);
        }


        protected override void SaveOkDialog()
        {
          var iOneWireInterpreter =
              Interpreter as InterpreterOneWire;

          // Get hold of ViewModel properties values
          // and set target Interpreter ones
          Interpreter.Format =
              InterpreterFormat;
          Interpreter.Name =
              InterpreterName;
          Interpreter.EnvelopeBrush =
              new SolidColorBrush(
                  InterpreterEnvelopeBrush.Color);
          Interpreter.TextBrush =
              new SolidColorBrush(
                  InterpreterTextBrush.Color);
          Interpreter.ErrorBrush =
              new SolidColorBrush(
                  InterpreterErrorBrush.Color);
          Interpreter.WarningBrush =
              new SolidColorBrush(
                  InterpreterWarningBrush.Color);
          iOneWireInterpreter.OverdriveMode = OverdriveMode;
          iOneWireInterpreter.InterpretBitsMode = InterpretBitsMode;
          // The selected row's pin becomes the interpreter's data channel, so the selected index
          // must point into the list.
          Interpreter.ChannelList[0] =
              TargetDigitalChannelList[
                  TargetDigitalChannelListOneWireDataSelectedIndex].PinID;

          // A negative ItemNumber marks a new interpreter: its channel entry gets the interpreter
          // and its name and is added to both the active and inactive lists, and nothing further
          // is done.
          if (ItemNumber < 0)
          {
            NewDigitalChannel.Interpreter = Interpreter;
            NewDigitalChannel.
                DigitalChannelName =
                Interpreter.Name;
            InterpreterList.Add(NewDigitalChannel);
            InActiveInterpreterList.Add(
                NewDigitalChannel);
            return;
          }

            // For an existing entry, only the displayed channel name is updated to the
            // interpreter's new name.
            InterpreterList[ItemNumber].
              DigitalChannelName =
              Interpreter.Name;
        }
        #endregion
    }
}
