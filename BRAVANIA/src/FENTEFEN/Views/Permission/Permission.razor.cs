/*
 * Requests storage permission and sends the user to /Home as soon as it is granted, immediately if
 * it already is. Pressing the button asks for permission and starts a background thread that
 * checks once a second; navigation from that thread goes through InvokeAsync onto the component's
 * dispatcher. LoopStatus is shared by the thread, StartLoop and Dispose, and clearing it ends the
 * polling.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BRAVANIA.FENTEFEN.Libraries;
using Android.Graphics;
using Android.App;

namespace BRAVANIA.FENTEFEN.Views.Permission;

/// <summary>
/// Storage permission request page
/// </summary>
public partial class Permission : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime Js { get; set; }

    /// <summary>
    /// True while a polling thread runs; read by the thread on every pass.
    /// </summary>
    bool LoopStatus = false;

    public Permission()
    {
        if(MainActivity.IsPermissionGranted())
        {
            RouteLayout.Router.NavigationTo("/Home");
        }

        permissionPage = new PermissionPage();

        RouteLayout.OnBackClicked = () =>
        {
            MainActivity._MainActivity.Finish();
        };
    }

    protected override void OnAfterRender(bool firstRender)
    {
        MainActivity.SetNavigationBackGround(Color.White);
        MainActivity.SetStatusBackGround(Color.White);
    }

    void StartLoop()
    {
        // Keeps repeated button presses from starting extra polling threads while one is running.
        if(LoopStatus == false)
        {
            LoopStatus = true;

            new Thread(() =>
            {
                do
                {
                    if(MainActivity.IsPermissionGranted())
                    {
                        // Cleared before navigating so the loop ends after this pass.
                        LoopStatus = false;

                        InvokeAsync(() => {
                            RouteLayout.Router.NavigationTo("/Home");
                        });
                    }

                    // The sleep also runs after a grant, so the thread exits about one second
                    // after it navigates.
                    Thread.Sleep(1000);
                }
                while(LoopStatus);
                
                return;
            })
            {IsBackground = true}.Start();
        }
    }

    void OnPermissionClicked()
    {
        MainActivity.TakePermission();
        StartLoop();
    }

    /// <summary>
    /// Leaving the page ends the loop.
    /// </summary>
    public void Dispose()
    {
        // The thread notices this at its next check, up to one second later.
        LoopStatus = false;
    }

    PermissionPage permissionPage;
}
