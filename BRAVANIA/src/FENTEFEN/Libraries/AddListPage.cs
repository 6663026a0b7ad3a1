/*
 * Collects link entries for the add-list view and gives each one a sequential ID; it also holds
 * busy flags and visibility state.
 */
namespace BRAVANIA.FENTEFEN.Libraries
{
    public class AddListPage
    {
        public List<LinksModel> Links = new();
        public void AddToLinks(LinksModel model)
        {
            // The new ID is the last entry's ID plus one, or 1 for an empty list, so a last ID of
            // 4 gives 5. The fields are copied into a new object, so the caller's model itself is
            // not stored.
            int i = 0;
            if (Links.Count() > 0)
            {
                i = Links[Links.Count() - 1].ID;
            }
            i++;
            Links.Add(new LinksModel
            {
                ID = i,
                FileName = model.FileName,
                Link = model.Link,
                FileLength = model.FileLength
            });
        }
        public bool ProgressBarVisibility { get; set; } = false;
        public string PageVisibility { get; set; } = "display:none;";
        public bool IsStartBusy { get; set; }
        public bool IsAddToQueueBusy { get; set; }
    }
}
