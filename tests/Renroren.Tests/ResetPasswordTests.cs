using System.Linq;
using Android.App;
using Renroren.Droid.Views;
using Renroren.Droid.Views.Authentication;
using Renroren.ViewModels;
using Xunit;

namespace Renroren.Tests
{
    public class ResetPasswordTests : SessionTest
    {
        private ResetPasswordViewModel OpenResetPassword()
        {
            Launch();
            Tap(Shown<StartViewModel>().LoginCommand);
            Tap(Shown<LoginViewModel>().ResetPasswordCommand);
            return Shown<ResetPasswordViewModel>();
        }

        private ResetPasswordOtpViewModel SendOtp(string username)
        {
            var reset = OpenResetPassword();
            OnMainThread(() => reset.Username = username);
            Tap(reset.SubmitCommand);
            return Shown<ResetPasswordOtpViewModel>();
        }

        [Fact]
        public void ResetPasswordByOtpThenOnlyTheNewPasswordSignsIn()
        {
            var otp = SendOtp(SeededEmail);
            Assert.IsType<ResetPasswordOtpView>(Device.CurrentActivity);
            Assert.Equal(SeededEmail, otp.UserEmail);
            Assert.Equal("*******567", otp.UserPhoneNumber);

            OnMainThread(() => otp.OtpEntry = State.LatestOtp(SeededEmail));
            Tap(otp.SubmitCommand);

            var newPassword = Shown<ResetPasswordNewPasswordViewModel>();
            Assert.IsType<ResetPasswordNewPasswordView>(Device.CurrentActivity);
            OnMainThread(() =>
            {
                newPassword.NewPasswordEntry = "Sunshine42";
                newPassword.ConfirmPasswordEntry = "Sunshine42 "; // compared trimmed
            });
            Tap(newPassword.ResetPasswordCommand);

            Shown<StartViewModel>();
            Assert.Contains("Your password has been reset. You can now sign in with your new password.", Device.Toasts);
            Assert.Equal("Sunshine42", Seeded.Password);

            Tap(Shown<StartViewModel>().LoginCommand);
            var login = Login(SeededEmail, SeededPassword);
            var error = Shown<ErrorViewModel>();
            Assert.Equal("Sign in failed", error.Heading);
            Tap(error.CloseViewCommand);
            Assert.Same(login, Shown<LoginViewModel>());
            OnMainThread(() => login.Password = "Sunshine42");
            Tap(login.LoginCommand);
            Shown<GlobalNavigationViewModel>();
            WaitForHome();
        }

        [Fact]
        public void ResetPasswordDetailsRulesAndAnswers()
        {
            var reset = OpenResetPassword();

            Tap(reset.SubmitCommand);
            Assert.Equal("Please enter email or ClubCard no. or ID No.", reset.Errors["Username"].Message);
            OnMainThread(() => reset.Username = "12345");
            Tap(reset.SubmitCommand);
            Assert.Equal("Please check email or ClubCard no. or ID No.", reset.Errors["Username"].Message);

            // A ClubCard holder's SA ID with no online account.
            OnMainThread(() => reset.Username = "7901015001086");
            Tap(reset.SubmitCommand);
            WaitFor(() => Device.Toasts.Contains("These details are not linked to an online account. Please register first."), "the inline message");
            Assert.Same(reset, Shown<ResetPasswordViewModel>());

            OnMainThread(() => reset.Username = "nobody@example.com");
            Tap(reset.SubmitCommand);
            var error = Shown<ResetPasswordErrorViewModel>();
            Assert.IsType<ResetPasswordErrorView>(Device.CurrentActivity);

            Tap(error.ResetPasswordAgainCommand);
            Assert.NotSame(reset, Shown<ResetPasswordViewModel>());
            Device.Back();
            Tap(error.ContactUsCommand);
            Shown<ContactDetailsViewModel>();
            Device.Back();
            Tap(error.NewRegistrationCommand);
            Shown<StartViewModel>();
            Assert.Empty(Navigated.OfType<NewRegistrationViewModel>());
        }

        [Fact]
        public void OtpAndNewPasswordRules()
        {
            var otp = SendOtp(SeededEmail);
            var first = State.LatestOtp(SeededEmail);

            Tap(otp.SubmitCommand);
            Assert.Equal("Please enter OTP", otp.Errors["OtpEntry"].Message);
            OnMainThread(() => otp.OtpEntry = "12345");
            Tap(otp.SubmitCommand);
            Assert.Equal("Invalid OTP", otp.Errors["OtpEntry"].Message);
            OnMainThread(() => otp.OtpEntry = first == "000000" ? "000001" : "000000");
            Tap(otp.SubmitCommand);
            WaitFor(() => Device.Toasts.Contains("The OTP you entered is incorrect."), "the wrong OTP message");

            Tap(otp.ResendOtpCommand);
            WaitFor(() => Device.Toasts.Contains("A new OTP has been generated"), "the resend message");
            var second = State.LatestOtp(SeededEmail);
            lock (State.Sync)
            {
                Assert.Equal(2, State.Otps.Single().Sends);
            }

            OnMainThread(() => otp.OtpEntry = second);
            Tap(otp.SubmitCommand);
            var newPassword = Shown<ResetPasswordNewPasswordViewModel>();

            Tap(newPassword.ResetPasswordCommand);
            Assert.Equal("Please enter new password", newPassword.Errors["NewPasswordEntry"].Message);
            Assert.Equal("Please enter confirm password", newPassword.Errors["ConfirmPasswordEntry"].Message);

            OnMainThread(() => newPassword.NewPasswordEntry = "sunshine");
            Assert.False(newPassword.IsUpperCaseVisibility);
            Assert.True(newPassword.IsLowerCaseVisibility);
            Assert.False(newPassword.IsNumberVisibility);
            Assert.True(newPassword.IsMoreThan8CharsVisibility);
            OnMainThread(() => newPassword.ConfirmPasswordEntry = "sunshine");
            Tap(newPassword.ResetPasswordCommand);
            Assert.Equal("Invalid password", newPassword.Errors["NewPasswordEntry"].Message);

            OnMainThread(() => newPassword.NewPasswordEntry = "Sunshine42!");
            Assert.True(newPassword.IsSpecialCharacter);
            Tap(newPassword.ResetPasswordCommand);
            Assert.Equal("Invalid password", newPassword.Errors["NewPasswordEntry"].Message);

            OnMainThread(() =>
            {
                newPassword.NewPasswordEntry = "Sunshine42";
                newPassword.ConfirmPasswordEntry = "Sunshine43";
            });
            Tap(newPassword.ResetPasswordCommand);
            Assert.Equal("Password mismatch", newPassword.Errors["ConfirmPasswordEntry"].Message);
            Assert.Equal(SeededPassword, Seeded.Password);
        }
    }
}
