// Stand-ins of the outside code the app starts with: Xamarin.Forms' Android platform
// (FormsAppCompatActivity, Forms.Init and the platform services it installs), Xamarin.Essentials'
// Android part and the Google Mobile Ads SDK (an ad service: it does nothing here). Xamarin.Forms
// itself is the real package.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Only sets Application.Current here; the real Xamarin.Forms method also sets up the
        /// Android renderers and shows the app's main page.
        /// </summary>
        protected void LoadApplication(Application application) => Application.Current = application;

        protected override void OnResume() => Application.Current.MainPage.SendAppearing();
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>Runs timers and main-thread work on the host's queue.</summary>
        class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;

            public string RuntimePlatform => Device.Android;

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            public void BeginInvokeOnMainThread(Action action) => Host.Post(0, action);

            public void StartTimer(TimeSpan interval, Func<bool> callback) =>
                Host.Post((long)interval.TotalMilliseconds, () =>
                {
                    if (callback())
                        StartTimer(interval, callback);
                });

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            /// <summary>
            /// These members throw here, while Xamarin.Forms on Android implements them; for
            /// example, OpenUriAction opens the link and GetNamedSize returns a font size.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>
        /// Empty here; the real Xamarin.Essentials call keeps the activity and registers lifecycle
        /// callbacks for later Essentials use.
        /// </summary>
        public static void Init(global::Android.App.Activity activity, Bundle bundle)
        {
        }
    }
}

namespace Android.Gms.Ads
{
    public static class MobileAds
    {
        public static void Initialize(Context context, string applicationCode)
        {
        }
    }
}
