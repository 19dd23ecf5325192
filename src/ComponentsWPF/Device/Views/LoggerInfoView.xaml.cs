/*
 * Shows the progress of a logger run in a set of text fields. The view takes the current
 * coordinator when it is built, subscribes to the periodic logger status event on the UI thread
 * when loaded, and unsubscribes when unloaded. Each event refreshes the file name, the size, the
 * free disk space, the elapsed and remaining time, and a status line built from them.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Infrastructure;
using Infrastructure.Base;
using Infrastructure.Events;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;

namespace ComponentsWPF.Device.Views
{
    /// <summary>
    /// Interaction logic for LoggerInfoView.xaml
    /// </summary>
    public partial class LoggerInfoView : UserControl
    {
        /// <summary>
        /// Read once in the constructor; if it is null, the view never subscribes and its fields
        /// stay blank.
        /// </summary>
        private ViewModelCoordinatorBase coordinator;

        public LoggerInfoView()
        {
            InitializeComponent();
            coordinator = ViewModelBase.CurrentCoordinator;
        }

        /// <summary>
        /// Follows the logger state only while shown.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (coordinator != null)
                coordinator.LocalEventAggregator.GetEvent<LoggerStatusPeriodicCheckEvent>().Subscribe(OnLoggerStatusPeriodicCheck, ThreadOption.UIThread, true);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (coordinator != null)
                coordinator.LocalEventAggregator.GetEvent<LoggerStatusPeriodicCheckEvent>().Unsubscribe(OnLoggerStatusPeriodicCheck);
        }

        /// <summary>
        /// A null payload (a new logger run) clears the panel; other payloads than a LoggerState
        /// leave it as it is. Limits of 0 are off, so no remaining time is shown for them.
        /// </summary>
        private void OnLoggerStatusPeriodicCheck(object ob)
        {
            if (ob == null)
            {
                LogFileName.Text = LogFileSize.Text = LogDiskSpace.Text = LogTime.Text = LogTimeToEnd.Text = LogStatus.Text = "";
                return;
            }
            LoggerState ls = ob as LoggerState;
            if (ls == null)
                return;
            // A start and a current time 90 seconds apart give 90.
            double elapsed = (ls.LogCurrentTime - ls.LogStartedTime).TotalSeconds;
            LogFileName.Text = ls.LogFileName;
            LogFileSize.Text = LoggerData.GetFormattedBytes(ls.BytesWriten);
            // Cleared first, so a failed drive lookup leaves the field empty instead of showing an
            // old value.
            LogDiskSpace.Text = "";
            try
            {
                // The drive is taken from the root of the file's full path; any exception is
                // ignored.
                LogDiskSpace.Text = LoggerData.GetFormattedBytes(new DriveInfo(Path.GetPathRoot(Path.GetFullPath(ls.LogFileName))).AvailableFreeSpace);
            }
            catch (Exception)
            {
            }
            LogTime.Text = LoggerData.GetFormattedTime(elapsed, false);
            // With a limit of 600 and 650 seconds elapsed, Math.Max gives 0, so an overrun shows
            // zero instead of a negative time.
            LogTimeToEnd.Text = ls.LogMaxTime > 0 ? LoggerData.GetFormattedTime(Math.Max(0, ls.LogMaxTime - elapsed), false) : "";
            // Uses the time and size text set above, so it must stay after those assignments.
            LogStatus.Text = string.Format(ls.LoggingActive ? Strings.LoggerStatusFormatActive : Strings.LoggerStatusFormatFinished, LogTime.Text, LogFileSize.Text,
                ls.ErrorsFound ? Strings.LoggerStatusFormatErrors : Strings.LoggerStatusFormatOk, ls.LogFileName);
        }
    }
}
