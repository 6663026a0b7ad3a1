/*
 * Keeps the list of finished downloads in one binary file in the app data directory and rewrites
 * the whole file on every change. WriteList and ReadList each hold the Access lock for one full
 * pass over the file. AddItem and DeleteItem hold the Changing lock across a ReadList, an
 * in-memory edit and a WriteList, so the lock order is always Changing then Access. Count reads
 * only the header and the entry count. The order of fields written by WriteList must match the
 * order ReadList reads, string by string.
 */
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using System.Globalization;

namespace BRAVANIA.FENTEFEN.Solutions
{
    /// <summary>
    /// Persists finished downloads to DownloadedList.fentefen using the same read-all and
    /// rewrite-all scheme and the same locks as the queue store.
    /// </summary>
    public class DownloadedFileManagement
    {
        /// <summary>
        /// The file is used one caller at a time (Access), and AddItem and DeleteItem read, change
        /// and write the list one at a time (Changing), so no entry is lost.
        /// </summary>
        static readonly FileLock Access = new(), Changing = new();

        /// <summary>
        /// Writes two header strings, the entry count as text, then nine strings per entry. Every
        /// value goes through BinaryWriter.Write(string), which puts a length prefix before each
        /// string so that ReadString can read it back.
        /// </summary>
        public static async Task WriteList(List<DownloadedFileModel> list)
        {
            using var access = await Access.WaitAsync();
            await Task.Delay(10);
            // Save data of List in FENTEFEN file
            FileStream fileStreamForWrite = null;
            // The old file is deleted before a new one is created, so the file holds only the list
            // passed in. An empty list leaves a file with the header and a count of 0.
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "DownloadedList.fentefen")))
            {
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "DownloadedList.fentefen"));
            }
            fileStreamForWrite = new FileStream(Path.Combine(FileSystem.AppDataDirectory, "DownloadedList.fentefen"), FileMode.Create, FileAccess.Write);
            using (BinaryWriter writer = new BinaryWriter(fileStreamForWrite))
            {
                // For checking data is correct
                writer.Write("FENTEFEN");
                writer.Write("List of downloaded files");

                // List size
                writer.Write(list.Count.ToString());
                foreach (var fentefen in list)
                {
                    writer.Write(fentefen.FileName);
                    writer.Write(fentefen.Id.ToString());
                    writer.Write(fentefen.Extention);
                    writer.Write(fentefen.FullPath);
                    writer.Write(fentefen.FileSize.ToString());
                    writer.Write(fentefen.Url);
                    // Only Queue is stored by name; every other mode is stored as Free.
                    writer.Write(fentefen.Mode switch
                    {
                        DownloadedFileModel.DownloadMode.Queue => "Queue",
                        _ => "Free"
                    });
                    // Dates are written and parsed in the invariant culture, so a change of the
                    // device's culture does not break the parse.
                    writer.Write(fentefen.CreatedDate.ToString(CultureInfo.InvariantCulture));
                    writer.Write(fentefen.DownloadedDate.ToString(CultureInfo.InvariantCulture));
                }
                writer.Close();
                fileStreamForWrite.Close();
            }
            await Task.Delay(10);
        }
        /// <summary>
        /// Returns an empty list when the file does not exist. Otherwise it skips the two header
        /// strings, reads the count, then reads one entry per step in the same field order
        /// WriteList uses.
        /// </summary>
        public static async Task<List<DownloadedFileModel>> ReadList()
        {
            using var access = await Access.WaitAsync();
            await Task.Delay(10);
            // Read data of List in FENTEFEN file
            List<DownloadedFileModel> myData = new List<DownloadedFileModel>();
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "DownloadedList.fentefen")))
            {
                FileStream fileStreamForRead = null;
                fileStreamForRead = new FileStream(Path.Combine(FileSystem.AppDataDirectory, "DownloadedList.fentefen"), FileMode.Open, FileAccess.Read);
                using (BinaryReader reader = new BinaryReader(fileStreamForRead))
                {
                    // Skip the file header
                    reader.ReadString();
                    reader.ReadString();

                    // Get List size
                    int count = Convert.ToInt16(reader.ReadString());
                    if (count > 0)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            DownloadedFileModel model = new DownloadedFileModel();
                            model.FileName = reader.ReadString();
                            // Ids are also read through Convert.ToInt16, so an id above 32767
                            // throws here.
                            model.Id = Convert.ToInt16(reader.ReadString());
                            model.Extention = reader.ReadString();
                            model.FullPath = reader.ReadString();
                            model.FileSize = Convert.ToInt64(reader.ReadString());
                            model.Url = reader.ReadString();
                            // Any string other than Queue reads back as Free, matching the write
                            // side.
                            model.Mode = reader.ReadString() switch
                            {
                                "Queue" => DownloadedFileModel.DownloadMode.Queue,
                                _ => DownloadedFileModel.DownloadMode.Free
                            };
                            model.CreatedDate = Convert.ToDateTime(reader.ReadString(), CultureInfo.InvariantCulture);
                            model.DownloadedDate = Convert.ToDateTime(reader.ReadString(), CultureInfo.InvariantCulture);
                            myData.Add(model);
                        }
                    }
                    reader.Close();
                    fileStreamForRead.Close();
                }
            }
            await Task.Delay(10);
            return myData;
        }
        /// <summary>
        /// Reads the header and the count without parsing any entries, and returns 0 when the file
        /// does not exist.
        /// </summary>
        public static async Task<int> Count()
        {
            using var access = await Access.WaitAsync();
            await Task.Delay(10);
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "DownloadedList.fentefen")))
            {
                FileStream fileStreamForRead = null;
                fileStreamForRead = new FileStream(Path.Combine(FileSystem.AppDataDirectory, "DownloadedList.fentefen"), FileMode.Open, FileAccess.Read);
                using (BinaryReader reader = new BinaryReader(fileStreamForRead))
                {
                    // Skip the file header
                    reader.ReadString();
                    reader.ReadString();

                    // Get List size
                    int count = Convert.ToInt16(reader.ReadString());
                    reader.Close();
                    fileStreamForRead.Close();
                    await Task.Delay(10);
                    return count;
                }
            }
            await Task.Delay(10);
            return 0;
        }
        /// <summary>
        /// Id picking works as in the queue store: the lowest free id from 1 to Count, otherwise
        /// the highest id plus one.
        /// </summary>
        public static async Task AddItem(DownloadedFileModel model)
        {
            using var change = await Changing.WaitAsync();
            // ReadList and WriteList each take Access on their own while Changing is held. Another
            // AddItem or DeleteItem therefore cannot read the list between this read and the write
            // below.
            var readList = await ReadList();
            // The model passed in is changed in place, and any Id the caller set is overwritten.
            model.Id = 0;
            if (readList.Count > 0)
            {
                // Example: ids 1, 2, 4 give Count 3. Ids 1 and 2 are taken and 3 is free, so the
                // new id is 3. Ids 1, 2, 3 leave no gap, the loop ends with Id still 0, and the
                // fallback gives 4.
                for (int i = 1; i <= readList.Count; i++)
                {
                    if (readList.Find(x => x.Id == i) == null)
                    {
                        model.Id = i;
                        break;
                    }
                }
                if (model.Id == 0)
                {
                    model.Id = readList.Max(x => x.Id) + 1;
                }
            }
            else
            {
                // An empty list, or a missing file, starts ids at 1.
                model.Id = 1;
            }
            readList.Add(model);
            await WriteList(readList);
        }
        public static async Task DeleteItem(int id)
        {
            using var change = await Changing.WaitAsync();
            var readList = await ReadList();
            // An id that is not in the list changes nothing, and the file is not rewritten.
            if (readList.Find(x => x.Id == id) != null)
            {
                // The file on disk is removed before the entry is. If DeleteFile throws, the
                // exception leaves the method and the list is not rewritten.
                FolderManagement.DeleteFile(readList.Find(x => x.Id == id).FullPath);
                readList.Remove(readList.Find(x => x.Id == id));
                await WriteList(readList);
            }
        }
    }
}
