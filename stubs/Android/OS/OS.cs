// Stand-in for Mono.Android (Android.OS): build version, Handler (bound to the main thread of the running app when
// created: Post runs the work at once on that thread and posts it there from another thread), Parcel and the
// parcelable interfaces, Environment.
using System;
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Kitkat = 19,
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
    }

    public static class Build
    {
        public static string Manufacturer => "Stand-in";

        public static string Model => "Stand-in device";

        public static class VERSION
        {
            // Test hook: the API level the device reports (default 28).
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.P;

            /// <summary>
            /// Stays "9" whatever SdkInt is set to, unlike a device, whose release string follows
            /// its API level.
            /// </summary>
            public static string Release => "9";
        }
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Takes the main looper whichever thread creates the handler; Android's parameterless
        /// Handler takes the creating thread's looper and throws if that thread has none.
        /// </summary>
        private readonly Android.App.MainLooper _looper = Android.App.Device.Looper;

        public Handler()
        {
        }

        public bool Post(Action action)
        {
            Android.App.Device.Post(_looper, action);
            return true;
        }

    }

    public interface IParcelable : IJavaObject
    {
    }

    public interface IParcelableCreator : IJavaObject
    {
        Java.Lang.Object CreateFromParcel(Parcel source);

        Java.Lang.Object[] NewArray(int size);
    }

    [Flags]
    public enum ParcelableWriteFlags
    {
        None = 0,
        ReturnValue = 1,
    }

    public sealed class Parcel : Java.Lang.Object
    {
        private readonly List<sbyte> _bytes = new List<sbyte>();
        private int _position;

        public static Parcel Obtain() => new Parcel();

        public void WriteByte(sbyte value) => _bytes.Add(value);

        public sbyte ReadByte() => _position < _bytes.Count ? _bytes[_position++] : (sbyte)0;

        public int DataPosition() => _position;

        public void SetDataPosition(int position) => _position = position;

        public void Recycle()
        {
        }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "renroren-sdcard"));
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string Path { get; }

        public string AbsolutePath { get; }

        public override string ToString() => Path;
    }
}
