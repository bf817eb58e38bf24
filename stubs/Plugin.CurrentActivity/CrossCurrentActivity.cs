// Stand-in for Plugin.CurrentActivity (CrossCurrentActivity, ICurrentActivity): holds the activity the app says is
// current (MainApplication sets it from its activity lifecycle callbacks) for the plugins that need one.
using Android.App;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        private static readonly ICurrentActivity Implementation = new CurrentActivityImplementation();

        public static ICurrentActivity Current => Implementation;
    }

    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    internal sealed class CurrentActivityImplementation : ICurrentActivity
    {
        private Activity _activity;

        public Activity Activity
        {
            get => _activity;
            set => _activity = value;
        }
    }
}
