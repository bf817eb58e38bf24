using Android.App;
using Renroren.Droid.Views;
using Renroren.ViewModels;
using Xunit;

namespace Renroren.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void LaunchShowsTheStartScreen()
        {
            Launch();

            var start = Shown<StartViewModel>();
            Assert.IsType<StartView>(Device.CurrentActivity);
            Assert.Same(start, ((StartView)Device.CurrentActivity).ViewModel);
        }
    }
}
