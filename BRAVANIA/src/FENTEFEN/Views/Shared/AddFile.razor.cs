/*
 * Renders a download dialog that takes a link and a file name and passes them as an item to
 * DefaultDownloadManagement (Start) or QueueDownloadManagement (Add to queue). All dialog state
 * lives in one AddFilePage object that BuildRenderTree reads, and shown parts are toggled through
 * CSS style strings. OnLinkChanged checks the link on a worker thread, returns its results through
 * InvokeAsync, and sets IsLinkReady, which both submit methods require. ShowPage resets the state
 * and blurs the home page. HidePage reverses that, but not while a submit is busy. After a
 * successful add, the static StartAction or QueueAction is invoked.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace BRAVANIA.FENTEFEN.Views.Shared;

public class AddFile : ComponentBase
{

    /// <summary>
    /// The constructor overwrites this, so it points at the most recently constructed instance;
    /// other code can reach ShowPage and HidePage through it.
    /// </summary>
    public static AddFile _AddFile; //singletone
    /// <summary>
    /// One state object per component; every field BuildRenderTree shows is read from here.
    /// </summary>
    private AddFilePage _AddFilePage;
    /// <summary>
    /// Each OnLinkChanged call replaces this reference with a new thread, and earlier threads keep
    /// running, so their results can land in any order.
    /// </summary>
    private Thread thread;

    /// <summary>
    /// StartAction is invoked after a default add and QueueAction after a queue add; both must be
    /// assigned first, because Invoke on a null delegate throws NullReferenceException.
    /// </summary>
    public static Action StartAction;
    public static Action QueueAction;

    /// <summary>
    /// Set only by the link check in OnLinkChanged and reset by ShowPage; the submit methods refuse
    /// to add anything while it is false.
    /// </summary>
    private bool IsLinkReady;

    public AddFile()
    {
        _AddFile = this;
        _AddFilePage = new();
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // A link handed over through MainActivity.LinkData is used once, on the first render. It
        // is then cleared so that a later dialog does not pick it up again.
        if (firstRender && !string.IsNullOrEmpty(MainActivity.LinkData))
        {
            _AddFilePage.Link = MainActivity.LinkData;
            MainActivity.LinkData = "";
        }
    }
    //events methods
    public void OnLinkChanged()
    {
        // Shows the progress bar and renders before the thread starts, so the bar is visible while
        // the check runs.
        _AddFilePage.ProgressBarVisibility = "display:block;";
        StateHasChanged();

        thread = new Thread(() =>
        {
            try
            {
                if (!Uri.TryCreate(_AddFilePage.Link, UriKind.Absolute, out Uri uri))
                    uri = new Uri(new Uri("https://fentefen.dev"), _AddFilePage.Link);

                // Only links pointing to another host fill the file name and mark the link ready.
                // Links on the base host hide the progress bar and are not ready.
                if (uri.Authority != "fentefen.dev")
                {
                    //try get file name by url file name
                    // Name, progress bar and ready flag change together on the renderer's
                    // dispatcher, because this lambda runs on a plain worker thread.
                    InvokeAsync(() =>
                    {
                        _AddFilePage.FileName = Path.GetFileName(uri.LocalPath);
                        _AddFilePage.ProgressBarVisibility = "display:none;";
                        IsLinkReady = true;
                    });
                }
                else
                    InvokeAsync(() =>
                    {
                        _AddFilePage.ProgressBarVisibility = "display:none;";
                        IsLinkReady = false;
                    });
            }
            catch
            {
                // Reached when building the URI throws, e.g. a UriFormatException for malformed
                // text; the link is then not ready.
                InvokeAsync(() =>
                {
                    _AddFilePage.ErrorText = "Something went wrong. Please ensure the correctness of link";
                    _AddFilePage.ProgressBarVisibility = "display:none;";
                    IsLinkReady = false;
                });
            }
            // Changes made inside the InvokeAsync lambdas above do not render by themselves, so a
            // render is requested explicitly at the end of the thread.
            InvokeAsync(StateHasChanged);
        });
        thread.Start();
    }


    /// <summary>
    /// Being async void, callers cannot await it. After 2.5 seconds it clears both error texts and
    /// renders again.
    /// </summary>
    public async void ClearErrorText()
    {
        await Task.Delay(2500);
        _AddFilePage.ErrorText = "";
        _AddFilePage.FileNameErrorText = "";
        StateHasChanged();
    }

    private async Task PasteClicked()
    {
        // Appends the clipboard text to the current link rather than replacing it; a null result
        // appends nothing, since concatenating null gives an empty string. Pasting alone does not
        // run the link check.
        _AddFilePage.Link += await Clipboard.GetTextAsync();
    }


    //public methods
    public void ShowPage()
    {
        _AddFilePage.PageVisibility = "display:grid;"; // show the box page
        Js.InvokeVoidAsync("BlurPropertyPage", ".div-home-body", "5"); //blur the homepage
        _AddFilePage.Link = ""; //clear text
        _AddFilePage.FileName = ""; //clear text
        _AddFilePage.ProgressBarVisibility = "display:none;"; // hide link progress
        _AddFilePage.FileLength = 0; //clear file length
        _AddFilePage.ErrorText = ""; //clear error text
        // The chained assignment sets all three flags to false, so a new dialog starts neither
        // ready nor busy.
        IsLinkReady = _AddFilePage.IsStartBusy = _AddFilePage.IsAddToQueueBusy = false;
        StateHasChanged();
    }

    /// <summary>
    /// Returns true when the dialog was visible and is now hidden, and also when a submit is busy,
    /// in which case the dialog stays open. Returns false only when nothing is busy and the dialog
    /// was already hidden.
    /// </summary>
    public bool HidePage()
    {
        if (!_AddFilePage.IsStartBusy && !_AddFilePage.IsAddToQueueBusy)
        {
            if (_AddFilePage.PageVisibility == "display:grid;")
            {
                _AddFilePage.PageVisibility = "display:none;"; //hide the box page
                Js.InvokeVoidAsync("BlurPropertyPage", ".div-home-body", "0"); //unblur the homepage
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
            return true; // if we have something here 
        }
    }

    //inter functions

    private void AddAFileToDefault()
    {
        // Link is read without a null check; ShowPage sets it to "" and the input handlers set it
        // from the element's value.
        if (_AddFilePage.Link.Length < 1)
        {
            _AddFilePage.ErrorText = "Please write or paste a link";
            return;
        }

        if (string.IsNullOrEmpty(_AddFilePage.FileName))
        {
            _AddFilePage.FileNameErrorText = "Please enter a name for your file";
            return;
        }

        // A name with either separator, e.g. "a/b.zip", is rejected before the link's readiness is
        // looked at.
        if (_AddFilePage.FileName.Contains('/') || _AddFilePage.FileName.Contains("\\"))
        {
            _AddFilePage.FileNameErrorText = "File name is not availible";
            return;
        }

        // Each failed check above sets one error text and returns without touching the busy flags;
        // because this runs as a click handler, Blazor renders the error afterwards.
        if (IsLinkReady)
        {

            //add file ext
            if (_AddFilePage.FileName.Split('.').Count() < 2)
            {
                _AddFilePage.FileName += ".file";
            }

            // While either submit is busy, a click does nothing and shows no message.
            if (!_AddFilePage.IsStartBusy && !_AddFilePage.IsAddToQueueBusy)
            {
                // The busy flag is set before the worker starts, so a second click finds the
                // dialog busy.
                _AddFilePage.IsStartBusy = true;
                //Tiny new thread
                new Thread(async () =>
                {
                    // Renders the spinner that replaces the Start label now that IsStartBusy is
                    // set.
                    await InvokeAsync(StateHasChanged);

                    // The dialog's current FileName and Link are copied into the new item when it
                    // is built here.
                    await DefaultDownloadManagement.AddItem(new()
                    {
                        FileName = _AddFilePage.FileName,
                        Url = _AddFilePage.Link

                    },true);
                    // Cleared before HidePage runs, because HidePage keeps the dialog open while
                    // either busy flag is set.
                    _AddFilePage.IsStartBusy = false;

                    await InvokeAsync(() =>
                    {
                        // The callback and the hiding run together on the renderer's dispatcher,
                        // callback first.
                        StartAction.Invoke();
                        HidePage();
                    });
                })
                { IsBackground = true }.Start();
            }
        }
        else
        {
            // Reached when the link check has not marked the link ready, for example a link on the
            // base host or a failed check.
            _AddFilePage.ErrorText = "Maybe link is unavalible";
        }
    }

    /// <summary>
    /// Mirrors AddAFileToDefault step by step, but uses QueueDownloadManagement.AddItem with no
    /// second argument, the IsAddToQueueBusy flag and QueueAction.
    /// </summary>
    private void AddAFileToQueue()
    {
        if (_AddFilePage.Link.Length < 1)
        {
            _AddFilePage.ErrorText = "Please write or paste a link";
            return;
        }

        if (string.IsNullOrEmpty(_AddFilePage.FileName))
        {
            _AddFilePage.FileNameErrorText = "Please enter a name for your file";
            return;
        }

        if (_AddFilePage.FileName.Contains('/') || _AddFilePage.FileName.Contains("\\"))
        {
            _AddFilePage.FileNameErrorText = "File name is not availible";
            return;
        }

        if (IsLinkReady)
        {

            //add file ext
            if (_AddFilePage.FileName.Split('.').Count() < 2)
            {
                _AddFilePage.FileName += ".file";
            }

            if (!_AddFilePage.IsStartBusy && !_AddFilePage.IsAddToQueueBusy)
            {
                _AddFilePage.IsAddToQueueBusy = true;
                //Tiny new thread
                new Thread(async () =>
                {
                    await InvokeAsync(StateHasChanged);

                    // use await
                    await QueueDownloadManagement.AddItem(new()
                    {
                        FileName = _AddFilePage.FileName,
                        Url = _AddFilePage.Link

                    });
                    // Cleared before HidePage for the same reason as IsStartBusy: a set busy flag
                    // keeps the dialog open.
                    _AddFilePage.IsAddToQueueBusy = false;

                    await InvokeAsync(() =>
                    {
                        // Runs on the dispatcher so the callback and the hiding happen with the
                        // renderer's other work.
                        QueueAction.Invoke();
                        HidePage();
                    });
                })
                { IsBackground = true }.Start();
            }
        }
        else
        {
            _AddFilePage.ErrorText = "Maybe link is unavalible";
        }
    }

    //layout

    private const string CssScope = "b-52qidzufzb";

    /// <summary>
    /// CssScope is inserted as an attribute on each element of this markup, as on every element the
    /// render tree builds, so the component's scoped styles apply to it.
    /// </summary>
    private const string PasteIcon =
        "<svg viewBox=\"0 0 18 18\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" " + CssScope + "><path d=\"M6 3.75004C5.25874 3.75062 4.87019 3.76003 4.56901 3.91349C4.28677 4.0573 4.0573 4.28677 3.91349 4.56901C3.75 4.88988 3.75 5.30992 3.75 6.15V13.35C3.75 14.1901 3.75 14.6101 3.91349 14.931C4.0573 15.2132 4.28677 15.4427 4.56901 15.5865C4.88988 15.75 5.30992 15.75 6.15 15.75H11.85C12.6901 15.75 13.1101 15.75 13.431 15.5865C13.7132 15.4427 13.9427 15.2132 14.0865 14.931C14.25 14.6101 14.25 14.1901 14.25 13.35V6.15C14.25 5.30992 14.25 4.88988 14.0865 4.56901C13.9427 4.28677 13.7132 4.0573 13.431 3.91349C13.1298 3.76003 12.7413 3.75062 12 3.75004M6 3.75004V5.25H12V3.75004M6 3.75004V3.53033C6 3.19077 6.13489 2.86511 6.375 2.625C6.61511 2.38489 6.94077 2.25 7.28033 2.25H10.7197C11.0592 2.25 11.3849 2.38489 11.625 2.625C11.8651 2.86511 12 3.19077 12 3.53033V3.75004M9 8.25V12.75M9 12.75L7.5 11.25M9 12.75L10.5 11.25\" stroke=\"#FF7DEA\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" " + CssScope + "></path></svg>";

    /// <summary>
    /// Sequence numbers are fixed constants, and each branch of the conditional parts uses its own
    /// numbers, so the renderer can match elements between renders. The overlay element is always
    /// built; PageVisibility only changes its style.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "div-addfile-background");
        builder.AddAttribute(2, "style", _AddFilePage.PageVisibility);
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "div-addfile");
        builder.AddAttribute(6, CssScope);
        builder.AddMarkupContent(7, $"<div class=\"div-addfile-header\" {CssScope}><p {CssScope}>Download file</p></div>");
        builder.AddMarkupContent(8, $"<div class=\"div-addfile-section\" {CssScope}><b {CssScope}>File url</b></div>");

        //link box
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "div-addfile-link");
        builder.AddAttribute(11, CssScope);
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "type", "text");
        builder.AddAttribute(14, "placeholder", "Link");
        // Each keystroke updates Link, and the onchange binder updates it again when the input
        // commits; SetUpdatesAttributeName marks "value" as changed by the element itself.
        // e.Value.ToString() throws if the event carries a null value.
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { _AddFilePage.Link = e.Value.ToString(); }));
        builder.AddAttribute(16, "value", BindConverter.FormatValue(_AddFilePage.Link));
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { _AddFilePage.Link = value; }, _AddFilePage.Link));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(18, CssScope);
        builder.CloseElement();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "div-addfile-paste");
        // Runs PasteClicked as an awaited callback; the component renders again once the clipboard
        // text has been appended.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PasteClicked));
        builder.AddAttribute(22, CssScope);
        builder.AddMarkupContent(23, PasteIcon);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "p");
        builder.AddAttribute(25, "class", "div-addfile-errortext");
        builder.AddAttribute(26, CssScope);
        builder.AddContent(27, _AddFilePage.ErrorText);
        builder.CloseElement();

        //file name section
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "div-addfile-section");
        builder.AddAttribute(30, CssScope);
        builder.AddMarkupContent(31, $"<b {CssScope}>File name</b>");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "div-addfile-loading");
        builder.AddAttribute(34, "style", _AddFilePage.ProgressBarVisibility);
        builder.AddAttribute(35, CssScope);
        builder.AddMarkupContent(36, $"<div {CssScope}></div>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "div-addfile-name");
        builder.AddAttribute(39, CssScope);
        builder.OpenElement(40, "input");
        builder.AddAttribute(41, "type", "text");
        builder.AddAttribute(42, "placeholder", "File name");
        // Same binding pattern as the link input, writing into FileName, which the link check may
        // later overwrite.
        builder.AddAttribute(43, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { _AddFilePage.FileName = e.Value.ToString(); }));
        builder.AddAttribute(44, "value", BindConverter.FormatValue(_AddFilePage.FileName));
        builder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { _AddFilePage.FileName = value; }, _AddFilePage.FileName));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(46, CssScope);
        builder.CloseElement();
        // The icon block is built only when FileIcon is non-empty.
        if (!string.IsNullOrEmpty(_AddFilePage.FileIcon))
        {
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, CssScope);
            builder.OpenElement(49, "img");
            builder.AddAttribute(50, "src", _AddFilePage.FileIcon);
            builder.AddAttribute(51, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(52, "p");
        builder.AddAttribute(53, "class", "div-addfile-errortext");
        builder.AddAttribute(54, CssScope);
        builder.AddContent(55, _AddFilePage.FileNameErrorText);
        builder.CloseElement();

        //buttons
        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "div-addfile-buttons");
        builder.AddAttribute(58, CssScope);

        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "div-addfile-button");
        builder.AddAttribute(61, "style", "color:#8b8b8b; background-color:transparent; float:left; left:5%; width:60px;");
        // The return value of HidePage is discarded; while a submit is busy the click leaves the
        // dialog open.
        builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HidePage(); }));
        builder.AddAttribute(63, CssScope);
        builder.AddMarkupContent(64, $"<b {CssScope}>Cancel</b>");
        builder.CloseElement();

        builder.OpenElement(65, "div");
        builder.AddAttribute(66, "class", "div-addfile-button");
        builder.AddAttribute(67, "style", "right:5%; width:55px;");
        builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAFileToDefault));
        builder.AddAttribute(69, CssScope);
        // While busy, the Start label is replaced by a spinner, shown whatever the link progress
        // bar shows.
        if (_AddFilePage.IsStartBusy)
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "div-addfile-loading");
            builder.AddAttribute(72, "style", "display:block;");
            builder.AddAttribute(73, CssScope);
            builder.AddMarkupContent(74, $"<div {CssScope}></div>");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(75, $"<b {CssScope}>Start</b>");
        }
        builder.CloseElement();

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "div-addfile-button");
        builder.AddAttribute(78, "style", "margin-right:30px; background-color:transparent; color:#8b8b8b; width:110px;");
        builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddAFileToQueue));
        builder.AddAttribute(80, CssScope);
        // The same swap happens for the queue button.
        if (_AddFilePage.IsAddToQueueBusy)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "div-addfile-loading");
            builder.AddAttribute(83, "style", "display:block;");
            builder.AddAttribute(84, CssScope);
            builder.AddMarkupContent(85, $"<div {CssScope}></div>");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(86, $"<b {CssScope}>Add to queue</b>");
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    //Inject

    [Inject] private IJSRuntime Js { get; set; }
}
