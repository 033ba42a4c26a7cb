// Stand-in of Android's Android.OS, Android.Media, Android.Net, Android.Resource and
// Android.Runtime (Mono.Android): only the members the app calls, run by the stand-in host in
// Host.cs. The player reads the MP3's duration with NLayer and plays on the host's clock.
using System;
using System.IO;
using NLayer;
using Stubs;

namespace Android.OS
{
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public enum BuildVersionCodes { O = 26, Q = 29 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The system's API level, set by the host: 29 unless set.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
        }
    }

    public static class Process
    {
        public static int MyPid() => Host.Pid;

        public static void KillProcess(int pid)
        {
            if (pid == Host.Pid)
                Host.Kill();
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Drawable
        {
            public const int IcMediaNext = 0x01080001;
            public const int IcMediaPause = 0x01080002;
            public const int IcMediaPlay = 0x01080003;
            public const int IcMediaPrevious = 0x01080004;
            public const int IcMenuCloseClearCancel = 0x01080005;
        }
    }
}

namespace Android.Media
{
    public class AudioAttributes
    {
    }

    /// <summary>Plays on the host's clock: the position advances while started, Completion comes at the end.</summary>
    public class MediaPlayer
    {
        enum State { Idle, Initialized, Prepared, Started, Paused, Stopped, End }

        State state = State.Idle;
        byte[] data;
        int duration, position, run;
        long startedAt;

        public event EventHandler Completion;

        // A released player throws, as Android's does.
        public bool IsPlaying => state != State.End ? state == State.Started : throw new InvalidOperationException("MediaPlayer called in state End");

        public int Duration => duration;

        public int CurrentPosition => state == State.Started ? (int)Math.Min(duration, position + Host.Now - startedAt) : position;

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            Require(State.Idle);
            using (var file = File.OpenRead(fd.Path))
            {
                file.Position = offset;
                data = new byte[length];
                file.ReadExactly(data);
            }
            state = State.Initialized;
        }

        public void Prepare()
        {
            Require(State.Initialized, State.Stopped);
            using (var mp3 = new MpegFile(new MemoryStream(data)))
                duration = (int)mp3.Duration.TotalMilliseconds;
            position = 0;
            state = State.Prepared;
        }

        public void Start()
        {
            Require(State.Prepared, State.Started, State.Paused);
            if (state != State.Started)
                Play();
        }

        public void SeekTo(int msec)
        {
            Require(State.Prepared, State.Started, State.Paused);
            position = Math.Clamp(msec, 0, duration);
            if (state == State.Started)
                Play();
        }

        // Outside their states Pause and Stop change nothing, as on a player that never played.
        public void Pause()
        {
            if (state == State.Started)
                Halt(State.Paused);
        }

        public void Stop()
        {
            if (state == State.Prepared || state == State.Started || state == State.Paused)
                Halt(State.Stopped);
        }

        public void Reset()
        {
            Require(State.Idle, State.Initialized, State.Prepared, State.Started, State.Paused, State.Stopped);
            Halt(State.Idle);
            position = duration = 0;
        }

        public void Release() => Halt(State.End);

        void Play()
        {
            if (position >= duration)
                position = 0;
            startedAt = Host.Now;
            state = State.Started;
            var thisRun = ++run;
            Host.Post(duration - position, () =>
            {
                if (thisRun != run)
                    return;
                // Android's player moves to a PlaybackCompleted state at the end. Here it becomes
                // Paused with the position at the duration, so a later Start goes through Play and
                // begins again from zero.
                Halt(State.Paused);
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }

        void Halt(State next)
        {
            position = CurrentPosition;
            state = next;
            run++;
        }

        void Require(params State[] states)
        {
            if (Array.IndexOf(states, state) < 0)
                throw new InvalidOperationException("MediaPlayer called in state " + state);
        }
    }
}
