/*
 * Holds the state of the add-file view: the link, file name, size, icon, error texts, busy flags
 * and inline style strings. Setting Link or either error text to a non-empty value calls static
 * methods on the AddFile view, so these setters drive the view as well as store data. FileName,
 * FileSize and FileIcon are worked out on each read and give "" while Link is empty.
 */
namespace BRAVANIA.FENTEFEN.Libraries
{
    public class AddFilePage
    {
        /// <summary>
        /// Starts as "" so that the FileName and FileSize getters can read Link.Length before any
        /// link is set.
        /// </summary>
        private string _Link { get; set; } = "";
        public string Link
        {
            get
            {
                return _Link;
            }
            set
            {
                _Link = value;
                // Only a non-empty link notifies the view; setting Link to "" stores the value
                // without calling the view.
                if (string.IsNullOrEmpty(_Link) == false)
                {
                    Views.Shared.AddFile._AddFile.OnLinkChanged();
                }
            }
        }
        private string errortext { get; set; }
        public string ErrorText
        {
            get
            {
                return errortext;
            }
            set
            {
                errortext = value;
                // A non-empty error text triggers the view's ClearErrorText; setting null or ""
                // only stores the value.
                if (string.IsNullOrEmpty(errortext) == false)
                {
                    Views.Shared.AddFile._AddFile.ClearErrorText();
                }
            }
        }
        private string fileNameErrorText { get; set; }
        public string FileNameErrorText
        {
            get
            {
                return fileNameErrorText;
            }
            set
            {
                fileNameErrorText = value;
                if (string.IsNullOrEmpty(fileNameErrorText) == false)
                {
                    Views.Shared.AddFile._AddFile.ClearErrorText();
                }
            }
        }
        private string _FileName = "";
        public string FileName
        {
            get
            {
                // The stored name stays hidden until a link exists, so a name set before the link
                // reads as "".
                if (Link.Length < 1)
                {
                    return "";
                }
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }
        public long FileLength { get; set; }
        public string FileSize
        {
            get
            {
                if (FileLength == 0)
                {
                    return "";
                }
                if (Link.Length < 1)
                {
                    return "";
                }
                // Thresholds are powers of 1000, rounded to two decimals: 1500000 gives "1.5 MB"
                // and 999 gives "999 B". Exactly 1000000000 fails the strict test and gives "1000
                // MB".
                if (FileLength > 1000000000)
                {
                    return $"{Math.Round((Convert.ToDouble(FileLength) / 1000000000), 2)} GB";
                }
                else if (FileLength >= 1000000)
                {
                    return $"{Math.Round((Convert.ToDouble(FileLength) / 1000000), 2)} MB";
                }
                else if (FileLength >= 1000)
                {
                    return $"{Math.Round((Convert.ToDouble(FileLength) / 1000), 2)} KB";
                }
                else
                {
                    return $"{FileLength} B";
                }
            }
        }
        public string FileIcon
        {
            get
            {
                // This checks the stored name, but the split below reads FileName, which is ""
                // while Link is empty.
                if (string.IsNullOrEmpty(_FileName))
                {
                    return "";
                }
                try
                {
                    // The extension is the text after the last dot, and a name with no dot passes
                    // whole, so "readme" is looked up as "readme". Any exception from the lookup
                    // gives "" instead of a partial path.
                    string[] ex = FileName.Split('.');
                    string e = ex[ex.Length - 1];
                    return "Images/Home/" + Solutions.GetFileCategoryAndIcon.GetFileIcon(e);
                }
                catch
                {
                    return "";
                }
            }
        }
        public bool IsStartBusy { get; set; }
        public bool IsAddToQueueBusy { get; set; }
        /// <summary>
        /// Both hold inline CSS style text and start hidden.
        /// </summary>
        public string ProgressBarVisibility { get; set; } = "display:none;";
        public string PageVisibility { get; set; } = "display:none;";
    }
}
