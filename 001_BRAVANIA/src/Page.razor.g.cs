#pragma warning disable 1591
namespace BRAVANIA
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.JSInterop;

    public class _Imports : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }

        [Inject] private IJSRuntime Js { get; set; }
    }
}
#pragma warning restore 1591
