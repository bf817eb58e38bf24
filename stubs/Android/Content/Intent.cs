// Stand-in for Mono.Android (Android.Content.Intent, ActivityFlags, ComponentName): an intent names either an
// activity type of the app (component) or an action/data for something outside the app; extras live in a Bundle.
using System;
using System.Collections.Generic;
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraEmail = "android.intent.extra.EMAIL";

        private readonly List<string> _categories = new List<string>();
        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public Intent(Intent o)
        {
            Action = o.Action;
            Data = o.Data;
            Type = o.Type;
            ComponentType = o.ComponentType;
            Flags = o.Flags;
            _categories.AddRange(o._categories);
            if (o._extras != null)
            {
                _extras = new Bundle(o._extras);
            }
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories => _categories;

        // Stand-in: the activity class the intent names (Android keeps it as a ComponentName).
        public Type ComponentType { get; set; }

        public ComponentName Component => ComponentType == null ? null : new ComponentName(Android.App.Device.PackageName, ComponentType.FullName);

        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetClass(Context packageContext, Type type)
        {
            ComponentType = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            _categories.Add(category);
            return this;
        }

        public bool HasCategory(string category) => _categories.Contains(category);

        public bool HasExtra(string name) => _extras != null && _extras.ContainsKey(name);

        public Intent PutExtra(string name, string value) => Put(b => b.PutString(name, value));

        public Intent PutExtra(string name, int value) => Put(b => b.PutInt(name, value));

        public Intent PutExtra(string name, long value) => Put(b => b.PutLong(name, value));

        public Intent PutExtra(string name, bool value) => Put(b => b.PutBoolean(name, value));

        public Intent PutExtra(string name, double value) => Put(b => b.PutDouble(name, value));

        public Intent PutExtra(string name, Bundle value) => Put(b => b.PutBundle(name, value));

        public Intent PutExtra(string name, string[] value) => Put(b => b.PutStringArray(name, value));

        public Intent PutExtras(Bundle extras)
        {
            if (extras != null)
            {
                Put(b => b.PutAll(extras));
            }

            return this;
        }

        public Intent ReplaceExtras(Bundle extras)
        {
            _extras = extras == null ? null : new Bundle(extras);
            return this;
        }

        public void RemoveExtra(string name) => _extras?.Remove(name);

        public string GetStringExtra(string name) => _extras?.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => _extras == null ? defaultValue : _extras.GetInt(name, defaultValue);

        public long GetLongExtra(string name, long defaultValue) => _extras == null ? defaultValue : _extras.GetLong(name, defaultValue);

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);

        public double GetDoubleExtra(string name, double defaultValue) => _extras == null ? defaultValue : _extras.GetDouble(name, defaultValue);

        public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);

        public string[] GetStringArrayExtra(string name) => _extras?.GetStringArray(name);

        public static Intent CreateChooser(Intent target, string title)
        {
            return target;
        }

        public override string ToString()
        {
            var what = ComponentType != null ? ComponentType.FullName : Action + (Data != null ? " " + Data : string.Empty);
            return $"Intent {{ {what} }}";
        }

        private Intent Put(Action<Bundle> put)
        {
            _extras ??= new Bundle();
            put(_extras);
            return this;
        }
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        public string PackageName { get; }

        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
        ReorderToFront = 0x00020000,
        NoAnimation = 0x00010000,
        ClearWhenTaskReset = 0x00080000,
        MultipleTask = 0x08000000,
        ExcludeFromRecents = 0x00800000,
        GrantReadUriPermission = 0x00000001,
    }
}
