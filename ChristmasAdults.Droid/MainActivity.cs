/*
 * Starts the Xamarin.Forms app in a portrait-only Android activity, initializing Essentials, the
 * ad SDK and Forms before loading App. It then starts PlayerService unless a scan of running
 * services finds it already running. A "CLOSE" message under "MyApp" ends the whole process.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.OS;
using Xamarin.Essentials;

namespace ChristmasAdults.Droid
{
    [Activity(Label = "Christmas Songs Offline", Icon = "@mipmap/ic_launcher", Theme = "@style/MainTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation  ,  ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        Intent PlayerIntent;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Set before LoadApplication, which builds the tab bar and toolbar from these layouts.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            //Google Ad Mob
            Android.Gms.Ads.MobileAds.Initialize(this.ApplicationContext, "ca-app-pub-0000000000000000~0000000000");
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());



            if (!IsServiceRunning(this, typeof(PlayerService)))
            {
                PlayerIntent = new Intent(this, typeof(PlayerService));
                // From Android 8.0 a background start is restricted, so the foreground variant is
                // used there.
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                {
                    this.StartForegroundService(PlayerIntent);
                }
                else
                {
                    this.StartService(PlayerIntent);
                }
            }




            // Any string sender matches; the handler kills this app's own process rather than just
            // finishing the activity.
            Xamarin.Forms.MessagingCenter.Subscribe<string, string>("MyApp", "CLOSE", (sender, arg) =>
            {
                

                var pid = Android.OS.Process.MyPid();

                Android.OS.Process.KillProcess(pid);
            });
        }



        public bool IsServiceRunning(Context context, System.Type serviceClass)
        {
            var manager = (ActivityManager)context.GetSystemService(Context.ActivityService);
            // Int32.MaxValue places no limit on how many services are returned.
            foreach (var service in manager.GetRunningServices(Int32.MaxValue))
            {
                // A suffix match, so a class named "MyPlayerService" would also count as
                // "PlayerService".
                if (service.Process == context.PackageName && service.Service.ClassName.EndsWith(serviceClass.Name))
                    return true;
            }
            return false;
        }

    }
}
