/*
 * A bug-report overlay for the settings page, built by hand in BuildRenderTree rather than from
 * markup. ShowView opens it and blurs the settings body through JavaScript, and typing writes
 * Text, whose setter updates the character counter and whether Send is shown. SendClicked runs on
 * a background thread: it shows a spinner, checks connectivity, posts a ReportBugModel as JSON,
 * reads back a boolean and switches to the response panel. All changes to render state from that
 * thread go through InvokeAsync. HideView closes the overlay and reports whether it was open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading;

namespace BRAVANIA.FENTEFEN.Views.Setting;

public class ReportBug : ComponentBase
{
    /// <summary>
    /// Added as an empty attribute to every element so the component's scoped CSS selectors match;
    /// the same value is also written literally inside the markup strings below, so both must stay
    /// equal.
    /// </summary>
    private const string Scope = "b-8sclnfqctc";

    [Inject] private IJSRuntime Js { get; set; }
    /// <summary>
    /// Sent as the JSON request body; ApplicationName keeps its default and only Bug is filled from
    /// Text.
    /// </summary>
    public class ReportBugModel
    {
        public string ApplicationName { get; set; } = "BRAVANIA";
        public string Bug { get; set; } = "";
    }
    /// <summary>
    /// Each construction overwrites this, so it refers to the most recently created instance.
    /// </summary>
    public static ReportBug _ReportBug;

    public ReportBug()
    {
        _ReportBug = this;
    }

    /// <summary>
    /// None renders no action button, Button renders Send, and Loading renders the spinner in its
    /// place.
    /// </summary>
    private enum ButtonStatus
    {
        Button,
        Loading,
        None
    }

    private enum Views
    {
        Report,
        Response
    }

    /// <summary>
    /// Matches the textarea's maxlength of 300; for example, 12 typed characters leave 288.
    /// </summary>
    private int LengthRemain = 300;

    private string Text
    {
        get
        {
            return _text;
        }
        // Every assignment, from input, from ShowView or from the binder, goes through
        // OntextChange, so the counter and the Send button never lag behind the text.
        set
        {
            _text = value;
            OntextChange();
        }
    }

    private ButtonStatus _buttonStatus = ButtonStatus.None;

    private Views _views = Views.Report;
    private string _text;

    /// <summary>
    /// HideView compares against the exact string "display:grid;", so ShowView and HideView must
    /// use the same literal.
    /// </summary>
    private string Visibility = "display:none;";
    /// <summary>
    /// The report and response panels are both always rendered and only one is shown, so the typed
    /// text survives while the response is displayed.
    /// </summary>
    private string ReportVisibility
    {
        get
        {
            if (_views == Views.Report)
            {
                return "display:block;";
            }
            return "display:none;";
        }
    }
    private string ResponseVisibility
    {
        get
        {
            if (_views == Views.Response)
            {
                return "display:block;";
            }
            return "display:none;";
        }
    }

    private string ResponseText = "";


    /// <summary>
    /// Reads Text.Length, so Text must already be set, as ShowView does with an empty string,
    /// before this runs.
    /// </summary>
    private void OntextChange()
    {
        LengthRemain = 300 - Text.Length;
        if (Text.Length > 0)
        {
            _buttonStatus = ButtonStatus.Button;
        }
        else
        {
            _buttonStatus = ButtonStatus.None;
        }
    }

    /// <summary>
    /// The blur is awaited before the text is reset; setting Text to "" restores the counter to 300
    /// and hides Send.
    /// </summary>
    public async void ShowView()
    {
        Visibility = "display:grid;";
        await Js.InvokeVoidAsync("BlurPropertyPage", ".div-setting-body", "5");
        Text = "";
        _views = Views.Report;
        StateHasChanged();
    }

    private void SendClicked()
    {
        // Background thread: any field the markup reads is changed inside InvokeAsync so the
        // renderer sees it on its own dispatcher.
        Thread thread = new(async () =>
        {
            await InvokeAsync(() =>
            {
                _buttonStatus = ButtonStatus.Loading;
                StateHasChanged();
            });
            Thread.Sleep(10);

            // Treated as offline only when there is no WiFi profile and network access is not
            // Internet; passing either check lets the send go ahead.
            if (!Microsoft.Maui.Networking.Connectivity.ConnectionProfiles.Contains(Microsoft.Maui.Networking.ConnectionProfile.WiFi) && Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                Shared.AlertBox.alertBox.ShowAlert("Please check your internet connection", "ic_wifi.svg");
                await InvokeAsync(() =>
                {
                    // Re-derives the button from the kept text, replacing Loading with Send again.
                    OntextChange();
                    StateHasChanged();
                });
            }
            else
            {
                ReportBugModel bug = new ReportBugModel();
                bug.Bug = Text;

                using var http = new HttpClient();


                // Stays false on timeout, HTTP error or unreadable body, because the catch leaves
                // it unchanged, so every failure leads to the failure message.
                bool Response = false;
                try
                {
                    http.Timeout = TimeSpan.FromSeconds(5);
                    // The server's address is a setting; the value below is its default.
                    var result = await http.PostAsJsonAsync(Environment.GetEnvironmentVariable("BRAVANIA_BUG_REPORT_URL") ?? "https://bugreports.example/API/ReportABug", bug);
                    // Success requires the response body to be the JSON value true.
                    Response = await result.Content.ReadFromJsonAsync<bool>();
                }
                catch
                {
                }

                await InvokeAsync(() =>
                {
                    _views = Views.Response;
                    if (Response)
                    {
                        ResponseText = "We received your report and we'll fix it immediately. Thank You";
                    }
                    else
                    {
                        ResponseText = "Something went wrong. Please try again later";
                    }
                    StateHasChanged();
                });


            }
        });
        thread.IsBackground = true;
        thread.Start();
    }

    /// <summary>
    /// Goes back to the form with the typed text kept; without OntextChange the button would still
    /// be in the Loading state.
    /// </summary>
    private void BackClicked()
    {
        _views = Views.Report;
        ResponseText = "";
        OntextChange();
        StateHasChanged();
    }

    /// <summary>
    /// Returns true only when the overlay was open; the JavaScript call that removes the blur is
    /// started but not awaited.
    /// </summary>
    public bool HideView()
    {
        if (Visibility == "display:grid;")
        {
            Visibility = "display:none;";
            Js.InvokeVoidAsync("BlurPropertyPage", ".div-setting-body", "0");
            StateHasChanged();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sequence numbers are fixed per source position, and each conditional branch has its own
    /// numbers so the renderer's diff can match elements across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "div-report-bug-background");
        builder.AddAttribute(2, "style", Visibility);
        builder.AddAttribute(3, Scope);

        // Report form
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "div-report-bug");
        builder.AddAttribute(6, "style", ReportVisibility);
        builder.AddAttribute(7, Scope);
        builder.AddMarkupContent(8, "<div class=\"div-report-bug-header\" b-8sclnfqctc><p b-8sclnfqctc>Report a bug</p></div>\r\n\r\n        ");
        builder.AddMarkupContent(9, "<p class=\"p-caption\" b-8sclnfqctc>Tell us about the bug you've found out</p>\r\n\r\n        ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "div-report-bug-body");
        builder.AddAttribute(12, Scope);
        builder.AddMarkupContent(13, "<img src=\"Images/Setting/img_report_bug.svg\" b-8sclnfqctc>\r\n\r\n            ");

        builder.OpenElement(14, "textarea");
        builder.AddAttribute(15, "placeholder", "Explane the bug");
        builder.AddAttribute(16, "maxlength", "300");
        // oninput updates Text on every keystroke, so the counter and the Send button change while
        // typing; onchange writes the same property when the field loses focus.
        builder.AddAttribute(17, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            Text = e.Value.ToString();
        }));
        builder.AddAttribute(18, "value", BindConverter.FormatValue(Text));
        builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, value =>
        {
            Text = value;
        }, Text));
        // Tells the renderer that value is changed by the event above, so the DOM value stays in
        // sync with Text.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(20, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(21, "\r\n\r\n        ");
        builder.OpenElement(22, "p");
        builder.AddAttribute(23, "class", "p-text-length");
        builder.AddAttribute(24, Scope);
        builder.AddContent(25, LengthRemain);
        builder.CloseElement();

        builder.AddMarkupContent(26, "\r\n\r\n        ");
        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "div-buttons");
        builder.AddAttribute(29, Scope);

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "btn-cancel");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            HideView();
        }));
        builder.AddAttribute(33, Scope);
        builder.AddContent(34, "Cancel");
        builder.CloseElement();

        // Send appears only once there is at least one character; in the None state nothing is
        // rendered beside Cancel.
        if (_buttonStatus == ButtonStatus.Button)
        {
            builder.OpenElement(35, "button");
            builder.AddAttribute(36, "class", "btn-send");
            builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendClicked));
            builder.AddAttribute(38, Scope);
            builder.AddContent(39, "Send");
            builder.CloseElement();
        }
        else if (_buttonStatus == ButtonStatus.Loading)
        {
            builder.AddMarkupContent(40, "<div class=\"div-loading\" b-8sclnfqctc><svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 349.78 341.92\" b-8sclnfqctc><path style=\"fill: #d120ca;\" d=\"M349.78,168.92a6.72,6.72,0,0,1-6.72,6.58H316.47a6.73,6.73,0,0,1-6.69-6A135,135,0,0,0,40,168.73v0a5.85,5.85,0,0,1,0,.73,6.72,6.72,0,0,1-6.68,6H6.73A6.73,6.73,0,0,1,0,168.82v0q0-.35,0-.69a175,175,0,0,1,349.72,0,.62.62,0,0,1,0,.19C349.77,168.48,349.78,168.7,349.78,168.92Z\" b-8sclnfqctc></path></svg></div>");
        }
        builder.CloseElement();
        builder.CloseElement();

        // Response view
        builder.AddMarkupContent(41, "\r\n\r\n    ");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "div-report-bug");
        builder.AddAttribute(44, "style", ResponseVisibility);
        builder.AddAttribute(45, Scope);
        builder.AddMarkupContent(46, "<div class=\"div-report-bug-header\" b-8sclnfqctc><p b-8sclnfqctc>Report a bug</p></div>\r\n\r\n        ");

        builder.OpenElement(47, "p");
        builder.AddAttribute(48, "class", "p-caption");
        builder.AddAttribute(49, Scope);
        builder.AddContent(50, ResponseText);
        builder.CloseElement();

        builder.AddMarkupContent(51, "\r\n\r\n        ");
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "div-buttons");
        builder.AddAttribute(54, Scope);

        // The Back button depends on an exact match with the failure text set in SendClicked;
        // changing one string without the other removes the button.
        if (ResponseText == "Something went wrong. Please try again later")
        {
            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "class", "btn-cancel");
            builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackClicked));
            builder.AddAttribute(58, Scope);
            builder.AddContent(59, "Back");
            builder.CloseElement();
        }

        // Close only hides the overlay; the form is reset the next time ShowView runs.
        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "class", "btn-send");
        builder.AddAttribute(62, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            HideView();
        }));
        builder.AddAttribute(63, Scope);
        builder.AddContent(64, "Close");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
