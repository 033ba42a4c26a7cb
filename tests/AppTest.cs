using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.OS;
using ChristmasAdults;
using ChristmasAdults.Droid;
using Stubs;
using Xamarin.Forms;
using Xunit;

// The app's state is static, as in its one process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChristmasAdults.Tests
{
    /// <summary>Each test starts the app as the launcher does, in a new process with its own HOME.</summary>
    public abstract class AppTest : IDisposable
    {
        readonly string savedHome = Environment.GetEnvironmentVariable("HOME");
        readonly string home = Directory.CreateTempSubdirectory().FullName;
        protected Launcher launcher;

        protected AppTest() => Environment.SetEnvironmentVariable("HOME", home);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", savedHome);
            Directory.Delete(home, true);
        }

        protected string FavFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "fav.txt");

        protected string Screen => launcher.Screen();

        /// <summary>A new process: no song, no message handler, no service left from before.</summary>
        protected void Launch(BuildVersionCodes sdk = BuildVersionCodes.Q)
        {
            NewProcess();
            Build.VERSION.SdkInt = sdk;
            launcher = Launcher.Start(typeof(MainActivity).Assembly);
        }

        /// <summary>The system ends the process and starts the player service again in a new one, without the page.</summary>
        protected void Reclaim()
        {
            NewProcess();
            Host.Reclaim();
        }

        static void NewProcess()
        {
            App.currentSong = null;
            App.onlyFav = App.isPlaying = false;
            typeof(MessagingCenter).GetMethod("ClearSubscribers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>Taps the view or action shown where # stands in the text, e.g. "# PLAY" or "Silent Night  #".</summary>
        protected void Tap(string text)
        {
            var match = Regex.Match(Screen, Regex.Escape(text).Replace(@"\#", @"\[(\d+)]"));
            Assert.True(match.Success, "not on the screen: " + text);
            launcher.Tap(int.Parse(match.Groups[1].Value));
        }

        /// <summary>The player part of the screen: picture, name, heart and remaining time.</summary>
        protected string Player => Regex.Match(Screen, @"\(bg.*?(?=\n\[10\])", RegexOptions.Singleline).Value;
    }
}
