// Stand-in for the .NET MAUI app model on Android: MauiApp and its builder, MauiApplication (builds
// the app when the phone creates the application), MauiAppCompatActivity (shows the app's window
// on the phone's screen), and the Controls classes the app's page is made of. A View is shown by
// the stand-in's own Show, Close and Dispatch, which take the place of MAUI's platform handlers.
using Android.App;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using PlatformApi;

namespace Microsoft.Maui
{
    public interface IApplication
    {
    }

    public interface IActivationState
    {
    }

    public abstract class MauiApplication : Android.App.Application
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
        {
        }

        public static MauiApplication Current { get; private set; } = null!;
        public IApplication Application { get; private set; } = null!;

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            Current = this;
            Application = CreateMauiApp().Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    public class MauiAppCompatActivity : Activity
    {
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var window = ((Controls.Application)MauiApplication.Current.Application).OpenWindow();
            Phone.Show(((Controls.ContentPage)window.Page).Content!);
        }
    }
}

namespace Microsoft.Maui.Hosting
{
    public class MauiApp
    {
        MauiApp(IServiceProvider services)
        {
            Services = services;
        }

        public IServiceProvider Services { get; }

        public static MauiAppBuilder CreateBuilder()
        {
            return new MauiAppBuilder();
        }

        internal static MauiApp Build(IServiceCollection services)
        {
            return new MauiApp(services.BuildServiceProvider());
        }
    }

    public class MauiAppBuilder
    {
        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiApp Build()
        {
            return MauiApp.Build(Services);
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.AddSingleton<IApplication, TApp>();
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls
{
    public class Application : IApplication
    {
        protected virtual Window CreateWindow(IActivationState? activationState)
        {
            throw new NotImplementedException("The app makes its window.");
        }

        internal Window OpenWindow()
        {
            return CreateWindow(null);
        }
    }

    public class Window
    {
        public Window(Page page)
        {
            Page = page;
        }

        public Page Page { get; }
    }

    public class Page
    {
    }

    public class ContentPage : Page
    {
        public View? Content { get; set; }
    }

    public class View
    {
        /// <summary>
        /// Puts the view on the phone's screen.
        /// </summary>
        public virtual void Show()
        {
        }

        public virtual void Close()
        {
        }

        /// <summary>
        /// Runs the action on the view's UI thread.
        /// </summary>
        public virtual void Dispatch(Action action)
        {
            action();
        }
    }
}
