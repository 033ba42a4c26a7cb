/*
 * Drives the app end to end the way a user would. Each test launches a new process through
 * AppTest, taps views by the bracketed numbers in the screen text, lets time pass with
 * launcher.Wait, and then checks the screen, the Player section, App's static flags or the
 * favourites file. The assertions rely on fixed numbering: song rows take 1 to 8 as name and heart
 * in turn, the player heart is 9, previous, play and next are 10 to 12, the favourites switch is
 * 13 and the notification's five actions are 14 to 18. Several waits are sized to cross the end of
 * a song.
 */
using System.IO;
using System.Linq;
using ChristmasAdults.Droid;
using Stubs;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace ChristmasAdults.Tests
{
    /// <summary>One test for each thing the app does, done as a user does it.</summary>
    public class JobTests : AppTest
    {
        /// <summary>
        /// The notification is the last part of the screen text, so tests compare it with EndsWith;
        /// {0} is its message line, which is a single space before any song sets it.
        /// </summary>
        const string Notification = "-- notification: Christmas Music: {0}\n[14] PREV  [15] STOP  [16] PLAY  [17] NEXT  [18] CLOSE";

        [Fact]
        public void Launch_shows_the_page_and_starts_the_player()
        {
            Launch();
            // Launching must hand the app's generated layout ids to FormsAppCompatActivity and
            // leave exactly one running service, the PlayerService.
            Assert.Equal(Resource.Layout.Tabbar, FormsAppCompatActivity.TabLayoutResource);
            Assert.Equal(Resource.Layout.Toolbar, FormsAppCompatActivity.ToolbarResource);
            Assert.IsType<PlayerService>(Assert.Single(Host.Services.Values));
            Assert.Contains("[10] ico_prev.png  [11] ico_play.png  [12] ico_next.png\nFavourites only  [13] off", Screen);
        }

        [Fact]
        public void Player_service_posts_its_notification_and_makes_the_first_song_current()
        {
            Launch();
            Assert.EndsWith(string.Format(Notification, " "), Screen);
            Assert.Equal("(bg1.jpg)\nDeck the Halls\n[9] ico_heart_empty.png", Player);
            // The favourites file exists right after launch and is empty, since no song is marked
            // yet.
            Assert.Equal("", File.ReadAllText(FavFile));
        }

        [Fact]
        public void Song_list_shows_the_assets_in_order()
        {
            Launch();
            Assert.StartsWith("[1] Deck the Halls  [2] ico_heart_empty.png\n[3] Jingle Bells  [4] ico_heart_empty.png\n"
                + "[5] Silent Night  [6] ico_heart_empty.png\n[7] We Wish You a Merry Christmas  [8] ico_heart_empty.png\n", Screen);
        }

        [Fact]
        public void Play_and_pause_resume_where_paused()
        {
            Launch();
            Tap("# STOP");
            Tap("# ico_play.png");
            Assert.True(App.isPlaying);
            launcher.Wait(1.5);
            Tap("# ico_pause.png");
            Assert.False(App.isPlaying);
            // Ten paused seconds must not advance the song: after resuming and one more second,
            // 0:01 remains, which counts only the 1.5 s before the pause and the 1 s after it.
            launcher.Wait(10);
            Tap("# PLAY");
            Assert.Contains("[11] ico_pause.png", Screen);
            launcher.Wait(1);
            Assert.Equal("(bg1.jpg)\nDeck the Halls\n[9] ico_heart_empty.png\n0:01", Player);
            Tap("# STOP");
            Assert.Contains("[11] ico_play.png", Screen);
            Assert.False(App.isPlaying);
            // A stopped song stays current, so five seconds later the player still shows Deck the
            // Halls rather than a following song.
            launcher.Wait(5);
            Assert.StartsWith("(bg1.jpg)\nDeck the Halls", Player);
        }

        [Fact]
        public void Previous_and_next_start_the_new_song_from_the_beginning()
        {
            Launch();
            Tap("# ico_play.png");
            launcher.Wait(2);
            Tap("# ico_pause.png");
            // Next while paused starts playback, and Jingle Bells shows 0:03 one second later, so
            // the two seconds played of Deck the Halls are not carried over.
            Tap("# ico_next.png");
            Assert.True(App.isPlaying);
            launcher.Wait(1);
            Assert.Equal("(bg2.jpg)\nJingle Bells\n[9] ico_heart_empty.png\n0:03", Player);
            Tap("# ico_pause.png");
            // PREV returns to Deck the Halls from its start, showing 0:02 after one second rather
            // than resuming at two seconds.
            Tap("# PREV");
            Assert.Contains("[11] ico_pause.png", Screen);
            launcher.Wait(1);
            Assert.Equal("(bg1.jpg)\nDeck the Halls\n[9] ico_heart_empty.png\n0:02", Player);
            Tap("# NEXT");
            Assert.StartsWith("(bg2.jpg)\nJingle Bells", Player);
            Tap("# ico_prev.png");
            Assert.StartsWith("(bg1.jpg)\nDeck the Halls", Player);
            Assert.Contains("[11] ico_pause.png", Screen);
        }

        [Fact]
        public void Chosen_song_plays_from_the_beginning()
        {
            Launch();
            Tap("# ico_play.png");
            launcher.Wait(2);
            Tap("# ico_pause.png");
            // Choosing a row while paused plays that song from its start, with the pause icon
            // back.
            Tap("# Silent Night");
            Assert.True(App.isPlaying);
            launcher.Wait(1);
            Assert.Equal("(bg3.jpg)\nSilent Night\n[9] ico_heart_empty.png\n0:04", Player);
            Assert.Contains("[11] ico_pause.png", Screen);
        }

        [Fact]
        public void Heart_of_the_player_flips_the_current_song()
        {
            Launch();
            // The pattern "Deck the Halls\n#" matches the player heart, the view on the line after
            // the title; "Deck the Halls  #" would match the row heart instead.
            Tap("Deck the Halls\n#");
            Assert.Equal("(bg1.jpg)\nDeck the Halls\n[9] ico_heart.png", Player);
            Assert.StartsWith("[1] Deck the Halls  [2] ico_heart.png", Screen);
            // Each favourite is stored as a comma followed by the song's 0-based index, so Deck
            // the Halls is ",0", and clearing the only favourite leaves an empty file.
            Assert.Equal(",0", File.ReadAllText(FavFile));
            Tap("Deck the Halls\n#");
            Assert.Equal("(bg1.jpg)\nDeck the Halls\n[9] ico_heart_empty.png", Player);
            Assert.Equal("", File.ReadAllText(FavFile));
        }

        [Fact]
        public void Heart_of_a_row_flips_that_song()
        {
            Launch();
            Tap("Silent Night  #");
            Assert.Contains("[5] Silent Night  [6] ico_heart.png", Screen);
            Assert.Equal("(bg1.jpg)\nDeck the Halls\n[9] ico_heart_empty.png", Player);
            Assert.Equal(",2", File.ReadAllText(FavFile));
        }

        [Fact]
        public void Favourites_are_kept_after_closing()
        {
            Launch();
            Tap("Jingle Bells  #");
            // CLOSE ends the process, so the second Launch must read the favourites back from the
            // file.
            Tap("# CLOSE");
            Launch();
            Assert.StartsWith("[1] Deck the Halls  [2] ico_heart_empty.png\n[3] Jingle Bells  [4] ico_heart.png\n", Screen);
            Tap("Favourites only  #");
            Tap("# PREV");
            Assert.StartsWith("(bg2.jpg)\nJingle Bells", Player);
        }

        [Fact]
        public void Favourites_only_keeps_to_the_favourites()
        {
            Launch();
            Tap("Jingle Bells  #");
            Tap("We Wish You a Merry Christmas  #");
            Tap("# Silent Night");
            Tap("Favourites only  #");
            Assert.True(App.onlyFav);
            // Silent Night is current but not a favourite, and next goes to Jingle Bells, the
            // first favourite, not to We Wish You a Merry Christmas, which follows Silent Night in
            // the list.
            Tap("# ico_next.png");
            Assert.StartsWith("(bg2.jpg)\nJingle Bells", Player);
            // Jingle Bells ends within 4.1 s, and the player moves by itself to the next
            // favourite, skipping Silent Night.
            launcher.Wait(4.1);
            Assert.StartsWith("(bg4.jpg)\nWe Wish You a Merry Christmas", Player);
            Tap("# NEXT");
            Assert.StartsWith("(bg2.jpg)\nJingle Bells", Player);
            Tap("# PREV");
            Assert.StartsWith("(bg4.jpg)\nWe Wish You a Merry Christmas", Player);
        }

        [Fact]
        public void Next_song_plays_when_one_ends_and_the_last_wraps()
        {
            Launch();
            Tap("# ico_play.png");
            // 3.1 s covers the whole of Deck the Halls, so the player has moved on to the next
            // song without a tap.
            launcher.Wait(3.1);
            Assert.StartsWith("(bg2.jpg)\nJingle Bells", Player);
            Tap("# We Wish You a Merry Christmas");
            // The end of the last song wraps to Deck the Halls, which starts fresh: one second
            // later 0:02 remains.
            launcher.Wait(6.1);
            Assert.StartsWith("(bg1.jpg)\nDeck the Halls", Player);
            launcher.Wait(1);
            Assert.EndsWith("\n0:02", Player);
        }

        [Fact]
        public void Remaining_time_counts_down_while_playing()
        {
            Launch();
            Tap("# Jingle Bells");
            launcher.Wait(1);
            Assert.EndsWith("\n0:03", Player);
            launcher.Wait(1);
            Assert.EndsWith("\n0:02", Player);
        }

        [Fact]
        public void Close_stops_the_service_and_ends_the_process()
        {
            Launch();
            Tap("# ico_play.png");
            Tap("# CLOSE");
            Assert.True(Host.Ended);
            Assert.Empty(Host.Services);
            Assert.Empty(Host.Notifications.Posted);
        }

        [Fact]
        public void Close_of_a_player_restarted_without_the_page_leaves_nothing_behind()
        {
            Launch();
            // Reclaim restarts the service in a new process without the page, so PLAY and CLOSE
            // reach it only through the notification.
            Reclaim();
            Tap("# PLAY");
            Tap("# CLOSE");
            // Two seconds after CLOSE no service has come back, and a fresh launch counts down
            // normally, showing 0:02 one second after choosing Deck the Halls.
            launcher.Wait(2);
            Assert.Empty(Host.Services);
            Host.Launch(typeof(MainActivity));
            Tap("# Deck the Halls");
            launcher.Wait(1);
            Assert.EndsWith("\n0:02", Player);
        }

        [Fact]
        public void Notification_text_changes_and_keeps_its_actions()
        {
            Launch();
            ((PlayerService)Host.Services.Values.Single()).changeNotificationMessage("Silent Night");
            Assert.EndsWith(string.Format(Notification, "Silent Night"), Screen);
        }

        [Fact]
        public void Second_launch_starts_no_second_service()
        {
            Launch();
            var activity = new MainActivity();
            // IsServiceRunning reports PlayerService as running after launch and reports false for
            // a type that is not a running service.
            Assert.True(activity.IsServiceRunning(activity, typeof(PlayerService)));
            Assert.False(activity.IsServiceRunning(activity, typeof(MainActivity)));
            var service = Host.Services.Values.Single();
            Host.Launch(typeof(MainActivity));
            Assert.Same(service, Host.Services.Values.Single());
            Tap("# CLOSE");
            Assert.False(activity.IsServiceRunning(activity, typeof(PlayerService)));
        }
    }
}
