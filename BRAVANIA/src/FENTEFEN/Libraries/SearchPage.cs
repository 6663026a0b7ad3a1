/*
 * Describes one search-result item with its name, size, URL, creation time and extension. ItemType
 * records whether the item is a file, a default download or a queue entry. The selection flags
 * become CSS class names for the item's markup.
 */
namespace BRAVANIA.FENTEFEN.Libraries
{
    public class SearchPage
    {
        public ItemType Type
        {
            get;set;
        }
        public string Name { get; set; } = "";
        public long FileSize { get; set; }
        public string FileLength
        {
            get
            {
                // Unlike the other size getters, this one does not blank a zero: 0 gives "0 B" and
                // 2500 gives "2.5 KB".
                if (this.FileSize > 1000000000)
                {
                    return $"{Math.Round((Convert.ToDouble(this.FileSize) / 1000000000), 2)} GB";
                }
                else if (this.FileSize >= 1000000)
                {
                    return $"{Math.Round((Convert.ToDouble(this.FileSize) / 1000000), 2)} MB";
                }
                else if (this.FileSize >= 1000)
                {
                    return $"{Math.Round((Convert.ToDouble(this.FileSize) / 1000), 2)} KB";
                }
                else
                {
                    return $"{this.FileSize} B";
                }
            }
        }
        public string? Url { get; set; } = "";
        /// <summary>
        /// Formatting to the minute and parsing back drops seconds and fractions, so items created
        /// in the same minute have equal CreatedDate values. The parse uses the current culture.
        /// </summary>
        public DateTime CreatedDate { get; set; } = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        public string Extention { get; set; } = "";
        public bool SelectionMode
        {
            get;
            set;
        }
        public string SelectionModeClass
        {
            get
            {
                // Returns "selectionmode" while selection mode is on and "" otherwise;
                // SelectedClass below does the same with "selected".
                if (SelectionMode == false)
                {
                    return "";
                }
                return "selectionmode";
            }
        }
        public bool Selected
        {
            get;
            set;
        }
        public string SelectedClass
        {
            get
            {
                if (Selected == false)
                {
                    return "";
                }
                return "selected";
            }
        }
        public int Id { get; set; }

        public enum ItemType
        {
            File,
            DeflautDownload,
            Queue
        }
    }
}
