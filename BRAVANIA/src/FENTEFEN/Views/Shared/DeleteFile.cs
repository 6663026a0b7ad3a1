/*
 * Implements a delete confirmation dialog whose visibility style string also serves as its open
 * flag. ShowDialog shows the overlay and calls the JavaScript function BlurPropertyPage with
 * .div-home-body and 5, and HideDialog reverses both with 0. The Yes button runs the static
 * OnYesClick action and then closes the dialog, while No only closes it. OnYesClick must be
 * assigned before the user confirms. Each constructed instance registers itself in the static
 * _DeleteFile property, as the rename dialog does.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BRAVANIA.FENTEFEN.Views.Shared
{
    public class DeleteFile : ComponentBase
    {
        [Inject]
        private IJSRuntime Js { get; set; }

        private string visibility = "display:none;";
        public static DeleteFile _DeleteFile { get; set; }
        public static Action OnYesClick { get; set; }

        public DeleteFile()
        {
            DeleteFile._DeleteFile = this;
        }

        public void ShowDialog()
        {
            visibility = "display:grid;";

            // The JavaScript call is not awaited, so the dialog re-renders without waiting for
            // that call to complete.
            Js.InvokeVoidAsync("BlurPropertyPage", ".div-home-body", "5");

            StateHasChanged();
        }

        public bool HideDialog()
        {
            // The style string doubles as the open flag, so it must match exactly what ShowDialog
            // sets. The method returns true only when an open dialog was closed, so callers can
            // tell whether anything was dismissed.
            if (visibility == "display:grid;")
            {
                visibility = "display:none;";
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
        /// OnYesClick runs before HideDialog, so the action runs while the dialog is still open. If
        /// OnYesClick is unset, the invocation throws, HideDialog is never reached, and the dialog
        /// stays visible.
        /// </summary>
        void YesClicked()
        {
            OnYesClick();
            HideDialog();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "div-deletefile-background");
            builder.AddAttribute(2, "style", visibility);
            builder.AddAttribute(3, "b-cd5qhniva1");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "div-deletefile");
            builder.AddAttribute(6, "b-cd5qhniva1");
            builder.AddMarkupContent(7, "<div class=\"div-deletefile-header\" b-cd5qhniva1><p b-cd5qhniva1>Delete</p></div>\r\n\r\n        ");
            builder.AddMarkupContent(8, "<h1 b-cd5qhniva1>Are you sure to delete?</h1>\r\n\r\n        ");

            builder.OpenElement(9, "button");
            builder.AddAttribute<MouseEventArgs>(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, YesClicked));
            builder.AddAttribute(11, "b-cd5qhniva1");
            builder.AddContent(12, "Yes");
            builder.CloseElement();

            builder.AddMarkupContent(13, "\r\n        ");

            builder.OpenElement(14, "button");
            builder.AddAttribute<MouseEventArgs>(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { HideDialog(); }));
            builder.AddAttribute(16, "b-cd5qhniva1");
            builder.AddContent(17, "No");
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
