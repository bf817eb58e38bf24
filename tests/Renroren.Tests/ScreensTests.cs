using Android.App;
using Android.Widget;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.ViewModels;
using Xunit;

namespace Renroren.Tests
{
    public class ScreensTests : AppTest
    {
        [Fact]
        public void SignInWithAWrongPasswordShowsTheErrorScreen()
        {
            Launch();
            Shown<StartViewModel>().LoginCommand.Execute();
            var login = Shown<LoginViewModel>();
            login.Username = SeededEmail;
            login.Password = "Wrong1";
            login.LoginCommand.Execute();

            var error = Shown<ErrorViewModel>();
            var view = Assert.IsType<ErrorView>(Device.CurrentActivity);
            Assert.Same(error, view.ViewModel);
            Assert.Equal("Sign in failed", view.FindViewById<TextView>(Resource.Id.heading).Text);
            Assert.Equal("Please ensure that your details are correct.", view.FindViewById<TextView>(Resource.Id.message).Text);

            view.FindViewById<Button>(Resource.Id.close_view).PerformClick();
            Assert.Same(login, Shown<LoginViewModel>());
        }
    }
}
