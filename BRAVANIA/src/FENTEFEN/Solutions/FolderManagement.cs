/*
 * Chooses where downloaded files are stored on external storage and deletes them, with separate
 * folder layouts before and from Android 11. GetPath first calls CreateFolders, then picks a
 * folder from the category that GetFileCategoryAndIcon.GetFileCategory gives for the extension. If
 * that name is taken, it adds a "(n) " prefix until the name is free. The name-and-extension
 * DeleteFile builds the same folder but does no renaming, so it only finds a renamed file if given
 * the FileName that GetPath returned. The other DeleteFile overload takes a complete path.
 */
using Android.OS;
using Android.Provider;
using Java.Lang;
using Environment = Android.OS.Environment;

namespace BRAVANIA.FENTEFEN.Solutions

{
    public class FolderManagement
    {
        /// <summary>
        /// Checks each folder before making it. The empty catch swallows any exception, such as a
        /// missing storage permission, so callers never learn that a folder was not made.
        /// </summary>
        public static void CreateFolders()
        {
            try
            {
                // The BRAVANIA folders are only made below Android 11. From Android 11 on, GetPath uses
                // the shared public folders instead.
                if (Build.VERSION.SdkInt < BuildVersionCodes.R)
                {
                    if (!Directory.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA"))
                    {
                        Directory.CreateDirectory(Environment
                            .ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA");
                    }

                    if (!Directory.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString()
                            + "/BRAVANIA/Music"))
                    {
                        Directory.CreateDirectory(Environment
                            .ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/Music");
                    }

                    if (!Directory.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/File"))
                    {
                        Directory.CreateDirectory(Environment
                            .ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/File");
                    }

                    if (!Directory.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() +
                                          "/BRAVANIA/Video"))
                    {
                        Directory.CreateDirectory(Environment
                            .ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/Video");
                    }

                    if (!Directory.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() +
                                          "/BRAVANIA/Image"))
                    {
                        Directory.CreateDirectory(Environment
                            .ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/Image");
                    }
                }
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Returns the full target path and the final file name but does not create the file. Two
        /// calls made before either file is written can therefore return the same name.
        /// </summary>
        public static PathStructure GetPath(string filename, string fileextention)
        {
            CreateFolders();
            

            PathStructure path = new PathStructure();

            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {

                // The base is the storage root plus a slash, so the standard public folder names
                // can be appended directly.
                string filepath = Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/";

                // Matches exact category strings only. "File", and any other text, falls to
                // Downloads.
                switch (GetFileCategoryAndIcon.GetFileCategory(fileextention))
                {
                    case "Image":
                        filepath += Environment.DirectoryPictures;
                        break;
                    case "Video":
                        filepath += Environment.DirectoryMovies;
                        break;
                    case "Music":
                        filepath += Environment.DirectoryMusic;
                        break;
                    default:
                        filepath += Environment.DirectoryDownloads;
                        break;
                }

                // CreateFolders does nothing on this version, so the public folder is made here if
                // it is missing.
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }

                if (File.Exists(filepath + "/" + filename))
                {
                    string newfilename = filename;
                    // The prefix is always built from the original name, so numbers replace each
                    // other instead of stacking. For example, if a.jpg and (1) a.jpg both exist,
                    // the loop tries (1) a.jpg, then (2) a.jpg, and stops there.
                    int i = 0;
                    do
                    {
                        i++;
                        newfilename = $"({i}) {filename}";
                    }
                    while (File.Exists(filepath + "/" + newfilename));

                    filename = newfilename;
                }

                path.FilePath = filepath + "/" + filename;
                path.FileName = filename;                              
            }
            else
            {
                // Below Android 11 the category text is used directly as the subfolder name under
                // BRAVANIA. It is then one of the folders CreateFolders makes only if the category is
                // Music, File, Video or Image.
                if (File.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/" +
                        GetFileCategoryAndIcon.GetFileCategory(fileextention) + "/" + filename))
                {
                    // Uses the same counting as the Android 11 branch. The category folder path is
                    // rebuilt for every existence check.
                    string newfilename = filename;
                    int i = 0;
                    do
                    {
                        i++;
                        newfilename = $"({i}) {filename}";
                    }
                    while (File.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/" +
                        GetFileCategoryAndIcon.GetFileCategory(fileextention) + "/" + newfilename));

                    filename = newfilename;
                }
                
                // This must be built the same way as the path checked above. Otherwise the
                // returned path could point at an existing file.
                path.FilePath = Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/" +
                    GetFileCategoryAndIcon.GetFileCategory(fileextention) + "/" + filename;
                path.FileName = filename;
            }

            return path;
        }

        /// <summary>
        /// Builds the path from the name and category, with the folders GetPath uses. Nothing
        /// happens when no file is there.
        /// </summary>
        public static void DeleteFile(string filename, string fileextention)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                // This mapping has to stay the same as the switch in GetPath. If they differ,
                // deletes look in a different folder from the one files were saved to.
                string folder = GetFileCategoryAndIcon.GetFileCategory(fileextention) switch
                {
                    "Image" => Environment.DirectoryPictures,
                    "Video" => Environment.DirectoryMovies,
                    "Music" => Environment.DirectoryMusic,
                    _ => Environment.DirectoryDownloads
                };
                if (File.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/" + folder + "/" + filename))
                {
                    File.Delete(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/" + folder + "/" + filename);
                }
            }
            else
            {
                // A category with no matching BRAVANIA folder makes File.Exists false, so nothing
                // is deleted.
                if (File.Exists(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/" + GetFileCategoryAndIcon.GetFileCategory(fileextention) + "/" + filename))
                {
                    File.Delete(Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/" + GetFileCategoryAndIcon.GetFileCategory(fileextention) + "/" + filename);
                }
            }
        }

        /// <summary>
        /// Takes a complete path, such as the FilePath returned by GetPath, so renamed files can
        /// also be removed. A missing file is skipped, and so is a null path, because File.Exists
        /// returns false for it.
        /// </summary>
        public static void DeleteFile(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                File.Delete(fullPath);
            }
        }
    }
}
