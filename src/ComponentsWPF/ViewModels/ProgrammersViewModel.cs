/*
 * Fills Text with the contents of StartInfo\Programmers.txt, resolved against the current
 * directory, when the view model is constructed. An absent file yields a formatted file-not-found
 * message; an exception while reading yields a formatted message with the file name and the
 * exception text, so the constructor never throws for either.
 */
using System;
using System.IO;
using Infrastructure.Base;
using Infrastructure.Resources;

namespace ComponentsWPF.ViewModels
{
    public class ProgrammersViewModel : ViewModelBase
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
            // Private setter: Text changes only in the constructor, and each set raises
            // PropertyChanged so bound views refresh.
            private set
            {
                _text = value;
                RaisePropertyChanged("Text");
            }
        }
        #endregion // Properties

        #region Constructor

        public ProgrammersViewModel()
            : base(null)
        {
            string file = "StartInfo\\" + "Programmers.txt";
            FileInfo fi = new FileInfo(file);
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
