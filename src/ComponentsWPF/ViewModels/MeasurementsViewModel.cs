/*
 * The constructor fills Text once, and only the constructor sets it, so the page shows one of
 * three texts: the file's full contents, a read-error message, or a not-found message.
 */
using System;
using System.IO;
using Infrastructure.Base;
using Infrastructure.Resources;

namespace ComponentsWPF.ViewModels
{
    /// <summary>
    /// Info page showing the text of StartInfo\Measurements.txt.
    /// </summary>
    public class MeasurementsViewModel : ViewModelBase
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

        public MeasurementsViewModel()
        {
            // Relative path, resolved against the process working directory.
            string file = "StartInfo\\" + "Measurements.txt";
            FileInfo fi = new FileInfo(file);
            // A file that vanishes or gets locked between this check and the open below still
            // fails inside the try and takes the error path.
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
                    // Any exception while reading becomes page text holding the file path and the
                    // exception message, so a read failure is shown on the page rather than thrown
                    // to the caller.
                    Text = string.Format(Strings.FormatExceptionFileReading,file,ex.Message);
                }

            }
            else
                Text = string.Format(Strings.FormatFileNotFound, file);
        }

        #endregion // End constructor
    }
}
