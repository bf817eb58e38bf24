// Stand-in for Mono.Android (Android.Content.ContentResolver, ContentUris, DialogClickEventArgs, IDialogInterface,
// IntentFilter): the device has no content providers, so queries find nothing.
using System;
using Android.Database;

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            return null;
        }

        /// <summary>
        /// Opens only a URI whose Path is an existing local file, else gives null; Android asks the
        /// provider and throws FileNotFoundException on failure.
        /// </summary>
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri)
        {
            var path = uri?.Path;
            return path != null && System.IO.File.Exists(path) ? System.IO.File.OpenRead(path) : null;
        }
    }

    public static class ContentUris
    {
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id)
        {
            return Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
        }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();

        void Cancel();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }
}

namespace Android.Database
{
    public interface ICursor : Android.Runtime.IJavaObject
    {
        int Count { get; }

        bool MoveToFirst();

        bool MoveToNext();

        int GetColumnIndex(string columnName);

        int GetColumnIndexOrThrow(string columnName);

        string GetString(int columnIndex);

        void Close();
    }
}
