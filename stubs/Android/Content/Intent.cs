// Stand-in for Mono.Android (Android.Content.Intent, ActivityFlags): an intent names either an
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
        public const string CategoryHome = "android.intent.category.HOME";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        /// <summary>
        /// A list, so adding one category twice keeps both copies, and Categories is empty rather
        /// than null when none is set; Android keeps a set and returns null.
        /// </summary>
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

        /// <summary>
        /// The package context is ignored here, as in SetClass; Android takes its package name for
        /// the component.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories => _categories;

        // Stand-in: the activity class the intent names (Android keeps it as a ComponentName).
        public Type ComponentType { get; set; }

        public Bundle Extras => _extras == null ? null : new Bundle(_extras);

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// Data and type are kept apart here; Android's SetData clears the type and SetType clears
        /// the data.
        /// </summary>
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

        public Intent PutExtra(string name, bool value) => Put(b => b.PutBoolean(name, value));

        public Intent PutExtra(string name, Bundle value) => Put(b => b.PutBundle(name, value));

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

        public bool GetBooleanExtra(string name, bool defaultValue) => _extras == null ? defaultValue : _extras.GetBoolean(name, defaultValue);

        public Bundle GetBundleExtra(string name) => _extras?.GetBundle(name);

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

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
        ClearTop = 0x04000000,
        ClearTask = 0x00008000,
    }
}
