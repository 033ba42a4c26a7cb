// The stand-in host (not a part of Android): the app's process with its main thread's clock and
// queue, the running services, the posted notifications and the app's assets folder. Callbacks
// run one at a time, when the host's clock reaches them.
using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;

namespace Stubs
{
    public static class Host
    {
        static readonly PriorityQueue<System.Action, (long due, long order)> queue = new PriorityQueue<System.Action, (long, long)>();
        static long posted;
        static int startIds;

        /// <summary>The host's clock in milliseconds: it moves only when the host waits.</summary>
        internal static long Now { get; private set; }
        internal static int Pid { get; private set; }
        public static bool Ended { get; private set; }
        internal static string PackageName { get; private set; }
        internal static string AssetsFolder => Path.Combine(AppContext.BaseDirectory, "Assets");
        public static Dictionary<Type, Service> Services { get; } = new Dictionary<Type, Service>();
        public static NotificationManager Notifications { get; private set; } = new NotificationManager();

        /// <summary>Starts a new process of the app: nothing running, nothing posted, nothing queued.</summary>
        internal static void Reset(string packageName)
        {
            Kill();
            Ended = false;
            Pid++;
            PackageName = packageName;
            // The app's own folder (MyDocuments) is there from the install on.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
        }

        public static void Launch(Type activityType)
        {
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.Create(null);
            activity.Resume();
        }

        internal static void Post(long delay, System.Action callback) => queue.Enqueue(callback, (Now + delay, posted++));

        /// <summary>Lets the clock run for that long, calling what comes due on the way.</summary>
        internal static void Wait(double seconds)
        {
            var end = Now + (long)(seconds * 1000);
            while (!Ended && queue.TryPeek(out var callback, out var when) && when.due <= end)
            {
                queue.Dequeue();
                Now = when.due;
                callback();
            }
            Now = end;
        }

        internal static ComponentName StartService(Intent intent)
        {
            Start(intent.Class, intent);
            return new ComponentName(PackageName, intent.Class.FullName);
        }

        /// <summary>The system ends the process, as when memory runs low, and starts its services (all sticky
        /// here) again in a new one with a null intent. No activity is started.</summary>
        public static void Reclaim()
        {
            var running = new List<Type>(Services.Keys);
            Reset(PackageName);
            foreach (var type in running)
                Start(type, null);
        }

        static void Start(Type type, Intent intent)
        {
            if (!Services.TryGetValue(type, out var service))
            {
                service = (Service)Activator.CreateInstance(type);
                Services[type] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++startIds);
        }

        internal static void StopService(Service service)
        {
            if (Services.Remove(service.GetType()))
                service.OnDestroy();
        }

        internal static void Kill()
        {
            queue.Clear();
            Services.Clear();
            Notifications = new NotificationManager();
            Ended = true;
        }
    }
}
