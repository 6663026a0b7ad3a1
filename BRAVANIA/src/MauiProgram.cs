/*
 * Builds the MAUI app, whose window comes from App, with the Blazor web view's services
 * registered.
 */
using Microsoft.Extensions.DependencyInjection;

namespace BRAVANIA;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();
        builder.Services.AddMauiBlazorWebView();
        return builder.Build();
    }
}
