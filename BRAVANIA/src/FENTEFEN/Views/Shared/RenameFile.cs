/*
 * Implements a rename dialog that edits a file's base name while keeping its extension fixed.
 * ShowPage opens the overlay, calls BlurPropertyPage with 5, stores the id, name and extension,
 * and strips the extension from the editable name. RenameClick rejects an empty name with a
 * message that ClearErrorText removes after 2.5 seconds. Otherwise it passes the id, the rebuilt
 * full name and the extension to the static CallBack, then closes. HidePage resets the stored
 * fields and the page effect, and reports whether the dialog was open.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BRAVANIA.FENTEFEN.Views.Shared
{
    public class RenameFile : ComponentBase
    {
        [Inject]
        private IJSRuntime Js { get; set; }

        public static RenameFile _RenameFile;
        private string error = "";
        private string visibility = "display:none;";
        private int Id;
        private string Name = "";
        private string Extention = "";
        public static Action<int, string, string> CallBack;

        public RenameFile()
        {
            _RenameFile = this;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it. Id, Name and Extention are assigned
        /// only after the JavaScript call completes, and StateHasChanged runs last.
        /// </summary>
        public async void ShowPage(int id, string name, string extention)
        {
            visibility = "display:grid;";
            await Js.InvokeVoidAsync("BlurPropertyPage", ".div-home-body", "5");

            Id = id;
            Name = name;
            Extention = extention;
            // Strips the trailing extension for editing. For example, "movie.mp4" with "mp4" gives
            // "movie", and "mp4.mp4" gives "mp4".
            if (Name.EndsWith("." + Extention))
                Name = Name.Substring(0, Name.Length - Extention.Length - 1);

            StateHasChanged();
        }

        /// <summary>
        /// The stored fields are cleared on close so a later ShowPage starts from fresh values; if
        /// the dialog is already hidden, nothing changes and false is returned.
        /// </summary>
        public bool HidePage()
        {
            if (visibility == "display:grid;")
            {
                visibility = "display:none;";
                Id = 0;
                Name = "";
                Extention = "";
                Js.InvokeVoidAsync("BlurPropertyPage", ".div-home-body", "0");
                StateHasChanged();

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each call waits 2500 ms on its own. If two failed attempts come one second apart, the
        /// first timer clears the message 1.5 seconds after the second attempt set it.
        /// </summary>
        public async void ClearErrorText()
        {
            await Task.Delay(2500);
            error = "";
            StateHasChanged();
        }

        void RenameClick()
        {
            // Only an empty name is rejected; whitespace passes. ClearErrorText is started without
            // awaiting, so the message shows on the next render and disappears later.
            if (Name.Length < 1)
            {
                error = "Please enter a name";
                ClearErrorText();
                return;
            }

            // Rebuilds the full name from the edited base, so "clip" with extension "mp4" sends
            // "clip.mp4". If CallBack is unset, the call throws before HidePage runs and the
            // dialog stays open.
            CallBack(Id, Name + "." + Extention, Extention);

            HidePage();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "div-renamefile-background");
            builder.AddAttribute(2, "style", visibility);
            builder.AddAttribute(3, "b-cmi55i1d17");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "div-renamefile");
            builder.AddAttribute(6, "b-cmi55i1d17");
            builder.AddMarkupContent(7, "<div class=\"div-renamefile-header\" b-cmi55i1d17><p b-cmi55i1d17>Rename file</p></div>\r\n\r\n        ");
            builder.AddMarkupContent(8, "<div class=\"div-renamefile-section\" b-cmi55i1d17><b b-cmi55i1d17>File name</b></div>\r\n\r\n        ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "div-renamefile-name");
            builder.AddAttribute(11, "b-cmi55i1d17");

            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "placeholder", "Name");
            // oninput updates Name on every keystroke, so RenameClick sees the current text even
            // before the change event fires; the onchange binder also assigns it when the field
            // commits.
            builder.AddAttribute<ChangeEventArgs>(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => { Name = e.Value.ToString(); }));
            builder.AddAttribute(16, "value", BindConverter.FormatValue(Name));
            builder.AddAttribute<ChangeEventArgs>(17, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { Name = value; }, Name));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(18, "b-cmi55i1d17");
            builder.CloseElement();

            builder.AddMarkupContent(19, "\r\n            ");

            builder.OpenElement(20, "label");
            builder.AddAttribute(21, "b-cmi55i1d17");
            // The extension appears as a fixed label beside the input and cannot be edited.
            builder.AddContent(22, Extention);
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(23, "\r\n\r\n        ");

            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "div-renamefile-errortext");
            builder.AddAttribute(26, "b-cmi55i1d17");
            builder.AddContent(27, error);
            builder.CloseElement();

            builder.AddMarkupContent(28, "\r\n\r\n\r\n        ");

            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "div-renamefile-buttons");
            builder.AddAttribute(31, "b-cmi55i1d17");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "div-renamefile-button");
            builder.AddAttribute(34, "style", "color:#8b8b8b; background-color:transparent; float:left; left:5%; width:60px;");
            builder.AddAttribute<MouseEventArgs>(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HidePage(); }));
            builder.AddAttribute(36, "b-cmi55i1d17");
            builder.AddMarkupContent(37, "<b b-cmi55i1d17>Cancel</b>");
            builder.CloseElement();

            builder.AddMarkupContent(38, "\r\n            ");

            builder.OpenElement(39, "div");
            builder.AddAttribute(40, "class", "div-renamefile-button");
            builder.AddAttribute(41, "style", "right:5%; width:105px;");
            builder.AddAttribute<MouseEventArgs>(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RenameClick));
            builder.AddAttribute(43, "b-cmi55i1d17");
            builder.AddMarkupContent(44, "<b b-cmi55i1d17>Rename</b>");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
