// Stand-in for the Android Support Library v4 (ContextCompat, NotificationCompat,
// NotificationManagerCompat, FingerprintManagerCompat, CancellationSignal, ObjectsCompat, SwipeRefreshLayout). Permissions answer from the device (Device.DeniedPermissions); notifications are recorded on
// the device (Device.Notifications); the fingerprint reader is a test hook (FingerprintManagerCompat.Hardware...), and
// so is a pull on a SwipeRefreshLayout (Pull).
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Device.IsPermissionGranted(permission) ? Permission.Granted : Permission.Denied;
        }

        public static Color GetColor(Context context, int id) => context.Resources.GetColor(id);

        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object
        {
            internal abstract void ApplyTo(Notification notification);
        }

        public class BigTextStyle : Style
        {
            private string _bigText;

            public BigTextStyle BigText(string cs)
            {
                _bigText = cs;
                return this;
            }

            internal override void ApplyTo(Notification notification) => notification.BigText = _bigText;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();
            private Style _style;

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) => Set(n => n.SmallIcon = icon);

            /// <summary>
            /// The color is dropped; Android's builder keeps it as the notification's accent color.
            /// </summary>
            public Builder SetColor(Color argb) => this;

            public Builder SetContentTitle(string title) => Set(n => n.Title = title);

            public Builder SetContentText(string text) => Set(n => n.Text = text);

            public Builder SetAutoCancel(bool autoCancel) => Set(n => n.AutoCancel = autoCancel);

            /// <summary>
            /// The sound URI is dropped; Android's builder stores it on the notification.
            /// </summary>
            public Builder SetSound(Android.Net.Uri sound) => this;

            public Builder SetContentIntent(PendingIntent intent) => Set(n => n.ContentIntent = intent);

            public Builder SetStyle(Style style)
            {
                _style = style;
                return this;
            }

            /// <summary>
            /// Returns the one Notification this builder has been filling, so a second Build or a
            /// later setter changes a notification already built; Android's builder makes a new
            /// Notification on each Build.
            /// </summary>
            public Notification Build()
            {
                _style?.ApplyTo(_notification);
                return _notification;
            }

            private Builder Set(Action<Notification> set)
            {
                set(_notification);
                return this;
            }
        }
    }

    public sealed class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public void Notify(int id, Notification notification) => Device.NotificationManager.Notify(id, notification);
    }
}

namespace Android.Support.V4.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        public event EventHandler CancelEvent;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            if (!IsCanceled)
            {
                IsCanceled = true;
                CancelEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace Android.Support.V4.Hardware.Fingerprint
{
    using Android.Support.V4.OS;

    public sealed class FingerprintManagerCompat : Java.Lang.Object
    {
        private static AuthenticationCallback _pending;

        private FingerprintManagerCompat()
        {
        }

        // Test hooks: whether the device has a fingerprint reader and enrolled fingers (default: no reader).
        public static bool HardwareDetected { get; set; }

        public static bool FingerprintsEnrolled { get; set; }

        public bool IsHardwareDetected => HardwareDetected;

        public bool HasEnrolledFingerprints => FingerprintsEnrolled;

        public static FingerprintManagerCompat From(Context context) => new FingerprintManagerCompat();

        internal static void ResetDevice()
        {
            HardwareDetected = false;
            FingerprintsEnrolled = false;
            _pending = null;
        }

        /// <summary>
        /// Crypto, flags and handler are ignored: a success always carries a null CryptoObject,
        /// where Android returns the one passed in, and callbacks run on the thread that calls
        /// Touch rather than on the handler's looper.
        /// </summary>
        public void Authenticate(CryptoObject crypto, int flags, CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            _pending = callback;
            if (cancel != null)
            {
                cancel.CancelEvent += (sender, args) => _pending = _pending == callback ? null : _pending;
            }
        }

        // Test hook: the user touches the reader; the waiting Authenticate call hears whether the finger matched.
        public static void Touch(bool recognized)
        {
            var callback = _pending;
            if (callback == null)
            {
                return;
            }

            if (recognized)
            {
                _pending = null;
                callback.OnAuthenticationSucceeded(new AuthenticationResult(null));
            }
            else
            {
                callback.OnAuthenticationFailed();
            }
        }

        public class CryptoObject : Java.Lang.Object
        {
        }

        public sealed class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto)
            {
                CryptoObject = crypto;
            }

            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            protected AuthenticationCallback()
            {
            }

            protected AuthenticationCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString)
            {
            }

            public virtual void OnAuthenticationFailed()
            {
            }

            public virtual void OnAuthenticationSucceeded(AuthenticationResult result)
            {
            }
        }
    }
}

namespace Android.Support.V4.Util
{
    public static class ObjectsCompat
    {
        public static new bool Equals(object a, object b) => object.Equals(a, b);
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : Android.Views.ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        // Test hook: the user pulls the content down: the spinner shows and Refresh is raised, on the main thread.
        public void Pull()
        {
            if (!OnMainThread)
            {
                Device.OnMainThread(Context, () =>
                {
                    Pull();
                    return true;
                });
                return;
            }

            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}
