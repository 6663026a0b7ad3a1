/*
 * Lists the saved downloads as a Blazor component whose markup is built by hand, with
 * press-and-hold multi-selection and bulk actions that drive both the download store and the
 * Android downloader service. Three pieces of state are shared: the rows in list, the per-ID
 * selection memory in items, and the PointerDown timestamp. Most actions run their storage and
 * service work on a new Thread, then return to the renderer's dispatcher through InvokeAsync to
 * change list or re-render. UpdateList swaps in a freshly read and sorted set of rows, and it is
 * called again after any action that adds or removes records. Events from the service either
 * re-render or, on completion, reload.
 */
using Android.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Networking;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using BRAVANIA.FENTEFEN.Views.Shared;

namespace BRAVANIA.FENTEFEN.Views.Home
{
    public class DownloadsView : Microsoft.AspNetCore.Components.ComponentBase, IDisposable
    {
        /// <summary>
        /// Each constructor call overwrites this with the newest instance, so it always points at
        /// the latest view created.
        /// </summary>
        public static DownloadsView _DownloadsView;
        private List<DownloadsViewPage> list { get; set; }
        /// <summary>
        /// Keeps the selection state per download ID across a rebuild. OnPointerUp writes to it,
        /// UpdateList reads it and then clears it, so it only carries state across one reload.
        /// </summary>
        private List<SelectedItems> items = new List<SelectedItems>();
        /// <summary>
        /// Time of the last pointer-down on a row. OnPointerUp compares against it to tell a long
        /// press (over 700 ms) from a tap.
        /// </summary>
        private DateTime PointerDown;

        public DownloadsView()
        {
            _DownloadsView = this;
            list = new List<DownloadsViewPage>();
            // These handlers only re-render. InvokeAsync is needed because the service can raise
            // events off the renderer's dispatcher, where StateHasChanged would throw.
            DefaultDownloaderService.UpdateModel += (o, e) =>
            {
                InvokeAsync(StateHasChanged);
            };
            DefaultDownloaderService.OnError += (o, e) =>
            {
                InvokeAsync(StateHasChanged);
            };
            DefaultDownloaderService.OnPause += (o, e) =>
            {
                InvokeAsync(StateHasChanged);
            };
            DefaultDownloaderService.OnStop += (o, e) =>
            {
                InvokeAsync(StateHasChanged);
            };
            // Completion is wired to a named method so Dispose can detach it. A finished download
            // triggers a full reload rather than just a render, so the sort order and counts are
            // recomputed.
            DefaultDownloaderService.OnComplete += Completed;
        }

        /// <summary>
        /// Schedules a reload on the dispatcher. UpdateList then starts its own thread, so this
        /// returns at once.
        /// </summary>
        void Completed(object o, int e)
        {
            InvokeAsync(UpdateList);
        }

        /// <summary>
        /// A dropped view reloads no more rows, and its rows stop following the service.
        /// </summary>
        public void Dispose()
        {
            DefaultDownloaderService.OnComplete -= Completed;
            list.ForEach(x => x.Dispose());
        }


        protected override void OnInitialized()
        {
            // UpdateList returns before any rows are read, so the first render can show the
            // empty-list markup until the worker thread swaps the rows in.
            UpdateList();
        }

        /// <summary>
        /// Reads every record, sorts it by the order chosen on the home page, and rebuilds the rows
        /// on a worker thread. It restores the selection mode and any remembered selections, then
        /// starts the service if any record still needs downloading.
        /// </summary>
        public void UpdateList()
        {
            Thread thread = new(async () =>
            {
                // Selection mode is taken from the first row only, since OnPointerUp and
                // IsSelectionMode always set the flag on every row together.
                bool IsInSelectionMode = false;
                if (list.Count > 0)
                {
                    IsInSelectionMode = list[0].SelectionMode;
                }
                // The new rows are built here and put in place on the dispatcher, so a render
                // never meets a half-filled list.
                List<DownloadsViewPage> rows = new();
                var Read = await DefaultDownloadManagement.ReadList(0);
                var Order = Home._Home.GetOrder();
                // Size, progress and creation date sort descending, so the largest, furthest along
                // or newest comes first. Name sorts ascending. Any other order falls back to
                // creation date.
                switch (Order)
                {
                    case HomePage.OrderBy.Size:
                        Read = Read.OrderByDescending(ashkan => ashkan.FileSize).ToList();
                        break;
                    case HomePage.OrderBy.Name:
                        Read = Read.OrderBy(ashkan => ashkan.FileName).ToList();
                        break;
                    case HomePage.OrderBy.Progress:
                        Read = Read.OrderByDescending(ashkan => ashkan.ProgressPercent).ToList();
                        break;
                    default:
                        Read = Read.OrderByDescending(ashkan => ashkan.CreatedDate).ToList();
                        break;
                }
                foreach (var item in Read)
                {
                    bool IsSelected = false;

                    // A row whose ID is in items gets its remembered selection back. Any other row
                    // starts unselected.
                    if (items.Find(x => x.ID == item.Id) != null)
                    {
                        IsSelected = items.Find(x => x.ID == item.Id).Selected;
                    }

                    rows.Add(new DownloadsViewPage
                    {
                        model = item,
                        SelectionMode = IsInSelectionMode,
                        Selected = IsSelected
                    });
                }
                items.Clear();
                await InvokeAsync(() =>
                {
                    // The old rows stop following the service before they are dropped.
                    list.ForEach(x => x.Dispose());
                    list = rows;
                    if (list.Count > 0)
                    {
                        // When rows exist but none are selected, the middle buttons are left as
                        // they were. The second argument is true only when more than one row is
                        // selected, e.g. two selected rows give true and one gives false.
                        if (list.FindAll(x => x.Selected).Count > 0)
                        {
                            Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Downloads, list.FindAll(x => x.Selected).Count > 1);
                        }
                    }
                    else
                    {
                        Home._Home.HideMiddleButtons();
                    }
                    StateHasChanged();
                });

                // This check runs on the worker thread after the swap. A Downloading or Waiting
                // record with no running service gets the service started through an Android
                // Intent on the main activity.
                if (list.FindAll(x => x.model.Status == DefaultModel.DownloadStatus.Downloading || x.model.Status == DefaultModel.DownloadStatus.Waiting).Count() > 0)
                {
                    if (!DefaultDownloaderService.IsServiceRunning)
                    {
                        MainActivity._MainActivity.StartService(new Intent(MainActivity._MainActivity, typeof(DefaultDownloaderService)));
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Handles the end of a press on the row with this ID. A long press switches selection mode
        /// on or off. A tap toggles the row in selection mode, or moves a single selection outside
        /// it. The middle buttons are updated to match, and the result is recorded in items.
        /// </summary>
        private void OnPointerUp(int id)
        {
            // The elapsed time is converted from ticks to whole milliseconds. For example, down at
            // 0 and up at 8,000,000 ticks gives 800 ms, which is over 700, so it counts as a long
            // press. A 300 ms press takes the tap branch.
            if (((DateTime.UtcNow.Ticks - PointerDown.Ticks) / TimeSpan.TicksPerMillisecond) > 700)
            {
                // A long press while in selection mode leaves it. Every row and every remembered
                // entry is cleared, and the buttons are hidden.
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
                }
                else
                {
                    // A long press outside selection mode enters it and selects the pressed row. A
                    // row selected earlier by a tap stays selected, which is why the count can
                    // already exceed one here.
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].SelectionMode = true;
                    }
                    list.Find(x => x.ID == id).Selected = true;
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Downloads, true);
                    }
                    else
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Downloads, false);
                    }
                }
            }
            else
            {
                // A tap in selection mode toggles this row, and the selected count picks the
                // buttons. More than one gives the multi-row buttons, zero hides them, and exactly
                // one gives the single-row buttons.
                if (list[0].SelectionMode)
                {
                    list.Find(x => x.ID == id).Selected = !list.Find(x => x.ID == id).Selected;
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Downloads, true);
                    }
                    else if (list.FindAll(x => x.Selected).Count == 0)
                    {
                        Home._Home.HideMiddleButtons();
                    }
                    else
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Downloads, false);
                    }
                }
                else
                {
                    // A tap outside selection mode keeps at most one row selected. It selects the
                    // row when none is, deselects it when it is already the selected one, or
                    // otherwise moves the selection to this row.
                    if (list.Find(x => x.Selected) == null)
                    {
                        list.Find(x => x.model.Id == id).Selected = !list.Find(x => x.model.Id == id).Selected;
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Downloads, false);
                    }
                    else
                    {
                        if (list.Find(x => x.Selected).ID == id)
                        {
                            list.Find(x => x.Selected).Selected = false;
                            Home._Home.HideMiddleButtons();
                        }
                        else
                        {
                            list.Find(x => x.Selected).Selected = false;
                            list.Find(x => x.model.Id == id).Selected = !list.Find(x => x.model.Id == id).Selected;
                            Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Downloads, false);
                        }
                    }
                }
            }

            // The pressed row's new state is remembered, so a reload triggered by the service
            // keeps the selection.
            if (items.Find(x => x.ID == id) == null)
            {
                items.Add(new SelectedItems { ID = id, Selected = list.Find(x => x.ID == id).Selected });
            }
            else
            {
                items.Find(x => x.ID == id).Selected = list.Find(x => x.ID == id).Selected;
            }

            // This runs as a pointer event callback on the dispatcher, so StateHasChanged can be
            // called directly.
            StateHasChanged();
        }

        private void OnPointerDown()
        {
            PointerDown = DateTime.UtcNow;
        }

        /// <summary>
        /// Leaves selection mode if it is on, clearing every row, every remembered entry and the
        /// middle buttons, and returns true. It returns false and changes nothing when the list is
        /// empty or selection mode is off. SendToQueue calls it only for that side effect.
        /// </summary>
        public bool IsSelectionMode()
        {
            if (list.Count == 0)
            {
                return false;
            }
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

        public void DeleteItems()
        {
            Thread thread = new(async () =>
            {
                if (list.Count > 0)
                {
                    // The selected rows are copied up front, so removing them from list inside the
                    // loop does not disturb the iteration.
                    var MyList = list.FindAll(x => x.Selected);
                    if (MyList.Count > 0)
                    {
                        for (int i = 0; i < MyList.Count; i++)
                        {
                            // The row is removed from the view, on the dispatcher, before any
                            // storage work. A running download is stopped and given 300 ms before
                            // its record is deleted.
                            await InvokeAsync(() => list.Remove(list.Find(x => x.ID == MyList[i].ID)));
                            // The disposed row stops following the service before its record is
                            // deleted.
                            MyList[i].Dispose();
                            if (DefaultDownloaderService.IsServiceRunning)
                            {
                                DefaultDownloaderService.DefaultDownloader.StopItemToDownload(MyList[i].ID);
                                Thread.Sleep(300);
                            }
                            await DefaultDownloadManagement.DeleteItem(MyList[i].ID);
                        }
                        // A single reload after all deletions rebuilds the rows. Hiding the
                        // buttons and updating the body button text run on the dispatcher
                        // alongside it.
                        await InvokeAsync(() =>
                        {
                            UpdateList();
                            Home._Home.HideMiddleButtons();
                            Home._Home.UpdateBodyButtonsText();
                            AlertBox.alertBox.ShowAlert("Deleted successfuly", "ic_trash.svg");
                        });
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Copies the URL of the first selected row. Any exception is swallowed, including the one
        /// thrown when no row is selected, so in that case no alert appears.
        /// </summary>
        public async void CopyLink()
        {
            try
            {
                await Clipboard.SetTextAsync(list.Find(x => x.Selected).model.Url);
                AlertBox.alertBox.ShowAlert("Link copied to your clipboard", "ic_link.svg");
            }
            catch { }
        }

        /// <summary>
        /// Marks every row selected from a worker thread and then re-renders. It does not turn on
        /// selection mode, update items, or change the middle buttons.
        /// </summary>
        public void SelectAllItems()
        {
            Thread thread = new(() =>
            {
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].Selected = true;
                    }
                    InvokeAsync(StateHasChanged);
                }
            });

            thread.Start();
        }

        public void StartItems()
        {
            Thread thread = new(async () =>
            {
                // The start is refused only when there is neither a WiFi profile nor internet
                // access. Either one is enough to go ahead.
                if (!Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) && Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    await InvokeAsync(() =>
                    {
                        AlertBox.alertBox.ShowAlert("Please check your internet connection", "ic_wifi.svg");
                    });
                    return;
                }

                if (list.Count > 0)
                {
                    var Mylist = list.FindAll(x => x.Selected);
                    if (Mylist.Count > 0)
                    {
                        for (int i = 0; i < Mylist.Count; i++)
                        {
                            // Each selected record is marked Downloading and saved before the
                            // service is involved, so a restarted service can see it in storage.
                            if (Mylist[i].model.Status != DefaultModel.DownloadStatus.Downloading)
                            {
                                Mylist[i].model.Status = DefaultModel.DownloadStatus.Downloading;
                                await DefaultDownloadManagement.UpdateItem(Mylist[i].model);
                            }
                            // When the service is not running it is started rather than handed the
                            // item. Later items in the same loop go straight to the downloader
                            // once the service reports it is running.
                            if (!DefaultDownloaderService.IsServiceRunning)
                            {
                                MainActivity._MainActivity.StartService(new Intent(MainActivity._MainActivity, typeof(DefaultDownloaderService)));
                            }
                            else
                            {
                                DefaultDownloaderService.DefaultDownloader.AddItemToDownload(Mylist[i].model);
                            }
                        }
                        await InvokeAsync(StateHasChanged);
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Only rows that are Downloading, while the service is running, are told to pause, with a
        /// 350 ms wait after each. Every selected row, whatever its status, is then marked Pause
        /// and saved.
        /// </summary>
        public void PauseItems()
        {
            Thread thread = new(async () =>
            {
                if (list.Count > 0)
                {
                    var Mylist = list.FindAll(x => x.Selected);
                    if (Mylist.Count > 0)
                    {
                        for (int i = 0; i < Mylist.Count; i++)
                        {
                            if (Mylist[i].model.Status == DefaultModel.DownloadStatus.Downloading)
                            {
                                if (DefaultDownloaderService.IsServiceRunning)
                                {
                                    DefaultDownloaderService.DefaultDownloader.PauseItem(Mylist[i].model.Id);
                                    Thread.Sleep(350);
                                }
                            }
                            list.Find(x => x.ID == Mylist[i].ID).model.Status = DefaultModel.DownloadStatus.Pause;
                            await DefaultDownloadManagement.UpdateItem(Mylist[i].model);
                        }
                        await InvokeAsync(StateHasChanged);
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Mirrors PauseItems: only running downloads are told to stop, with a 350 ms wait. Every
        /// selected row is then marked Stoped and saved.
        /// </summary>
        public void StopItems()
        {
            Thread thread = new(async () =>
            {
                if (list.Count > 0)
                {
                    var Mylist = list.FindAll(x => x.Selected);
                    if (Mylist.Count > 0)
                    {
                        for (int i = 0; i < Mylist.Count; i++)
                        {
                            if (Mylist[i].model.Status == DefaultModel.DownloadStatus.Downloading)
                            {
                                if (DefaultDownloaderService.IsServiceRunning)
                                {
                                    DefaultDownloaderService.DefaultDownloader.StopItemToDownload(Mylist[i].model.Id);
                                    Thread.Sleep(350);
                                }

                            }
                            list.Find(x => x.ID == Mylist[i].ID).model.Status = DefaultModel.DownloadStatus.Stoped;
                            await DefaultDownloadManagement.UpdateItem(Mylist[i].model);
                        }
                        await InvokeAsync(StateHasChanged);
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Moves each selected record from the download store into the queue store. A running
        /// download is stopped first, given 300 ms, and marked Pause with its error cleared. The
        /// row is then removed from the view and disposed.
        /// </summary>
        public void SendToQueue()
        {
            Thread thread = new(async () =>
            {
                if (list.Count > 0)
                {
                    var Mylist = list.FindAll(x => x.Selected);
                    if (Mylist.Count > 0)
                    {
                        for (int i = 0; i < Mylist.Count; i++)
                        {
                            if (Mylist[i].model.Status == DefaultModel.DownloadStatus.Downloading)
                            {
                                if (DefaultDownloaderService.IsServiceRunning)
                                {
                                    DefaultDownloaderService.DefaultDownloader.StopItemToDownload(Mylist[i].ID);
                                    Thread.Sleep(300);

                                    Mylist[i].model.Status = DefaultModel.DownloadStatus.Pause;
                                    Mylist[i].model.ErrorText = "";
                                }
                            }
                            await InvokeAsync(() => list.Remove(list.Find(x => x.ID == Mylist[i].model.Id)));
                            Mylist[i].Dispose();
                            // The queue copy always starts as InQueue with no error text and keeps
                            // the progress and temp name. It is added before the original is
                            // deleted, so if the delete fails the record exists in both stores
                            // rather than neither.
                            await QueueDownloadManagement.AddItem(new QueueModel
                            {
                                CreatedDate = Mylist[i].model.CreatedDate,
                                DownloadedSize = Mylist[i].model.DownloadedSize,
                                ErrorText = "",
                                FileExtention = Mylist[i].model.FileExtention,
                                FileName = Mylist[i].model.FileName,
                                FileSize = Mylist[i].model.FileSize,
                                ProgressPercent = Mylist[i].model.ProgressPercent,
                                Status = QueueModel.DownloadStatus.InQueue,
                                TempName = Mylist[i].model.TempName,
                                Url = Mylist[i].model.Url
                            });
                            await DefaultDownloadManagement.DeleteItem(Mylist[i].model.Id);
                        }
                        // Selection memory is dropped because the moved records no longer exist in
                        // this list.
                        items.Clear();
                        await InvokeAsync(() =>
                        {
                            IsSelectionMode();
                            UpdateList();
                            Home._Home.UpdateBodyButtonsText();
                        });
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Opens the rename page only when exactly one row is selected. RenameCallBack is
        /// registered on the static hook first, so the page reports back to this view.
        /// </summary>
        public void RenameClicked()
        {
            Thread thread = new(async () =>
            {
                if (list.Count > 0)
                {
                    var MyList = list.FindAll(x => x.Selected);
                    if (list.FindAll(x => x.Selected).Count() == 1)
                    {
                        await InvokeAsync(() =>
                        {
                            RenameFile.CallBack = RenameCallBack;
                            RenameFile._RenameFile.ShowPage(list.Find(x => x.Selected).ID, list.Find(x => x.Selected).model.FileName, list.Find(x => x.Selected).model.FileExtention);
                        });
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Applies a new name and extension to the record with this ID, and does nothing if the ID
        /// is not in the list. An active download is stopped and given 400 ms before the name
        /// changes, then resumed afterwards.
        /// </summary>
        public void RenameCallBack(int id, string name, string extention)
        {
            Thread thread = new(async () =>
            {
                if (list.Find(x => x.ID == id) != null)
                {
                    bool WasDownloading = false;
                    if (DefaultDownloaderService.IsServiceRunning)
                    {
                        if (DefaultDownloaderService.DefaultDownloader.IsDownloading(id))
                        {
                            DefaultDownloaderService.DefaultDownloader.StopItemToDownload(id);
                            Thread.Sleep(400);
                            WasDownloading = true;
                        }
                    }

                    list.Find(x => x.ID == id).model.FileName = name;
                    list.Find(x => x.ID == id).model.FileExtention = extention;

                    // The new name is saved before any resume, so a resumed download reads the
                    // updated record.
                    await DefaultDownloadManagement.UpdateItem(list.Find(x => x.ID == id).model);

                    if (WasDownloading)
                    {
                        list.Find(x => x.ID == id).model.Status = DefaultModel.DownloadStatus.Downloading;
                        await DefaultDownloadManagement.UpdateItem(list.Find(x => x.ID == id).model);

                        // Without a network the record stays saved as Downloading but is not
                        // handed to the downloader. Only the alert is shown.
                        if (!Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi) && Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            await InvokeAsync(() =>
                            {
                                AlertBox.alertBox.ShowAlert("Please check your internet connection", "ic_wifi.svg");
                            });
                        }
                        else
                        {
                            if (!DefaultDownloaderService.IsServiceRunning)
                            {
                                MainActivity._MainActivity.StartService(new Intent(MainActivity._MainActivity, typeof(DefaultDownloaderService)));
                            }
                            // The 400 ms wait gives a newly started service time to come up before
                            // AddItemToDownload is called on it.
                            Thread.Sleep(400);
                            DefaultDownloaderService.DefaultDownloader.AddItemToDownload(list.Find(x => x.ID == id).model);
                        }
                    }

                    await InvokeAsync(StateHasChanged);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Builds the markup by hand. Sequence numbers are fixed per source position, so the diff
        /// matches elements across renders, and each loop pass reuses the same numbers for its row.
        /// Each row gets selection classes, pointer handlers, an icon chosen from the extension,
        /// name, size, progress bar, speed, time left, status and error text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "div-queues-view-body");

            if (list.Count > 0)
            {
                foreach (var Model in list)
                {
                    builder.OpenElement(2, "div");
                    builder.AddAttribute(3, "class", $"div-download-item {Model.SelectionModeClass}");

                    builder.OpenElement(4, "div");
                    builder.AddAttribute(5, "class", $"div-download {Model.SelectedClass}");
                    // Each pass of foreach gets its own Model variable, so every row's pointer-up
                    // reports that row's ID.
                    builder.AddAttribute(6, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, () => OnPointerDown()));
                    builder.AddAttribute(7, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, () => OnPointerUp(Model.ID)));

                    if (Model.model.Status == DefaultModel.DownloadStatus.Downloading)
                    {
                        builder.AddMarkupContent(8, @"<div class=""div-green-point""></div>");
                    }
                    builder.OpenElement(9, "img");
                    builder.AddAttribute(10, "src", $@"Images/Home/{GetFileCategoryAndIcon.GetFileIcon(Model.model.FileExtention)}");
                    builder.CloseElement();

                    builder.AddMarkupContent(11, @"

                    ");

                    builder.OpenElement(12, "div");
                    builder.AddAttribute(13, "class", "div-download-item-body");

                    builder.OpenElement(14, "h1");
                    builder.AddAttribute(15, "class", "h1-title");
                    builder.AddContent(16, Model.model.FileName);
                    builder.CloseElement();

                    // Size and percent text appear only when FileLength is non-empty. The progress
                    // bar below is always drawn.
                    if (!string.IsNullOrEmpty(Model.FileLength))
                    {
                        builder.OpenElement(17, "p");
                        builder.AddAttribute(18, "class", "p-length");
                        builder.AddContent(19, Model.FileLength);
                        builder.CloseElement();
                        builder.AddMarkupContent(20, @"
                            ");
                        builder.OpenElement(21, "p");
                        builder.AddAttribute(22, "class", "p-percent");
                        builder.AddContent(23, Model.ProgressPercent);
                        builder.CloseElement();
                    }

                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "div-progressbar");

                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "div-bar");
                    // The bar's width is the ProgressPercent text placed directly into the CSS.
                    builder.AddAttribute(28, "style", $"background-color:{Model.ProgressColor}; width:{Model.ProgressPercent} ;");
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.AddMarkupContent(29, @"

                        ");
                    builder.OpenElement(30, "p");
                    builder.AddAttribute(31, "class", "p-speed");
                    builder.AddContent(32, Model.DownloadSpeed);
                    builder.CloseElement();

                    builder.AddMarkupContent(33, @"
                        ");
                    builder.OpenElement(34, "p");
                    builder.AddAttribute(35, "class", "p-timeleft");
                    builder.AddContent(36, Model.TimeLeft);
                    builder.CloseElement();

                    // Any status other than these five gets no status line. Only Error is
                    // coloured.
                    switch (Model.model.Status)
                    {
                        case DefaultModel.DownloadStatus.Downloading:
                            builder.AddMarkupContent(37, "<p class=\"p-status\">Downloading ...</p>");
                            break;
                        case DefaultModel.DownloadStatus.Waiting:
                            builder.AddMarkupContent(38, "<p class=\"p-status\">Waiting ...</p>");
                            break;
                        case DefaultModel.DownloadStatus.Pause:
                            builder.AddMarkupContent(39, "<p class=\"p-status\">Pause</p>");
                            break;
                        case DefaultModel.DownloadStatus.Stoped:
                            builder.AddMarkupContent(40, "<p class=\"p-status\">Stoped</p>");
                            break;
                        case DefaultModel.DownloadStatus.Error:
                            builder.AddMarkupContent(41, "<p class=\"p-status\" style=\"color:#f0416a;\">Error</p>");
                            break;
                        default:
                            break;
                    }

                    builder.OpenElement(42, "p");
                    builder.AddAttribute(43, "class", "p-error");
                    builder.AddContent(44, Model.model.ErrorText);
                    builder.CloseElement();
                    // These three closes end the body div, the pressed div and the outer row div,
                    // in that order.
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                // Shown only when there are no rows, including before the first load finishes.
                builder.AddMarkupContent(45, @"<div class=""div-empty-list""><div><img src=""Images/Home/ic_empty_download_pc.svg"">

                <h1>No file yet</h1></div></div>");
            }
            builder.CloseElement();
        }

        [Microsoft.AspNetCore.Components.Inject]
        private IJSRuntime Js { get; set; }

        /// <summary>
        /// One remembered selection, matched to a row by ID during UpdateList.
        /// </summary>
        private class SelectedItems
        {
            public int ID { get; set; }
            public bool Selected { get; set; }
        }
    }
}
