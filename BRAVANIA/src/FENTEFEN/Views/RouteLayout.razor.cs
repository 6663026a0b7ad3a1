/*
 * Serves as the app's root page at "/", holding the current view path in a string and rendering
 * one child component for it. Initialization registers two silent notification channels, then
 * chooses the start view from the first-login flag and the permission check. Views navigate
 * through NavigationTo on the static Router and install back-key behaviour through the static
 * OnBackClicked.
 */
namespace BRAVANIA.FENTEFEN.Views;

using System;
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using BRAVANIA.FENTEFEN.Libraries;

[Route("/")]
public class RouteLayout : ComponentBase
{
    /// <summary>
    /// Set to the most recently constructed instance, which views call NavigationTo through.
    /// </summary>
    public static RouteLayout Router;
    public static Action OnBackClicked;

    string route = "/Home";

    [Inject] private IJSRuntime Js { get; set; }

    public RouteLayout()
    {
        Router = this;
        // The lambda reads OnBackClicked when the key is pressed, so a view that reassigns it
        // later still receives the back key.
        MainActivity.OnBackClick = () => { OnBackClicked(); };
    }

    protected override void OnInitialized()
    {
        base.OnInitialized();

        CreateChannels();


        // A first login goes to the interview view before any permission check.
        if (ASModel.IsFirstLogin)
        {
            NavigationTo("/Interview");
        }
        else
        {
            if (MainActivity.IsPermissionGranted())
            {
                NavigationTo("/Home");
            }
            else
            {
                NavigationTo("/Permission");
            }
        }
    }

    public void NavigationTo(string url)
    {
        // StateHasChanged queues a rerender, so BuildRenderTree picks up the new path; a path with
        // no matching case renders an empty page.
        route = url;
        StateHasChanged();
    }

    void CreateChannels()
    {
        NotificationChannel manualChannel = new NotificationChannel(
            "ManualDownload",
            "Manual Squirrel Download Manager Chanhel",
            NotificationImportance.Default);
        manualChannel.SetSound(null, null);
        manualChannel.EnableVibration(false);
        manualChannel.EnableLights(false);
        // Bubbles exist only from API 29, so older devices skip this call.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
        {
            manualChannel.SetAllowBubbles(false);
        }
        manualChannel.SetShowBadge(false);


        NotificationChannel queueChannel = new NotificationChannel(
            "QueueDownload",
            "Queue Squirrel Download Manager Chanhel",
            NotificationImportance.Default);
        queueChannel.SetSound(null, null);
        queueChannel.EnableVibration(false);
        queueChannel.EnableLights(false);
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
        {
            queueChannel.SetAllowBubbles(false);
        }
        queueChannel.SetShowBadge(false);

        NotificationManager manager = (NotificationManager)MainActivity._MainActivity.GetSystemService(Context.NotificationService);
        // On Android, creating a channel whose ID already exists does not reset its sound,
        // vibration or light settings, so repeating this on each initialization leaves them as
        // they were.
        manager.CreateNotificationChannel(manualChannel);
        manager.CreateNotificationChannel(queueChannel);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        switch (route)
        {
            case "/Permission":
                // Each case uses its own sequence number, so the renderer's diff treats a route
                // change as removing one child and inserting another.
                builder.OpenComponent<Permission.Permission>(0);
                builder.CloseComponent();
                break;
            case "/Home":
                builder.OpenComponent<Home.Home>(1);
                builder.CloseComponent();
                break;
            case "/Setting":
                builder.OpenComponent<Setting.Setting>(2);
                builder.CloseComponent();
                break;
            case "/Search":
                builder.OpenComponent<Search.Search>(3);
                builder.CloseComponent();
                break;
            case "/Interview":
                builder.OpenComponent<Interview.Interview>(4);
                builder.CloseComponent();
                break;
            case "/WhatsNew":
                builder.OpenComponent<WhatsNew.WhatsNew>(5);
                builder.CloseComponent();
                break;
        }
    }
}
