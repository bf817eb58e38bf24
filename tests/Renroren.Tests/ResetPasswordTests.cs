/*
 * Drives the password reset flow on the device and checks the screens, messages and fake server
 * State that follow. OpenResetPassword goes from launch through sign-in to the details screen, and
 * SendOtp builds on it to reach the OTP screen, so every test starts from one of the two. OTPs are
 * read back from State rather than from the device, and State is read under State.Sync where a
 * lock is taken.
 */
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
        private const string Details = "Email, ClubCard no. or ID no.";

        /// <summary>
        /// Returns the reset screen's view model so a test can later use Assert.Same or
        /// Assert.NotSame to check whether that same instance is still shown.
        /// </summary>
        private ResetPasswordViewModel OpenResetPassword()
        {
            Launch();
            Click("Sign in");
            Shown<LoginViewModel>();
            Click("Forgot password?");
            return Shown<ResetPasswordViewModel>();
        }

        /// <summary>
        /// The username goes into the details field; the OTP screen's view model is returned once
        /// it is shown.
        /// </summary>
        private ResetPasswordOtpViewModel SendOtp(string username)
        {
            OpenResetPassword();
            Type(Details, username);
            Click("Send OTP");
            return Shown<ResetPasswordOtpViewModel>();
        }

        [Fact]
        public void ResetPasswordByOtpThenOnlyTheNewPasswordSignsIn()
        {
            SendOtp(SeededEmail);
            Assert.IsType<ResetPasswordOtpView>(Device.CurrentActivity);
            // The OTP screen echoes the username it was sent for and shows a masked value beside
            // it.
            WaitForText(SeededEmail);
            WaitForText("*******567");

            // The code is taken from the fake server's latest OTP for the email, as a user would
            // read it from a message.
            Type("OTP", State.LatestOtp(SeededEmail));
            Click("Submit");

            Shown<ResetPasswordNewPasswordViewModel>();
            Assert.IsType<ResetPasswordNewPasswordView>(Device.CurrentActivity);
            Type("New password", "Sunshine42");
            Type("Confirm password", "Sunshine42 "); // compared trimmed
            Click("Reset password");

            // A completed reset lands on the start screen with a toast, and the server's stored
            // password becomes the new value.
            Shown<StartViewModel>();
            Assert.Contains("Your password has been reset. You can now sign in with your new password.", Device.Toasts);
            Assert.Equal("Sunshine42", Seeded.Password);

            // The old password must now fail, and the error screen's Close returns to the very
            // same login view model, on which the new password then succeeds.
            Click("Sign in");
            var login = Login(SeededEmail, SeededPassword);
            Shown<ErrorViewModel>();
            WaitForText("Sign in failed");
            Click("Close");
            Assert.Same(login, Shown<LoginViewModel>());
            Login(SeededEmail, "Sunshine42");
            Shown<GlobalNavigationViewModel>();
            WaitForHome();
        }

        [Fact]
        public void ResetPasswordDetailsRulesAndAnswers()
        {
            var reset = OpenResetPassword();

            // Empty input and a five-digit value give two different messages: one for missing
            // details, one for details it cannot accept.
            Click("Send OTP");
            WaitForText("Please enter email or ClubCard no. or ID No.");
            Type(Details, "12345");
            Click("Send OTP");
            WaitForText("Please check email or ClubCard no. or ID No.");

            // A ClubCard holder's SA ID with no online account.
            Type(Details, "7901015001086");
            Click("Send OTP");
            // Details that are valid but unlinked only raise a toast, and the screen stays on the
            // same view model with no format error.
            WaitFor(() => Device.Toasts.Contains("These details are not linked to an online account. Please register first."), "the inline message");
            Assert.Same(reset, Shown<ResetPasswordViewModel>());
            Assert.DoesNotContain(Texts(), text => text.StartsWith("Please check"));

            Type(Details, "nobody@example.com");
            Click("Send OTP");
            Shown<ResetPasswordErrorViewModel>();
            Assert.IsType<ResetPasswordErrorView>(Device.CurrentActivity);
            WaitForText("Reset Password");

            // Try again opens a fresh reset screen instead of returning to the first, while Back
            // still returns to the error screen, so it stays on the stack; Contact us behaves the
            // same way.
            Click("Try again");
            Assert.NotSame(reset, Shown<ResetPasswordViewModel>());
            Device.Back();
            Shown<ResetPasswordErrorViewModel>();
            Click("Contact us");
            Shown<ContactDetailsViewModel>();
            Device.Back();
            Shown<ResetPasswordErrorViewModel>();
            Click("Register");
            Shown<StartViewModel>();
            Assert.Empty(Navigated.OfType<NewRegistrationViewModel>());
        }

        [Fact]
        public void OtpAndNewPasswordRules()
        {
            SendOtp(SeededEmail);
            // Kept so that a wrong six-digit code can be built that surely differs from it.
            var first = State.LatestOtp(SeededEmail);

            Click("Submit");
            WaitForText("Please enter OTP");
            // Five digits give "Invalid OTP" on screen, while a well-formed six-digit code that is
            // wrong gives a toast instead.
            Type("OTP", "12345");
            Click("Submit");
            WaitForText("Invalid OTP");
            // Example: if the issued OTP is 000000 the test types 000001, otherwise it types
            // 000000, so the code is never the right one.
            Type("OTP", first == "000000" ? "000001" : "000000");
            Click("Submit");
            WaitFor(() => Device.Toasts.Contains("The OTP you entered is incorrect."), "the wrong OTP message");

            Click("Resend OTP");
            WaitFor(() => Device.Toasts.Contains("A new OTP has been generated"), "the resend message");
            var second = State.LatestOtp(SeededEmail);
            // Resending keeps one OTP record and counts its sends, so Single expects exactly one
            // record, sent twice.
            lock (State.Sync)
            {
                Assert.Equal(2, State.Otps.Single().Sends);
            }

            Type("OTP", second);
            Click("Submit");
            Shown<ResetPasswordNewPasswordViewModel>();

            Click("Reset password");
            WaitForText("Please enter new password");
            WaitForText("Please enter confirm password");

            // The password rules tick as the user types.
            Type("New password", "sunshine");
            foreach (var rule in new[] { "✗ An upper-case letter", "✓ A lower-case letter", "✗ A number", "✓ At least 8 characters", "✓ No special characters" })
            {
                WaitForText(rule);
            }

            // For "sunshine" the upper-case rule shows only as failed, never as passed.
            Assert.DoesNotContain("✓ An upper-case letter", Texts());
            Type("Confirm password", "sunshine");
            Click("Reset password");
            WaitForText("Invalid password");
            // Typing the confirmation clears its required message, and "Invalid password" here
            // comes from the rules, not from a mismatch.
            Assert.DoesNotContain("Please enter confirm password", Texts());

            // The added "!" turns the special-character rule to failed while the capital S passes
            // the upper-case rule, so the password is still invalid.
            Type("New password", "Sunshine42!");
            WaitForText("✗ No special characters");
            WaitForText("✓ An upper-case letter");
            Click("Reset password");
            WaitForText("Invalid password");

            // With a valid new password only the mismatch is reported, and the stored password
            // stays the seeded one.
            Type("New password", "Sunshine42");
            Type("Confirm password", "Sunshine43");
            Click("Reset password");
            WaitForText("Password mismatch");
            Assert.DoesNotContain("Invalid password", Texts());
            Assert.Equal(SeededPassword, Seeded.Password);
        }
    }
}
