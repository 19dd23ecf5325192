/*
 * At construction, loads a text file from a relative path into Text. The path resolves against the
 * current working directory. A missing file yields a formatted not-found message, and a read
 * failure yields a formatted message with the exception text, so Text is always assigned. Its
 * setter is private, so the constructor is the only place it changes.
 */
namespace ComponentsWPF.ViewModels
{
    using System;
    using System.IO;

    using Infrastructure.Base;
    using Infrastructure.Resources;


    public class JalreLixViewModel : ViewModelBase
    {
        #region Private members

        private string _text;

        #endregion


        #region Public properties

        public string Text
        {
            get
            {
                return _text;
            }

            private set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }

        #endregion


        #region Constructors

        public JalreLixViewModel()
        {
            string filename = "StartInfo\\jalrelix.txt";
            var fi = new FileInfo(filename);
            if (fi.Exists)
            {
                try
                {
                    var sr = new StreamReader(filename);
                    // StreamReader with no encoding argument reads UTF-8 unless the file starts
                    // with a byte-order mark.
                    Text = sr.ReadToEnd();
                    sr.Close();
                }
                catch (Exception e)
                {
                    // The filename and the exception message fill the resource format string.
                    Text = string.Format(Strings.FormatExceptionFileReading, filename, e.Message);
                }
            }
            else
            {
                Text = string.Format(Strings.FormatFileNotFound, filename);
            }
        }

        #endregion
    }
}
