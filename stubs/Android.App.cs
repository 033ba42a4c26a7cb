// Stand-in of Android's Android.App (Mono.Android): only the members the app calls, run by the
// stand-in host in Host.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Stubs;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void Create(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void Resume() => OnResume();
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public enum StartCommandResult { Sticky = 1 }

    [Flags]
    public enum StartCommandFlags { }

    public enum StopForegroundFlags { Remove = 1 }

    public abstract class Service : Context
    {
        int foregroundId;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual void OnDestroy()
        {
        }

        public void StartForeground(int id, Notification notification)
        {
            foregroundId = id;
            Host.Notifications.Notify(id, notification);
        }

        public void StopForeground(StopForegroundFlags flags)
        {
            if (flags == StopForegroundFlags.Remove)
                Host.Notifications.Cancel(foregroundId);
        }

        public void StopSelf() => Host.StopService(this);
    }

    public class ActivityManager
    {
        public class RunningServiceInfo
        {
            public string Process { get; set; }
            public ComponentName Service { get; set; }
        }

        public IList<RunningServiceInfo> GetRunningServices(int maxNum) =>
            Host.Services.Keys.Take(maxNum)
                .Select(type => new RunningServiceInfo { Process = Host.PackageName, Service = new ComponentName(Host.PackageName, type.FullName) })
                .ToList();
    }

    [Flags]
    public enum PendingIntentFlags { UpdateCurrent = 0x08000000 }

    public class PendingIntent
    {
        readonly Intent intent;
        readonly bool forService;

        PendingIntent(Intent intent, bool forService)
        {
            this.intent = intent;
            this.forService = forService;
        }

        /// <summary>
        /// Request code and flags are ignored here, so each call makes a new PendingIntent. Android
        /// can instead return a matching existing one and, with UpdateCurrent, update it.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, false);

        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, true);

        public void Send()
        {
            // An activity intent finds the app's single activity already on top: nothing to deliver.
            if (forService)
                Host.StartService(intent);
        }
    }

    public enum NotificationImportance { Default = 3 }

    public enum NotificationVisibility { Secret = -1 }

    public class NotificationChannel
    {
        /// <summary>
        /// Name and importance are dropped here, and SetSound below keeps nothing; Android's
        /// channel stores all three.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes)
        {
        }
    }

    public class NotificationManager
    {
        readonly HashSet<string> channels = new HashSet<string>();

        /// <summary>The notifications on show, by id.</summary>
        public Dictionary<int, Notification> Posted { get; } = new Dictionary<int, Notification>();

        public void CreateNotificationChannel(NotificationChannel channel) => channels.Add(channel.Id);

        public void Notify(int id, Notification notification)
        {
            // From API 26 a notification on a channel that was never created is not shown.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !channels.Contains(notification.ChannelId))
                return;
            Posted[id] = notification;
        }

        public void Cancel(int id) => Posted.Remove(id);
    }

    public class Notification
    {
        public string ChannelId { get; private set; }
        public string Title { get; private set; }
        public string Text { get; private set; }
        public Action[] Actions { get; private set; }

        public class Action
        {
            public string Title { get; private set; }
            public PendingIntent ActionIntent { get; private set; }

            public class Builder
            {
                readonly Action action;

                public Builder(int icon, string title, PendingIntent intent)
                {
                    action = new Action { Title = title, ActionIntent = intent };
                }

                public Action Build() => action;
            }
        }

        public abstract class Style
        {
        }

        public class MediaStyle : Style
        {
        }

        public class Builder
        {
            readonly string channelId;
            readonly List<Action> actions = new List<Action>();
            string title, text;

            public Builder(Context context)
            {
            }

            public Builder(Context context, string channelId)
            {
                this.channelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                this.text = text;
                return this;
            }

            public Builder AddAction(Action action)
            {
                actions.Add(action);
                return this;
            }

            /// <summary>
            /// These setters keep nothing here, so the icon, style, visibility, priority and
            /// content intent never reach the built Notification. Android's builder stores each
            /// one.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetStyle(Style style) => this;

            public Builder SetVisibility(NotificationVisibility visibility) => this;

            public Builder SetPriority(int priority) => this;

            public Builder SetContentIntent(PendingIntent intent) => this;

            public Notification Build() => new Notification { ChannelId = channelId, Title = title, Text = text, Actions = actions.ToArray() };
        }
    }
}
