using Microsoft.AspNetCore.Components.WebView.Maui;
using BRAVANIA.FENTEFEN.Views;

namespace BRAVANIA;

/// <summary>
/// The app's one window shows a web view whose root is RouteLayout, the app's own router.
/// </summary>
public class App : Application
{
    protected override Window CreateWindow(IActivationState? activationState)
    {
        var blazorWebView = new BlazorWebView { HostPage = "wwwroot/index.html" };
        blazorWebView.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(RouteLayout) });
        return new Window(new ContentPage { Content = blazorWebView });
    }
}
