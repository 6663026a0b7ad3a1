/*
 * Shows the download queue as a list of rows and lets the user select rows and act on them.
 * UpdateList rebuilds the rows from QueueDownloadManagement, ordered by Row, and the downloader
 * and timer services trigger it through their events. The items list carries selection across each
 * rebuild and is emptied once it has been read. A press held over 700 ms turns selection mode on
 * or off for every row, a short tap changes which rows are selected, and each change shows or
 * hides Home's middle buttons. The actions (delete, copy link, send to the default list, move up
 * or down, rename) run on new threads, write to storage, and pass list and UI changes to the
 * dispatcher through InvokeAsync.
 */
using Android.Content;
using Android.OS;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using BRAVANIA.FENTEFEN.Views.Shared;
using static BRAVANIA.FENTEFEN.Libraries.QueueModel;

namespace BRAVANIA.FENTEFEN.Views.Home
{
    public partial class QueueView : ComponentBase
    {
        #region Variables&Objects

        [Inject]
        private Microsoft.JSInterop.IJSRuntime Js { get; set; }
        /// <summary>
        /// Points at the most recently constructed view, since the constructor sets it, so other
        /// code can reach the live instance.
        /// </summary>
        public static QueueView _QueueView;
        /// <summary>
        /// Rows currently shown. UpdateList, the status-change handler, DeleteItems and
        /// SendToDefault replace or clear it, and they dispose the old rows first.
        /// </summary>
        private List<QueueViewPage> list;
        /// <summary>
        /// Selection state by row ID, kept apart from the rows so it survives a rebuild. UpdateList
        /// copies it onto the new rows and then clears it.
        /// </summary>
        private List<SelectedItems> items = new();
        /// <summary>
        /// UTC time of the last press, set by OnPointerDown. OnPointerUp reads it to tell a long
        /// tap from a short one.
        /// </summary>
        DateTime PointerDown;
        private class SelectedItems
        {
            public int ID;
            public bool Selected;
        }
        #endregion
        /// <summary>
        /// The event handlers run on service threads, so each one goes through InvokeAsync to reach
        /// the component's dispatcher.
        /// </summary>
        public QueueView()
        {
            #region startup
            _QueueView = this;
            list = new();
            // Progress updates only need a re-render, because the rows already hold their models.
            QueueDownloaderService.UpdateModel += (o, e) =>
            {
                InvokeAsync(StateHasChanged);
            };
            // Errors and completions change what the queue stores, so the rows are read again.
            QueueDownloaderService.OnError += (o, e) =>
            {
                InvokeAsync(UpdateList);
            };
            QueueDownloaderService.OnComplete += (o, e) =>
            {
                InvokeAsync(UpdateList);
            };
            QueueTimerService.OnStatusChange += (o, e) =>
            {
                if (QueueTimerService.IsServiceRunning)
                {
                    InvokeAsync(StateHasChanged);
                }
                else
                {
                    // When the timer service stops, the rows are disposed and cleared before the
                    // reload, so nothing stays attached to the old rows.
                    InvokeAsync(() =>
                    {
                        list.ForEach(x => x.Dispose());
                        list.Clear();
                        StateHasChanged();
                        UpdateList();
                    });
                }
            };
            #endregion
        }
        protected override void OnInitialized()
        {
            // Fills the list on first render.
            UpdateList();
        }
        /// <summary>
        /// Builds the new rows on a worker thread, then swaps them in on the dispatcher and sets
        /// the middle buttons to match the restored selection.
        /// </summary>
        public void UpdateList()
        {
            new Thread(async () =>
            {

                // The first old row sets selection mode for every new row. With no rows, selection
                // mode is off.
                bool IsInSelectionMode = false;
                if (list.Count > 0)
                {
                    IsInSelectionMode = list[0].SelectionMode;
                }
                // With no remembered selection, the buttons are hidden before the read. They
                // reappear below only if a row comes back selected.
                if (items.Count == 0)
                {
                    await InvokeAsync(Home._Home.HideMiddleButtons);
                }
                // The new rows are built here and put in place on the dispatcher, so a render or a
                // tap never meets a half-filled list. Rows are loaded in ascending Row order.
                List<QueueViewPage> rows = new();
                foreach (QueueModel model in (await QueueDownloadManagement.ReadList(0)).OrderBy(qualavel => qualavel.Row).ToList())
                {
                    // A row is selected only if items holds an entry with the same ID and that
                    // entry's Selected is true. Any other row starts unselected.
                    rows.Add(new()
                    {
                        model = model,
                        SelectionMode = IsInSelectionMode,
                        Selected = items.Find(x => x.ID == model.Id) != null && items.Find(x => x.ID == model.Id).Selected,
                    });
                }
                // The saved selection is used once. Later rebuilds keep a selection only if a
                // caller fills items again.
                items.Clear();
                await InvokeAsync(() =>
                {
                    // The old rows stop following the service before they are dropped.
                    list.ForEach(x => x.Dispose());
                    list = rows;
                    // If two rows come back selected, the buttons show in their multi-selection
                    // form. If one comes back, they show in their single form. If none comes back,
                    // the buttons are left as they are.
                    if (list.Count > 0)
                    {
                        if (list.FindAll(x => x.Selected).Count > 0)
                        {
                            Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Queues, list.FindAll(x => x.Selected).Count > 1);
                        }
                    }
                    else
                    {
                        Home._Home.HideMiddleButtons();
                    }
                    StateHasChanged();
                });
            }).Start();
        }

        /// <summary>
        /// Works on the tapped row, found by ID. It reads list[0], so the list must hold at least
        /// that row.
        /// </summary>
        private void OnPointerUp(int id)
        {
            // The ticks between press and release are divided by TicksPerMillisecond. For example,
            // 8,000,000 ticks gives 800 ms, which is over 700, so it counts as a long tap.
            if ((DateTime.UtcNow.Ticks - PointerDown.Ticks) / TimeSpan.TicksPerMillisecond > 700)
            {
                // in long tap
                if (list[0].SelectionMode)
                {
                    // A long tap while selection mode is on turns it off for every row and clears
                    // every selection, including the remembered ones in items.
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].SelectionMode = false;
                        list[i].Selected = false;
                    }
                    for (int i = 0; i < items.Count; i++)
                    {
                        items[i].Selected = false;
                    }
                    Home._Home.HideMiddleButtons();
                }
                else
                {
                    // A long tap while selection mode is off turns it on and selects the tapped
                    // row. Rows that were already selected stay selected, and the button form
                    // depends on the total count.
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].SelectionMode = true;
                    }
                    list.Find(x => x.ID == id).Selected = true;
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Queues, true);
                    }
                    else
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Queues, false);
                    }
                }
            }
            else
            {
                if (list[0].SelectionMode)
                {
                    // In selection mode a short tap toggles only the tapped row. The buttons then
                    // follow the count: more than one, zero, or exactly one.
                    list.Find(x => x.ID == id).Selected = !list.Find(x => x.ID == id).Selected;
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Queues, true);
                    }
                    else if (list.FindAll(x => x.Selected).Count == 0)
                    {
                        Home._Home.HideMiddleButtons();
                    }
                    else
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Queues);
                    }
                }
                else
                {
                    // Outside selection mode at most one row is meant to be selected, so a short
                    // tap selects, deselects or moves the single selection.
                    if (list.Find(x => x.Selected) == null)
                    {
                        list.Find(x => x.model.Id == id).Selected = !list.Find(x => x.model.Id == id).Selected;
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Queues);
                    }
                    else
                    {
                        // Find returns the first selected row. Tapping that row again clears the
                        // selection and hides the buttons.
                        if (list.Find(x => x.Selected).ID == id)
                        {
                            list.Find(x => x.Selected).Selected = false;
                            Home._Home.HideMiddleButtons();
                        }
                        else
                        {
                            list.Find(x => x.Selected).Selected = false;
                            list.Find(x => x.model.Id == id).Selected = !list.Find(x => x.model.Id == id).Selected;
                            Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Queues);
                        }
                    }
                }
            }
            // Records the tapped row's new state in items, so a rebuild by UpdateList keeps it.
            if (items.Find(x => x.ID == id) == null)
            {
                items.Add(new()
                {
                    ID = id,
                    Selected = list.Find(x => x.ID == id).Selected
                });
            }
            else
            {
                items.Find(x => x.ID == id).Selected = list.Find(x => x.ID == id).Selected;
            }
            StateHasChanged();

        }
        private void OnPointerDown()
        {
            PointerDown = DateTime.UtcNow;
        }
        /// <summary>
        /// Returns whether selection mode was on, and turns it off as it does so. A caller learns
        /// the old state and leaves selection mode in one call.
        /// </summary>
        public bool IsSelectionMode()
        {
            if (list.Count == 0)
                return false;
            if (list[0].SelectionMode)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].SelectionMode = false;
                    list[i].Selected = false;
                }
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].Selected = false;
                }
                Home._Home.HideMiddleButtons();
                StateHasChanged();
                return true;
            }
            else
            {
                return false;
            }
        }
        public void SelectAllItems()
        {
            // Marks every row selected and re-renders. It changes neither items nor the middle
            // buttons.
            new Thread(() =>
            {
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].Selected = true;
                    }
                    InvokeAsync(StateHasChanged);
                }
            }).Start();
        }
        public void DeleteItems()
        {
            // Removes each selected row from the list, the storage record and its temp file, then
            // rebuilds the list from storage.
            new Thread(async () =>
            {
                if (list.Count > 0)
                {
                    // Taken once as its own list, so the loop still walks every selected row while
                    // rows are removed from list.
                    var MyList = list.FindAll(x => x.Selected);
                    if (MyList.Count > 0)
                    {
                        bool IsServiceRunning = false;
                        for (int i = 0; i < MyList.Count; i++)
                        {
                            // The row leaves the in-memory list, on the dispatcher, before its file
                            // and record are removed.
                            await InvokeAsync(() => list.Remove(list.Find(x => x.ID == MyList[i].ID)));
                            MyList[i].Dispose();
                            // If the downloader is working on this row, the timer service is
                            // stopped and the code waits 300 ms before the file is touched. The
                            // flag brings the service back after the loop.
                            if (QueueDownloaderService.IsServiceRunning && QueueDownloaderService.QueueDownloader.DownloadingModelId == MyList[i].ID)
                            {
                                MainActivity._MainActivity.StopService(new Intent(MainActivity._MainActivity, typeof(QueueTimerService)));
                                await Task.Delay(300);
                                IsServiceRunning = true;
                            }
                            // Temp files sit under the external storage root in BRAVANIA/Temp, named by
                            // TempName. A missing file is skipped.
                            if (File.Exists(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/Temp/" + MyList[i].model.TempName))
                            {
                                File.Delete(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath.ToString() + "/BRAVANIA/Temp/" + MyList[i].model.TempName);
                            }
                            // The record is deleted after the file, so a failure while deleting
                            // the file leaves the record in place.
                            await QueueDownloadManagement.DeleteItem(MyList[i].ID);
                        }
                        // Any rows left are disposed and cleared before UpdateList, which then
                        // reads from storage without the deleted records.
                        await InvokeAsync(() =>
                        {
                            list.ForEach(x => x.Dispose());
                            list.Clear();
                            StateHasChanged();
                            UpdateList();
                            Home._Home.UpdateBodyButtonsText();
                            AlertBox.alertBox.ShowAlert("Deleted successfuly", "ic_trash.svg");
                        });
                        // The service restarts only after every deletion has finished, so it
                        // cannot pick up a row that is being removed.
                        if (IsServiceRunning)
                        {
                            MainActivity._MainActivity.StartService(new Intent(MainActivity._MainActivity, typeof(QueueTimerService)));
                        }
                        await InvokeAsync(Home._Home.HideMiddleButtons);
                    }
                }
            }).Start();
        }
        /// <summary>
        /// Copies the URL of the first selected row. Any failure, including the
        /// NullReferenceException when no row is selected, is swallowed, and then no alert is
        /// shown.
        /// </summary>
        public async void CopyLink()
        {
            try
            {
                await Clipboard.SetTextAsync(list.Find(x => x.Selected).model.Url);
                AlertBox.alertBox.ShowAlert("Link copied to your clipboard", "ic_link.svg");
            }
            catch
            {

            }
        }
        public void SendToDefault()
        {
            // Moves each selected row out of the queue: it adds a DefaultModel copy through
            // DefaultDownloadManagement, then deletes the queue record.
            new Thread(async () =>
            {
                if (list.Count > 0)
                {
                    var Mylist = list.FindAll(x => x.Selected);
                    if (Mylist.Count > 0)
                    {
                        bool IsServiceRunning = false;
                        for (int i = 0; i < Mylist.Count; i++)
                        {
                            if (QueueDownloaderService.IsServiceRunning && QueueDownloaderService.QueueDownloader.DownloadingModelId == Mylist[i].model.Id)
                            {
                                // Before stopping the timer service, its running flag is cleared.
                                // Thread.Sleep blocks only this worker thread, and the 300 ms wait
                                // comes before the row is copied.
                                QueueTimerService.IsServiceRunning = false;
                                MainActivity._MainActivity.StopService(new Intent(MainActivity._MainActivity, typeof(QueueTimerService)));
                                Thread.Sleep(300);
                                IsServiceRunning = true;
                            }
                            await DefaultDownloadManagement.AddItem(new DefaultModel()
                            {
                                CreatedDate = Mylist[i].model.CreatedDate,
                                DownloadedSize = Mylist[i].model.DownloadedSize,
                                ErrorText = "",
                                FileExtention = Mylist[i].model.FileExtention,
                                FileName = Mylist[i].model.FileName,
                                FileSize = Mylist[i].model.FileSize,
                                ProgressPercent = Mylist[i].model.ProgressPercent,
                                TempName = Mylist[i].model.TempName,
                                Url = Mylist[i].model.Url,
                            },true);
                            await QueueDownloadManagement.DeleteItem(Mylist[i].model.Id);
                        }
                        if (IsServiceRunning)
                        {
                            MainActivity._MainActivity.StartService(new Intent(MainActivity._MainActivity, typeof(QueueTimerService)));
                        }
                        // Cleared before the rebuild, so no moved row's ID comes back as selected.
                        items.Clear();
                        await InvokeAsync(() => 
                        {
                            list.ForEach(x => x.Dispose());
                            list.Clear();
                            StateHasChanged();
                            IsSelectionMode();
                            Home._Home.UpdateBodyButtonsText();
                            Home._Home.HideMiddleButtons();
                            UpdateList();
                        });
                    }
                }
            }).Start();
        }
        public void RowMoveUp()
        {
            // Row order cannot change while the downloader runs. This check happens once, before
            // the worker thread starts.
            if (!QueueDownloaderService.IsServiceRunning)
            {
                new Thread(async () =>
                {
                    if (list.Count > 0)
                    {
                        var MyList = list.FindAll(x => x.Selected);
                        if (MyList.Count > 0)
                        {
                            // Each selected ID is written to items as selected, so UpdateList
                            // shows the moved rows still selected after the reload.
                            items.Clear();
                            // Selected rows are handled in list order, which UpdateList makes
                            // ascending by Row, so the topmost selected row moves first.
                            for (int i = 0; i < MyList.Count; i++)
                            {
                                items.Add(new()
                                {
                                    ID = MyList[i].ID,
                                    Selected = true,
                                });
                                if (list.FindAll(x => x.model.Row < MyList[i].model.Row).Count > 0)
                                {
                                    // The neighbour is the largest smaller Row; earlier swaps leave
                                    // the list out of Row order. For example, with Rows 1, 2 and 5
                                    // and the selected row at 5, the neighbour is 2. After the swap
                                    // the selected row has Row 2 and the neighbour has Row 5.
                                    int row = list.FindAll(x => x.model.Row < MyList[i].model.Row).Max(x => x.model.Row);
                                    int index = list.FindIndex(x => x.model.Row == row);
                                    list[index].model.Row = MyList[i].model.Row;
                                    MyList[i].model.Row = row;
                                    // Both rows are saved with their new Row values. The reload
                                    // then reads them back in the new order.
                                    await QueueDownloadManagement.UpdateItem(MyList[i].model);
                                    await QueueDownloadManagement.UpdateItem(list[index].model);
                                }
                            }
                            // The list is rebuilt after all the swaps, so the screen shows the
                            // saved order and the selection kept in items.
                            await InvokeAsync(UpdateList);
                        }
                        else
                        {
                            items.Clear();
                        }

                    }
                    else
                    {
                        items.Clear();
                    }
                }).Start();
            }
            else
            {
                AlertBox.alertBox.ShowAlert("You can not change the priority while service is running", "");
            }
        }
        public void RowMoveDown()
        {
            // Has the same guard as RowMoveUp. Selected IDs are collected into items the same way,
            // so the selection survives the reload.
            if (!QueueDownloaderService.IsServiceRunning)
            {
                new Thread(async () =>
                {
                    if (list.Count > 0)
                    {
                        var MyList = list.FindAll(x => x.Selected);
                        items.Clear();
                        if (MyList.Count > 0)
                        {
                            // The selected row furthest down moves first, so a selected row below
                            // is not swapped back up.
                            for (int i = MyList.Count - 1; i >= 0; i--)
                            {
                                items.Add(new()
                                {
                                    ID = MyList[i].ID,
                                    Selected = true,
                                });
                                if (list.FindAll(x => x.model.Row > MyList[i].model.Row).Count > 0)
                                {
                                    // The neighbour is the smallest larger Row; earlier swaps leave
                                    // the list out of Row order. For example, with Rows 1, 3 and 4
                                    // and the selected row at 1, the two rows swap to 3 and 1.
                                    int row = list.FindAll(x => x.model.Row > MyList[i].model.Row).Min(x => x.model.Row);
                                    int index = list.FindIndex(x => x.model.Row == row);
                                    // The two Row values are exchanged, not shifted, so the set of
                                    // Row numbers stays the same.
                                    list[index].model.Row = MyList[i].model.Row;
                                    MyList[i].model.Row = row;
                                    await QueueDownloadManagement.UpdateItem(MyList[i].model);
                                    await QueueDownloadManagement.UpdateItem(list[index].model);
                                }
                            }
                            await InvokeAsync(UpdateList);
                        }
                        else
                        {
                            items.Clear();
                        }
                    }
                    else
                    {
                        items.Clear();
                    }
                }).Start();
            }
            else
            {
                AlertBox.alertBox.ShowAlert("You can not change the priority while service is running", "");
            }
        }
        /// <summary>
        /// Opens the rename page only when exactly one row is selected and the downloader is not on
        /// that row. RenameCallBack receives the result.
        /// </summary>
        public void RenameClicked()
        {
            new Thread(async () =>
            {
                if (list.Count > 0)
                {
                    if (list.FindAll(x => x.Selected).Count() == 1)
                    {
                        if (QueueDownloaderService.IsServiceRunning)
                        {
                            if (QueueDownloaderService.QueueDownloader.DownloadingModelId == list.Find(x => x.Selected).ID)
                            {
                                AlertBox.alertBox.ShowAlert("You can not change the name while file is downloading", "");
                                return;
                            }
                        }
                        await InvokeAsync(() =>
                        {
                            // The callback is set before the page opens, so the page's result
                            // reaches this view.
                            RenameFile.CallBack = RenameCallBack;
                            RenameFile._RenameFile.ShowPage(list.Find(x => x.Selected).ID, list.Find(x => x.Selected).model.FileName, list.Find(x => x.Selected).model.FileExtention);
                        });
                    }
                }
            }).Start();
        }
        /// <summary>
        /// Renames a row by ID after the rename page closes. The ID may have left the list by then,
        /// and in that case nothing happens.
        /// </summary>
        public void RenameCallBack(int id, string name, string extention)
        {
            new Thread(async () =>
            {
                if (list.Find(x => x.ID == id) != null)
                {
                    // Checked again because the download may have started while the rename page
                    // was open.
                    if (QueueDownloaderService.IsServiceRunning && QueueDownloaderService.QueueDownloader.DownloadingModelId == id)
                    {
                        AlertBox.alertBox.ShowAlert("You can not change the name while file is downloading", "");
                        return;
                    }
                    // The row's own model is changed in place and then saved. Only a re-render
                    // follows, with no rebuild from storage.
                    list.Find(x => x.ID == id).model.FileName = name;
                    list.Find(x => x.ID == id).model.FileExtention = extention;
                    await QueueDownloadManagement.UpdateItem(list.Find(x => x.ID == id).model);
                    await InvokeAsync(StateHasChanged);

                }
            }).Start();
        }
    }
}
