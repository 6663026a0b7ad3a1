/*
 * Picks the label for the permission screen's button from MainActivity.IsPermissionGranted(). That
 * value is read once, at construction, so the label does not follow later permission changes.
 */
namespace BRAVANIA.FENTEFEN.Libraries
{
    public class PermissionPage
    {
        public bool IsAndroidUpperThan11 { get; set; } = true;
        public string ButtonText { get; set; } = "";
        public PermissionPage()
        {
            if (!MainActivity.IsPermissionGranted())
            {
                ButtonText = "Get permission";
            }
            else
            {
                ButtonText = "Start application";
            }
        }
    }
}
