/*
 * Loads the text shown for balancing from StartInfo\Balance.txt, a path relative to the process's
 * current directory, into Text once, in the constructor. A missing file or a read failure does not
 * throw; Text instead gets a formatted message naming the file, plus the exception message for
 * read errors.
 */
using System;
using System.IO;
using Infrastructure.Base;
using Infrastructure.Resources;

namespace ComponentsWPF.ViewModels
{
    public class BalanceViewModel : ViewModelBase
    {
        #region Fields

        private string _text;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text
        {
            get { return _text; }
            private set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }
        #endregion // Properties

        #region Constructor

        public BalanceViewModel()
            : base(null)
        {
            string file = "StartInfo\\" + "Balance.txt";
            FileInfo fi = new FileInfo(file);
            // The Exists check and the catch lead to two different messages, so the user can tell
            // an absent file from an unreadable one.
            if(fi.Exists)
            {
                try
                {
                    StreamReader sr = new StreamReader(file);
                    Text = sr.ReadToEnd();
                    sr.Close();
                }
                catch(Exception ex)
                {
                    Text = string.Format(Strings.FormatExceptionFileReading,file,ex.Message);
                }

            }
            else
                Text = string.Format(Strings.FormatFileNotFound, file);
        }

        #endregion // End constructor
    }
}
