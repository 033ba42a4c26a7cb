using Xamarin.Forms;

namespace ChristmasAdults
{
    public class App : Application
    {
        // Shared with the player service, which runs in the same process.
        public static Song currentSong;
        public static bool onlyFav;
        public static bool isPlaying;

        public App()
        {
            MainPage = new MainPage();
        }
    }
}
