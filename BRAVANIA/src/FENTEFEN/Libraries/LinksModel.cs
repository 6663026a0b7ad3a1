/*
 * Describes one link entry in the add-list view: its ID, link, name and byte length, with a
 * readable size and an icon path worked out on each read. The size rules match AddFilePage's: the
 * size is blank for a zero length or an empty link, and otherwise uses decimal units rounded to
 * two places.
 */
namespace BRAVANIA.FENTEFEN.Libraries
{
    public class LinksModel
    {
        public int ID { get; set; }
        public string Link { get; set; } = "";
        public string FileName { get; set; } = "";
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
                // For example, 2345678 bytes gives "2.35 MB", while exactly 1000000000 gives "1000
                // MB" because GB needs a strictly larger value.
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
                if (string.IsNullOrEmpty(FileName))
                {
                    return "";
                }
                try
                {
                    // "a.b.zip" gives "zip", and any error from the lookup falls back to "".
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
    }
}
