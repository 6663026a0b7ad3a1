using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using BRAVANIA.FENTEFEN.Libraries;
using BRAVANIA.FENTEFEN.Solutions;
using BRAVANIA.FENTEFEN.Views.Shared;
using Android.Graphics;

namespace BRAVANIA.FENTEFEN.Views.Setting;

/// <summary>
/// Setting page: the queue timer's clocks, cleaning the cache and reporting a bug
/// </summary>
public partial class Setting : ComponentBase
{
    [Inject] private IJSRuntime Js { get; set; }

    SettingPage settingPage;

    /// <summary>
    /// ASModel reads the settings file asynchronously, so the clocks are shown, and can be saved,
    /// only once it has had time to load. A save before that would write the defaults over the
    /// file.
    /// </summary>
    bool IsLoaded;

    public Setting()
    {
        settingPage = new SettingPage();

        // Back first closes the bug report, then goes home.
        RouteLayout.OnBackClicked = OnBackClicked;
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if(firstRender)
        {
            MainActivity.SetNavigationBackGround(Color.White);
            MainActivity.SetStatusBackGround(Color.Rgb(44, 44, 44));

            // The same wait Home and WhatsNew give a new ASModel before they read it.
            new Thread(() =>
            {
                Thread.Sleep(1500);
                InvokeAsync(() =>
                {
                    IsLoaded = true;
                    StateHasChanged();
                });
            }).Start();
        }
    }

    void OnBackClicked()
    {
        if(!ReportBug._ReportBug.HideView())
        {
            RouteLayout.Router.NavigationTo("/Home");
        }
    }

    void OnStartClockClicked()
    {
        settingPage.ApplicationSetting.QueueStartClock = !settingPage.ApplicationSetting.QueueStartClock;
        settingPage.ApplicationSetting.SaveData();
    }

    void OnStopClockClicked()
    {
        settingPage.ApplicationSetting.QueueStopClock = !settingPage.ApplicationSetting.QueueStopClock;
        settingPage.ApplicationSetting.SaveData();
    }

    /// <summary>
    /// The time input gives "HH:mm" on a 24-hour clock, or nothing when it is cleared.
    /// </summary>
    void OnStartTimeChanged(ChangeEventArgs e)
    {
        if(TimeOnly.TryParse(e.Value?.ToString(), out TimeOnly time))
        {
            settingPage.ApplicationSetting.StartHour = time.Hour;
            settingPage.ApplicationSetting.StartMinute = time.Minute;
            settingPage.ApplicationSetting.SaveData();
        }
    }

    void OnStopTimeChanged(ChangeEventArgs e)
    {
        if(TimeOnly.TryParse(e.Value?.ToString(), out TimeOnly time))
        {
            settingPage.ApplicationSetting.StopHour = time.Hour;
            settingPage.ApplicationSetting.StopMinute = time.Minute;
            settingPage.ApplicationSetting.SaveData();
        }
    }

    /// <summary>
    /// Deletes the files in the cache that no single download or queue item names as its temp
    /// file, such as the leftovers of deleted items.
    /// </summary>
    void ClearCache()
    {
        if(settingPage.LoadingDisplay)
        {
            return;
        }
        settingPage.LoadingDisplay = true;

        new Thread(async () =>
        {
            var TempNames = (await DefaultDownloadManagement.ReadList(0)).Select(x => x.TempName)
                .Concat((await QueueDownloadManagement.ReadList(0)).Select(x => x.TempName)).ToList();
            foreach(string file in Directory.GetFiles(FileSystem.CacheDirectory))
            {
                if(!TempNames.Contains(Path.GetFileName(file)))
                {
                    File.Delete(file);
                }
            }

            await InvokeAsync(() =>
            {
                settingPage.LoadingDisplay = false;
                StateHasChanged();
                AlertBox.alertBox.ShowAlert("Useless cache files cleared", "ic_trash.svg");
            });
        }).Start();
    }
}
