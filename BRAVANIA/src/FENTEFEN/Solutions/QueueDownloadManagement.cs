/*
 * Stores the download queue in one binary file in app data and supports adding, updating,
 * deleting, looking up and resetting the status of all entries. Each change takes the Changing
 * lock, reads the full list through ReadList, edits it in memory and writes it back through
 * WriteList. ReadList and WriteList take the Access lock for each pass over the file, so the lock
 * order is Changing then Access. GetItem reads without taking Changing. Each queue entry also has
 * a temporary file in the cache directory, named by TempName. AddItem deletes any leftover file
 * with that name, and DeleteItem removes the file.
 */
using BRAVANIA.FENTEFEN.Libraries;
using System.Globalization;

namespace BRAVANIA.FENTEFEN.Solutions
{
    /// <summary>
    /// Persists the download queue to QueueDownloadingList.fentefen in app data; every change reads
    /// the whole list, edits it in memory and rewrites the whole file.
    /// </summary>
    public class QueueDownloadManagement
    {
        /// <summary>
        /// WriteList, ReadList and Count use the file one at a time (Access), and the changes below
        /// read, change and write the list one at a time (Changing), so no change is lost.
        /// </summary>
        static readonly FileLock Access = new(), Changing = new();

        /// <summary>
        /// Writes two header strings, the count as text, and twelve length-prefixed strings per
        /// entry. ReadList must read the same fields in the same order.
        /// </summary>
        public static async Task WriteList(List<QueueModel> list)
        {
            using var access = await Access.WaitAsync();
            await Task.Delay(10);
            // Save data of List in FENTEFEN file
            FileStream fileStreamForWrite = null;
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "QueueDownloadingList.fentefen")))
            {
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "QueueDownloadingList.fentefen"));
            }
            fileStreamForWrite = new FileStream(Path.Combine(FileSystem.AppDataDirectory, "QueueDownloadingList.fentefen"), FileMode.Create, FileAccess.Write);
            using (BinaryWriter writer = new BinaryWriter(fileStreamForWrite))
            {
                // For checking data is correct
                writer.Write("FENTEFEN");
                writer.Write("List of downloading files in default mode");

                // List size
                writer.Write(list.Count.ToString());
                foreach (var fentefen in list)
                {
                    writer.Write(fentefen.FileName);
                    writer.Write(fentefen.Id.ToString());
                    writer.Write(fentefen.Row.ToString());
                    writer.Write(fentefen.FileExtention);
                    writer.Write(fentefen.ProgressPercent.ToString());
                    writer.Write(fentefen.TempName);
                    writer.Write(fentefen.FileSize.ToString());
                    writer.Write(fentefen.Url);
                    writer.Write(fentefen.DownloadedSize.ToString());
                    // Each status is stored by name; Error and any other value are stored as
                    // Error.
                    writer.Write(fentefen.Status switch
                    {
                        QueueModel.DownloadStatus.Downloading => "Downloading",
                        QueueModel.DownloadStatus.Stoped => "Stoped",
                        QueueModel.DownloadStatus.InQueue => "InQueue",
                        QueueModel.DownloadStatus.Done => "Done",
                        _ => "Error"
                    });
                    writer.Write(fentefen.ErrorText);
                    // The date is written and parsed in the invariant culture, so a change of the
                    // device's culture does not break the parse.
                    writer.Write(fentefen.CreatedDate.ToString(CultureInfo.InvariantCulture));
                }
                writer.Close();
                fileStreamForWrite.Close();
            }
            await Task.Delay(10);
        }
        /// <summary>
        /// Reads entries in file order and stops at the first one whose Id equals id, returning
        /// only the entries read so far. This lets GetItem skip the rest of the file. With the
        /// default 0, only an entry with Id 0 stops the read early, and a null id never matches, so
        /// the whole list is read.
        /// </summary>
        public static async Task<List<QueueModel>> ReadList(int? id = 0)
        {
            using var access = await Access.WaitAsync();
            await Task.Delay(10);

            // Read data of List in FENTEFEN file
            List<QueueModel> myData = new List<QueueModel>();
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "QueueDownloadingList.fentefen")))
            {
                FileStream fileStreamForRead = null;
                fileStreamForRead = new FileStream(Path.Combine(FileSystem.AppDataDirectory, "QueueDownloadingList.fentefen"), FileMode.Open, FileAccess.Read);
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
                            QueueModel model = new QueueModel();
                            model.FileName = reader.ReadString();
                            model.Id = Convert.ToInt16(reader.ReadString());
                            model.Row = Convert.ToInt16(reader.ReadString());
                            model.FileExtention = reader.ReadString();
                            model.ProgressPercent = int.Parse(reader.ReadString());
                            model.TempName = reader.ReadString();
                            model.FileSize = Convert.ToInt64(reader.ReadString());
                            model.Url = reader.ReadString();
                            model.DownloadedSize = Convert.ToInt64(reader.ReadString());
                            // Status strings that are not recognized read back as Error.
                            model.Status = reader.ReadString() switch
                            {
                                "Downloading" => QueueModel.DownloadStatus.Downloading,
                                "Stoped" => QueueModel.DownloadStatus.Stoped,
                                "InQueue" => QueueModel.DownloadStatus.InQueue,
                                "Done" => QueueModel.DownloadStatus.Done,
                                _ => QueueModel.DownloadStatus.Error
                            };
                            model.ErrorText = reader.ReadString();
                            model.CreatedDate = Convert.ToDateTime(reader.ReadString(), CultureInfo.InvariantCulture);
                            myData.Add(model);
                            // This early return leaves through the using blocks, so the reader and
                            // the Access lock are released here too.
                            if (model.Id == id)
                            {
                                reader.Close();
                                fileStreamForRead.Close();
                                return myData;
                            }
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
        /// Reads the header and the count without parsing any entries, and returns 0 when no file
        /// exists. The same Int16 limits as in ReadList apply to the count.
        /// </summary>
        public static async Task<int> Count()
        {
            using var access = await Access.WaitAsync();
            await Task.Delay(10);
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "QueueDownloadingList.fentefen")))
            {
                FileStream fileStreamForRead = null;
                fileStreamForRead = new FileStream(Path.Combine(FileSystem.AppDataDirectory, "QueueDownloadingList.fentefen"), FileMode.Open, FileAccess.Read);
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
        public static async Task DeleteItem(int id)
        {
            using var change = await Changing.WaitAsync();
            var readList = await ReadList();
            if (readList.Find(x => x.Id == id) != null)
            {
                try
                {
                    // The temp file is removed from the cache directory first. Any failure there
                    // is swallowed, so the entry is still removed from the list.
                    if (File.Exists(Path.Combine(FileSystem.CacheDirectory, readList.Find(x => x.Id == id).TempName)))
                    {
                        File.Delete(Path.Combine(FileSystem.CacheDirectory, readList.Find(x => x.Id == id).TempName));
                    }
                }
                catch { }
                readList.Remove(readList.Find(x => x.Id == id));
                await WriteList(readList);
            }
        }
        public static async Task AddItem(QueueModel model)
        {
            using var change = await Changing.WaitAsync();
            var readList = await ReadList();
            // The extension is the text after the last dot: "clip.final.mp4" gives "mp4". A name
            // with no dot gives the whole name.
            model.FileExtention = model.FileName.Split('.')[model.FileName.Split('.').Count() - 1];
            // Every added item starts as InQueue, and any Id and Row set by the caller are
            // overwritten.
            model.Status = QueueModel.DownloadStatus.InQueue;
            model.Id = 0;
            model.Row = 0;
            if (readList.Count > 0)
            {
                // Example: ids 2 and 3 give Count 2, and 1 is free, so the new id is 1. Ids 1 and
                // 2 leave no gap, and the fallback below gives 3.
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
                    // The list is not kept in id order, so the fallback adds one to the highest id.
                    model.Id = readList.Max(x => x.Id) + 1;
                }
                // Row becomes the highest Row in the list plus one. For example, rows 0, 3 and 1
                // give 4, which places the new item after all the others.
                for (int i = 0; i < readList.Count; i++)
                {
                    if (readList[i].Row > model.Row)
                    {
                        model.Row = readList[i].Row;
                    }
                }
                model.Row++;
            }
            else
            {
                // The first item gets Id 1 and keeps Row 0, so the next item added gets Row 1.
                model.Id = 1;
            }
            // The temp name is a fixed prefix plus random capital letters, one more letter on each
            // retry. Retries continue until no entry already uses that name with the .fentefen
            // suffix.
            string tempFileName = "QSALSHVKAZN";
            do
            {
                // Random.Next excludes its upper bound, so each added letter is from A to Y.
                tempFileName += ((char)new Random().Next('A', 'Z')).ToString();
            } while (readList.Find(x => x.TempName == tempFileName + ".fentefen") != null);
            model.TempName = tempFileName + ".fentefen";
            // A leftover cache file with the chosen name is deleted so that no earlier content
            // sits under the new entry's temp name. A failed delete is ignored.
            if (File.Exists(Path.Combine(FileSystem.CacheDirectory, model.TempName)))
            {
                try
                {
                    File.Delete(Path.Combine(FileSystem.CacheDirectory, model.TempName));
                }
                catch { }
            }
            readList.Add(model);
            await WriteList(readList);
        }
        /// <summary>
        /// Does not take Changing. When no entry has the id, it returns a new default QueueModel
        /// rather than null.
        /// </summary>
        public static async Task<QueueModel> GetItem(int id)
        {
            var readList = await ReadList(id);
            if (readList.Find(fentefen => fentefen.Id == id) == null)
            {
                return new QueueModel();
            }
            return readList.Find(fentefen => fentefen.Id == id);
        }
        public static async Task UpdateItem(QueueModel model)
        {
            using var change = await Changing.WaitAsync();
            var readList = await ReadList();
            // The whole stored entry is replaced by model. An id that is not in the list changes
            // nothing, and the file is not rewritten.
            if (readList.Find(x => x.Id == model.Id) != null)
            {
                int index = readList.FindIndex(x => x.Id == model.Id);
                readList[index] = model;
                await WriteList(readList);
            }
        }
        /// <summary>
        /// Every entry not in Error, including Done and Downloading ones, is set to InQueue and has
        /// its ErrorText cleared. Error entries keep their status and text. The file is always
        /// rewritten, even when the list is empty.
        /// </summary>
        public static async Task ChangeStatus()
        {
            using var change = await Changing.WaitAsync();
            var readList = await ReadList();
            for (int i = 0; i < readList.Count; i++)
            {
                if (readList[i].Status != QueueModel.DownloadStatus.Error)
                {
                    readList[i].Status = QueueModel.DownloadStatus.InQueue;
                    readList[i].ErrorText = "";
                }
            }
            await WriteList(readList);
        }
    }
}
