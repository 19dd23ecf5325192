/*
 * Runs a modal dialog for editing a bus interpreter. The available digital channels are split into
 * a source list of unused channels and a target list holding the interpreter's channels in its
 * stored order, and the user moves channels between them with numbered edit commands or by drag
 * and drop. On OK the name, format, colours and pin order are written back to the interpreter.
 * RunDialog has to run first, because it builds the view and takes its two list boxes. Until then
 * CommandEditCanExecute refuses every command, and the command methods, the moves and the drag
 * handlers all work on those same list boxes and the two bound collections.
 */
namespace ComponentsWPF.Device.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;

    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Prism.Modularity;
    using CommonServiceLocator;

    using Infrastructure;
    using Infrastructure.Base;
    using Infrastructure.Events;
    using Infrastructure.Interfaces;
    using Infrastructure.Resources;

    using ComponentsWPF.Device.Views;

    /// <summary>
    /// Operation codes shared by CommandEditCanExecute and CommandEditExecute are 0 cancel, 1 OK, 2
    /// and 3 move the selected source or target channels across, 4 and 5 move all of them, and 6
    /// and 7 shift the selected target channels up or down.
    /// </summary>
    public class InterpreterBusViewModel : ViewModelInterpreterBase
	{
        /// <summary>
        /// Selection collections exposed to the view. The constructor hooks both so that any change
        /// re-queries the shared edit command.
        /// </summary>
        readonly ObservableCollection<DigitalChannelViewModel> selectedSourceChannels;
        readonly ObservableCollection<DigitalChannelViewModel> selectedTargetChannels;

        /// <summary>
        /// The view's source and target list boxes, set in RunDialog. They are null before that,
        /// and CommandEditCanExecute treats null as nothing allowed.
        /// </summary>
        ListBox VSList;
        ListBox VTList;
        /// <summary>
        /// The list box a drag started from, set in PreviewMouseMove. While it is null, Drop does
        /// nothing.
        /// </summary>
        ListBox CurrentSourceListBox;

        /// <summary>
        /// Lists handed to RunDialog. The interpreter list is used for the name check, and for a
        /// new item both lists receive NewDigitalChannel.
        /// </summary>
        ObservableCollection<DigitalChannelViewModel> InterpreterList;
        ObservableCollection<DigitalChannelViewModel> InActiveInterpreterList;
        DigitalChannelViewModel NewDigitalChannel;

        public InterpreterBusViewModel() : base()
		{
            CurrentSourceListBox = null;
            selectedSourceChannels = new System.Collections.ObjectModel.ObservableCollection<DigitalChannelViewModel>();
            selectedTargetChannels = new System.Collections.ObjectModel.ObservableCollection<DigitalChannelViewModel>();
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

        ObservableCollection<DigitalChannelViewModel> _sourcedigitalchannellist;
        public ObservableCollection<DigitalChannelViewModel> SourceDigitalChannelList
        {
            get
            {
                return _sourcedigitalchannellist;
            }
            set
            {
                _sourcedigitalchannellist = value;
                RaisePropertyChanged("SourceDigitalChannelList");
            }
        }

        ObservableCollection<DigitalChannelViewModel> _targetdigitalchannellist;
        public ObservableCollection<DigitalChannelViewModel> TargetDigitalChannelList
        {
            get
            {
                return _targetdigitalchannellist;
            }
            set
            {
                _targetdigitalchannellist = value;
                RaisePropertyChanged("TargetDigitalChannelList");
            }
        }

        /// <summary>
        /// Answers from the list boxes' live state rather than from the bound collections. Ops 2 to
        /// 5 need a selection or at least one item, ops 6 and 7 defer to CanDoUp and CanDoDown, and
        /// unknown codes are refused.
        /// </summary>
        protected override bool CommandEditCanExecute(int op)
        {
            if (VSList == null || VTList == null)
            {
                return false;
            }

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
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ops 2 to 5 only gather the channels and choose the from and to collections, and the
        /// shared loop at the end does the move. A new transfer op therefore only has to fill
        /// Channels, CurrentChannels, NewChannels and bInsert.
        /// </summary>
        protected override void CommandEditExecute(int op)
        {
            List<DigitalChannelViewModel> Channels = new List<DigitalChannelViewModel>();
            ObservableCollection<DigitalChannelViewModel> CurrentChannels = null;
            ObservableCollection<DigitalChannelViewModel> NewChannels = null;
            bool bInsert = false;

            switch (op)
            {
                case 0:
                    StopDialog(0);
                    break;
                case 1:
                    // A failed check shows its message and leaves the dialog open.
                    if (IsDialogOk() == true)
                    {
                        SaveOkDialog();
                        StopDialog(1);
                    }
                    break;
                case 2:
                    if (VSList.SelectedItems.Count > 0)
                    {
                        // The selection is copied before anything is removed, because removing
                        // items from the bound collection changes SelectedItems.
                        foreach (var ch in VSList.SelectedItems)
                        {
                            Channels.Add((DigitalChannelViewModel)ch);
                        }
                        CurrentChannels = SourceDigitalChannelList;
                        NewChannels = TargetDigitalChannelList;
                    }
                    break;
                case 3:
                    if (VTList.SelectedItems.Count > 0)
                    {
                        foreach (var ch in VTList.SelectedItems)
                        {
                            Channels.Add((DigitalChannelViewModel)ch);
                        }
                        CurrentChannels = TargetDigitalChannelList;
                        NewChannels = SourceDigitalChannelList;
                        // Channels going back to the source list are put in pin order, while
                        // channels added to the target list go to its end.
                        bInsert = true;
                    }
                    break;
                case 4:
                    if (VSList.Items.Count > 0)
                    {
                        foreach (var ch in VSList.Items)
                        {
                            Channels.Add((DigitalChannelViewModel)ch);
                        }
                        CurrentChannels = SourceDigitalChannelList;
                        NewChannels = TargetDigitalChannelList;
                    }
                    break;
                case 5:
                    if (VTList.Items.Count > 0)
                    {
                        foreach (var ch in VTList.Items)
                        {
                            Channels.Add((DigitalChannelViewModel)ch);
                        }
                        CurrentChannels = TargetDigitalChannelList;
                        NewChannels = SourceDigitalChannelList;
                        bInsert = true;
                    }
                    break;
                case 6:
                    if (CanDoUp() == true)
                    {
                        Move(-1);
                    }
                    break;
                case 7:
                    if (CanDoDown() == true)
                    {
                        Move(1);
                    }
                    break;
            }

            // CurrentChannels stays null for ops 0, 1, 6 and 7, and for transfers with nothing
            // selected, so nothing is moved in those cases.
            if (CurrentChannels != null)
            {
                foreach (DigitalChannelViewModel dch in Channels)
                {
                    CurrentChannels.Remove(dch);

                    if (bInsert == true)
                    {
                        bool bIns = false;
                        // This is a sorted insert: the channel goes before the first entry with a
                        // higher PinID, or at the end. For example, source pins 1, 4, 7 and a
                        // returning pin 5 give an insert at index 2, so the list becomes 1, 4, 5,
                        // 7.
                        for (int i = 0; i < NewChannels.Count; i++)
                        {
                            if (NewChannels[i].PinID > dch.PinID)
                            {
                                NewChannels.Insert(i, dch);
                                bIns = true;
                                break;
                            }
                        }
                        if (bIns == false)
                        {
                            NewChannels.Add(dch);
                        }
                    }
                    else
                    {
                        NewChannels.Add(dch);
                    }
                }
            }
        }

        /// <summary>
        /// OperationResult is reset to 0 here and returned once the window has closed, so whatever
        /// sets it while the dialog runs decides the result. A negative itemnumber means a new
        /// interpreter is being added.
        /// </summary>
        public override int RunDialog(IInterpreter interpreter, int itemnumber, object DigitalChannelList, object ilist, object inactiveilist, object dchannel)
        {
            OperationResult = 0;
            Interpreter = interpreter;
            ItemNumber = itemnumber;

            // The as casts give null for any other type. Channels is later indexed by pin number,
            // so the channel for pin n is expected at position n.
            List<DigitalChannelViewModel> Channels = DigitalChannelList as List<DigitalChannelViewModel>;
            InterpreterList = ilist as ObservableCollection<DigitalChannelViewModel>;
            InActiveInterpreterList = inactiveilist as ObservableCollection<DigitalChannelViewModel>;
            NewDigitalChannel = dchannel as DigitalChannelViewModel;

            InterpreterBusView v = new InterpreterBusView();
            v.DataContext = this;
            VSList = v.SourceChannels;
            VTList = v.TargetChannels;
            MyView = v;

            InterpreterFormat = Interpreter.Format;
            InterpreterName = Interpreter.Name;
            // The colours are copied into new brushes so that edits in the dialog do not touch the
            // interpreter's brush objects. Only SaveOkDialog copies them back, and Cancel simply
            // drops the copies.
            InterpreterEnvelopeBrush = new SolidColorBrush(Interpreter.EnvelopeBrush.Color);
            InterpreterTextBrush = new SolidColorBrush(Interpreter.TextBrush.Color);
            InterpreterErrorBrush = new SolidColorBrush(Interpreter.ErrorBrush.Color);
            InterpreterWarningBrush = new SolidColorBrush(Interpreter.WarningBrush.Color);

            // The source list gets every channel whose pin is absent from ChannelList, in the
            // given order, and the target list follows ChannelList's order. For example, channels
            // for pins 0 to 3 with ChannelList 2, 0 give a source list of 1, 3 and a target list
            // of 2, 0.
            List<int> TargetList = Interpreter.ChannelList;
            ObservableCollection<DigitalChannelViewModel> SourceChannelsList = new ObservableCollection<DigitalChannelViewModel>();
            ObservableCollection<DigitalChannelViewModel> TargetChannelsList = new ObservableCollection<DigitalChannelViewModel>();
            foreach (DigitalChannelViewModel ch in Channels)
            {
                int pin = ch.PinID;
                if (!TargetList.Contains(pin))
                {
                    SourceChannelsList.Add(ch);
                }
            }
            foreach (int pin in TargetList)
            {
                TargetChannelsList.Add(Channels[pin]);
            }
            // Both lists are assigned through their properties so that the bindings receive the
            // change notification.
            SourceDigitalChannelList = SourceChannelsList;
            TargetDigitalChannelList = TargetChannelsList;
            // The buttons were queried before the list boxes were bound; ask again.
            commandeditinterpreterdialog.RaiseCanExecuteChanged();

            MyView.ShowInTaskbar = false;
            MyView.Topmost = false;
            MyView.ResizeMode = ResizeMode.NoResize;
            // ShowDialog blocks until the window closes, and every edit happens inside this call.
            MyView.ShowDialog();
            // Closing by the window's close box skips StopDialog; leave the shared command here too.
            Stop();
            return OperationResult;
        }

        /// <summary>
        /// A name passes when it is not blank and no other entry has the same interpreter name,
        /// compared case-sensitively. The entry at ItemNumber is skipped so the edited item keeps
        /// its own name. For a new item ItemNumber is negative, so every entry is compared.
        /// </summary>
        bool IsNameOk()
        {
            bool r = !String.IsNullOrWhiteSpace(InterpreterName);
            if (r == true)
            {
                for(int i = 0; i < InterpreterList.Count; i++)
                {
                    if (i != ItemNumber)
                    {
                        if (InterpreterName == InterpreterList[i].Interpreter.Name)
                        {
                            r = false;
                            break;
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// The channel count is checked before the name, so only the first problem is reported.
        /// </summary>
        protected override bool IsDialogOk()
        {
            bool bChannels = (TargetDigitalChannelList.Count > 0);
            bool bName = IsNameOk();
            string errmsg = null;

            if (!bChannels){
                errmsg = Strings.MsgBoxErrorInterpreterChannels;
            }
            else if (!bName){
                errmsg = Strings.MsgBoxErrorInterpreterName;
            }

            if (!String.IsNullOrWhiteSpace(errmsg))
            {
                MessageBox.Show(errmsg, Strings.MsgBoxTitleError, MessageBoxButton.OK);
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// ChannelList receives the pins in the target list's current order, which is the order set
        /// by the up and down moves and by dragging.
        /// </summary>
        protected override void SaveOkDialog()
        {
            Interpreter.Format = InterpreterFormat;
            Interpreter.Name = InterpreterName;
            Interpreter.EnvelopeBrush = new SolidColorBrush(InterpreterEnvelopeBrush.Color);
            Interpreter.TextBrush = new SolidColorBrush(InterpreterTextBrush.Color);
            Interpreter.ErrorBrush = new SolidColorBrush(InterpreterErrorBrush.Color);
            Interpreter.WarningBrush = new SolidColorBrush(InterpreterWarningBrush.Color);
            List<int> lTarget = new List<int>();
            foreach (DigitalChannelViewModel ch in TargetDigitalChannelList)
            {
                lTarget.Add(ch.PinID);
            }
            Interpreter.ChannelList = lTarget;

            // A negative ItemNumber means a new interpreter, so the prepared channel receives it
            // and is appended to both lists. Otherwise only the display name of the existing entry
            // is refreshed.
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
        /// Moving up is refused while the first item is selected. Move(-1) never moves index 0, so
        /// a selected item just below it would jump over it and the selection's order would change.
        /// </summary>
        private bool CanDoUp()
        {
            if (VTList.SelectedItems.Count <= 0)
            {
                return (false);
            }
            if (VTList.SelectedItems.Contains(VTList.Items[0]))
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// This mirrors CanDoUp for the last item, which Move(1) never moves.
        /// </summary>
        private bool CanDoDown()
        {
            if (VTList.SelectedItems.Count <= 0)
            {
                return (false);
            }
            if (VTList.SelectedItems.Contains(VTList.Items[VTList.Items.Count - 1]))
            {
                return (false);
            }
            return (true);
        }

        /// <summary>
        /// Shifts every selected target channel one place. Upward moves walk from the top and
        /// downward moves from the bottom, so a run of selected items moves as a block. For
        /// example, with A, B, C, D, B and C selected, and updown -1, i=1 gives B, A, C, D and then
        /// i=2 gives B, C, A, D.
        /// </summary>
        private void Move(int updown)
        {
            List<DigitalChannelViewModel> sel = new List<DigitalChannelViewModel>();
            foreach (var ch in VTList.SelectedItems)
            {
                sel.Add((DigitalChannelViewModel)ch);
            }

            if (updown < 0)
            {
                for (int i = 1; i < TargetDigitalChannelList.Count; i++)
                {
                    if (sel.Contains(TargetDigitalChannelList[i]))
                    {
                        TargetDigitalChannelList.Move(i, i - 1);
                    }
                }
            }
            else
            {
                for (int i = TargetDigitalChannelList.Count - 2; i >= 0; i--)
                {
                    if (sel.Contains(TargetDigitalChannelList[i]))
                    {
                        TargetDigitalChannelList.Move(i, i + 1);
                    }
                }
            }
        }

        /// <summary>
        /// Starts dragging the channel under the pointer while the left button is down. The source
        /// list accepts the drop only when the drag began in the target list, while the target list
        /// always accepts it, which allows reordering within the target list. DoDragDrop runs until
        /// the drag ends, so Drop is called during this call.
        /// </summary>
        public void PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ListBox CurrentListBox = (ListBox)sender;
            DigitalChannelViewModel ch = Helpers.GetObjectDataFromPoint(CurrentListBox, e.GetPosition(CurrentListBox)) as DigitalChannelViewModel;
            if (ch != null && e.LeftButton == MouseButtonState.Pressed)
            {
                VSList.AllowDrop = false;
                CurrentSourceListBox = CurrentListBox;
                if (CurrentSourceListBox != VSList)
                {
                    VSList.AllowDrop = true;
                }
                VTList.AllowDrop = true;
                DragDrop.DoDragDrop(CurrentListBox, ch, DragDropEffects.Move);
            }
        }

        /// <summary>
        /// Here ch is the channel under the drop point, or null over empty space, and channel is
        /// the dragged one. A drag from source to target inserts before ch, a drag within the
        /// target list reorders it, and a drag from target to source restores pin order.
        /// </summary>
        public void Drop(object sender, DragEventArgs e)
        {
            ListBox CurrentListBox = (ListBox)sender;
            DigitalChannelViewModel ch = Helpers.GetObjectDataFromPoint(CurrentListBox, e.GetPosition(CurrentListBox)) as DigitalChannelViewModel;
            DigitalChannelViewModel channel = e.Data.GetData(typeof(DigitalChannelViewModel)) as DigitalChannelViewModel;

            if (CurrentSourceListBox != null)
            {
                // A drop back onto the source list it came from is ignored and leaves the drag
                // state as it is.
                if (CurrentSourceListBox != CurrentListBox || CurrentSourceListBox == VTList)
                {
                    ObservableCollection<DigitalChannelViewModel> actual = null;
                    ObservableCollection<DigitalChannelViewModel> target = null;
                    bool bInsert = false;

                    if (CurrentSourceListBox == VSList)
                    {
                        actual = SourceDigitalChannelList;
                        target = TargetDigitalChannelList;
                    }
                    else if (CurrentListBox == VTList)
                    {
                        actual = TargetDigitalChannelList;
                        target = TargetDigitalChannelList;
                    }
                    else
                    {
                        actual = TargetDigitalChannelList;
                        target = SourceDigitalChannelList;
                        bInsert = true;
                    }

                    if (channel != null)
                    {
                        if (actual == target)
                        {
                            // Dropping a channel onto itself changes nothing. Otherwise the
                            // channel is removed before ch's index is taken. For example, with A,
                            // B, C, D and A dropped on C, removal gives B, C, D, C is at index 1,
                            // and the result is B, A, C, D.
                            if (channel != ch)
                            {
                                TargetDigitalChannelList.Remove(channel);
                                int n = -1;
                                if (ch != null)
                                {
                                    n = TargetDigitalChannelList.IndexOf(ch);
                                }
                                // A drop on empty space, where ch is null, appends the channel at
                                // the end.
                                if (n >= 0)
                                {
                                    TargetDigitalChannelList.Insert(n, channel);
                                }
                                else
                                {
                                    TargetDigitalChannelList.Add(channel);
                                }
                            }
                        }
                        else
                        {
                            actual.Remove(channel);

                            if (bInsert == true)
                            {
                                bool bIns = false;
                                for (int i = 0; i < target.Count; i++)
                                {
                                    if (target[i].PinID > channel.PinID)
                                    {
                                        target.Insert(i, channel);
                                        bIns = true;
                                        break;
                                    }
                                }
                                if (bIns == false)
                                {
                                    target.Add(channel);
                                }
                            }
                            else
                            {
                                int n = -1;
                                if (ch != null)
                                {
                                    n = target.IndexOf(ch);
                                }
                                if (n >= 0)
                                {
                                    target.Insert(n, channel);
                                }
                                else
                                {
                                    target.Add(channel);
                                }
                            }
                        }
                    }
                    // Both lists stop accepting drops, and the drag state is cleared until the
                    // next drag starts.
                    VSList.AllowDrop = false;
                    VTList.AllowDrop = false;
                    CurrentSourceListBox = null;
                }
            }
        }

        /// <summary>
        /// Shared handler for both selection collections, so the buttons' enabled state follows the
        /// selection.
        /// </summary>
        void SelectedChannelsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            commandeditinterpreterdialog.RaiseCanExecuteChanged();
        }

    }
}
