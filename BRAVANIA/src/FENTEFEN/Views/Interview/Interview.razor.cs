/*
 * Runs a two-page introduction inside an Android-hosted Blazor view, with a page field that both
 * the Next action and the hardware back handler read and change. Back on page one closes the
 * activity; back on page two returns to page one. Next on page two saves the settings model and
 * routes to /Permission, or to /Home when permission is already granted.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using BRAVANIA.FENTEFEN.Libraries;
using Android.App;
using Android.Graphics;

namespace BRAVANIA.FENTEFEN.Views.Interview;

/// <summary>
/// Interview start page
/// </summary>
public partial class Interview : ComponentBase
{
    [Inject] private IJSRuntime Js { get; set; }

    public static Interview _Interview;

    private enum PageNumber{
        One = 1,
        Two = 2,
    }

    ASModel ApplicationSetting;
    private PageNumber _PageNumber = PageNumber.One;

    public Interview()
    {
        _Interview = this;

        ApplicationSetting = new ASModel();

        // Assigned in the constructor, so whichever page was built last owns the shared back
        // handler.
        RouteLayout.OnBackClicked = () =>
        {
            if(_PageNumber == PageNumber.One)
            {
                MainActivity._MainActivity.Finish();
                return;
            }

            _PageNumber = PageNumber.One;
            // Needed because this change comes from outside the component's own event handling,
            // which would otherwise not re-render.
            StateHasChanged();
        };
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if(firstRender)
        {
            MainActivity.SetNavigationBackGround(Color.White);
            MainActivity.SetStatusBackGround(Color.White);
        }
    }

    void StartApplication()
    {
        // Settings are saved before any routing, so they persist whichever route follows.
        ApplicationSetting.SaveData();
        
        if(!MainActivity.IsPermissionGranted())
        {
            RouteLayout.Router.NavigationTo("/Permission");
            return;
        }
        
        RouteLayout.Router.NavigationTo("/Home");
    }

    void OnNextClicked()
    {
        // On page one, Next only switches pages; a second press on page two starts the
        // application.
        if(_PageNumber == PageNumber.One)
        {
            _PageNumber = PageNumber.Two;
            return;
        }

        StartApplication();
    }
}
