/*
 * A lookless WPF control for choosing the directory where sessions are saved and for editing a
 * session description. It exposes dependency properties for the directory path, the session list,
 * the previewed session, two auto flags and three command/parameter pairs, and the static
 * constructor registers them and points the control at its default style. After the template is
 * applied, OnApplyTemplate finds two named parts. The directory button opens a folder dialog that
 * writes the chosen path back into SaveDirectoryPath, and the description box raises
 * DescrTextBoxBlur when it loses focus while a session is previewed.
 */
using System;
using System.Windows.Automation;
using System.Windows.Input;

namespace Components
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
    using DialogResult = System.Windows.Forms.DialogResult;
    using Infrastructure.Interfaces;

    public class SessionSelectControl : Control
    {
        /// <summary>
        /// Raised with this control as sender and an empty EventArgs, only from the description
        /// box's LostFocus handler and only while PreviewSelectedSession is not null. It carries
        /// neither the text nor the session.
        /// </summary>
        public event EventHandler<EventArgs> DescrTextBoxBlur;

        /// <summary>
        /// Directory button
        /// </summary>
        private Button selectDirBtn;

        /// <summary>
        /// Description textbox
        /// </summary>
        private TextBox descriptionTbx;

        public static readonly DependencyProperty SaveDirectoryPathProperty;

        public static readonly DependencyProperty SessionFilesProperty;

        public static readonly DependencyProperty PreviewSelectedSessionProperty;

        public static readonly DependencyProperty AutoLoadLastSessionProperty;

        /// <summary>
        /// This class only stores the three command/parameter pairs and the two auto flags. Its
        /// code never executes the commands or reads the flags, so their effect comes from whatever
        /// the template or host binds to them.
        /// </summary>
        public static readonly DependencyProperty AddCommandProperty;

        public static readonly DependencyProperty AddCommandParameterProperty;

        public static readonly DependencyProperty LoadCommandProperty;

        public static readonly DependencyProperty LoadCommandParameterProperty;

        public static readonly DependencyProperty SaveCommandProperty;

        public static readonly DependencyProperty SaveCommandParameterProperty;

        public static readonly DependencyProperty AutoSaveSessionProperty;

        /// <summary>
        /// The folder dialog handler both reads and writes this value: the current value seeds the
        /// dialog, and a confirmed choice replaces it.
        /// </summary>
        public string SaveDirectoryPath
        {
            get { return (string) GetValue(SaveDirectoryPathProperty); }
            set { SetValue(SaveDirectoryPathProperty, value); }
        }

        public IEnumerable<ISessionFileHandle> SessionFiles
        {
            get { return (IEnumerable<ISessionFileHandle>) GetValue(SessionFilesProperty); }
            set { SetValue(SessionFilesProperty, value); }
        }

        /// <summary>
        /// Apart from SaveDirectoryPath, this is the only property this class's code reads. While
        /// it is null, losing focus on the description box raises nothing.
        /// </summary>
        public ISessionFileHandle PreviewSelectedSession
        {
            get { return (ISessionFileHandle) GetValue(PreviewSelectedSessionProperty); }
            set { SetValue(PreviewSelectedSessionProperty, value); }
        }

        public bool AutoLoadLastSession
        {
            get { return (bool) GetValue(AutoLoadLastSessionProperty); }
            set { SetValue(AutoLoadLastSessionProperty, value); }
        }

        public ICommand AddCommand
        {
            get { return (ICommand) GetValue(AddCommandProperty); }
            set { SetValue(AddCommandProperty, value); }
        }

        public object AddCommandParameter
        {
            get { return GetValue(AddCommandParameterProperty); }
            set { SetValue(AddCommandParameterProperty, value); }
        }

        public ICommand LoadCommand
        {
            get { return (ICommand) GetValue(LoadCommandProperty); }
            set { SetValue(LoadCommandProperty, value); }
        }

        public object LoadCommandParameter
        {
            get { return GetValue(LoadCommandParameterProperty); }
            set { SetValue(LoadCommandParameterProperty, value); }
        }

        public ICommand SaveCommand
        {
            get { return (ICommand) GetValue(SaveCommandProperty); }
            set { SetValue(SaveCommandProperty, value); }
        }

        public object SaveCommandParameter
        {
            get { return GetValue(SaveCommandParameterProperty); }
            set { SetValue(SaveCommandParameterProperty, value); }
        }

        public bool AutoSaveSession
        {
            get { return (bool) GetValue(AutoSaveSessionProperty); }
            set { SetValue(AutoSaveSessionProperty, value); }
        }

        /// <summary>
        /// Instantiates the class
        /// </summary>
        static SessionSelectControl()
        {
            // Registered without the BindsTwoWayByDefault flag, so a binding on SaveDirectoryPath
            // must state Mode=TwoWay for a path picked in the dialog to reach the bound source.
            // With the default one-way mode, the local value set by the dialog handler replaces
            // the binding.
            SaveDirectoryPathProperty = DependencyProperty.Register(
                 "SaveDirectoryPath",
                 typeof(string),
                 typeof(SessionSelectControl),
                 new UIPropertyMetadata(""));

            SessionFilesProperty = DependencyProperty.Register(
                "SessionFiles",
                typeof(IEnumerable<ISessionFileHandle>),
                typeof(SessionSelectControl),
                new UIPropertyMetadata(null));

            PreviewSelectedSessionProperty = DependencyProperty.Register(
                "PreviewSelectedSession",
                typeof(ISessionFileHandle),
                typeof(SessionSelectControl),
                new UIPropertyMetadata(null));


            AutoLoadLastSessionProperty = DependencyProperty.Register(
                "AutoLoadLastSession",
                typeof(bool),
                typeof(SessionSelectControl),
                new UIPropertyMetadata(false));

            AddCommandProperty = DependencyProperty.Register(
                "AddCommand",
                typeof(ICommand),
                typeof(SessionSelectControl),
                new UIPropertyMetadata(null));

            AddCommandParameterProperty = DependencyProperty.Register(
                "AddCommandParameter",
                typeof(object),
                typeof(SessionSelectControl),
                new UIPropertyMetadata(null));

            LoadCommandProperty = DependencyProperty.Register(
                "LoadCommand",
                typeof(ICommand),
                typeof(SessionSelectControl),
                new UIPropertyMetadata(null));

            LoadCommandParameterProperty = DependencyProperty.Register(
                "LoadCommandParameter",
                typeof(object),
                typeof(SessionSelectControl),
                new UIPropertyMetadata(null));

            // PropertyMetadata here and UIPropertyMetadata above behave alike for these
            // registrations, since each supplies only a default value and no callbacks.
            SaveCommandProperty = DependencyProperty.Register(
                "SaveCommand",
                typeof(ICommand),
                typeof(SessionSelectControl),
                new PropertyMetadata(null));

            SaveCommandParameterProperty = DependencyProperty.Register(
                "SaveCommandParameter",
                typeof(object),
                typeof(SessionSelectControl),
                new PropertyMetadata(null));

            AutoSaveSessionProperty = DependencyProperty.Register(
                "AutoSaveSession",
                typeof(bool),
                typeof(SessionSelectControl),
                new PropertyMetadata(false));

            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SessionSelectControl),
                new FrameworkPropertyMetadata(typeof(SessionSelectControl)));
        }

        /// <summary>
        /// Override on apply template
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The base implementation runs first, and GetTemplateChild finds parts only once the
            // template has been applied to this instance.
            base.OnApplyTemplate();

            // Part names must match the x:Name values in the control's template. A missing or
            // differently typed part yields null through the as cast, so that feature does nothing
            // instead of throwing.
            this.selectDirBtn = this.GetTemplateChild("SelectDirectoryBtn_PART") as Button;
            if (this.selectDirBtn != null)
            {
                this.selectDirBtn.Click += this.selectDirBtn_Click;
            }

            this.descriptionTbx = this.GetTemplateChild("DescriptionTbx_PART") as TextBox;
            if (this.descriptionTbx != null)
            {
                this.descriptionTbx.LostFocus += descriptionTbx_LostFocus;
            }
        }

        /// <summary>
        /// Description textbox lost focus
        /// </summary>
        /// <param name="sender">
        /// The source of the event
        /// </param>
        /// <param name="e">
        /// An C:System.Windows.RoutedEventArgs that contains event data.
        /// </param>
        private void descriptionTbx_LostFocus(object sender, RoutedEventArgs e)
        {
            // Both checks must pass. With no subscriber there is nothing to call, and with
            // PreviewSelectedSession null, editing the box and tabbing away raises nothing.
            if(this.DescrTextBoxBlur != null && this.PreviewSelectedSession != null)
            {
                DescrTextBoxBlur.Invoke(this, new EventArgs());
            }
        }

        /// <summary>
        /// Select path
        /// </summary>
        /// <param name="sender">
        /// The source of the event
        /// </param>
        /// <param name="e">
        /// An C:System.Windows.RoutedEventArgs that contains event data.
        /// </param>
        private void selectDirBtn_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // Seeds the dialog with the current path. The dialog is the Windows Forms one, shown
            // modally from this WPF handler.
            fbd.SelectedPath = this.SaveDirectoryPath;
            // Only OK changes the path. Cancel, or closing the dialog, leaves SaveDirectoryPath as
            // it was.
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                this.SaveDirectoryPath = fbd.SelectedPath;
            }
        }
    }
}
