/*
 * Base view model for an interpreter setup dialog. When a Coordinator exists, the constructor
 * loads the interpreter format option list and registers one parameterized command with the global
 * edit-interpreter-dialog command, which DeregisterComponents unregisters. The command parameter
 * is an integer in string form: codes 100 to 103 open a Windows Forms color picker and recolor one
 * of four brushes, and every other code goes to the subclass's CommandEditCanExecute and
 * CommandEditExecute. Subclasses supply RunDialog, validation and saving, and call StopDialog to
 * close the window and record a result.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Commands;
using CommonServiceLocator;
using Infrastructure.Commands;
using Infrastructure.Interfaces;

namespace Infrastructure.Base
{
    public abstract class ViewModelInterpreterBase : ViewModelBase
    {
        /// <summary>
        /// Created and registered only in the constructor's Coordinator branch, and unregistered
        /// again in DeregisterComponents.
        /// </summary>
        protected DelegateCommand<object> commandeditinterpreterdialog;
        protected int ItemNumber;
        protected Window MyView;
        /// <summary>
        /// Holds the value passed to StopDialog.
        /// </summary>
        protected int OperationResult;
        protected IInterpreter Interpreter;

        private OptionList _interpreterformatslist;
        private int _interpreterformatsselectedindex;
        private string _interpretername;
        private SolidColorBrush _interpreterenvelopebrush;
        private SolidColorBrush _interpretertextbrush;
        private SolidColorBrush _interpretererrorbrush;
        private SolidColorBrush _interpreterwarningbrush;

        /// <summary>
        /// Receives only codes outside 100 to 103, because those four are handled by ChangeColor
        /// here.
        /// </summary>
        protected abstract bool CommandEditCanExecute(int op);
        protected abstract void CommandEditExecute(int op);
        public abstract int RunDialog(IInterpreter interpreter, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel);
        protected abstract bool IsDialogOk();
        protected abstract void SaveOkDialog();

        public ViewModelInterpreterBase()
        {
            // Without a Coordinator, InterpreterFormatsList and the command stay null.
            if(Coordinator!=null)
            {
                var gc = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();

                InterpreterFormatsList = Coordinator.GetOptionList(OptionListKey.olkInterpreterFormat, null, false);
                InterpreterFormatsList.WorkMode = OptionListFilter.olfDisplayShowAll;
                commandeditinterpreterdialog = new DelegateCommand<object>(CommandEditInterpreterDialogExecute, CommandEditInterpreterDialogCanExecute);
                gc.CommandEditInterpreterDialog.RegisterCommand(commandeditinterpreterdialog);
            }
        }

        public override void DeregisterComponents()
        {
            var gc = ServiceLocator.Current.GetInstance<GlobalCommandsProxy>();
            gc.CommandEditInterpreterDialog.UnregisterCommand(commandeditinterpreterdialog);
            base.DeregisterComponents();
        }

        /// <summary>
        /// Maps the selected list index to the PayLoad of that entry and back, so the UI binds to
        /// an index while code works with the enum value; the setter selects the index that
        /// GetIndex returns for the value's integer.
        /// </summary>
        protected InterpreterFormatType InterpreterFormat
        {
            get { return (InterpreterFormatType) InterpreterFormatsList[InterpreterFormatsSelectedIndex].PayLoad; }
            set { InterpreterFormatsSelectedIndex = InterpreterFormatsList.GetIndex((int) value); }
        }

        public OptionList InterpreterFormatsList { get { return _interpreterformatslist; } private set { _interpreterformatslist = value; RaisePropertyChanged("InterpreterFormatsList");} }
        /// <summary>
        /// Raises the change notification only when the index actually differs.
        /// </summary>
        public int InterpreterFormatsSelectedIndex { get { return _interpreterformatsselectedindex; } set { if (!Equals(_interpreterformatsselectedindex, value)) { _interpreterformatsselectedindex = value; RaisePropertyChanged("InterpreterFormatsSelectedIndex"); } } }
        /// <summary>
        /// Fills the resource format string with the interpreter's type name, or with an empty
        /// string while Interpreter is null.
        /// </summary>
        public string InterpreterTitle { get { return string.Format(Resources.Strings.WindowTitleInterpreterSetup, Interpreter == null ? "" : Interpreter.GetInterpreterTypeName()); } }
        public string InterpreterName { get { return _interpretername; } set { if (_interpretername != value) { _interpretername = value; RaisePropertyChanged("InterpreterName"); } } }
        public SolidColorBrush InterpreterEnvelopeBrush { get { return _interpreterenvelopebrush; } set { if (_interpreterenvelopebrush != value) { _interpreterenvelopebrush = value; RaisePropertyChanged("InterpreterEnvelopeBrush"); } } }
        public SolidColorBrush InterpreterTextBrush { get { return _interpretertextbrush; } set { if (_interpretertextbrush != value) { _interpretertextbrush = value; RaisePropertyChanged("InterpreterTextBrush"); } } }
        public SolidColorBrush InterpreterErrorBrush { get { return _interpretererrorbrush; } set { if (_interpretererrorbrush != value) { _interpretererrorbrush = value; RaisePropertyChanged("InterpreterErrorBrush"); } } }
        public SolidColorBrush InterpreterWarningBrush { get { return _interpreterwarningbrush; } set { if (_interpreterwarningbrush != value) { _interpreterwarningbrush = value; RaisePropertyChanged("InterpreterWarningBrush"); } } }

        /// <summary>
        /// The parameter must be a string holding an integer: a non-string fails the cast and a
        /// non-numeric string makes int.Parse throw. Color codes 100 to 103 are always enabled.
        /// </summary>
        private bool CommandEditInterpreterDialogCanExecute(object ob)
        {
            var ss = (string)ob;
            var op = int.Parse(ss);

            if (op >= 100 && op <= 103) return true;

            return CommandEditCanExecute(op);
        }

        private void CommandEditInterpreterDialogExecute(object ob)
        {
            var ss = (string)ob;
            var op = int.Parse(ss);

            // The parameter is checked again here, so a subclass's refusal also stops a direct
            // call.
            if (CommandEditInterpreterDialogCanExecute(ob)) 
            {
                if (op >= 100 && op <= 103)
                {
                    Console.WriteLine("Before: ChangeColor({0}) - int={1}", op, InterpreterName);
                    ChangeColor(op);
                    Console.WriteLine("After: ChangeColor({0}) - int={1}", op, InterpreterName);
                } 
                else 
                {
                    CommandEditExecute(op);
                }
            }
            // Raised after every call, executed or not, so bound controls re-query their enabled
            // state.
            commandeditinterpreterdialog.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Calls Stop, then closes the view by setting DialogResult. Any exception from that
        /// assignment is ignored, so OperationResult is still stored.
        /// </summary>
        protected virtual void StopDialog(int rv) 
        {
            Stop();
            try 
            {
                MyView.DialogResult = true;
            } catch(Exception) { }
            OperationResult = rv;
        }

        private void ChangeColor(int colornr) 
        {
            // The custom color slots are loaded from Helpers and written back only when the user
            // confirms with OK. Cancel leaves the brushes untouched.
            var cd = new System.Windows.Forms.ColorDialog();
            cd.CustomColors = Helpers.GetCustomColors();
            if (System.Windows.Forms.DialogResult.OK == cd.ShowDialog())
            {
                Helpers.SetCustomColors(cd.CustomColors);
                cd.Color = System.Drawing.Color.FromArgb(cd.Color.A, cd.Color.R, cd.Color.G, cd.Color.B);
                // Copies the picked color channel by channel from System.Drawing into a WPF Color.
                Color color = new Color();
                color.A = cd.Color.A;
                color.R = cd.Color.R;
                color.G = cd.Color.G;
                color.B = cd.Color.B;
                // 100 recolors the envelope brush, 101 the text brush, 102 the error brush and 103
                // the warning brush; any other code does nothing.
                switch(colornr) 
                {
                    case 100:
                        {
                            // The existing brush instance is changed in place, so the property
                            // must already hold a brush. The setter raises only on a reference
                            // change, so assigning the same instance back would notify nothing.
                            // Setting null first forces two notifications, and bindings then
                            // re-read the recolored brush.
                            SolidColorBrush b = InterpreterEnvelopeBrush;
                            InterpreterEnvelopeBrush = null;
                            b.Color = color;
                            InterpreterEnvelopeBrush = b;
                        }
                        break;
                    case 101:
                        {
                            SolidColorBrush b = InterpreterTextBrush;
                            InterpreterTextBrush = null;
                            b.Color = color;
                            InterpreterTextBrush = b;
                        }
                        break;
                    case 102:
                        {
                            SolidColorBrush b = InterpreterErrorBrush;
                            InterpreterErrorBrush = null;
                            b.Color = color;
                            InterpreterErrorBrush = b;
                        }
                        break;
                    case 103:
                        {
                            SolidColorBrush b = InterpreterWarningBrush;
                            InterpreterWarningBrush = null;
                            b.Color = color;
                            InterpreterWarningBrush = b;
                        }
                        break;
                }
            }
        }
    }
}
