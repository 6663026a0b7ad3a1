/*
 * View-model for one finished file in the files list. It wraps a DownloadedFileModel and exposes
 * its size as text, plus CSS class names for selection mode and selected state.
 */
using BRAVANIA.FENTEFEN.Libraries;

namespace BRAVANIA.FENTEFEN.Solutions
{
    public class FilesViewPage
    {
        public int ID
        {
            get { return model.Id; }
        }
        public DownloadedFileModel model { get; set; } = new();

        /// <summary>
        /// Uses the same decimal steps as the downloads view: more than 1,000,000,000 bytes for GB,
        /// at least 1,000,000 for MB and at least 1000 for KB. So exactly 1,000,000,000 bytes shows
        /// 1000 MB, and 999 shows 999 B.
        /// </summary>
        public string FileLength
        {
            get
            {
                if (model.FileSize > 1000000000)
                {
                    return $"{Math.Round(Convert.ToDouble(model.FileSize) / 1000000000.00, 2)} GB";
                }
                else if (model.FileSize >= 1000000)
                {
                    return $"{Math.Round(Convert.ToDouble(model.FileSize) / 1000000.00, 2)} MB";
                }
                else if (model.FileSize >= 1000)
                {
                    return $"{Math.Round(Convert.ToDouble(model.FileSize) / 1000.00, 2)} KB";
                }
                return $"{model.FileSize} B";
            }
        }
        public bool SelectionMode { get; set; }
        public string SelectionModeClass
        {
            get
            {
                if (SelectionMode)
                    return "selectionmode";
                return "";
            }
        }
        public bool Selected { get; set; }
        /// <summary>
        /// Returns the CSS class name when Selected is set and an empty string otherwise, just as
        /// SelectionModeClass does for SelectionMode.
        /// </summary>
        public string SelectedClass
        {
            get
            {
                if (Selected)
                    return "selected";
                return "";
            }
        }
    }
}
