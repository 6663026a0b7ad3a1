/*
 * Holds a file name and a file path, both empty strings by default.
 */
namespace BRAVANIA.FENTEFEN.Solutions
{
    public class PathStructure
    {
        public string FileName { get; set; } = "";
        public string FilePath { get; set; } = "";
    }
}
