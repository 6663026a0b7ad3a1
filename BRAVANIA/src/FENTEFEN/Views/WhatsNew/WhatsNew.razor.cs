/*
 * Renders the release-notes page with hand-written RenderTreeBuilder calls: a header with a back
 * arrow, a card offering the desktop edition, and a fixed block of release-note markup. Every
 * element carries the same scope attribute, so this page's isolated CSS applies to it.
 * Constructing the component points the hardware back key at the home view. After the first
 * render, a background thread saves values to the ASModel store. Both the arrow and the back key
 * return through RouteLayout.Router.NavigationTo("/Home").
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel;
using BRAVANIA.FENTEFEN.Libraries;

namespace BRAVANIA.FENTEFEN.Views.WhatsNew;

public class WhatsNew : ComponentBase
{
    /// <summary>
    /// A valueless attribute added to each element and embedded in each markup string. The page's
    /// isolated stylesheet matches only elements that carry it, so any new element needs it too.
    /// </summary>
    private const string Scope = "b-clcwztwk0t";

    private const string BackIcon =
        "<svg viewBox=\"0 0 24 24\" fill=\"none\" xmlns=\"http://www.w3.org/2000/svg\" b-clcwztwk0t><path d=\"M6 12H18M6 12L11 7M6 12L11 17\" stroke=\"#E9E9E9\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-clcwztwk0t></path></svg>";

    private const string DesktopIcon =
        "<svg id=\"Desktop\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\" viewBox=\"0 0 348.82 333.84\" b-clcwztwk0t><defs b-clcwztwk0t><linearGradient id=\"linear-gradient\" x1=\"111.11\" y1=\"-22.51\" x2=\"241.76\" y2=\"318.34\" gradientUnits=\"userSpaceOnUse\" b-clcwztwk0t><stop offset=\"0\" stop-color=\"#d120ca\" b-clcwztwk0t></stop><stop offset=\"1\" stop-color=\"#BF1DB9\" b-clcwztwk0t></stop></linearGradient></defs>\r\n"
        + "                    <path style=\"fill:#d120ca;\" d=\"M174.41,65.94l-108-7.25c-22.49,0-45.65,2.86-55-16V166.92c31.1,34.46,58.05,33.49,108.13,33.49h19.6c17.3,0,9.36,1.91,19.87,14H338.45v-36C318.66,106.53,252.63,65.94,174.41,65.94Z\" b-clcwztwk0t></path>\r\n"
        + "                    <path style=\"fill:#BF1DB9;\" d=\"M322,27.29H27.8A16.43,16.43,0,0,0,11.37,43.72V47.4A57.33,57.33,0,0,0,62.7,79.17H174.58A170,170,0,0,1,338.45,204V43.72A16.43,16.43,0,0,0,322,27.29Z\" b-clcwztwk0t></path>\r\n"
        + "                    <path style=\"fill:#B81FB1;\" d=\"M140.12,194.65h-2.58A169.48,169.48,0,0,1,11.37,138.51v75.92h172A57.17,57.17,0,0,0,140.12,194.65Z\" b-clcwztwk0t></path>\r\n"
        + "                    <path style=\"fill:url(#linear-gradient);\" d=\"M322,23.57H27.8A20.15,20.15,0,0,0,7.65,43.72V244.17A20.15,20.15,0,0,0,27.8,264.32H150.25a68.16,68.16,0,0,1-22.11,38.52H95a3.86,3.86,0,0,0-3.92,3.52,3.72,3.72,0,0,0,3.71,3.91h160a3.86,3.86,0,0,0,3.92-3.52,3.72,3.72,0,0,0-3.72-3.91H221.69a68.2,68.2,0,0,1-22.12-38.52H322a20.15,20.15,0,0,0,20.150-20.15V43.72A20.15,20.15,0,0,0,322,23.57ZM184.94,237.71a3.85,3.85,0,0,1-3.91,3.52H168.8a3.85,3.85,0,0,1-3.92-3.53,3.71,3.71,0,0,1,3.71-3.91h12.64A3.72,3.72,0,0,1,184.94,237.71ZM15.09,205.63V43.72A12.71,12.71,0,0,1,27.8,31H322a12.71,12.71,0,0,1,12.71,12.71V205.61a5.09,5.09,0,0,1-5.09,5.09H20.17A5.07,5.07,0,0,1,15.09,205.63Z\" b-clcwztwk0t></path></svg>\r\n\r\n"
        + "                ";

    /// <summary>
    /// The onclick here is a plain HTML attribute naming the script function OpenCloseItem.
    /// Clicking runs that function in the page, not a C# handler, and triggers no rerender.
    /// </summary>
    private const string VersionNotes =
        "<div class=\"div-item\" style=\"height:auto;\" b-clcwztwk0t><div onclick=\"OpenCloseItem(this)\" b-clcwztwk0t><b b-clcwztwk0t>Version 1.4.1 (Current version)</b>\r\n\r\n"
        + "                <svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 252.9 136.29\" b-clcwztwk0t><path style=\"fill:#fff;\" d=\"M0,9.84a9.84,9.84,0,0,1,16.79-7L126.45,112.54,236.11,2.88A9.84,9.84,0,0,1,250,16.79L133.4,133.41a9.83,9.83,0,0,1-13.9,0L2.88,16.79A9.81,9.81,0,0,1,0,9.84Z\" b-clcwztwk0t></path></svg></div>\r\n\r\n"
        + "            <h1 b-clcwztwk0t>Download a list of files</h1>\r\n"
        + "            <p b-clcwztwk0t>Now you can download a bunch of files in the same time<br b-clcwztwk0t>\r\n"
        + "               Click to this button and paste all links in the same time or paste them one by one</p>\r\n"
        + "            <img src=\"Images/WhatsNew/1.4.1/svg_1.svg\" b-clcwztwk0t>\r\n\r\n\r\n"
        + "            <h1 b-clcwztwk0t>Delete item</h1>\r\n"
        + "            <p b-clcwztwk0t>To delete an item, simply you can drag it to the right side</p>\r\n"
        + "            <img src=\"Images/WhatsNew/1.4.1/gif_1.gif\" b-clcwztwk0t></div>";

    [Inject] private IJSRuntime Js { get; set; }

    public WhatsNew()
    {
        // Replaces the shared back handler, so the back key returns to the home view while this
        // page is shown, until another view constructed later overwrites it.
        RouteLayout.OnBackClicked = () =>
        {
            RouteLayout.Router.NavigationTo("/Home");
        };
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // These calls run after every render, not only the first, so the bars are set to dark grey
        // each time the page redraws.
        MainActivity.SetNavigationBackGround(Android.Graphics.Color.Rgb(44, 44, 44));
        MainActivity.SetStatusBackGround(Android.Graphics.Color.Rgb(44, 44, 44));

        if (firstRender)
        {
            // The save runs on its own thread after a 1.5 second pause, so the render does not
            // wait for it. The firstRender check limits it to once per component instance.
            Thread thread = new Thread(() =>
            {
                ASModel aSModel = new ASModel();
                Thread.Sleep(1500);
                aSModel.LastVersionSeenUpdates = "11";
                aSModel.AppVersionCode = "11";
                aSModel.SaveData();
            });
            thread.Start();
        }
    }

    private async void OnDownloadClick()
    {
        // The platform browser opens the page outside the app. The callback is created with this
        // component as receiver, so invoking it also triggers a rerender.
        await Browser.OpenAsync("https://vendor.example/windows/bravania");
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // page body
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "div-whatsnew-body");
        builder.AddAttribute(2, Scope);

        // header with back button and title
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "div-header");
        builder.AddAttribute(5, Scope);
        builder.OpenElement(6, "div");
        // The arrow navigates straight through the router to the same home view as the hardware
        // back handler.
        builder.AddAttribute(7, "onclick",
            EventCallback.Factory.Create<MouseEventArgs>(this, () => RouteLayout.Router.NavigationTo("/Home")));
        builder.AddAttribute(8, Scope);
        builder.AddMarkupContent(9, BackIcon);
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n\r\n        ");
        builder.AddMarkupContent(11, "<h1 b-clcwztwk0t>What's new</h1>");
        builder.CloseElement();
        builder.AddMarkupContent(12, "\r\n\r\n    \r\n    ");

        // content
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "div-body");
        builder.AddAttribute(15, Scope);

        // desktop edition card
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "div-version");
        builder.AddAttribute(28, Scope);
        builder.AddMarkupContent(29, DesktopIcon);
        builder.AddMarkupContent(30, "<h1 b-clcwztwk0t>BRAVANIA desktop</h1>\r\n                ");
        builder.AddMarkupContent(31, "<p b-clcwztwk0t>Windows version is available</p>\r\n\r\n                ");
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDownloadClick));
        builder.AddAttribute(34, Scope);
        builder.AddContent(35, "Get the app");
        builder.CloseElement();
        builder.CloseElement();

        // release notes
        builder.AddMarkupContent(36, VersionNotes);

        // Closes the body div opened at sequence 13, then the page div opened at sequence 0.
        builder.CloseElement();
        builder.CloseElement();
    }
}
