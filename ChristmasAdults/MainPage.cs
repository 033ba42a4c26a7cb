/*
 * Builds one page in code: a scrollable list of song rows, then the current song's picture, name,
 * favourite button and timer, then the transport buttons and a favourites-only switch. Taps become
 * MessagingCenter messages such as Play, Next, SetFav or PlaySelected. The page redraws when
 * messages come back: SongsList rebuilds the rows, RefreshCurrentSong shows a song, and Timer and
 * PlayBtn set text and icon. App's static fields carry the rest: isPlaying is read and flipped
 * here, onlyFav is only written, and currentSong is only read.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace ChristmasAdults
{
    /// <summary>
    /// The song list and the player. It talks to PlayerService only through MessagingCenter, with
    /// the sender "MyApp".
    /// </summary>
    public class MainPage : ContentPage
    {
        readonly StackLayout songsList = new StackLayout();
        /// <summary>
        /// Pairs each row's heart button with its song, so ShowHearts can repaint every heart from
        /// that song's FavImage. ShowSongs empties and refills it together with the rows.
        /// </summary>
        readonly Dictionary<ImageButton, Song> hearts = new Dictionary<ImageButton, Song>();
        readonly Image picture = new Image();
        readonly Label songName = new Label();
        readonly ImageButton favBtn = new ImageButton();
        readonly Label timer = new Label();
        /// <summary>
        /// Kept as a field, unlike the previous and next buttons, because ShowPlaying, its own
        /// click handler and the PlayBtn message all change its icon.
        /// </summary>
        readonly ImageButton playBtn = new ImageButton { Source = "ico_play.png" };

        public MainPage()
        {
            var prevBtn = new ImageButton { Source = "ico_prev.png" };
            var nextBtn = new ImageButton { Source = "ico_next.png" };
            var onlyFav = new Switch();

            prevBtn.Clicked += (sender, e) =>
            {
                MessagingCenter.Send<string, string>("MyApp", "Prev", "");
                ShowPlaying();
            };
            nextBtn.Clicked += (sender, e) =>
            {
                MessagingCenter.Send<string, string>("MyApp", "Next", "");
                ShowPlaying();
            };
            playBtn.Clicked += (sender, e) =>
            {
                // The message is picked from the flag before the flag is flipped. With isPlaying
                // false, a tap sends Play, then sets the flag true and shows the pause icon. No
                // reply is awaited.
                MessagingCenter.Send<string, string>("MyApp", App.isPlaying ? "Pause" : "Play", "");
                App.isPlaying = !App.isPlaying;
                playBtn.Source = App.isPlaying ? "ico_pause.png" : "ico_play.png";
            };
            // Sends App.currentSong as it stands, which is null until something assigns it.
            favBtn.Clicked += (sender, e) => MessagingCenter.Send<string, Song>("MyApp", "SetFav", App.currentSong);
            onlyFav.Toggled += (sender, e) => App.onlyFav = e.Value;

            MessagingCenter.Subscribe<string, List<Song>>(this, "SongsList", (sender, songs) => ShowSongs(songs));
            // Shows the song that was sent, but does not set App.currentSong. ShowHearts paints
            // favBtn from App.currentSong, so that button follows the shared field rather than
            // this message.
            MessagingCenter.Subscribe<string, Song>(this, "RefreshCurrentSong", (sender, song) =>
            {
                picture.Source = song.Picture;
                songName.Text = song.SimpleName;
                ShowHearts();
            });
            MessagingCenter.Subscribe<string, string>(this, "Timer", (sender, time) => timer.Text = time);
            // The icon name comes from the message and changes only the image; App.isPlaying keeps
            // its value.
            MessagingCenter.Subscribe<string, string>(this, "PlayBtn", (sender, icon) => playBtn.Source = icon);

            Content = new StackLayout
            {
                Children =
                {
                    new ScrollView { Content = songsList },
                    picture,
                    songName,
                    favBtn,
                    timer,
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { prevBtn, playBtn, nextBtn } },
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = "Favourites only" }, onlyFav } },
                }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Asks for the list on every appearance. The answer arrives later through the
            // SongsList subscription.
            MessagingCenter.Send<string, string>("MyApp", "GetSongs", "");
        }

        // The service plays the new song at once.
        void ShowPlaying()
        {
            App.isPlaying = true;
            playBtn.Source = "ico_pause.png";
        }

        void ShowSongs(List<Song> songs)
        {
            // Both collections are cleared first. A repeated SongsList message then replaces the
            // rows instead of adding a second copy, and no heart is left for a song that is gone.
            songsList.Children.Clear();
            hearts.Clear();
            foreach (var song in songs)
            {
                var name = new Button { Text = song.SimpleName };
                var heart = new ImageButton();
                // Each lambda captures that pass's song, because a foreach variable is fresh on
                // every pass, so each row acts on its own song.
                name.Clicked += (sender, e) =>
                {
                    MessagingCenter.Send<string, Song>("MyApp", "PlaySelected", song);
                    ShowPlaying();
                };
                heart.Clicked += (sender, e) =>
                {
                    MessagingCenter.Send<string, Song>("MyApp", "SetFavFromList", song);
                    // Repaints as soon as Send returns, showing whatever FavImage values the songs
                    // hold at that moment.
                    ShowHearts();
                };
                hearts[heart] = song;
                songsList.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, heart } });
            }
            ShowHearts();
        }

        // The service flips Fav and FavImage on the Song objects themselves.
        void ShowHearts()
        {
            foreach (var heart in hearts)
                heart.Key.Source = heart.Value.FavImage;
            // With no current song, the favourite button keeps its previous image, which is none
            // at first.
            if (App.currentSong != null)
                favBtn.Source = App.currentSong.FavImage;
        }
    }
}
