/*
 * Checks the edge rules the user-level tests rest on: wrapping at both ends of the list,
 * favourites-only with no favourites or with a non-favourite chosen, an empty favourites file, and
 * how the notification is built below API 26 and from it.
 */
using System.IO;
using Android.OS;
using Stubs;
using Xunit;

namespace ChristmasAdults.Tests
{
    /// <summary>The rules and paths the jobs rest on.</summary>
    public class RuleTests : AppTest
    {
        [Fact]
        public void Previous_and_next_wrap_at_both_ends()
        {
            Launch();
            // Previous from the first song wraps to the last one.
            Tap("# ico_prev.png");
            Assert.StartsWith("(bg4.jpg)\nWe Wish You a Merry Christmas", Player);
            Tap("# ico_next.png");
            Assert.StartsWith("(bg1.jpg)\nDeck the Halls", Player);
        }

        [Fact]
        public void Favourites_only_uses_all_songs_without_favourites_and_skips_the_others()
        {
            Launch();
            Tap("Favourites only  #");
            // With no favourites, favourites-only still steps through every song.
            Tap("# NEXT");
            Assert.StartsWith("(bg2.jpg)\nJingle Bells", Player);
            Tap("Silent Night  #");
            // Once Silent Night is the only favourite, choosing Deck the Halls under
            // favourites-only plays Silent Night instead.
            Tap("# Deck the Halls");
            Assert.StartsWith("(bg3.jpg)\nSilent Night", Player);
        }

        [Fact]
        public void Empty_fav_file_marks_no_song()
        {
            File.WriteAllText(FavFile, "");
            Launch();
            Assert.DoesNotContain("ico_heart.png", Screen);
            Tap("Jingle Bells  #");
            Assert.Equal(",1", File.ReadAllText(FavFile));
        }

        [Fact]
        public void Below_API_26_the_service_is_started_plainly_and_its_notification_has_no_channel()
        {
            // At API 25 the notification has no channel id but still has five actions; the default
            // Q launch gives it channel01.
            Launch((BuildVersionCodes)25);
            var notification = Host.Notifications.Posted[1];
            Assert.Null(notification.ChannelId);
            Assert.Equal(5, notification.Actions.Length);
            Launch();
            Assert.Equal("channel01", Host.Notifications.Posted[1].ChannelId);
        }
    }
}
