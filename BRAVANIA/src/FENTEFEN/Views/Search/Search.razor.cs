/*
 * Searches three stored download tables (default downloads, queued downloads and downloaded files)
 * by URL or file name. It merges the matches into one sorted list of SearchPage rows and drives a
 * selection mode with copy-link and delete actions on them. UpdateList reads the tables on a
 * background thread and swaps the result into the page's list through InvokeAsync; sorting,
 * pointer handling and deletion all work on that list. Selection state lives on the rows
 * themselves (SelectionMode and Selected), and MiddleButtons mirrors it for the view. The
 * constructor hooks the back button and the download completion events, and Dispose unhooks the
 * completion events.
 */
#nullable disable
using Android.App;
using Android.Content;
using Android.Media;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using BRAVANIA.FENTEFEN.Views.Home;
using BRAVANIA.FENTEFEN.Views.Shared;

namespace BRAVANIA.FENTEFEN.Views.Search
{
    public partial class Search : IDisposable
    {
        /// <summary>
        /// Static handle to the most recently constructed page, set in the constructor; a new
        /// Search replaces it.
        /// </summary>
        public static Search _Search;

        [Inject]
        private IJSRuntime Js { get; set; }

        /// <summary>
        /// Sort key used by UpdateList and OnOrderByChange; its default value is Date, which sorts
        /// newest first.
        /// </summary>
        public OrderBy Order { get; set; }

        /// <summary>
        /// Text matched case-insensitively against Url and FileName; while it is empty, UpdateList
        /// yields an empty list.
        /// </summary>
        private string SearchText = "";

        /// <summary>
        /// Current result rows shown by the page; UpdateList replaces the whole reference rather
        /// than editing it, so code holding an earlier reference keeps the old rows.
        /// </summary>
        private List<SearchPage> list;

        /// <summary>
        /// Index 0 says whether the selection actions show at all, and index 1 whether the
        /// multi-selection variant does; ShowMiddleButtons and HideMiddleButtons are the only
        /// writers here.
        /// </summary>
        private bool[] MiddleButtons = new bool[2];

        /// <summary>
        /// Size sorts largest first, Name from A to Z, and Date, which is also the fallback, newest
        /// first.
        /// </summary>
        public enum OrderBy
        {
            Date,
            Size,
            Name,
        }

        public Search()
        {
            _Search = this;
            list = new List<SearchPage>();

            // A back press first leaves selection mode, then closes the delete dialog when
            // HideDialog reports true, and navigates to /Home only when neither applied;
            // IsSelectionMode both tests and clears selection mode, so one press undoes one level.
            RouteLayout.OnBackClicked = new(() => {
                if (IsSelectionMode())
                {
                    return;
                }

                if (DeleteFile._DeleteFile.HideDialog())
                {
                    return;
                }

                RouteLayout.Router.NavigationTo("/Home");
            });
            // The page stops listening when it is disposed.
            DefaultDownloaderService.OnComplete += DownloadCompleted;
            QueueDownloaderService.OnComplete += DownloadCompleted;
        }

        /// <summary>
        /// Completion events may arrive from a service thread, so the refresh is posted to the
        /// component's dispatcher; the int argument is not used.
        /// </summary>
        void DownloadCompleted(object o, int e)
        {
            InvokeAsync(() => UpdateList());
        }

        /// <summary>
        /// Without removing these handlers, the type-level events would keep this page reachable
        /// and keep calling UpdateList on it.
        /// </summary>
        public void Dispose()
        {
            DefaultDownloaderService.OnComplete -= DownloadCompleted;
            QueueDownloaderService.OnComplete -= DownloadCompleted;
        }

        public void UpdateList()
        {
            // Reading the three tables runs on a background thread into a list of its own, which
            // replaces the page's list on the dispatcher with the re-render.
            Thread thread = new(async () =>
            {
                // This local shadows the field, so the page's rows stay untouched until the
                // dispatcher swap below; an empty SearchText leaves it empty.
                List<SearchPage> list = new();
                if (SearchText.Length > 0)
                {
                    // Each table and its search result
                    List<DefaultModel> defaultItems = (await DefaultDownloadManagement.ReadList()).FindAll(item => item.Url.ToLower().Contains(SearchText.ToLower()) || item.FileName.ToLower().Contains(SearchText.ToLower()));
                    // Both sides are lower-cased, so a search for "Foo" matches a file named
                    // "foo.mp4".
                    List<QueueModel> queueItems = (await QueueDownloadManagement.ReadList()).FindAll(item => item.Url.ToLower().Contains(SearchText.ToLower()) || item.FileName.ToLower().Contains(SearchText.ToLower()));
                    List<DownloadedFileModel> fileItems = (await DownloadedFileManagement.ReadList()).FindAll(item => item.Url.ToLower().Contains(SearchText.ToLower()) || item.FileName.ToLower().Contains(SearchText.ToLower()));

                    // Set default download items as searched
                    if (defaultItems.Count > 0)
                    {
                        // Rows keep the source Id together with a Type, and later lookups match on
                        // both, because Id alone does not say which table a row came from.
                        foreach (DefaultModel defaultModel in defaultItems)
                        {
                            list.Add(new SearchPage()
                            {
                                Id = defaultModel.Id,
                                Extention = defaultModel.FileExtention,
                                Name = defaultModel.FileName,
                                CreatedDate = defaultModel.CreatedDate,
                                FileSize = defaultModel.FileSize,
                                Url = defaultModel.Url,
                                Type = SearchPage.ItemType.DeflautDownload,
                            });
                        }
                    }

                    // Set queue download items as searched
                    if (queueItems.Count > 0)
                    {
                        foreach (QueueModel queueModel in queueItems)
                        {
                            list.Add(new SearchPage()
                            {
                                Id = queueModel.Id,
                                Extention = queueModel.FileExtention,
                                Name = queueModel.FileName,
                                FileSize = queueModel.FileSize,
                                CreatedDate = queueModel.CreatedDate,
                                Url = queueModel.Url,
                                Type = SearchPage.ItemType.Queue,
                            });
                        }
                    }

                    // Set Downloaded File items as searched
                    if (fileItems.Count > 0)
                    {
                        foreach (DownloadedFileModel fileModel in fileItems)
                        {
                            list.Add(new SearchPage()
                            {
                                Id = fileModel.Id,
                                Extention = fileModel.Extention,
                                Name = fileModel.FileName,
                                FileSize = fileModel.FileSize,
                                CreatedDate = fileModel.CreatedDate,
                                Url = fileModel.Url,
                                Type = SearchPage.ItemType.File,
                            });
                        }
                    }
                    // Same ordering rules as OnOrderByChange, applied to fresh results so that a
                    // new search respects the chosen order; for example, sizes 5, 20 and 12 come
                    // out as 20, 12, 5 under Size.
                    switch (Order)
                    {
                        case OrderBy.Size:
                            list = list.OrderByDescending(item => item.FileSize).ToList();
                            break;
                        case OrderBy.Name:
                            list = list.OrderBy(item => item.Name).ToList();
                            break;
                        default:
                            list = list.OrderByDescending(item => item.CreatedDate).ToList();
                            break;
                    }
                }
                // Assigning the field and calling StateHasChanged together on the dispatcher keeps
                // a render from seeing a half-built list.
                await InvokeAsync(() =>
                {
                    this.list = list;
                    this.StateHasChanged();
                });
            })
            {
                // A background thread does not keep the process alive.
                IsBackground = true
            };
            thread.Start();
        }

        /// <summary>
        /// Re-sorts the rows already loaded without reading the tables again; choosing the order
        /// already in use does nothing.
        /// </summary>
        private void OnOrderByChange(OrderBy order)
        {
            if (Order != order)
            {
                Order = order;
                switch (Order)
                {
                    case OrderBy.Size:
                        list = list.OrderByDescending(item => item.FileSize).ToList();
                        break;
                    case OrderBy.Name:
                        list = list.OrderBy(item => item.Name).ToList();
                        break;
                    default:
                        list = list.OrderByDescending(item => item.CreatedDate).ToList();
                        break;
                }
            }
        }

        /// <summary>
        /// Time of the latest OnPointerDown, from which OnPointerUp measures the length of the
        /// press.
        /// </summary>
        private DateTime PointerDown;

        private void OnPointerUp(int id, SearchPage.ItemType type)
        {
            // A press held longer than 700 ms counts as a long press. For example, 8,000,000 ticks
            // is 800 ms.
            if ((DateTime.UtcNow.Ticks - PointerDown.Ticks) / TimeSpan.TicksPerMillisecond > 700)
            {
                // A long press outside selection mode turns the mode on for every row and selects
                // the pressed row; inside selection mode a long press changes nothing but the
                // re-render.
                if (!IsSelectionMode())
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].SelectionMode = true;
                    }
                    list.Find(x => x.Id == id && x.Type == type).Selected = true;
                    // A row picked earlier by a short press stays selected, so the count can
                    // already be two here, which shows the multi-selection buttons.
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        ShowMiddleButtons(true);
                    }
                    else
                    {
                        ShowMiddleButtons(false);
                    }
                }
            }
            else
            {
                // The first row's flag stands for the whole list because the mode is set on every
                // row together; a short press in the mode toggles the row, and the buttons follow
                // the new count: zero hides them, one shows the single set, two or more the multi
                // set.
                if (list[0].SelectionMode)
                {
                    list.Find(x => x.Id == id && x.Type == type).Selected = !list.Find(x => x.Id == id && x.Type == type).Selected;
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        ShowMiddleButtons(true);
                    }
                    else if (list.FindAll(x => x.Selected).Count == 0)
                    {
                        HideMiddleButtons();
                    }
                    else
                    {
                        ShowMiddleButtons(false);
                    }
                }
                else
                {
                    // Outside selection mode a short press keeps at most one row selected: with
                    // none selected it selects the pressed row, pressing the selected row clears
                    // it, and pressing another row moves the selection there.
                    if (list.Find(x => x.Selected) == null)
                    {
                        list.Find(x => x.Id == id && x.Type == type).Selected = !list.Find(x => x.Id == id && x.Type == type).Selected;
                        ShowMiddleButtons(false);
                    }
                    else
                    {
                        if (list.Find(x => x.Selected && x.Id == id && x.Type == type) != null)
                        {
                            list.Find(x => x.Id == id && x.Type == type).Selected = false;
                            HideMiddleButtons();
                        }
                        else
                        {
                            list.Find(x => x.Selected).Selected = false;
                            list.Find(x => x.Id == id && x.Type == type).Selected = !list.Find(x => x.Id == id && x.Type == type).Selected;
                            ShowMiddleButtons(false);
                        }
                    }
                }
            }
            StateHasChanged();
        }

        private void OnPointerDown()
        {
            // Start of the press; OnPointerUp compares the release time against it.
            PointerDown = DateTime.UtcNow;
        }

        /// <summary>
        /// IsMultiselection only sets the second flag; the first is set to true in every case.
        /// </summary>
        private void ShowMiddleButtons(bool IsMultiselection)
        {
            MiddleButtons[0] = true;
            MiddleButtons[1] = IsMultiselection;
        }

        private void HideMiddleButtons()
        {
            MiddleButtons[0] = false;
            MiddleButtons[1] = false;
        }

        private void SelectAllItems()
        {
            // Selecting all is sent from a separate thread to the dispatcher, where a refresh
            // replaces the list, so the list cannot change in the middle of the loop.
            Thread selectListThread = new(() => InvokeAsync(() => {
                if (list.Count > 0)
                {
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].Selected = true;
                    }
                    StateHasChanged();
                }
            }));
            selectListThread.Start();
        }

        /// <summary>
        /// Returns true only when the list was in selection mode, and in that case also leaves the
        /// mode, clearing every Selected flag and the buttons; the back handler uses the result to
        /// stop further handling.
        /// </summary>
        private bool IsSelectionMode()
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
                HideMiddleButtons();
                StateHasChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Copies the URL of the first selected row in list order; when several rows are selected
        /// the rest are ignored, and with none nothing happens.
        /// </summary>
        private async void CopyLink()
        {
            if (list.Find(x => x.Selected) != null)
            {
                await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(list.Find(x => x.Selected).Url);
                AlertBox.alertBox.ShowAlert("Link copied to your clipboard", "ic_link.svg");
            }
        }

        /// <summary>
        /// Deletes the selected rows one at a time on a worker thread, choosing the store by each
        /// row's Type, then refreshes on the dispatcher.
        /// </summary>
        private void DeleteItems()
        {
            Thread thread = new(async () =>
            {
                if (list.Count > 0)
                {
                    List<SearchPage> SelectedItems = list.FindAll(x => x.Selected);
                    if (SelectedItems.Count > 0)
                    {
                        foreach (var model in SelectedItems)
                        {
                            if (model.Type == SearchPage.ItemType.File)
                            {
                                await DownloadedFileManagement.DeleteItem(model.Id);
                            }
                            else if (model.Type == SearchPage.ItemType.DeflautDownload)
                            {
                                // A running default download of this row is told to stop and given
                                // 300 ms before its record is deleted.
                                if (DefaultDownloaderService.IsServiceRunning)
                                {
                                    DefaultDownloaderService.DefaultDownloader.StopItemToDownload(model.Id);
                                    Thread.Sleep(300);
                                }
                                await DefaultDownloadManagement.DeleteItem(model.Id);
                            }
                            else
                            {
                                // For a queued row, the timer service is stopped only when it is
                                // downloading this very row; the record is deleted after a 300 ms
                                // wait, and this flag says whether to start the service again.
                                bool IsServiceRunning = false;
                                if (QueueDownloaderService.IsServiceRunning)
                                {
                                    if (QueueDownloaderService.QueueDownloader.DownloadingModelId == model.Id)
                                    {
                                        MainActivity._MainActivity.StopService(new(MainActivity._MainActivity, typeof(QueueTimerService)));
                                        await Task.Delay(300);
                                        IsServiceRunning = true;
                                    }
                                }
                                await QueueDownloadManagement.DeleteItem(model.Id);
                                if (IsServiceRunning)
                                {
                                    MainActivity._MainActivity.StartService(new(MainActivity._MainActivity, typeof(QueueTimerService)));
                                }
                            }
                        }
                        // UpdateList rebuilds the rows from tables that no longer hold the deleted
                        // records, and HideMiddleButtons clears the actions because the selection
                        // they applied to is gone.
                        await InvokeAsync(() =>
                        {
                            UpdateList();
                            HideMiddleButtons();
                            AlertBox.alertBox.ShowAlert("Deleted successfuly", "ic_trash.svg");
                        });
                    }
                }
            });
            thread.Start();
        }

        private void OnDeleteClick()
        {
            // Deletion waits for confirmation: the dialog's shared OnYesClick is replaced on every
            // click, so that Yes calls DeleteItems on this page.
            DeleteFile.OnYesClick = new(() => {
                DeleteItems();
            });
            DeleteFile._DeleteFile.ShowDialog();
            StateHasChanged();
        }
    }
}
