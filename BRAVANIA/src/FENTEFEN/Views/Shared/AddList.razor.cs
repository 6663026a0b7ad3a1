/*
 * Shows a modal panel where the user pastes links from the clipboard, reviews or removes them, and
 * then hands the whole list to either the queue downloader or the default downloader. All view
 * state lives in one AddListPage object that ShowPage replaces with a fresh one. HidePage closes
 * the panel unless a hand-off is still running. Pasting and both hand-offs run on their own
 * threads and return to the renderer through InvokeAsync before re-rendering. JavaScript reaches
 * the component through the static DeleteCallBack, and the static StartAction and QueueAction
 * delegates report a finished hand-off; the markup itself is built by hand in BuildRenderTree.
 */
using Android.Content;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using System.Linq;

namespace BRAVANIA.FENTEFEN.Views.Shared
{
    public class AddList : ComponentBase
    {
        /// <summary>
        /// The constructor sets this to the newest instance, and the static DeleteCallBack routes
        /// through it. With more than one instance alive, deletions go to the last one created.
        /// </summary>
        public static AddList _AddList;
        /// <summary>
        /// Holds all view state that BuildRenderTree reads: the visibility style, both busy flags,
        /// the paste progress flag and the link list. ShowPage swaps in a new object, which is how
        /// the list is emptied between openings.
        /// </summary>
        AddListPage Page = new AddListPage();
        /// <summary>
        /// Invoked on the renderer after AddToManual or AddToQueue has handed off every link. There
        /// is no null check, so each must be assigned before its button is used.
        /// </summary>
        public static Action StartAction, QueueAction;
        [Inject]
        private IJSRuntime Js { get; set; }
        public AddList()
        {
            _AddList = this;
        }
        public void ShowPage()
        {
            Page = new AddListPage();
            // HidePage compares this string literally, so both places must use exactly
            // "display:grid;".
            Page.PageVisibility = "display:grid;";
            // The call is not awaited, so the state change and re-render do not wait for the blur.
            // HidePage passes "0" to the same function.
            Js.InvokeVoidAsync("BlurPropertyPage", ".div-home-body", "5");
            Page.IsStartBusy = Page.IsAddToQueueBusy = false;
            StateHasChanged();
        }
        /// <summary>
        /// Returns true when it has dealt with the close request: either the panel was visible and
        /// is now hidden, or a hand-off is running and the panel stays open. It returns false only
        /// when nothing is busy and the panel was already hidden.
        /// </summary>
        public bool HidePage()
        {
            if (!Page.IsStartBusy && !Page.IsAddToQueueBusy)
            {
                if (Page.PageVisibility == "display:grid;")
                {
                    Page.PageVisibility = "display:none;";
                    Js.InvokeVoidAsync("BlurPropertyPage", ".div-home-body", "0");
                    StateHasChanged();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        async void PasteClick()
        {
            // A second paste is ignored while an earlier one is still being parsed.
            if (!Page.ProgressBarVisibility)
            {
                // The limit is checked against the count before this paste. Links from the
                // clipboard text are then added without another count check, so the list can end
                // up above 45.
                if (Page.Links.Count() >= 45)
                {
                    AlertBox.alertBox.ShowAlert("There are too many links in the list", "");
                    return;
                }
                string Links = await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.GetTextAsync();
                if (string.IsNullOrEmpty(Links)) return;
                // Links may be separated by newlines or spaces. Consecutive separators produce
                // empty entries, which the authority filter below drops.
                string[] Link = Links.Split(new char[] { '\n', ' ' });
                // Because parsing runs on its own thread, every UI update goes through
                // InvokeAsync, which moves StateHasChanged onto the renderer's dispatcher.
                Thread PasteThread = new(async () =>
                {
                    Page.ProgressBarVisibility = true;
                    await InvokeAsync(StateHasChanged);
                    foreach (string item in Link)
                    {
                        // An exception from parsing or from AddToLinks skips only that one entry,
                        // and the loop continues with the rest.
                        try
                        {
                            if (!Uri.TryCreate(item, UriKind.Absolute, out var validatedUri)) validatedUri = new Uri(new Uri("https://links.example"), item);
                            if (validatedUri.Authority != "links.example")
                            {
                                Page.AddToLinks(new LinksModel() { FileName = Path.GetFileName(validatedUri.LocalPath), Link = item });
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Clearing the flag hides the spinner and allows pasting again.
                    Page.ProgressBarVisibility = false;
                    await InvokeAsync(StateHasChanged);
                });
                PasteThread.Start();
            }
        }
        void ClearList()
        {
            Page.Links.Clear();
            StateHasChanged();
        }
        /// <summary>
        /// JavaScript calls this static entry point, which forwards the call to the instance held
        /// in _AddList.
        /// </summary>
        [JSInvokable]
        public static void DeleteCallBack(int id)
        {
            _AddList.DeleteItem(id);
        }
        public void DeleteItem(int id)
        {
            // An ID that is not in the list is ignored, and no re-render happens.
            if (Page.Links.Find(x => x.ID == id) != null)
            {
                Page.Links.Remove(Page.Links.Find(x => x.ID == id));
                StateHasChanged();
            }
        }
        void AddToQueue()
        {
            // The busy flags act as a guard against double taps. They are set before the thread
            // starts, so a second tap finds the page busy.
            if (Page.Links.Count() > 0 && !Page.IsStartBusy && !Page.IsAddToQueueBusy)
            {
                // The flag is set on the UI thread before the worker starts, and the worker's
                // first re-render then shows the spinner on the Add to queue button.
                Page.IsAddToQueueBusy = true;
                new Thread(async () =>
                {
                    await InvokeAsync(StateHasChanged);
                    // Page.Links can still be edited from the UI (swipe delete or clear), so the
                    // loop goes over a copy of it.
                    foreach (LinksModel item in Page.Links.ToList())
                    {
                        // Items are added in list order, and each add is awaited before the next
                        // one starts.
                        await QueueDownloadManagement.AddItem(new QueueModel() { FileName = item.FileName, Url = item.Link });
                    }
                    // The flag must be cleared before HidePage runs, because HidePage keeps the
                    // panel open while either busy flag is set.
                    Page.IsAddToQueueBusy = false;
                    await InvokeAsync(() =>
                    {
                        QueueAction();
                        HidePage();
                    });
                })
                {
                    // A background thread does not keep the process alive if the app shuts down
                    // during the hand-off.
                    IsBackground = true,
                }.Start();
            }
        }
        void AddToManual()
        {
            // Uses the same guard and flow as AddToQueue, but targets the default downloader and
            // sets the Start button's flag.
            if (Page.Links.Count() > 0 && !Page.IsStartBusy && !Page.IsAddToQueueBusy)
            {
                Page.IsStartBusy = true;
                new Thread(async () =>
                {
                    await InvokeAsync(StateHasChanged);
                    foreach (LinksModel item in Page.Links.ToList())
                    {
                        await DefaultDownloadManagement.AddItem(new DefaultModel() { FileName = item.FileName, Url = item.Link }, false);
                    }
                    // The Android service is started only after every item is added, and only if
                    // it reports that it is not running. MainActivity's static instance serves as
                    // the context.
                    if (!DefaultDownloaderService.IsServiceRunning)
                    {
                        MainActivity._MainActivity.StartService(new Intent(MainActivity._MainActivity, typeof(DefaultDownloaderService)));
                    }
                    // The flag is cleared before the renderer callback for the same reason as in
                    // AddToQueue.
                    Page.IsStartBusy = false;
                    await InvokeAsync(() =>
                    {
                        StartAction();
                        HidePage();
                    });
                })
                {
                    IsBackground = true,
                }.Start();
            }
        }

        /// <summary>
        /// This is the name-only attribute used by Blazor CSS isolation to match scoped styles. The
        /// same value also appears literally inside the markup strings in this class, so all of
        /// them must change together.
        /// </summary>
        const string Scope = "b-enk1ztqvs8";

        /// <summary>
        /// Returns the rotating progress icon as raw SVG markup, with the fill colour inserted
        /// unescaped. Callers pass colour literals.
        /// </summary>
        static string Spinner(string fill)
        {
            return "<svg class=\"progress-animation\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 349.78 341.92\" b-enk1ztqvs8><path style=\"fill: " + fill + ";\" d=\"M349.78,168.92a6.72,6.72,0,0,1-6.72,6.58H316.47a6.73,6.73,0,0,1-6.69-6A135,135,0,0,0,40,168.73v0a5.85,5.85,0,0,1,0,.73,6.72,6.72,0,0,1-6.68,6H6.73A6.73,6.73,0,0,1,0,168.82v0q0-.35,0-.69a175,175,0,0,1,349.72,0,.62.62,0,0,1,0,.19C349.77,168.48,349.78,168.7,349.78,168.92Z\" b-enk1ztqvs8></path></svg>";
        }

        /// <summary>
        /// Returns the trash icon as raw SVG markup, with the stroke colour inserted unescaped. It
        /// is used on the Clear list button and behind every list row.
        /// </summary>
        static string TrashIcon(string stroke)
        {
            return "<svg viewBox=\"0 0 30 30\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" b-enk1ztqvs8><path d=\"M5 7.5H25M20 7.5L19.6617 6.48509C19.3339 5.50156 19.1699 5.0098 18.8659 4.64623C18.5974 4.32517 18.2526 4.07665 17.8631 3.92347C17.4221 3.75 16.9037 3.75 15.867 3.75H14.133C13.0963 3.75 12.5779 3.75 12.1369 3.92347C11.7474 4.07665 11.4026 4.32517 11.1341 4.64623C10.8301 5.0098 10.6661 5.50156 10.3383 6.48509L10 7.5M22.5 7.5V20.25C22.5 22.3502 22.5 23.4003 22.0913 24.2025C21.7317 24.9081 21.1581 25.4817 20.4525 25.8413C19.6503 26.25 18.6002 26.25 16.5 26.25H13.5C11.3998 26.25 10.3497 26.25 9.54754 25.8413C8.84193 25.4817 8.26825 24.9081 7.90873 24.2025C7.5 23.4003 7.5 22.3502 7.5 20.25V7.5M17.5 12.5V21.25M12.5 12.5V21.25\" stroke=\"" + stroke + "\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-enk1ztqvs8></path></svg>";
        }

        /// <summary>
        /// Sequence numbers belong to call sites, not elements, so the loop reuses 26 to 50 for
        /// every link. Blazor's diffing depends on this, so any renumbering must keep each call's
        /// number constant and in source order. Every OpenElement needs a matching CloseElement,
        /// and an element's attributes must be added before its children.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "div-addlist-background");
            // This style alone shows or hides the whole overlay, including the panel inside it.
            builder.AddAttribute(2, "style", Page.PageVisibility);
            builder.AddAttribute(3, Scope);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "div-addlist");
            builder.AddAttribute(6, Scope);
            builder.AddMarkupContent(7, "<div class=\"div-addlist-header\" b-enk1ztqvs8><p b-enk1ztqvs8>Download a list of files</p></div>\r\n\r\n        ");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "div-paste");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PasteClick));
            builder.AddAttribute(11, Scope);
            // While a paste is being parsed, the paste icon is replaced by the spinner.
            if (Page.ProgressBarVisibility)
            {
                builder.AddMarkupContent(12, Spinner("#d120ca"));
            }
            else
            {
                builder.AddMarkupContent(13, "<svg viewBox=\"0 0 18 18\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" b-enk1ztqvs8><path d=\"M6 3.75004C5.25874 3.75062 4.87019 3.76003 4.56901 3.91349C4.28677 4.0573 4.0573 4.28677 3.91349 4.56901C3.75 4.88988 3.75 5.30992 3.75 6.15V13.35C3.75 14.1901 3.75 14.6101 3.91349 14.931C4.0573 15.2132 4.28677 15.4427 4.56901 15.5865C4.88988 15.75 5.30992 15.75 6.15 15.75H11.85C12.6901 15.75 13.1101 15.75 13.431 15.5865C13.7132 15.4427 13.9427 15.2132 14.0865 14.931C14.25 14.6101 14.25 14.1901 14.25 13.35V6.15C14.25 5.30992 14.25 4.88988 14.0865 4.56901C13.9427 4.28677 13.7132 4.0573 13.431 3.91349C13.1298 3.76003 12.7413 3.75062 12 3.75004M6 3.75004V5.25H12V3.75004M6 3.75004V3.53033C6 3.19077 6.13489 2.86511 6.375 2.625C6.61511 2.38489 6.94077 2.25 7.28033 2.25H10.7197C11.0592 2.25 11.3849 2.38489 11.625 2.625C11.8651 2.86511 12 3.19077 12 3.53033V3.75004M9 8.25V12.75M9 12.75L7.5 11.25M9 12.75L10.5 11.25\" stroke=\"#FF7DEA\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-enk1ztqvs8></path></svg>");
            }
            builder.AddMarkupContent(14, "<p b-enk1ztqvs8>Paste link or link's</p>");
            builder.CloseElement();
            builder.AddMarkupContent(15, "\r\n\r\n        ");

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "div-clear");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearList));
            builder.AddAttribute(19, Scope);
            builder.AddMarkupContent(20, TrashIcon("#FF7DEA") + "\r\n            ");
            builder.AddMarkupContent(21, "<p b-enk1ztqvs8>Clear list</p>");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n\r\n\r\n        \r\n        ");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "div-list");
            builder.AddAttribute(25, Scope);
            // When the list is empty, it shows only the empty-state image.
            if (Page.Links.Count() > 0)
            {
                foreach (LinksModel item in Page.Links)
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "div-link-item");
                    builder.AddAttribute(28, Scope);
                    // The delete icon sits in its own element beside the detail element that the
                    // JavaScript handlers act on.
                    builder.AddMarkupContent(29, "<div class=\"div-delete-item\" b-enk1ztqvs8>" + TrashIcon("#fff") + "</div>\r\n\r\n                        ");
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "div-item-detail");
                    // The handlers are JavaScript attribute strings, not Blazor callbacks. Only
                    // the release handlers receive item.ID, which is the key that DeleteItem
                    // matches on.
                    builder.AddAttribute(32, "ontouchstart", "AddListItemsTouchStart(event,this)");
                    builder.AddAttribute(33, "ontouchmove", "AddListItemsTouchMove(event,this)");
                    builder.AddAttribute(34, "ontouchend", "AddListItemsTouchend(this," + item.ID + ")");
                    builder.AddAttribute(35, "onmousedown", "AddListItemsMouseDown(event,this)");
                    builder.AddAttribute(36, "onmouseout", "AddListItemsMouseUp(this," + item.ID + ")");
                    builder.AddAttribute(37, "onmouseup", "AddListItemsMouseUp(this," + item.ID + ")");
                    builder.AddAttribute(38, "onmousemove", "AddListItemsMouseMove(event,this)");
                    builder.AddAttribute(39, Scope);
                    builder.OpenElement(40, "div");
                    // FileIcon is placed unquoted inside url(), as part of the style string.
                    builder.AddAttribute(41, "style", "background-image:url(" + item.FileIcon + ");");
                    builder.AddAttribute(42, Scope);
                    builder.CloseElement();
                    builder.AddMarkupContent(43, "\r\n\r\n                            ");
                    builder.OpenElement(44, "h2");
                    builder.AddAttribute(45, Scope);
                    // AddContent writes encoded text, unlike AddMarkupContent, so file names and
                    // links taken from the clipboard render as plain text.
                    builder.AddContent(46, item.FileName);
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "\r\n\r\n                            ");
                    builder.OpenElement(48, "p");
                    builder.AddAttribute(49, Scope);
                    builder.AddContent(50, item.Link);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else
            {
                builder.AddMarkupContent(51, "<div class=\"div-empty-list\" b-enk1ztqvs8><img src=\"Images/Home/ic_empty_addlist.svg\" b-enk1ztqvs8></div>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n\r\n\r\n        ");

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "div-addlist-buttons");
            builder.AddAttribute(55, Scope);

            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "div-addlist-button");
            builder.AddAttribute(58, "style", "color:#8b8b8b; background-color:transparent; float:left; width:60px;");
            // The bool returned by HidePage is discarded, and while a hand-off is busy this button
            // leaves the panel open.
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HidePage(); }));
            builder.AddAttribute(60, Scope);
            builder.AddMarkupContent(61, "<b b-enk1ztqvs8>Cancel</b>");
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n            ");

            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "div-addlist-button");
            builder.AddAttribute(65, "style", "width:80px;");
            builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToManual));
            builder.AddAttribute(67, Scope);
            if (Page.IsStartBusy)
            {
                builder.AddMarkupContent(68, Spinner("#fff"));
            }
            else
            {
                builder.AddMarkupContent(69, "<b b-enk1ztqvs8>Start</b>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n            ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "div-addlist-button");
            builder.AddAttribute(73, "style", "margin-right:20px; background-color:transparent; color:#8b8b8b; width:120px;");
            builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToQueue));
            builder.AddAttribute(75, Scope);
            if (Page.IsAddToQueueBusy)
            {
                builder.AddMarkupContent(76, Spinner("#d120ca"));
            }
            else
            {
                builder.AddMarkupContent(77, "<b b-enk1ztqvs8>Add to queue</b>");
            }
            builder.CloseElement();

            // These calls close, in order, the button row, the panel and the background overlay
            // opened at the top.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
