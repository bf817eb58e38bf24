// Stand-in for MvvmCross (MvvmCross.Platforms.Android): the activity on top of the app's back stack. The setup
// registers one that asks the stand-in device (Android.App.Device.CurrentActivity).
using Android.App;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    internal sealed class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => Device.CurrentActivity;
    }
}
