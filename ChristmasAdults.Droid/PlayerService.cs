/*
 * Plays the MP3 assets bundled under "files" as an Android foreground service and keeps a
 * favourites list in a comma-separated file. The constructor builds the song list from the asset
 * names and marks favourites from that file. OnCreate starts the foreground notification and
 * subscribes to MessagingCenter messages under "MyApp", while notification buttons come back
 * through OnStartCommand. Both routes call Play, Pause, Prev and Next, which share
 * App.currentSong, the seek position and the one MediaPlayer. Destroy releases the player, removes
 * the notification and unsubscribes the handlers.
 */
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Android.Media;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Android.Content.Res;

namespace ChristmasAdults.Droid
{
    [Service]
    public class PlayerService : Android.App.Service
    {
        /// <summary>
        /// Id of the notification channel created on Android O and later; the newer builder must be
        /// given the same id.
        /// </summary>
        string CHANNEL_ID = "channel01";
        private Android.App.NotificationChannel channel;
        private Android.App.Notification notification;
        /// <summary>
        /// Asset names listed under "files"; a song's Index is its position in this array.
        /// </summary>
        String[] mediaFiles;
        List<Song> songs;
        /// <summary>
        /// The songs marked as favourites, rebuilt by setSongsFav; when it is non-empty and
        /// App.onlyFav is set, navigation moves through it instead of the full list.
        /// </summary>
        List<Song> songsFav = new List<Song>();
        MediaPlayer mediaPlayer;
        /// <summary>
        /// Playback position in milliseconds saved by Pause and applied by Play; every path that
        /// starts a different song sets it back to 0 so that song starts from the beginning.
        /// </summary>
        int seek;
        /// <summary>
        /// Kept after OnCreate so changeNotificationMessage can rebuild the notification with new
        /// text.
        /// </summary>
        Notification.Builder builder;
        public PlayerService()
        {
            
            songs = new List<Song>();
            mediaPlayer = new MediaPlayer();
            // Moving to the next song at the end of a track is driven by this event.
            mediaPlayer.Completion += (sender, e) => OnCompletion();
            
            mediaFiles = Android.App.Application.Context.Assets.List("files");

            // This also creates the favourites file if it does not exist yet, so setFav can later
            // read it without checking.
            var favSongs = getFav();

            
            int i = 0;
            if (songs.Count == 0)
            {
                foreach (var it in mediaFiles)
                {
                    // The name "a_b.mp3" gives SimpleName "a b", and index 0 gives Picture
                    // "bg1.jpg". A song is a favourite when its index, as text, is one of the
                    // stored entries; Array.Find returns null when none matches.
                    songs.Add(new Song
                    {
                        Index = i,
                        Name = it,
                        SimpleName = it.Replace("_", " ").Replace(".mp3", ""),
                        Picture = "bg" + (i+1) +".jpg",
                        Fav = string.IsNullOrEmpty(Array.Find(favSongs, el => el == i.ToString())) ? false: true,
                        FavImage = string.IsNullOrEmpty(Array.Find(favSongs, el => el == i.ToString())) ? "ico_heart_empty.png" : "ico_heart.png"
                    });
                    i++;
                }
            }
            // Fills songsFav from the Fav flags that were just read.
            setSongsFav();


        }

        public void setSongsFav()
        {
            // FindAll returns an empty list when nothing matches, so removing the last favourite
            // empties songsFav and navigation falls back to the full list.
            var items = songs.FindAll(el => el.Fav == true);
            if (items != null) songsFav = items;
        }

        /// <summary>
        /// Returns the stored song indexes as strings. If the file is missing, it writes an empty
        /// file in the documents folder and returns an empty array.
        /// </summary>
        public string[] getFav()
        {
            string fileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "fav.txt");
            var favSongs = new String[]{};

            if (System.IO.File.Exists(fileName))
            {
                favSongs = System.IO.File.ReadAllText(fileName).Split(",");
            }
            else
            {
                System.IO.File.WriteAllText(fileName, string.Join(",", favSongs));
            }
            return favSongs;
        }

        /// <summary>
        /// Rewrites the favourites file with the index added for "add" or removed for any other
        /// action. Union drops duplicates, so a file holding "2,5" stays "2,5" after adding 5 and
        /// becomes "5" after removing 2.
        /// </summary>
        public void setFav(int _Index, string _action)
        {
            string fileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "fav.txt");
            string[] favSongs;
            var addToList = new String[] { _Index.ToString() };
            favSongs = System.IO.File.ReadAllText(fileName).Split(",");

            if (_action == "add")
                favSongs = favSongs.Union(addToList).ToArray();
            else
                favSongs = favSongs.Where(el => el != _Index.ToString()).ToArray();

            System.IO.File.WriteAllText(fileName, string.Join(",", favSongs));

        }


        /// <summary>
        /// Returning null means no client can bind; the service is driven only by start intents and
        /// MessagingCenter messages.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
           
            return null;
        }

        [Obsolete]
        public override void OnCreate()
        {
            
            base.OnCreate();

            // SingleTop lets a tap on the notification bring back the existing MainActivity rather
            // than stack a new copy.
            var i = new Intent(this, typeof(MainActivity));
            i.SetFlags(ActivityFlags.SingleTop);
            var pendingIntent = PendingIntent.GetActivity(ApplicationContext, 0, i, PendingIntentFlags.UpdateCurrent);

            // Channels and the builder constructor that takes a channel id exist only from Android
            // O, so older versions build the same notification without them.
            if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
               
                channel = new NotificationChannel(CHANNEL_ID, "PlayerService", NotificationImportance.Default);
                // Clearing the channel sound keeps notification updates silent.
                channel.SetSound(null, null);
                ((NotificationManager)GetSystemService(Android.Content.Context.NotificationService)).CreateNotificationChannel(channel);

                builder = new Notification.Builder(this, CHANNEL_ID)
                       .SetContentTitle("Christmas Music")
                       .SetSmallIcon(Resource.Drawable.icon_music)
                       .AddAction(BuildPrevServiceAction())
                       .AddAction(BuildStopServiceAction())
                       .AddAction(BuildPlayServiceAction())
                       .AddAction(BuildNextServiceAction())
                       .AddAction(BuildCloseServiceAction())
                       .SetStyle(new Notification.MediaStyle())
                       .SetContentText(" ")
                       .SetVisibility(NotificationVisibility.Secret)
                       .SetPriority(1)
                       .SetContentIntent(pendingIntent);

            }
            else
            {

                builder = new Notification.Builder(this)
                      .SetContentTitle("Christmas Music")
                      .SetSmallIcon(Resource.Drawable.icon_music)
                      .AddAction(BuildPrevServiceAction())
                      .AddAction(BuildStopServiceAction())
                      .AddAction(BuildPlayServiceAction())
                      .AddAction(BuildNextServiceAction())
                      .AddAction(BuildCloseServiceAction())
                      .SetStyle(new Notification.MediaStyle())
                      .SetContentText(" ")
                      .SetVisibility(NotificationVisibility.Secret)
                      .SetPriority(1)
                      .SetContentIntent(pendingIntent);

            }

            // Id 1 is used throughout this class: changeNotificationMessage uses it to replace the
            // notification and Destroy uses it to cancel it.
            notification = builder.Build();
            StartForeground(1, notification);

            


            // Answers a song-list request by sending the full list, favourites included, as
            // "SongsList".
            MessagingCenter.Subscribe<string, string>("MyApp", "GetSongs", (sender, arg) => {
                MessagingCenter.Send<string, List<Song>>("MyApp", "SongsList", songs); 
            });

            MessagingCenter.Subscribe<string, string>("MyApp", "Play", (sender, arg) => Play());
            MessagingCenter.Subscribe<string, string>("MyApp", "Pause", (sender, arg) => Pause());
            MessagingCenter.Subscribe<string, string>("MyApp", "Prev", (sender, arg) => Prev());
            MessagingCenter.Subscribe<string, string>("MyApp", "Next", (sender, arg) => Next());
            
            // Starting a chosen song clears the saved position, so the song plays from the
            // beginning rather than from where the previous one was paused.
            MessagingCenter.Subscribe<String, Song>("MyApp", "PlaySelected", (sender, arg) =>
            {
                this.seek = 0;
                App.currentSong = arg;
                Play();
            });

           

            // Defaults to the first asset when nothing is selected yet; this needs at least one
            // file under "files", because ElementAt throws on an empty list.
            if (App.currentSong == null)
            {
                App.currentSong = songs.ElementAt(0);
                MessagingCenter.Send<String, Song>("MyApp", "RefreshCurrentSong", App.currentSong);
            }

            // Toggles the song's favourite state in memory and in the file, makes it the current
            // song and asks the UI to refresh it.
            MessagingCenter.Subscribe<String, Song>("MyApp", "SetFav", (sender, arg) =>
            {
                
                if (arg.Fav == false)
                {
                    arg.Fav = true;
                    arg.FavImage = "ico_heart.png";
                    setFav(arg.Index, "add");
                }
                else
                {
                    arg.Fav = false;
                    arg.FavImage = "ico_heart_empty.png";
                    setFav(arg.Index, "rmv");
                }
                App.currentSong = arg;
                MessagingCenter.Send<String, Song>("MyApp", "RefreshCurrentSong", arg);
                setSongsFav();

            });
            // Toggles the favourite like "SetFav" but leaves App.currentSong unchanged and sends
            // no refresh.
            MessagingCenter.Subscribe<String, Song>("MyApp", "SetFavFromList", (sender, arg) =>
            {

                if (arg.Fav == false)
                {
                    arg.Fav = true;
                    arg.FavImage = "ico_heart.png";
                    setFav(arg.Index, "add");
                }
                else
                {
                    arg.Fav = false;
                    arg.FavImage = "ico_heart_empty.png";
                    setFav(arg.Index, "rmv");
                }
                setSongsFav();

            });




        }

        /// <summary>
        /// In favourites-only mode a song that is not a favourite is not played; Next moves to a
        /// favourite instead and plays it.
        /// </summary>
        void Play()
        {
            if (songsFav.Count > 0 && App.onlyFav && App.currentSong.Fav == false)
            {
                Next();
                return;
            }
            // Reset returns the player to its idle state so it can take a new data source whether
            // it was playing, paused or stopped.
            mediaPlayer.Reset();

            AssetFileDescriptor file = ApplicationContext.Assets.OpenFd("files/" + App.currentSong.Name);
            mediaPlayer.SetDataSource(file.FileDescriptor, file.StartOffset, file.Length);
            // The descriptor is closed once SetDataSource has its offset and length.
            file.Close();

            // Prepare is synchronous, so the seek and Start below run on a player that is ready.
            mediaPlayer.Prepare();

            if(seek!=0)
                mediaPlayer.SeekTo(this.seek);

            MessagingCenter.Send<String, Song>("MyApp", "RefreshCurrentSong", App.currentSong);
            mediaPlayer.Start();
            // Sends the remaining time once a second. The timer stops itself as soon as the player
            // is not playing or has been released.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (mediaPlayer?.IsPlaying == true)
                {
                    // For a duration of 185000 ms at position 60400 ms, 124.6 seconds remain,
                    // which rounds to 125 and is sent as "2:05".
                    TimeSpan t = TimeSpan.FromSeconds((int)Math.Round(((mediaPlayer.Duration - mediaPlayer.CurrentPosition) / 1000.0f)));
                    MessagingCenter.Send<String, String>("MyApp", "Timer", string.Format("{0}:{1:00}", t.Minutes, t.Seconds));
                    return true;
                }
                return false;
            });
        }

        void Pause()
        {
            // Saving the position lets the next Play resume here, because Play resets the player
            // and seeks back.
            this.seek = mediaPlayer.CurrentPosition;
            mediaPlayer.Pause();
        }

        void Stop()
        {
            mediaPlayer.Stop();
            this.seek = 0;
        }

        /// <summary>
        /// Moves to the previous song in the active list and wraps from the first to the last. If
        /// the current song is not in the list, FindIndex gives -1 and the last song is chosen.
        /// </summary>
        void Prev()
        {
            List<Song> playlist = songsFav.Count>0 && App.onlyFav ? songsFav : songs;
            int index = playlist.FindIndex(x => x.Name == App.currentSong.Name);

            if (index > 0)
            {
                mediaPlayer.Stop();
                App.currentSong = playlist.ElementAt(index - 1);
            }

            else
                App.currentSong = playlist.ElementAt(playlist.Count-1);

            this.seek = 0;
            Play();
            

        }
        /// <summary>
        /// Moves to the next song in the active list and wraps from the last to the first. A
        /// current song that is not in the list gives index -1, so index + 1 picks the first song;
        /// this is how Play skips non-favourites.
        /// </summary>
        void Next()
        {
            List<Song> playlist = songsFav.Count > 0 && App.onlyFav ? songsFav : songs;

            int index = playlist.FindIndex(x => x.Name == App.currentSong.Name);

            if (index < playlist.Count-1)
            {
                mediaPlayer.Stop();
                App.currentSong = playlist.ElementAt(index + 1);
            }
            else
                App.currentSong = playlist.ElementAt(0);

            this.seek = 0;
            Play();
            
        }

        /// <summary>
        /// Uses the same rule as Next for the song after one that has finished: with 3 songs and
        /// index 2, 3 is not greater than 3, so playback wraps to song 0.
        /// </summary>
        void OnCompletion()
        {
            List<Song> playlist = songsFav.Count > 0 && App.onlyFav ? songsFav : songs;

            int index = playlist.FindIndex(x => x.Name == App.currentSong.Name);
            if (playlist.Count > index + 1)
                App.currentSong = playlist.ElementAt(index + 1);
            else
                App.currentSong = playlist.ElementAt(0);
            this.seek = 0;
            Play();
        }

        /// <summary>
        /// Each action button sends its own action string back to this service. Intents that differ
        /// in action stay separate pending intents, even though all use request code 0.
        /// </summary>
        Notification.Action BuildStopServiceAction()
        {
            var stopServiceIntent = new Intent(this, GetType());
            stopServiceIntent.SetAction("STOP");
            PendingIntent pendingIntent = PendingIntent.GetService(this, 0, stopServiceIntent, 0);
            return new Notification.Action.Builder(Android.Resource.Drawable.IcMediaPause, "STOP", pendingIntent).Build();
        }
        Notification.Action BuildPlayServiceAction()
        {
            var playServiceIntent = new Intent(this, GetType());
            playServiceIntent.SetAction("PLAY");
            PendingIntent pendingIntent = PendingIntent.GetService(this, 0, playServiceIntent, 0);
            return new Notification.Action.Builder(Android.Resource.Drawable.IcMediaPlay, "PLAY", pendingIntent).Build();
        }
        Notification.Action BuildPrevServiceAction()
        {
            var prevServiceIntent = new Intent(this, GetType());
            prevServiceIntent.SetAction("PREV");
            PendingIntent pendingIntent = PendingIntent.GetService(this, 0, prevServiceIntent, 0);
            return new Notification.Action.Builder(Android.Resource.Drawable.IcMediaPrevious, "PREV", pendingIntent).Build();
        }
        Notification.Action BuildNextServiceAction()
        {
            var nextServiceIntent = new Intent(this, GetType());
            nextServiceIntent.SetAction("NEXT");
            PendingIntent pendingIntent = PendingIntent.GetService(this, 0, nextServiceIntent, 0);
            return new Notification.Action.Builder(Android.Resource.Drawable.IcMediaNext, "NEXT", pendingIntent).Build();
        }
        Notification.Action BuildCloseServiceAction()
        {
            var closeServiceIntent = new Intent(this, GetType());
            closeServiceIntent.SetAction("CLOSE");
            PendingIntent pendingIntent = PendingIntent.GetService(this, 0, closeServiceIntent, 0);
            return new Notification.Action.Builder(Android.Resource.Drawable.IcMenuCloseClearCancel, "CLOSE", pendingIntent).Build();
        }


        /// <summary>
        /// Handles the notification button intents. A null intent means the system restarted the
        /// sticky service, so it only stays running. Each button except CLOSE also tells the UI
        /// which play-button icon to show and sets App.isPlaying.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if (intent == null)
                return StartCommandResult.Sticky;

            if (intent.Action != null && intent.Action.Equals("STOP"))
            {
                Pause();
                MessagingCenter.Send<String, String>("MyApp", "PlayBtn", "ico_play.png");
                App.isPlaying = false;
            }
            if (intent.Action != null && intent.Action.Equals("PLAY"))
            {
                Play();
                MessagingCenter.Send<String, String>("MyApp", "PlayBtn", "ico_pause.png");
                App.isPlaying = true;
            }
            if (intent.Action != null && intent.Action.Equals("PREV"))
            {
                Prev();
                MessagingCenter.Send<String, String>("MyApp", "PlayBtn", "ico_pause.png");
                App.isPlaying = true;
            }
            if (intent.Action != null && intent.Action.Equals("NEXT"))
            {
                Next();
                MessagingCenter.Send<String, String>("MyApp", "PlayBtn", "ico_pause.png");
                App.isPlaying = true;
            }
            if (intent.Action != null && intent.Action.Equals("CLOSE"))
            {
                
                Destroy();

            }
            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Tears the service down from the CLOSE button: it releases the player, removes the
        /// notification and foreground state, stops the service, tells the UI with "CLOSE" and then
        /// runs the unsubscribe steps of OnDestroy.
        /// </summary>
        public void Destroy()
        {
            // After Release this player cannot be used again, so it is dropped for the timer to see.
            mediaPlayer.Reset();
            mediaPlayer.Release();
            mediaPlayer = null;

            // Cancels the same id 1 under which StartForeground posted the notification.
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.Cancel(1);
            StopForeground(StopForegroundFlags.Remove);
            this.StopSelf();
            MessagingCenter.Send<String, String>("MyApp", "CLOSE", "");
            OnDestroy();


        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Drops the handlers that OnCreate subscribed, so they neither keep this service nor
            // reach its released player, and a new instance gets the only set.
            MessagingCenter.Unsubscribe<string, string>("MyApp", "GetSongs");
            MessagingCenter.Unsubscribe<string, string>("MyApp", "Play");
            MessagingCenter.Unsubscribe<string, string>("MyApp", "Pause");
            MessagingCenter.Unsubscribe<string, string>("MyApp", "Prev");
            MessagingCenter.Unsubscribe<string, string>("MyApp", "Next");
            MessagingCenter.Unsubscribe<String, Song>("MyApp", "PlaySelected");
            MessagingCenter.Unsubscribe<String, Song>("MyApp", "SetFav");
            MessagingCenter.Unsubscribe<String, Song>("MyApp", "SetFavFromList");
        }

        /// <summary>
        /// Needs OnCreate to have set builder. Notifying with id 1 replaces the current foreground
        /// notification instead of adding another one.
        /// </summary>
        public void changeNotificationMessage(String _message)
        {

            

            builder.SetContentText(_message);
            notification = builder.Build();
            var notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);
            notificationManager.Notify(1, notification);
        }

        
    }
}
