/*
 * Code-behind for the shell window. It sets the thread, WPF and resource cultures from the app
 * settings, then persists window geometry and the custom color set in the ShellView section of the
 * ini source. On load it restores size, position, state and colors, and while the window is in
 * Normal state, SizeChanged keeps the last normal bounds. On closing it writes those values back,
 * but if CommandForceExit cannot run, closing is cancelled instead. Closed then executes
 * CommandForceExit.
 */
using DAQ.Properties;
using DAQ.ViewModels;
using Infrastructure;
using Infrastructure.Commands;
using Infrastructure.Resources;
using CommonServiceLocator;
using Nini.Config;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

namespace DAQ.Views
{
	/// <summary>
	/// Interaction logic for ShellView.xaml
	/// </summary>
	public partial class ShellView
	{
      /// <summary>
      /// Fallback left and top used when the ini section or key is missing.
      /// </summary>
      private int waxdef = 50, waydef = 50;
      private int wsdef = 0;            // 0=Normal; otherwise Maximized
      /// <summary>
      /// Last known normal-state width, height, left and top, written to the ini under width,
      /// height, left and top.
      /// </summary>
      private int wx, wy, wax, way;
      private int ws;
      /// <summary>
      /// Set while Window_Loaded applies the stored bounds so that Window_SizeChanged does not
      /// record them.
      /// </summary>
      private bool NoChangesNow;

      public ShellView()
		{
			InitializeComponent();
         InitializeSettings();
			// A DataContext already assigned in XAML is kept; only otherwise is the view model
			// taken from the locator.
			if (DataContext == null)
			{
				DataContext = ServiceLocator.Current.GetInstance<ShellViewModel>();
			}
		}

      private void InitializeSettings()
      {
         // Thread culture: current culture, or the UICulture setting when none is available
         string SpecCulture = CultureInfo.CurrentCulture.Name;
         // The invariant culture has an empty name, and that is when the UICulture setting is
         // used.
         if (string.IsNullOrWhiteSpace(SpecCulture))
         {
            SpecCulture = global::DAQ.Properties.Settings.Default.UICulture;
         }

         // Take Language(Culture) from the settings if set, otherwise use the thread culture
         var udefCulture = global::DAQ.Properties.Settings.Default.Language;
         if (string.IsNullOrWhiteSpace(udefCulture))
         {
            udefCulture = SpecCulture;
         }

         if (!string.IsNullOrWhiteSpace(SpecCulture))
         {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(SpecCulture);
            Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo(SpecCulture);
            // OverrideMetadata may be applied only once per type, so this must run once per
            // process. It sets the default Language that WPF elements use for formatting.
            FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(SpecCulture)));
         }

         // Culture used for the UI resource strings
         if (!string.IsNullOrWhiteSpace(udefCulture))
         {
            Strings.Culture = CultureInfo.GetCultureInfo(udefCulture);
         }
      }

      private void Window_Closing(object sender, CancelEventArgs e)
      {
         e.Cancel = !GlobalCommands.CommandForceExit.CanExecute(null);
         if (e.Cancel)
         {
            var message = string.Format("{0}", Strings.MsgBoxCaptureWorking);
            System.Windows.MessageBox.Show(message, Strings.MsgBoxTitleWarning, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            return;
         }

         // Any state other than Normal, including Minimized, is stored as 1 and later restored as
         // Maximized.
         ws = ((WindowState == WindowState.Normal) ? 0 : 1);
         // Size is read only in Normal state; otherwise the last normal size recorded by
         // Window_SizeChanged or Window_Loaded is saved.
         if (ws == 0)
         {
            wx = (int)this.ActualWidth;
            wy = (int)this.ActualHeight;
            if (wx < MinWidth)
               wx = (int)MinWidth;
            if (wy < MinHeight)
               wy = (int)MinHeight;
         }

         wax = (int)Left;
         way = (int)Top;

         IniConfigSource ini = ServiceLocator.Current.GetInstance<IniConfigSource>();
         IConfig cfg = ini.Configs["ShellView"];
         // Nothing is written unless the ShellView section already exists.
         if (cfg != null)
         {
            cfg.Set("width", wx);
            cfg.Set("height", wy);
            cfg.Set("left", wax);
            cfg.Set("top", way);
            cfg.Set("state", ws);

            setCustomColorsOnSettings(cfg);
         }
      }

      // Store the custom colors as ints in the ini file
      private void setCustomColorsOnSettings(IConfig cfgsection)
      {
         if (cfgsection != null)
         {
            int[] ccolors = Helpers.GetCustomColors();
            int cusColors_len;
            if (ccolors != null && ccolors.Length > 0)
            {
               cusColors_len = ccolors.Length;
               // For three colors this writes customcolorslen=3 and customcolor0 to customcolor2.
               // Keys left over from a longer earlier set are ignored on reading because the count
               // bounds the loop.
               cfgsection.Set("customcolorslen", cusColors_len);

               for (int i = 0; i < cusColors_len; i++)
               {
                  var key = string.Format("customcolor{0}", i);
                  cfgsection.Set(key, ccolors[i]);
               }
            }
            else
            {
               cfgsection.Set("customcolorslen", 0);
            }
         }
      }

      /// <summary>
      /// Read the int custom colors from the ini file
      /// </summary>
      /// <param name="cfgsection"></param>
      /// <returns></returns>
      private int[] getCustomColorsOnSettings(IConfig cfgsection)
      {
         if (cfgsection != null)
         {
            int[] ccolors;
            int cusColors_len;
            // A missing or zero count returns null.
            cusColors_len = cfgsection.GetInt("customcolorslen", 0);
            if (cusColors_len > 0)
            {
               ccolors = new int[cusColors_len];
               System.Drawing.Color col;
               string key;

               for (int i = 0; i < cusColors_len; i++)
               {
                  key = string.Format("customcolor{0}", i);
                  // A missing key falls back to gray.
                  col = System.Drawing.Color.FromArgb(cfgsection.GetInt(key, (Colors.Gray.R << 16) | (Colors.Gray.G << 8) | Colors.Gray.B));
                  // FromArgb(int) followed by ToArgb returns the same int, so stored values come
                  // back unchanged. The gray fallback has a zero alpha byte.
                  ccolors[i] = col.ToArgb();
               }
            }
            else
            {
               ccolors = null;
            }

            return ccolors;
         }
         return null;
      }

      private void Window_Closed(object sender, EventArgs e)
      {
         // Reached only when Closing did not cancel, so the exit command runs after the window has
         // closed.
         GlobalCommands.CommandForceExit.Execute(null);
      }

      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         IniConfigSource ini = ServiceLocator.Current.GetInstance<IniConfigSource>();
         IConfig cfg = ini.Configs["ShellView"];

         // Set Defaults
         wx = (int)MinWidth;
         wy = (int)MinHeight;
         wax = waxdef;     
         way = waydef;
         int[] customcolor = null;
         // Without a ShellView section, the window opens at minimum size at 50,50 in Normal state,
         // and custom colors are left unset.
         if (cfg != null)
         {
            ws = cfg.GetInt("state", wsdef);
            wx = cfg.GetInt("width", (int)MinWidth);
            wy = cfg.GetInt("height", (int)MinHeight);
            wax = cfg.GetInt("left", waxdef);
            way = cfg.GetInt("top", waydef);

            // Enforce MinWidth / MinHeight over the values from the ini file
            if (wx < MinWidth) wx = (int)MinWidth;
            if (wy < MinHeight) wy = (int)MinHeight;

            customcolor = getCustomColorsOnSettings(cfg);
            Helpers.SetCustomColors(customcolor);
         }

         // Bounds are applied in Normal state so they become the restore bounds, and maximizing
         // afterwards keeps them. For example, state=1 with width 800 opens maximized and restores
         // to 800 wide.
         WindowState = WindowState.Normal;
         NoChangesNow = true;
         Width = wx;
         Height = wy;
         Left = wax;
         Top = way;
         NoChangesNow = false;
         WindowState = ws == 0 ? WindowState.Normal : WindowState.Maximized;
      }

      private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         // Only normal-state bounds are tracked, so maximizing does not overwrite the size saved
         // on closing.
         if (WindowState == WindowState.Normal && !NoChangesNow)
         {
            wx = (int)ActualWidth;
            wy = (int)ActualHeight;
            wax = (int)Left;
            way = (int)Top;
            if (wx < MinWidth)
               wx = (int)MinWidth;
            if (wy < MinHeight)
               wy = (int)MinHeight;
         }
      }
   }
}
