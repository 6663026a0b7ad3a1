/*
 * Shows a temporary alert: ShowAlert makes the box visible with the given text and optional image,
 * waits five seconds on a new thread, then hides it and clears its fields. Both updates go through
 * InvokeAsync before StateHasChanged, so they run on the component's dispatcher. Each constructed
 * instance stores itself in the static alertBox property, so other code can reach the most
 * recently created one without a reference.
 */
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BRAVANIA.FENTEFEN.Views.Shared
{
    public class AlertBox : ComponentBase
    {
        [Inject]
        private IJSRuntime Js { get; set; }

        public static AlertBox alertBox { get; set; }

        private string imageName = "";
        private string alertText = "";
        private string visibility = "display:none;";

        public AlertBox()
        {
            alertBox = this;
        }

        public void ShowAlert(string text, string image = "")
        {
            Thread thread = new Thread(async () =>
            {
                await InvokeAsync(() =>
                {
                    visibility = "display:block;";
                    alertText = text;
                    imageName = image;
                    StateHasChanged();
                });

                // The 5000 ms pause between the show and hide steps sets how long the alert stays
                // visible.
                Thread.Sleep(5000);

                await InvokeAsync(() =>
                {
                    visibility = "display:none;";
                    alertText = "";
                    imageName = "";
                    StateHasChanged();
                });
            });

            thread.Start();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "div-alert");
            builder.AddAttribute(2, "style", visibility);
            builder.AddAttribute(3, "b-zgfzauyxeh");

            // An img element is emitted only for a non-empty image name, which is appended to
            // Images/Home/; an empty name renders just the text paragraph.
            if (!string.IsNullOrEmpty(imageName))
            {
                builder.OpenElement(4, "img");
                builder.AddAttribute(5, "src", "Images/Home/" + imageName);
                builder.AddAttribute(6, "b-zgfzauyxeh");
                builder.CloseElement();
            }

            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "b-zgfzauyxeh");
            builder.AddContent(9, alertText);
            builder.CloseElement();

            builder.CloseElement();
        }
    }
}
