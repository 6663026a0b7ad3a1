// Stand-in for .NET MAUI's BlazorWebView. A browser page is the phone's screen: the web view serves
// the app's wwwroot at / on 127.0.0.1 (port: PlatformApi.Phone.WebViewPort) and runs its root
// components as interactive Blazor Server components. Its page script (_framework/blazor.webview.js,
// the name the host page loads) starts Blazor and attaches each root component at its selector.
// On a phone the web view's dispatcher is the UI thread, one for every page it shows; here each
// page's Blazor circuit is handed the web view's one dispatcher, and work that Android runs on the
// main thread runs on it too.
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using PlatformApi;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
    public class BlazorWebView : View
    {
        WebApplication? host;
        readonly Dispatcher mainThread = Dispatcher.CreateDefault();

        public string HostPage { get; set; } = "";
        public List<RootComponent> RootComponents { get; } = new();

        public override void Show()
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseStaticWebAssets();
            builder.WebHost.UseUrls($"http://127.0.0.1:{Phone.WebViewPort}");
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.AspNetCore.DataProtection", LogLevel.Error);
            builder.Services.AddSingleton(this);
            builder.Services.Configure<HubOptions>(options => options.AddFilter(new MainThreadFilter(mainThread)));
            builder.Services.AddServerSideBlazor(options =>
            {
                options.DetailedErrors = true;
                options.RootComponents.RegisterForJavaScript<WebViewRoot>("webview-root");
            });
            host = builder.Build();
            var page = host.Environment.WebRootFileProvider.GetFileInfo(Path.GetRelativePath("wwwroot", HostPage));
            host.MapGet("/", () => Results.Stream(page.CreateReadStream(), "text/html"));
            host.MapGet("/_framework/blazor.webview.js", () => Results.Text(PageScript(), "text/javascript"));
            host.UseStaticFiles();
            host.MapBlazorHub();
            host.Start();
            Phone.Print($"[screen] the app's screen: open {host.Urls.First()}/ in a browser");
        }

        public override void Close()
        {
            host?.StopAsync();
            host = null;
        }

        public override void Dispatch(Action action)
        {
            mainThread.InvokeAsync(action).ContinueWith(task => Console.Error.WriteLine(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        string PageScript()
        {
            var selectors = JsonSerializer.Serialize(RootComponents.Select(root => root.Selector));
            return $$"""
                (() => {
                    const script = document.createElement('script');
                    script.src = '_framework/blazor.server.js';
                    script.setAttribute('autostart', 'false');
                    script.onload = async () => {
                        await Blazor.start();
                        const selectors = {{selectors}};
                        for (let index = 0; index < selectors.length; index++)
                            await Blazor.rootComponents.add(document.querySelector(selectors[index]), 'webview-root', { index });
                    };
                    document.body.appendChild(script);
                })();
                """;
        }
    }

    public class RootComponent
    {
        public string? Selector { get; set; }
        public Type? ComponentType { get; set; }
    }

    /// <summary>
    /// Gives each new circuit the web view's dispatcher in place of its own, as soon as the page has
    /// started the circuit and before it renders anything.
    /// </summary>
    class MainThreadFilter(Dispatcher mainThread) : IHubFilter
    {
        public async ValueTask<object?> InvokeMethodAsync(HubInvocationContext invocationContext, Func<HubInvocationContext, ValueTask<object?>> next)
        {
            var result = await next(invocationContext);
            if (invocationContext.HubMethodName == "StartCircuit")
            {
                foreach (var handle in invocationContext.Context.Items.Values)
                {
                    var circuit = handle?.GetType().GetProperty("CircuitHost")?.GetValue(handle);
                    var renderer = circuit?.GetType().GetProperty("Renderer")?.GetValue(circuit);
                    renderer?.GetType().GetField("<Dispatcher>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(renderer, mainThread);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// What the page script attaches for each root component: it renders that component.
    /// </summary>
    public class WebViewRoot : ComponentBase
    {
        [Inject] private BlazorWebView WebView { get; set; } = null!;
        [Parameter] public int Index { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent(0, WebView.RootComponents[Index].ComponentType!);
            builder.CloseComponent();
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        /// <summary>
        /// The stand-in web view registers its Blazor services in its own web host when it is
        /// shown, so there is nothing to add to the app's services.
        /// </summary>
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            return services;
        }
    }
}
