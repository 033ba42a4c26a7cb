// Stand-in of Android's Android.Content, Android.Content.PM, Android.Content.Res and Java.IO
// (Mono.Android): only the members the app calls, run by the stand-in host in Host.cs.
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Stubs;

namespace Android.Content
{
    public abstract class Context
    {
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";

        public Context ApplicationContext => Application.Context;

        public string PackageName => Host.PackageName;

        public AssetManager Assets { get; } = new AssetManager();

        public object GetSystemService(string name) =>
            name == ActivityService ? new ActivityManager() : name == NotificationService ? Host.Notifications : null;

        public ComponentName StartService(Intent service) => Host.StartService(service);

        public ComponentName StartForegroundService(Intent service)
        {
            // Added in API 26: an older system has no such method.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                throw new MissingMethodException(nameof(Context), nameof(StartForegroundService));
            return Host.StartService(service);
        }
    }

    [Flags]
    public enum ActivityFlags { SingleTop = 0x20000000 }

    public class Intent
    {
        internal readonly Type Class;

        /// <summary>
        /// The package context is ignored here and only the target type is kept; Android's Intent
        /// takes the package from that context.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Class = type;
        }

        public string Action { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// The flags are dropped here, while Android's Intent keeps them and applies them when it
        /// starts an activity.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags) => this;
    }

    public class ComponentName
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }
        public string ClassName { get; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    /// <summary>Reads the app's assets folder, Assets/ beside the app.</summary>
    public class AssetManager
    {
        public string[] List(string path)
        {
            var folder = Path.Combine(Host.AssetsFolder, path);
            if (!Directory.Exists(folder))
                return new string[0];
            return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var file = new FileInfo(Path.Combine(Host.AssetsFolder, fileName));
            if (!file.Exists)
                throw new FileNotFoundException(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(file.FullName), 0, file.Length);
        }
    }

    public class AssetFileDescriptor
    {
        internal AssetFileDescriptor(Java.IO.FileDescriptor fileDescriptor, long startOffset, long length)
        {
            FileDescriptor = fileDescriptor;
            StartOffset = startOffset;
            Length = length;
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset { get; }
        public long Length { get; }

        /// <summary>
        /// Does nothing here, whereas Android's Close closes the underlying file descriptor.
        /// </summary>
        public void Close()
        {
        }
    }
}

namespace Java.IO
{
    public class FileDescriptor
    {
        internal readonly string Path;

        internal FileDescriptor(string path)
        {
            Path = path;
        }
    }
}
