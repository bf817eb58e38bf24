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
            Shown<StartViewModel>().LoginCommand.Execute();
            Shown<LoginViewModel>().ResetPasswordCommand.Execute();
            return Shown<ResetPasswordViewModel>();
        }

        private ResetPasswordOtpViewModel SendOtp(string username)
        {
            var reset = OpenResetPassword();
            reset.Username = username;
            reset.SubmitCommand.Execute();
            return Shown<ResetPasswordOtpViewModel>();
        }

        [Fact]
        public void ResetPasswordByOtpThenOnlyTheNewPasswordSignsIn()
        {
            var otp = SendOtp(SeededEmail);
            Assert.IsType<ResetPasswordOtpView>(Device.CurrentActivity);
            Assert.Equal(SeededEmail, otp.UserEmail);
            Assert.Equal("*******567", otp.UserPhoneNumber);

            otp.OtpEntry = State.LatestOtp(SeededEmail);
            otp.SubmitCommand.Execute();

            var newPassword = Shown<ResetPasswordNewPasswordViewModel>();
            Assert.IsType<ResetPasswordNewPasswordView>(Device.CurrentActivity);
            newPassword.NewPasswordEntry = "Sunshine42";
            newPassword.ConfirmPasswordEntry = "Sunshine42 "; // compared trimmed
            newPassword.ResetPasswordCommand.Execute();

            Shown<StartViewModel>();
            Assert.Contains("Your password has been reset. You can now sign in with your new password.", Device.Toasts);
            Assert.Equal("Sunshine42", Seeded.Password);

            Shown<StartViewModel>().LoginCommand.Execute();
            var login = Login(SeededEmail, SeededPassword);
            var error = Shown<ErrorViewModel>();
            Assert.Equal("Sign in failed", error.Heading);
            error.CloseViewCommand.Execute();
            Assert.Same(login, Shown<LoginViewModel>());
            login.Password = "Sunshine42";
            login.LoginCommand.Execute();
            Shown<GlobalNavigationViewModel>();
            WaitForHome();
        }

        [Fact]
        public void ResetPasswordDetailsRulesAndAnswers()
        {
            var reset = OpenResetPassword();

            reset.SubmitCommand.Execute();
            Assert.Equal("Please enter email or ClubCard no. or ID No.", reset.Errors["Username"].Message);
            reset.Username = "12345";
            reset.SubmitCommand.Execute();
            Assert.Equal("Please check email or ClubCard no. or ID No.", reset.Errors["Username"].Message);

            // A ClubCard holder's SA ID with no online account.
            reset.Username = "7901015001086";
            reset.SubmitCommand.Execute();
            WaitFor(() => Device.Toasts.Contains("These details are not linked to an online account. Please register first."), "the inline message");
            Assert.Same(reset, Shown<ResetPasswordViewModel>());

            reset.Username = "nobody@example.com";
            reset.SubmitCommand.Execute();
            var error = Shown<ResetPasswordErrorViewModel>();
            Assert.IsType<ResetPasswordErrorView>(Device.CurrentActivity);

            error.ResetPasswordAgainCommand.Execute();
            Assert.NotSame(reset, Shown<ResetPasswordViewModel>());
            Device.Back();
            error.ContactUsCommand.Execute();
            Shown<ContactDetailsViewModel>();
            Device.Back();
            error.NewRegistrationCommand.Execute();
            Shown<StartViewModel>();
            Assert.Empty(Navigated.OfType<NewRegistrationViewModel>());
        }

        [Fact]
        public void OtpAndNewPasswordRules()
        {
            var otp = SendOtp(SeededEmail);
            var first = State.LatestOtp(SeededEmail);

            otp.SubmitCommand.Execute();
            Assert.Equal("Please enter OTP", otp.Errors["OtpEntry"].Message);
            otp.OtpEntry = "12345";
            otp.SubmitCommand.Execute();
            Assert.Equal("Invalid OTP", otp.Errors["OtpEntry"].Message);
            otp.OtpEntry = first == "000000" ? "000001" : "000000";
            otp.SubmitCommand.Execute();
            WaitFor(() => Device.Toasts.Contains("The OTP you entered is incorrect."), "the wrong OTP message");

            otp.ResendOtpCommand.Execute();
            WaitFor(() => Device.Toasts.Contains("A new OTP has been generated"), "the resend message");
            var second = State.LatestOtp(SeededEmail);
            lock (State.Sync)
            {
                Assert.Equal(2, State.Otps.Single().Sends);
            }

            otp.OtpEntry = second;
            otp.SubmitCommand.Execute();
            var newPassword = Shown<ResetPasswordNewPasswordViewModel>();

            newPassword.ResetPasswordCommand.Execute();
            Assert.Equal("Please enter new password", newPassword.Errors["NewPasswordEntry"].Message);
            Assert.Equal("Please enter confirm password", newPassword.Errors["ConfirmPasswordEntry"].Message);

            newPassword.NewPasswordEntry = "sunshine";
            Assert.False(newPassword.IsUpperCaseVisibility);
            Assert.True(newPassword.IsLowerCaseVisibility);
            Assert.False(newPassword.IsNumberVisibility);
            Assert.True(newPassword.IsMoreThan8CharsVisibility);
            newPassword.ConfirmPasswordEntry = "sunshine";
            newPassword.ResetPasswordCommand.Execute();
            Assert.Equal("Invalid password", newPassword.Errors["NewPasswordEntry"].Message);

            newPassword.NewPasswordEntry = "Sunshine42!";
            Assert.True(newPassword.IsSpecialCharacter);
            newPassword.ResetPasswordCommand.Execute();
            Assert.Equal("Invalid password", newPassword.Errors["NewPasswordEntry"].Message);

            newPassword.NewPasswordEntry = "Sunshine42";
            newPassword.ConfirmPasswordEntry = "Sunshine43";
            newPassword.ResetPasswordCommand.Execute();
            Assert.Equal("Password mismatch", newPassword.Errors["ConfirmPasswordEntry"].Message);
            Assert.Equal(SeededPassword, Seeded.Password);
        }
    }
}
