// The launcher of the stand-in host (not a part of Android): starts the app's MainLauncher
// activity in a new process, shows the page and the notification as text, numbering what can be
// tapped, and passes taps and waits on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Xamarin.Forms;

namespace Stubs
{
    public class Launcher
    {
        readonly List<System.Action> taps = new List<System.Action>();

        public static Launcher Start(Assembly app)
        {
            Host.Reset(app.GetName().Name);
            Host.Launch(app.GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));
            return new Launcher();
        }

        /// <summary>Reads a number (a tap) or "wait N" (seconds) a line, and shows the screen after each.</summary>
        public static void Run(Assembly app, TextReader input, TextWriter output)
        {
            var launcher = Start(app);
            output.WriteLine(launcher.Screen());
            for (string line; !Host.Ended && (line = input.ReadLine()) != null;)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "wait" && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
                    launcher.Wait(seconds);
                else if (words.Length == 1 && int.TryParse(words[0], out var number) && number >= 1 && number <= launcher.taps.Count)
                    launcher.Tap(number);
                else
                {
                    output.WriteLine("a number taps that view or action; wait N lets N seconds pass");
                    continue;
                }
                output.WriteLine(Host.Ended ? "the app's process has ended" : launcher.Screen());
            }
        }

        public string Screen()
        {
            taps.Clear();
            var screen = Show(Xamarin.Forms.Application.Current.MainPage);
            foreach (var notification in Host.Notifications.Posted.Values)
                screen += "\n-- notification: " + notification.Title + ": " + notification.Text + "\n"
                    + string.Join("  ", notification.Actions.Select(action => Tappable(action.ActionIntent.Send, action.Title)));
            return screen;
        }

        public void Tap(int number)
        {
            taps[number - 1]();
            Host.Wait(0);
        }

        public void Wait(double seconds) => Host.Wait(seconds);

        string Show(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.Text;
                case Image image:
                    return image.Source == null ? null : "(" + File(image.Source) + ")";
                case ImageButton button:
                    return Tappable(button.SendClicked, File(button.Source));
                case Xamarin.Forms.Button button:
                    return Tappable(button.SendClicked, button.Text);
                case Switch toggle:
                    return Tappable(() => toggle.IsToggled = !toggle.IsToggled, toggle.IsToggled ? "on" : "off");
            }
            var horizontal = element is StackLayout stack && stack.Orientation == StackOrientation.Horizontal;
            var parts = ((IElementController)element).LogicalChildren.Select(Show).Where(part => !string.IsNullOrEmpty(part));
            return string.Join(horizontal ? "  " : "\n", parts);
        }

        string Tappable(System.Action tap, string text)
        {
            taps.Add(tap);
            return "[" + taps.Count + "] " + text;
        }

        static string File(ImageSource source) => (source as FileImageSource)?.File;
    }
}
