/*
 * Edits a state-analyzer interpreter: an ordered set of target channels picked from the unused
 * source channels, plus a table of state value/description pairs. RunDialog splits the channels
 * into the two lists and keeps references to the window's two list boxes and the state grid, which
 * command enabling and execution read directly. Channels move between the lists through button
 * commands (ops 2–5) or by drag-and-drop (PreviewMouseMove, then Drop). Target order changes with
 * ops 6/7 or by dragging within the target list. Anything returned to the source list goes in
 * ascending PinID order. OK (op 1) validates the input, then SaveOkDialog writes the states, the
 * target pins in order and the name back, registering a new interpreter in the caller's lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Microsoft.Practices.Prism.Commands;

using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Resources;
using Infrastructure.Interfaces;

using ComponentsWPF.Interpreters;
using ComponentsWPF.Device.Views;

namespace ComponentsWPF.Device.ViewModels
{
    public class InterpreterStateAnalyzerViewModel : ViewModelInterpreterBase
    {
        /// <summary>
        /// View controls taken from the window in RunDialog. They are null before that, which is
        /// why CommandEditCanExecute disables every op until a window exists.
        /// </summary>
        private ListBox VSList;
        private ListBox VTList;
        private DataGrid SDefs;

        /// <summary>
        /// List box where the current drag began; it is null when no drag is in progress. Drop uses
        /// it to tell a move between lists from a reorder.
        /// </summary>
        private ListBox CurrentSourceListBox;
        /// <summary>
        /// Caller-owned collections used by IsNameOk and, for a new interpreter, appended to by
        /// SaveOkDialog.
        /// </summary>
        private ObservableCollection<DigitalChannelViewModel> InterpreterList;
        private ObservableCollection<DigitalChannelViewModel> InActiveInterpreterList;
        private DigitalChannelViewModel NewDigitalChannel;

        /// <summary>
        /// StatesList holds the editable state rows. The source list holds channels not in use,
        /// sorted by PinID when returned. The target list holds the chosen channels in the order
        /// they will be saved.
        /// </summary>
        private ObservableCollection<StateDefinition> _stateslist;
        private ObservableCollection<DigitalChannelViewModel> _sourcedigitalchannellist;
        private ObservableCollection<DigitalChannelViewModel> _targetdigitalchannellist;

        /// <summary>
        /// Any add or remove in either collection re-queries the edit command's enabled state
        /// through SelectedChannelsCollectionChanged.
        /// </summary>
        private readonly ObservableCollection<DigitalChannelViewModel> selectedSourceChannels;
        private readonly ObservableCollection<DigitalChannelViewModel> selectedTargetChannels;
        public InterpreterStateAnalyzerViewModel()
        {
            CurrentSourceListBox = null;

            StatesList = new ObservableCollection<StateDefinition>();
            
            selectedSourceChannels = new ObservableCollection<DigitalChannelViewModel>();
            selectedTargetChannels = new ObservableCollection<DigitalChannelViewModel>();

            selectedSourceChannels.CollectionChanged += SelectedChannelsCollectionChanged;
            selectedTargetChannels.CollectionChanged += SelectedChannelsCollectionChanged;
        }

        public ObservableCollection<DigitalChannelViewModel> SelectedTargetChannels
        {
            get { return selectedTargetChannels; }
        }

        public ObservableCollection<DigitalChannelViewModel> SelectedSourceChannels
        {
            get { return selectedSourceChannels; }
        }

        public ObservableCollection<StateDefinition> StatesList 
        { 
            get 
            {
                return _stateslist; 
            }
            set
            {
                _stateslist = value;
                RaisePropertyChanged("StatesList");
            }
        }

        public ObservableCollection<DigitalChannelViewModel> SourceDigitalChannelList
        {
            get { return _sourcedigitalchannellist; }
            set
            {
                _sourcedigitalchannellist = value;
                RaisePropertyChanged("SourceDigitalChannelList");
            }
        }
        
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
        /// Op map: 0 cancel, 1 OK, 2/3 move the selected source/target channels across, 4/5 move
        /// all of them, 6/7 shift the target selection up or down, and 200 deletes selected state
        /// rows.
        /// </summary>
        protected override bool CommandEditCanExecute(int op)
        {
            if (VSList == null || VTList == null)
                return false;
            
            switch (op)
            {
                case 0:
                    return true;
                case 1:
                    return true;
                case 2:
                    return VSList.SelectedItems.Count > 0;
                case 3:
                    return VTList.SelectedItems.Count > 0;
                case 4:
                    return VSList.Items.Count > 0;
                case 5:
                    return VTList.Items.Count > 0;
                case 6:
                    return CanDoUp();
                case 7:
                    return CanDoDown();
                case 200:
                    return CanDoDeleteStateDefinition();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ops 2–5 only collect the channels and pick the lists; the shared loop after the switch
        /// moves them. The items are copied into chlist first, so removing them from the bound
        /// collections does not change the SelectedItems or Items being enumerated.
        /// </summary>
        protected override void CommandEditExecute(int op)
        {
            List<DigitalChannelViewModel> chlist = new List<DigitalChannelViewModel>();
            ObservableCollection<DigitalChannelViewModel> fromlist = null;
            ObservableCollection<DigitalChannelViewModel> tolist = null;
            bool sortinstoadd = false;

            switch (op)
            {
                case 0:
                    StopDialog(0);
                    break;
                case 1:
                    if (IsDialogOk())
                    {
                        SaveOkDialog();
                        StopDialog(1);
                    }
                    break;
                case 2:
                    if (VSList.SelectedItems.Count > 0)
                    {
                        foreach (object item in VSList.SelectedItems)
                            chlist.Add(item as DigitalChannelViewModel);
                        fromlist = SourceDigitalChannelList;
                        tolist = TargetDigitalChannelList;
                    }
                    break;
                case 3:
                    if (VTList.SelectedItems.Count > 0)
                    {
                        foreach (object item in VTList.SelectedItems)
                            chlist.Add(item as DigitalChannelViewModel);
                        fromlist = TargetDigitalChannelList;
                        tolist = SourceDigitalChannelList;
                        sortinstoadd = true;
                    }
                    break;

                case 4:
                    if (VSList.Items.Count > 0)
                    {
                        foreach (object item in VSList.Items)
                            chlist.Add(item as DigitalChannelViewModel);
                        fromlist = SourceDigitalChannelList;
                        tolist = TargetDigitalChannelList;
                    }
                    break;
                case 5:
                    if (VTList.Items.Count > 0)
                    {
                        foreach (object item in VTList.Items)
                            chlist.Add(item as DigitalChannelViewModel);
                        fromlist = TargetDigitalChannelList;
                        tolist = SourceDigitalChannelList;
                        sortinstoadd = true;
                    }
                    break;

                case 6:
                    if (CanDoUp())
                        Move(-1);
                    break;
                case 7:
                    if (CanDoDown())
                        Move(1);
                    break;
                case 200:
                    if (CanDoDeleteStateDefinition())
                        DeleteStateDefinition();
                    break;
            };

            // Each channel leaves fromlist. Into the target list it is appended at the end. Back
            // into the source list it goes before the first channel with a larger PinID, so that
            // list stays ascending. Example: source pins 1, 4, 7 and a returned pin 5 is inserted
            // at index 2, giving 1, 4, 5, 7.
            if (fromlist != null)
            {
                foreach (DigitalChannelViewModel item in chlist)
                {
                    fromlist.Remove(item);
                    if (sortinstoadd)
                    {
                        bool isadd = false;
                        for (int i = 0; i < tolist.Count; i++)
                        {
                            if (tolist[i].PinID > item.PinID)
                            {
                                tolist.Insert(i, item);
                                isadd = true;
                                break;
                            }
                        }
                        if (!isadd)
                            tolist.Add(item);
                    }
                    else
                        tolist.Add(item);
                }
            }
        }

        /// <summary>
        /// Expects an InterpreterStateAnalyzer and a List&lt;DigitalChannelViewModel&gt;; other
        /// types become null through the as casts. An itemnumber below zero means a new
        /// interpreter.
        /// </summary>
        public override int RunDialog(IInterpreter interpreter, int itemnumber, object DigitalChannelList,
            object ilist, object inactiveilist, object dchannel)
        {
            OperationResult = 0;
            Interpreter = interpreter;
            InterpreterStateAnalyzer istateanal = Interpreter as InterpreterStateAnalyzer;
            ItemNumber = itemnumber;

            List<DigitalChannelViewModel> dchannels = DigitalChannelList as List<DigitalChannelViewModel>;
            InterpreterList = ilist as ObservableCollection<DigitalChannelViewModel>;
            InActiveInterpreterList = inactiveilist as ObservableCollection<DigitalChannelViewModel>;
            NewDigitalChannel = dchannel as DigitalChannelViewModel;

            InterpreterStateAnalyzerView win = new InterpreterStateAnalyzerView();
            win.DataContext = this;

            // These controls must be set before the commands are queried, because CanExecute and
            // the drag handlers read them directly.
            VSList = win.SourceChannels;
            VTList = win.TargetChannels;
            SDefs = win.StateDefinitions;
            MyView = win;

            InterpreterFormat = Interpreter.Format;
            InterpreterName = Interpreter.Name;
            // The brushes are copied, so cancelling leaves the interpreter's brushes unchanged.
            InterpreterEnvelopeBrush = new SolidColorBrush(Interpreter.EnvelopeBrush.Color); ;
            InterpreterTextBrush = new SolidColorBrush(Interpreter.TextBrush.Color);
            InterpreterErrorBrush = new SolidColorBrush(Interpreter.ErrorBrush.Color);
            InterpreterWarningBrush = new SolidColorBrush(Interpreter.WarningBrush.Color);

            // Rows are rebuilt from the interpreter's States dictionary on every run, so rows from
            // an earlier run don't carry over.
            StatesList.Clear();
            foreach (KeyValuePair<uint, string> item in istateanal.States)
                StatesList.Add(new StateDefinition(item.Key, item.Value));

            List<int> chlist = Interpreter.ChannelList;
            ObservableCollection<DigitalChannelViewModel> sourcedigitalchannellist = new ObservableCollection<DigitalChannelViewModel>();
            ObservableCollection<DigitalChannelViewModel> targetdigitalchannellist = new ObservableCollection<DigitalChannelViewModel>();
            
            int pinidtmp;
            // Source channels are those whose pin is not in use, in the order of the given list.
            foreach (DigitalChannelViewModel item in dchannels)
            {
                pinidtmp = item.PinID;
                if (!chlist.Contains(pinidtmp))
                    sourcedigitalchannellist.Add(item);
            }
            // Each stored pin is used as a position in dchannels. This relies on
            // dchannels[i].PinID equaling i; a pin at or beyond dchannels.Count throws. The target
            // list keeps ChannelList's order.
            foreach (int index in chlist)
                targetdigitalchannellist.Add(dchannels[index]);

            SourceDigitalChannelList = sourcedigitalchannellist;
            TargetDigitalChannelList = targetdigitalchannellist;
            // The buttons were queried before the list boxes were bound; ask again, and again
            // whenever the state rows' selection changes.
            commandeditinterpreterdialog.RaiseCanExecuteChanged();
            // The handler is attached to the grid of the window created in this call.
            SDefs.SelectedCellsChanged += (s, e) => commandeditinterpreterdialog.RaiseCanExecuteChanged();

            win.ShowInTaskbar = false;
            win.Topmost = false;
            win.ResizeMode = ResizeMode.NoResize;

            // Blocks until the window closes. The value returned below stays 0 unless a command
            // changed OperationResult.
            win.ShowDialog();
            // Closing by the window's close box skips StopDialog; leave the shared command here too.
            Stop();
            return OperationResult;
        }

        /// <summary>
        /// The name must not be blank and must differ exactly (case-sensitive) from every other
        /// entry's interpreter name. The entry at ItemNumber is skipped, so an edited interpreter
        /// may keep its name. A new one is compared with all entries.
        /// </summary>
        private bool IsNameOk()
        {
            bool ok = !string.IsNullOrWhiteSpace(InterpreterName);

            if (ok)
            {
                for (int i = 0; i < InterpreterList.Count; i++)
                {
                    if (i != ItemNumber && InterpreterName == InterpreterList[i].Interpreter.Name)
                    {
                        ok = false;
                        break;
                    }
                }
            }

            return ok;

        }

        /// <summary>
        /// At most one message is shown. An empty target list is reported first, and the name is
        /// checked only when channels exist.
        /// </summary>
        protected override bool IsDialogOk()
        {
            bool hasChannels = TargetDigitalChannelList.Count > 0;
            
            bool nameIsOk = IsNameOk();

            string msg = null;
            if (!hasChannels)
                msg = Strings.MsgBoxErrorInterpreterChannels;
            else if (!nameIsOk)
                msg = Strings.MsgBoxErrorInterpreterName;
            
            if (!string.IsNullOrWhiteSpace(msg))
            {
                MessageBox.Show(msg, Strings.MsgBoxTitleError, MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs only after IsDialogOk passed, so at least one target channel exists.
        /// </summary>
        protected override void SaveOkDialog()
        {
            InterpreterStateAnalyzer interpreter = Interpreter as InterpreterStateAnalyzer;

            Interpreter.Format = InterpreterFormat;
            Interpreter.Name = InterpreterName;
            Interpreter.EnvelopeBrush = new SolidColorBrush(InterpreterEnvelopeBrush.Color);
            Interpreter.TextBrush = new SolidColorBrush(InterpreterTextBrush.Color);
            Interpreter.ErrorBrush = new SolidColorBrush(InterpreterErrorBrush.Color);
            Interpreter.WarningBrush = new SolidColorBrush(InterpreterWarningBrush.Color);
            
            // State values act as keys. When rows repeat a value, the first row wins and later
            // ones are dropped. Example: rows (3, "A") and (3, "B") save as {3: "A"}.
            Dictionary<uint,string> statedefs = new Dictionary<uint,string>();
            foreach(StateDefinition sdef in StatesList)
            {
                if (!statedefs.ContainsKey(sdef.StateValue))
                    statedefs.Add(sdef.StateValue, sdef.StateDescription);
            }
            interpreter.States = statedefs;

            // Target list order becomes ChannelList order. RunDialog reads that order back when
            // the dialog is opened again.
            List<int> chlist = new List<int>();
            foreach (DigitalChannelViewModel item in TargetDigitalChannelList)
                chlist.Add(item.PinID);
            Interpreter.ChannelList = chlist;
            // New interpreter: the caller's spare entry is bound to it and added to both lists.
            // Existing interpreter: only its list entry's name is refreshed.
            if (ItemNumber < 0)
            {
                NewDigitalChannel.Interpreter = Interpreter;
                NewDigitalChannel.DigitalChannelName = Interpreter.Name;
                InterpreterList.Add(NewDigitalChannel);
                InActiveInterpreterList.Add(NewDigitalChannel);
            }
            else
            {
                InterpreterList[ItemNumber].DigitalChannelName = Interpreter.Name;
            }
        }

        /// <summary>
        /// Disabled with no selection, or when the top channel is selected, so a selected block
        /// containing the first row never moves up.
        /// </summary>
        private bool CanDoUp()
        {
            if (VTList.SelectedItems.Count <= 0)
                return false;
            if (VTList.SelectedItems.Contains(VTList.Items[0]))
                return false;
            return true;
        }
        
        /// <summary>
        /// Disabled with no selection, or when the last channel is selected, so a block containing
        /// the bottom row never moves down.
        /// </summary>
        private bool CanDoDown()
        {
            if (VTList.SelectedItems.Count <= 0)
                return false;
            if (VTList.SelectedItems.Contains(VTList.Items[VTList.Items.Count - 1]))
                return false;
            return true;
        }

        /// <summary>
        /// A cell counts only when its row item is a StateDefinition. Cells on the grid's new-row
        /// placeholder don't enable delete.
        /// </summary>
        private bool CanDoDeleteStateDefinition()
        {
            if (StatesList.Count <= 0 || SDefs.SelectedCells.Count <= 0)
                return false;
            
            foreach (DataGridCellInfo cell in SDefs.SelectedCells)
            {
                StateDefinition stdef = cell.Item as StateDefinition;
                if (stdef != null)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Rows are collected first because a row with several selected cells appears more than
        /// once, and removing from StatesList while enumerating SelectedCells would change that
        /// selection.
        /// </summary>
        private void DeleteStateDefinition()
        {
            List<StateDefinition> selected = new List<StateDefinition>();
            foreach (DataGridCellInfo cell in SDefs.SelectedCells)
            {
                StateDefinition stdef = cell.Item as StateDefinition;
                if (stdef != null && !selected.Contains(stdef))
                    selected.Add(stdef);
            }

            foreach (StateDefinition stdef in selected)
            {
                if (StatesList.Contains(stdef))
                    StatesList.Remove(stdef);
            }
        }

        /// <summary>
        /// Each selected channel moves one place. Moving up scans from index 1 upward, and moving
        /// down scans from the second-to-last item downward, so adjacent selected items stay
        /// together. Example: [a, b, c, d] with b and c selected, moved up. At i=1, b moves to 0,
        /// giving [b, a, c, d]; at i=2, c moves to 1, giving [b, c, a, d].
        /// </summary>
        private void Move(int updown)
        {
            List<DigitalChannelViewModel> selected = new List<DigitalChannelViewModel>();
            foreach (object item in VTList.SelectedItems)
                selected.Add(item as DigitalChannelViewModel);

            if (updown < 0)
            {
                for (int i = 1; i < TargetDigitalChannelList.Count; i++)
                {
                    if (selected.Contains(TargetDigitalChannelList[i]))
                        TargetDigitalChannelList.Move(i, i - 1);
                }
            }
            else
            {
                for (int i = TargetDigitalChannelList.Count - 2; i >= 0; i--)
                {
                    if (selected.Contains(TargetDigitalChannelList[i]))
                        TargetDigitalChannelList.Move(i, i + 1);
                }
            }
        }

        /// <summary>
        /// Starts a drag only with the left button held over a channel. The source list box accepts
        /// a drop only when the drag began elsewhere; the target list box always accepts, so its
        /// channels can be reordered. DoDragDrop blocks until the drop finishes or is cancelled.
        /// </summary>
        public void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ListBox lb = (ListBox)sender;

            DigitalChannelViewModel dchan = Helpers.GetObjectDataFromPoint(lb, e.GetPosition(lb)) as DigitalChannelViewModel;
            if (dchan != null && e.LeftButton == MouseButtonState.Pressed)
            {
                VSList.AllowDrop = false;
                CurrentSourceListBox = lb;
                if (!CurrentSourceListBox.Equals(VSList))
                    VSList.AllowDrop = true;
                VTList.AllowDrop = true;
                DragDrop.DoDragDrop(lb, dchan, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// The dragged channel comes from the drag data. The channel under the pointer is null when
        /// the drop lands on empty space.
        /// </summary>
        public void Drop(object sender, DragEventArgs e)
        {
            ListBox lb = (ListBox)sender;
            DigitalChannelViewModel pointedchannel =
                Helpers.GetObjectDataFromPoint(lb, e.GetPosition(lb)) as DigitalChannelViewModel;

            DigitalChannelViewModel draggedchannel =
                e.Data.GetData(typeof(DigitalChannelViewModel)) as DigitalChannelViewModel;

            if (CurrentSourceListBox != null)
            {
                // Ignores drops back onto the source list that began there. Every drop onto the
                // target list is handled, including reorders within it.
                if (!CurrentSourceListBox.Equals(lb) || (CurrentSourceListBox.Equals(VTList)))
                {
                    // When fromlist and tolist are both the target list, the drop is a reorder.
                    ObservableCollection<DigitalChannelViewModel> fromlist = null;
                    ObservableCollection<DigitalChannelViewModel> tolist = null;
                    bool sortincollection = false;

                    if (CurrentSourceListBox.Equals(VSList))
                    {
                        fromlist = SourceDigitalChannelList;
                        tolist = TargetDigitalChannelList;
                    }
                    else if (lb.Equals(VTList))
                    {
                        fromlist = TargetDigitalChannelList;
                        tolist = TargetDigitalChannelList;
                    }
                    else
                    {
                        fromlist = TargetDigitalChannelList;
                        tolist = SourceDigitalChannelList;
                        sortincollection = true;
                    }

                    // A reorder removes the dragged channel and reinserts it before the pointed
                    // channel, or appends it when nothing is pointed at. Example: for [a, b, c],
                    // dragging c onto a gives [c, a, b], and dragging a onto c gives [b, a, c].
                    // Dropping a channel on itself changes nothing.
                    if (draggedchannel != null)
                    {
                        if (fromlist.Equals(tolist))
                        {
                            if (!draggedchannel.Equals(pointedchannel))
                            {
                                TargetDigitalChannelList.Remove(draggedchannel);
                                int insertindex = -1;
                                if (pointedchannel != null)
                                    insertindex = TargetDigitalChannelList.IndexOf(pointedchannel);
                                if (insertindex >= 0)
                                    TargetDigitalChannelList.Insert(insertindex, draggedchannel);
                                else
                                    TargetDigitalChannelList.Add(draggedchannel);
                            }
                        }
                        else
                        {
                            fromlist.Remove(draggedchannel);
                            // A channel returned to the source list goes before the first one with
                            // a larger PinID, keeping that list ascending.
                            if (sortincollection)
                            {
                                bool isadd = false;
                                for(int i = 0; i < tolist.Count; i++)
                                {
                                    if (tolist[i].PinID > draggedchannel.PinID)
                                    {
                                        tolist.Insert(i, draggedchannel);
                                        isadd = true;
                                        break;
                                    }
                                }
                                if (!isadd)
                                    tolist.Add(draggedchannel);
                            }
                            else
                            {
                                // A channel entering the target list lands before the channel it
                                // was dropped on, or at the end.
                                int insertindex = -1;
                                if (pointedchannel != null)
                                    insertindex = tolist.IndexOf(pointedchannel);
                                if (insertindex >= 0)
                                    tolist.Insert(insertindex, draggedchannel);
                                else
                                    tolist.Add(draggedchannel);
                            }

                        }
                    }
                    
                    // The drop targets and the drag origin are cleared, so the next drag starts
                    // fresh.
                    VSList.AllowDrop = false;
                    VTList.AllowDrop = false;
                    CurrentSourceListBox = null;
                }
            }
        }

        /// <summary>
        /// Handler for both selected-channel collections; any change re-queries the edit command's
        /// enabled state.
        /// </summary>
        private void SelectedChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            commandeditinterpreterdialog.RaiseCanExecuteChanged();
        }
    }
}
