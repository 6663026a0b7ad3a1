/*
 * Keeps the list of default-mode downloads in one binary file in the app data directory and offers
 * read, count, add, update and delete over it. The file holds two header strings, the record
 * count, then each record as a fixed run of BinaryWriter length-prefixed strings, with numbers and
 * the date stored as text; ReadList reads them back in the same order. Changers take Changing
 * first and then take Access briefly inside ReadList and WriteList, so the two locks are always
 * taken in that order. AddItem also chooses a free Id and a temp file name, then hands the item to
 * the downloader service on a separate thread.
 */
using BRAVANIA.FENTEFEN.Libraries;
using Microsoft.Maui.Storage;
using System.Globalization;

namespace BRAVANIA.FENTEFEN.Solutions;

public class DefaultDownloadManagement
{
    /// <summary>
    /// WriteList, ReadList and Count use the file one at a time (Access), and AddItem, DeleteItem
    /// and UpdateItem read, change and write the list one at a time (Changing), so no change is lost.
    /// </summary>
    private static readonly FileLock Access = new(), Changing = new();

    public static async Task WriteList(List<DefaultModel> list)
    {
        // Held for the whole method, delays included, so a concurrent ReadList or Count never
        // opens a half-written file.
        using var access = await Access.WaitAsync();
        await Task.Delay(10);
        FileStream fs = null;
        if (File.Exists(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "DefaultDownloadingList.fentefen")))
            File.Delete(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "DefaultDownloadingList.fentefen"));
        fs = new FileStream(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "DefaultDownloadingList.fentefen"), FileMode.Create, FileAccess.Write);
        using BinaryWriter writer = new BinaryWriter(fs);
        // Readers skip the two header strings without checking them, so their text may change but
        // there must stay exactly two.
        writer.Write("FENTEFEN");
        writer.Write("List of downloading files in default mode");
        // The read side parses this with Convert.ToInt16, so the count must fit in 32767.
        writer.Write(list.Count.ToString());
        foreach (var i in list)
        {
            // The order of these writes must match the initializer in ReadList, whose ReadString
            // calls run in source order; every string field must be non-null, because
            // BinaryWriter.Write(string) throws on null.
            writer.Write(i.FileName);
            writer.Write(i.Id.ToString());
            writer.Write(i.FileExtention);
            writer.Write(i.ProgressPercent.ToString());
            writer.Write(i.TempName);
            writer.Write(i.FileSize.ToString());
            writer.Write(i.Url);
            writer.Write(i.DownloadedSize.ToString());

            // Status is stored by name; any value outside the five named ones is written as
            // "Error", which ReadList maps back to DownloadStatus.Error.
            writer.Write(i.Status switch
            {
                DefaultModel.DownloadStatus.Pause => "Pause",
                DefaultModel.DownloadStatus.Downloading => "Downloading",
                DefaultModel.DownloadStatus.Stoped => "Stoped",
                DefaultModel.DownloadStatus.Waiting => "Waiting",
                DefaultModel.DownloadStatus.Done => "Done",
                _ => "Error"
            });
            writer.Write(i.ErrorText);
            // CreatedDate is written and parsed in the invariant culture, so a change of device
            // culture between write and read does not break the parse.
            writer.Write(i.CreatedDate.ToString(CultureInfo.InvariantCulture));
        }
        writer.Close();
        fs.Close();
        await Task.Delay(10);
    }
    /// <summary>
    /// Reads records in file order and stops right after the first one whose Id equals id, so the
    /// result then holds only the records up to that one. AddItem never assigns Id 0 and a null id
    /// matches nothing, so the defaults read the whole file.
    /// </summary>
    public static async Task<List<DefaultModel>> ReadList(int? id = 0)
    {
        using var access = await Access.WaitAsync();
        await Task.Delay(10);
        List<DefaultModel> list = new List<DefaultModel>();
        // A missing file gives an empty list, not an error.
        if (File.Exists(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "DefaultDownloadingList.fentefen")))
        {
            FileStream fs = null;
            fs = new FileStream(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "DefaultDownloadingList.fentefen"), FileMode.Open, FileAccess.Read);
            using BinaryReader reader = new BinaryReader(fs);
            reader.ReadString();
            reader.ReadString();
            int count = Convert.ToInt16(reader.ReadString());
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    DefaultModel model = new DefaultModel
                    {
                        FileName = reader.ReadString(),
                        Id = Convert.ToInt16(reader.ReadString()),
                        FileExtention = reader.ReadString(),
                        ProgressPercent = int.Parse(reader.ReadString()),
                        TempName = reader.ReadString(),
                        FileSize = Convert.ToInt64(reader.ReadString()),
                        Url = reader.ReadString(),
                        DownloadedSize = Convert.ToInt64(reader.ReadString()),
                        Status = reader.ReadString() switch
                        {
                            "Pause" => DefaultModel.DownloadStatus.Pause,
                            "Downloading" => DefaultModel.DownloadStatus.Downloading,
                            "Stoped" => DefaultModel.DownloadStatus.Stoped,
                            "Waiting" => DefaultModel.DownloadStatus.Waiting,
                            "Done" => DefaultModel.DownloadStatus.Done,
                            _ => DefaultModel.DownloadStatus.Error
                        },
                        ErrorText = reader.ReadString(),
                        CreatedDate = Convert.ToDateTime(reader.ReadString(), CultureInfo.InvariantCulture),
                    };

                    list.Add(model);
                    // DeleteItem, AddItem and UpdateItem call ReadList without an id so they get
                    // the full list; a cut-off list passed to WriteList would drop every later
                    // record.
                    if (model.Id == id)
                    {
                        // This early return skips the final Task.Delay.
                        reader.Close();
                        fs.Close();
                        return list;
                    }
                }
            }
            reader.Close();
            fs.Close();
        }
        await Task.Delay(10);
        return list;
    }
    /// <summary>
    /// Reads only the header count, not the records; a missing file counts as 0.
    /// </summary>
    public static async Task<int> Count()
    {
        using var access = await Access.WaitAsync();
        await Task.Delay(10);
        if (File.Exists(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "DefaultDownloadingList.fentefen")))
        {
            FileStream fs = null;
            fs = new FileStream(Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "DefaultDownloadingList.fentefen"), FileMode.Open, FileAccess.Read);
            using BinaryReader reader = new BinaryReader(fs);
            reader.ReadString();
            reader.ReadString();
            int count = Convert.ToInt16(reader.ReadString());
            reader.Close();
            fs.Close();
            await Task.Delay(10);
            return count;
        }
        else
        {
            await Task.Delay(10);
            return 0;
        }
    }
    /// <summary>
    /// Removes the record with this Id and its temp file in the cache directory; an unknown Id
    /// writes nothing. Errors from deleting the temp file are swallowed, so the record is removed
    /// anyway.
    /// </summary>
    public static async Task DeleteItem(int id)
    {
        // Held across the read and the write, so another AddItem, UpdateItem or DeleteItem cannot
        // read the same old list and overwrite this change.
        using var change = await Changing.WaitAsync();
        var list = await ReadList();

        if (list.Find(x => x.Id == id) != null)
        {
            try
            {
                if (File.Exists(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, list.Find(x => x.Id == id).TempName)))
                {
                    File.Delete(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, list.Find(x => x.Id == id).TempName));
                }
            }
            catch { }
            list.Remove(list.Find(x => x.Id == id));
            await WriteList(list);
        }
    }
    public static async Task AddItem(DefaultModel model, bool StartService = true)
    {
        using var change = await Changing.WaitAsync();
        var list = await ReadList();
        // The extension is the text after the last '.', e.g. "video.tar.gz" gives "gz"; a name
        // without a '.' gives the whole name.
        model.FileExtention = model.FileName.Split('.')[model.FileName.Split('.').Count() - 1];
        model.Status = DefaultModel.DownloadStatus.Downloading;
        model.Id = 0;
        if (list.Count > 0)
        {
            // Takes the lowest free Id in 1..Count: with Ids {1, 2, 4}, i = 3 is not found, so the
            // new Id is 3.
            for (int i = 1; i <= list.Count; i++)
            {
                if (list.Find(x => x.Id == i) == null)
                {
                    model.Id = i; break;
                }
            }
            // Reached when 1..Count are all taken; the list is not kept in Id order, so the new
            // Id follows the highest one.
            if (model.Id == 0) model.Id = list.Max(x => x.Id) + 1;
        }
        else model.Id = 1;

        // The temp name grows by one random letter per round until no record uses it; Next(65, 90)
        // excludes 90, so the letters run from 'A' to 'Y'.
        var FENTEFEN = "SALSHVKAZN";
        do
        {
            FENTEFEN += ((char)(new Random().Next(65, 90)));
        } while (list.Find(x => x.TempName == FENTEFEN + ".fentefen") != null);
        model.TempName = FENTEFEN + ".fentefen";
        // A cache file already under the chosen name belongs to no record, so it is removed to
        // start empty; a failed delete is ignored.
        if (File.Exists(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, model.TempName)))
        {
            try { File.Delete(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, model.TempName)); }
            catch { }
        }
        list.Add(model);
        await WriteList(list);
        // Runs only after WriteList, so a service reading the list sees the new item. UpdateItem
        // is not awaited here, so the thread ends before the Pause status is written.
        Thread t = new Thread(() =>
        {
            if (!DefaultDownloaderService.IsServiceRunning)
            {
                // Goes on when either a WiFi profile is present or network access is Internet.
                if (!Microsoft.Maui.Networking.Connectivity.ConnectionProfiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) &&
                    Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    Views.Shared.AlertBox.alertBox.ShowAlert("Please check your internet connection", "ic_wifi.svg");
                    model.Status = DefaultModel.DownloadStatus.Pause;
                    UpdateItem(model);
                    return;
                }
                if (StartService)
                    MainActivity._MainActivity.StartService(new Android.Content.Intent(MainActivity._MainActivity, typeof(DefaultDownloaderService)));
            }
            else
            {
                DefaultDownloaderService.DefaultDownloader.AddItemToDownload(model);
            }
        });
        t.Start();
    }
    /// <summary>
    /// Returns a new, empty DefaultModel rather than null when the Id is not found. No lock is
    /// taken here beyond the one in ReadList.
    /// </summary>
    public static async Task<DefaultModel> GetItem(int id)
    {
        var list = await ReadList(id);
        if (list.Find(fentefen => fentefen.Id == id) == null)
        { return new DefaultModel(); }
        else
        { return list.Find(fentefen => fentefen.Id == id); }

    }
    /// <summary>
    /// Replaces the whole record at its position, matched by Id; a model whose Id is not in the
    /// list causes no write.
    /// </summary>
    public static async Task UpdateItem(DefaultModel model)
    {
        using var change = await Changing.WaitAsync();
        var list = await ReadList();

        if (list.Find(x => x.Id == model.Id) != null)
        {
            int index = list.FindIndex(x => x.Id == model.Id);
            list[index] = model;
            await WriteList(list);
        }
    }
}
