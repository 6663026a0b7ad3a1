/*
 * Shows the downloaded files as a list of rows where a tap opens a file and a press held past 700
 * ms switches the list into selection mode. UpdateList reads the files on a background thread,
 * sorts them by the order the Home page reports and then swaps the new rows in on the dispatcher.
 * The pointer handlers and the action methods (copy link, location, delete, select all) work on
 * the shared list and keep the Home page's middle buttons in step with how many rows are selected.
 * The items list carries each row's selection state into the next rebuild. The constructor stores
 * the instance in a static field so other code can reach it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using BRAVANIA.FENTEFEN.Views.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace BRAVANIA.FENTEFEN.Views.Home
{
    public class FilesView : ComponentBase
    {
        /// <summary>
        /// This string is added as a valueless attribute on every element, including the raw markup
        /// for the empty list, so styles scoped to this component match these elements.
        /// </summary>
        private const string CssScope = "b-dtfx76mquu";

        /// <summary>
        /// The constructor assigns this field, so it always points to the most recently constructed
        /// FilesView.
        /// </summary>
        public static FilesView _FilesView;
        /// <summary>
        /// These are the rows in display order. OpenFile's index refers to positions in this list,
        /// and UpdateList replaces the whole list.
        /// </summary>
        private List<FilesViewPage> list;
#pragma warning disable CS0649
        /// <summary>
        /// Stores the selection state by file id, as recorded by OnPointerUp. UpdateList reads it
        /// while building rows and then clears it, so a stored state carries into one rebuild only.
        /// </summary>
        private List<SelectedItems> items = new();
        class SelectedItems
        {
            public int ID;
            public bool Selected;
        }
        [Inject] private IJSRuntime Js { get; set; }
#pragma warning restore CS0649

        public FilesView()
        {
            _FilesView = this;
            list = new List<FilesViewPage>();
        }

        protected override void OnInitialized()
        {
            UpdateList();
        }
        public void UpdateList()
        {
            // The work runs on a new thread, so the file read and the sort stay off the UI thread.
            // Only the final swap goes through InvokeAsync.
            Thread thr = new(async () =>
            {
                // Every row carries the same SelectionMode flag. The first row is read before the
                // list is replaced so that a reload stays in selection mode.
                bool IsInSelectionMode = false;
                if (list.Count > 0)
                {
                    IsInSelectionMode = list[0].SelectionMode;

                }
                // The new rows are built here and put in place on the dispatcher, so a render or a
                // pointer handler never meets a half-filled list.
                List<FilesViewPage> rows = new();
                var files = await DownloadedFileManagement.ReadList();
                // A Size order puts the largest files first, and a Name order sorts ascending by
                // file name. Any other value puts the newest CreatedDate first.
                var Order = Home._Home.GetOrder();
                switch (Order)
                {
                    case HomePage.OrderBy.Size:
                        files = files.OrderByDescending(file => file.FileSize).ToList();
                        break;
                    case HomePage.OrderBy.Name:
                        files = files.OrderBy(file => file.FileName).ToList();
                        break;

                    default:
                        files = files.OrderByDescending(file => file.CreatedDate).ToList();
                        break;
                }
                foreach (var item in files)
                {
                    // A file with no record in items starts unselected. Otherwise it takes the
                    // recorded state.
                    rows.Add(new FilesViewPage
                    {
                        model = item,
                        SelectionMode = IsInSelectionMode,
                        Selected = items.Find(x => x.ID == item.Id) != null ? items.Find(x => x.ID == item.Id).Selected : false,
                    });
                }
                items.Clear();
                await InvokeAsync(() =>
                {
                    list = rows;
                    if (list.Count > 0)
                    {
                        // The middle buttons appear only when at least one row is selected, and
                        // the second argument is true for two or more selected rows. If rows exist
                        // but none is selected, the buttons are left as they were. An empty list
                        // hides them.
                        if (list.FindAll(x => x.Selected).Count > 0)
                        {
                            Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Files, list.FindAll(x => x.Selected).Count > 1);
                        }
                    }
                    else
                    {
                        Home._Home.HideMiddleButtons();
                    }
                    StateHasChanged();
                });
            });
            thr.Start();
        }
        /// <summary>
        /// This holds the time of the last press on any row. OnPointerUp measures the hold length
        /// from it.
        /// </summary>
        private DateTime PointerDown;
        void OnPointerUp(int id)
        {
            // The hold length is measured in milliseconds. For example, a press at t and a release
            // at t+800 ms gives 800, which is over 700 and counts as a long press. A long press
            // leaves selection mode or enters it, and a short press toggles a row or opens its
            // file.
            if ((DateTime.UtcNow.Ticks - PointerDown.Ticks) / TimeSpan.TicksPerMillisecond > 700)
            {
                if (list[0].SelectionMode)
                {
                    // Leaving selection mode clears the mode and the selection on every row and
                    // also clears the stored states, so the next rebuild starts unselected.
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
                    // Entering selection mode turns on the mode flag for every row but selects
                    // only the pressed row.
                    for (int i = 0; i < list.Count; i++)
                    {
                        list[i].SelectionMode = true;
                    }
                    list.Find(x => x.ID == id).Selected = true;
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Files, true);
                    }
                    else
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Files, false);
                    }
                }
            }
            else
            {
                if (list[0].SelectionMode)
                {
                    // The pressed row's selection is flipped. Afterwards, more than one selected
                    // row shows the multi-item buttons, none hides them, and exactly one shows the
                    // single-item buttons.
                    list.Find(x => x.model.Id == id).Selected = !list.Find(x => x.model.Id == id).Selected;
                    if (list.FindAll(x => x.Selected).Count > 1)
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Files, true);
                    }
                    else if (list.FindAll(x => x.Selected).Count == 0)
                    {
                        Home._Home.HideMiddleButtons();
                    }
                    else
                    {
                        Home._Home.ShowMiddleButtons(HomePage.MiddleButtons.Files, false);
                    }
                }
                else
                {
                    // When selection mode is off, a short press opens the pressed row's file by
                    // its position in the list.
                    OpenFile(list.FindIndex(x => x.model.Id == id));
                }
            }

            // The pressed row's current selection is recorded or updated by id, so UpdateList can
            // restore it after a reload.
            if (items.Find(x => x.ID == id) == null)
            {
                items.Add(new SelectedItems { ID = id, Selected = list.Find(x => x.ID == id).Selected });
            }
            else
            {
                items.Find(x => x.ID == id).Selected = list.Find(x => x.ID == id).Selected;
            }
            StateHasChanged();
        }
        void OnPointerDown()
        {
            PointerDown = DateTime.UtcNow;
        }
        /// <summary>
        /// Returns true only if selection mode was on, and in that case it also turns the mode off,
        /// clears every selection and hides the middle buttons. An empty list or inactive mode
        /// returns false and changes nothing.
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
            return false;
        }
        /// <summary>
        /// Copies the Url of the first selected row to the clipboard and shows a confirmation. Any
        /// exception, including the one raised when no row is selected, is swallowed and no alert
        /// appears.
        /// </summary>
        public async void CopyLink()
        {
            try
            {
                await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.SetTextAsync(list.Find(x => x.Selected).model.Url);
                AlertBox.alertBox.ShowAlert("Link copied to your clipboard", "ic_link.svg");
            }
            catch
            {
            }
        }
        /// <summary>
        /// Shows where the first selected file sits. The external storage root is removed and each
        /// slash becomes " &gt; ", so root + "/Download/a.zip" is shown as " &gt; Download &gt;
        /// a.zip". Errors are swallowed.
        /// </summary>
        public void FileLocation()
        {
            try
            {
                if (list.Find(x => x.Selected) != null)
                {
                    string Path = list.Find(x => x.Selected).model.FullPath;
                    Path = Path.Replace(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath.ToString(), "");
                    while (Path.Contains('/'))
                    {
                        Path = Path.Replace("/", " > ");
                    }
                    AlertBox.alertBox.ShowAlert(Path, "ic_location.svg");
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// A snapshot of the selected rows is taken first, so removing rows from the list does not
        /// change the loop. Each row is removed from the list on the dispatcher before its file is
        /// deleted. At the end the list is rebuilt, the Home page's body button text is refreshed
        /// and a confirmation is shown.
        /// </summary>
        public void DeleteItems()
        {
            Thread thr = new(async () =>
            {
                if (list.Count > 0)
                {
                    var MyList = list.FindAll(x => x.Selected);
                    if (MyList.Count > 0)
                    {
                        for (int i = 0; i < MyList.Count; i++)
                        {
                            await InvokeAsync(() => list.Remove(list.Find(x => x.ID == MyList[i].ID)));
                            await DownloadedFileManagement.DeleteItem(MyList[i].ID);
                        }
                        await InvokeAsync(() =>
                        {
                            UpdateList();
                            Home._Home.UpdateBodyButtonsText();
                            AlertBox.alertBox.ShowAlert("Deleted successfuly", "ic_trash.svg");
                        });
                    }
                }
            });
            thr.Start();
        }
        /// <summary>
        /// Marks every row selected on a background thread and then re-renders through InvokeAsync.
        /// It does not touch the stored states in items.
        /// </summary>
        public void SelectAllItems()
        {
            Thread thr = new(() =>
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
            thr.Start();
        }
        /// <summary>
        /// Opens the file at the given list position with the system launcher if it exists on disk,
        /// and otherwise shows an alert. The index must be a valid position in the current list.
        /// </summary>
        public void OpenFile(int index)
        {
            Thread thr = new(async () =>
            {
                if (list.Count > 0)
                {
                    var item = list[index];
                    if (item != null)
                    {
                        if (File.Exists(item.model.FullPath))
                        {
                            await Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Microsoft.Maui.ApplicationModel.OpenFileRequest()
                            {
                                File = new Microsoft.Maui.Storage.ReadOnlyFile(item.model.FullPath)
                            });
                        }
                        else
                        {
                            AlertBox.alertBox.ShowAlert("The file doesn't exist, Probably you have deleted it", "");
                        }
                    }
                }
            });
            thr.Start();
        }

        /// <summary>
        /// Each row becomes a nested block of elements. The sequence numbers are fixed per position
        /// inside the loop, so every iteration reuses the same numbers. An empty list renders a
        /// single placeholder block instead.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "div-files-view-body");
            builder.AddAttribute(2, CssScope);
            if (list.Count > 0)
            {
                foreach (var Model in list)
                {
                    builder.OpenElement(3, "div");
                    builder.AddAttribute(4, "class", "div-file-item " + Model.SelectionModeClass);
                    builder.AddAttribute(5, CssScope);

                    builder.OpenElement(6, "div");
                    builder.AddAttribute(7, "class", "div-file " + Model.SelectedClass);
                    builder.AddAttribute(8, "onpointerdown", EventCallback.Factory.Create<PointerEventArgs>(this, new Action(OnPointerDown)));
                    // Each iteration gets its own Model variable, so every row's release handler
                    // passes that row's ID.
                    builder.AddAttribute(9, "onpointerup", EventCallback.Factory.Create<PointerEventArgs>(this, new Action(() => OnPointerUp(Model.ID))));
                    builder.AddAttribute(10, CssScope);

                    builder.OpenElement(11, "img");
                    builder.AddAttribute(12, "src", "Images/Home/" + GetFileCategoryAndIcon.GetFileIcon(Model.model.Extention));
                    builder.AddAttribute(13, CssScope);
                    builder.CloseElement();

                    builder.OpenElement(15, "div");
                    builder.AddAttribute(16, "class", "div-file-item-body");
                    builder.AddAttribute(17, CssScope);

                    builder.OpenElement(18, "h1");
                    builder.AddAttribute(19, "class", "h1-title");
                    builder.AddAttribute(20, CssScope);
                    builder.AddContent(21, Model.model.FileName);
                    builder.CloseElement();

                    builder.OpenElement(23, "p");
                    builder.AddAttribute(24, "class", "p-length");
                    builder.AddAttribute(25, CssScope);
                    builder.AddContent(26, "Size : ");
                    builder.AddContent(27, Model.FileLength);
                    builder.CloseElement();

                    builder.OpenElement(28, "p");
                    builder.AddAttribute(29, "class", "p-status");
                    builder.AddAttribute(30, CssScope);
                    // Rows whose Mode has its default value show the queue text, and any other
                    // value shows the manual-download text.
                    builder.AddContent(31, Model.model.Mode == default ? "This file was in queue" : "This file downloaded manualy");
                    builder.CloseElement();

                    builder.OpenElement(32, "p");
                    builder.AddAttribute(33, "class", "p-created-date");
                    builder.AddAttribute(34, CssScope);
                    builder.AddContent(35, "Create at ");
                    builder.AddContent(36, Model.model.CreatedDate);
                    builder.CloseElement();

                    builder.OpenElement(37, "p");
                    builder.AddAttribute(38, "class", "p-downloaded-date");
                    builder.AddAttribute(39, CssScope);
                    builder.AddContent(40, "Downloaded at ");
                    builder.AddContent(41, Model.model.DownloadedDate);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(42,
                    "<div class=\"div-empty-list\" " + CssScope + "><div " + CssScope + ">" +
                    "<img src=\"Images/Home/ic_empty_files.svg\" " + CssScope + ">" +
                    "<h1 " + CssScope + ">No file yet</h1>" +
                    "<h2 " + CssScope + ">Download some files</h2></div></div>");
            }
            builder.CloseElement();
        }
    }
}
