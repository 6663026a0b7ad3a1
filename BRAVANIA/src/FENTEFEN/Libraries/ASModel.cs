using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace BRAVANIA.FENTEFEN.Libraries
{
    /// <summary>
    /// Settings are stored as length-prefixed strings in ApplicationSetting.fentefen. SaveData and
    /// UpdateData must use the same field order.
    /// </summary>
    public class ASModel
    {
        /// <summary>
        /// Stays true until SaveData first writes the file.
        /// </summary>
        public static bool IsFirstLogin
        {
            get
            {
                if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "ApplicationSetting.fentefen")))
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Files with version 11 or higher carry two extra trailing strings.
        /// </summary>
        public string AppVersionCode { get; set; } = "11";
        public bool QueueStartClock { get; set; }
        public int StartHour { get; set; }
        public int StartMinute { get; set; }
        public bool QueueStopClock { get; set; }
        public int StopHour { get; set; }
        public int StopMinute { get; set; }
        public string LastVersionSeenUpdates { get; set; } = "";
        /// <summary>
        /// These flags belong to one instance, so they only coordinate calls on the same ASModel.
        /// </summary>
        bool IsReading;
        bool IsWriting;

        public ASModel()
        {
            // A new instance is not writing, so UpdateData reads the file before its first await and
            // the properties hold the stored values when the constructor returns.
            UpdateData();
        }

        public async void SaveData()
        {
            //This code ensures that no one is reading from the file, if someone was reading this code waites untill reading finishes
            if (IsReading)
            {
                do
                {
                    await Task.Delay(100);
                } while (IsReading);
            }
            //Lock
            IsWriting = true;
            await Task.Delay(10);
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "ApplicationSetting.fentefen")))
                File.Delete(Path.Combine(FileSystem.AppDataDirectory, "ApplicationSetting.fentefen"));
            using (var writer = new BinaryWriter(new FileStream(Path.Combine(FileSystem.AppDataDirectory, "ApplicationSetting.fentefen"), FileMode.Create, FileAccess.Write)))
            {
                // The three header strings are written here and skipped on read.
                writer.Write("FENTEFEN");
                writer.Write("Fentefen Download Manager");
                writer.Write("Application setting file");
                writer.Write(AppVersionCode);
                writer.Write(QueueStartClock ? "True" : "False");
                writer.Write(StartHour.ToString());
                writer.Write(StartMinute.ToString());
                writer.Write(QueueStopClock ? "True" : "False");
                writer.Write(StopHour.ToString());
                writer.Write(StopMinute.ToString());
                writer.Write("What's New");
                writer.Write(LastVersionSeenUpdates);
            }
            //End of lock
            IsWriting = false;
            await Task.Delay(10);
        }

        public async void UpdateData()
        {
            //This code ensures that no one is writting to the file, if someone was writting this code waites untill writting finishes
            if (IsWriting)
            {
                do
                {
                    await Task.Delay(100);
                } while (IsWriting);
            }
            //Lock
            IsReading = true;
            if (File.Exists(Path.Combine(FileSystem.AppDataDirectory, "ApplicationSetting.fentefen")))
            {
                // A truncated or damaged file stops the read at the fault, and the values after it
                // stay as they were.
                try
                {
                    using (BinaryReader reader = new BinaryReader(new FileStream(Path.Combine(FileSystem.AppDataDirectory, "ApplicationSetting.fentefen"), FileMode.Open, FileAccess.Read)))
                    {
                        reader.ReadString();
                        reader.ReadString();
                        reader.ReadString();
                        AppVersionCode = reader.ReadString();
                        // Any value other than "True" reads as false.
                        QueueStartClock = reader.ReadString() == "True";
                        // Convert.ToInt16 throws on a non-numeric value, which the catch below takes.
                        StartHour = Convert.ToInt16(reader.ReadString());
                        StartMinute = Convert.ToInt16(reader.ReadString());
                        QueueStopClock = reader.ReadString() == "True";
                        StopHour = Convert.ToInt16(reader.ReadString());
                        StopMinute = Convert.ToInt16(reader.ReadString());
                        // Older files end before these strings. The exception from reading past the
                        // end is swallowed and LastVersionSeenUpdates stays "".
                        try
                        {
                            if (int.Parse(AppVersionCode) >= 11)
                            {
                                reader.ReadString();
                                LastVersionSeenUpdates = reader.ReadString();
                            }
                        }
                        catch { }
                    }
                }
                catch { }
            }
            //End of lock
            IsReading = false;
            await Task.Delay(10);
        }

    }
}
