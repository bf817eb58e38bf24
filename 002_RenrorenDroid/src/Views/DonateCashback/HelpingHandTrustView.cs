/*
 * Shows one charity's details with a donation amount field. OnCreate binds the loading overlay to
 * IsBusy, hides the scroll view, wires the click handlers, restricts the amount field with
 * DecimalFilter and subscribes to RefreshCharityDetailsView messages. A refresh message shows the
 * view, loads the logo from a cache or by download, and splits the key facts into a link label and
 * a text label. Tapping the key-facts row or the link runs the web view command with the link
 * text. Tapping the donation total opens the history with the current CharityName. OnDestroy
 * unsubscribes with the stored token.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Renroren.Droid.Controls;
using Renroren.Helpers;
using Renroren.Models.DonateCashback;
using Renroren.ViewModels.DonateCashback;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Plugin.Messenger;

namespace Renroren.Droid.Views.DonateCashback
{
    [Activity(Theme = "@style/AppTheme.Forms", ScreenOrientation = ScreenOrientation.Portrait,
        ResizeableActivity = true, WindowSoftInputMode = SoftInput.StateAlwaysHidden | SoftInput.AdjustPan)]
    public class HelpingHandTrustView : MvxActivity<HelpingHandTrustViewModel>
    {
        IMvxMessenger _messenger;
        MvxSubscriptionToken _token;

        private ImageView cherityLogo;
        private Renroren.Droid.Controls.RenrorenTextView charityKeyFactsLabel;
        private Renroren.Droid.Controls.RenrorenTextView charityKeyfactsUrl;
        private RelativeLayout charityKeyfacts;
        private RelativeLayout _totalDonateCommand;
        private ScrollView _backgroundView;

        private TextInputEditText _textInputEditText;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Create your application here
            this.RequestWindowFeature(WindowFeatures.NoTitle);

            this.SetContentView(Resource.Layout.helping_hand_trust);

            var bindableHud = new BindableHud(this);

            var set = this.CreateBindingSet<HelpingHandTrustView, HelpingHandTrustViewModel>();

            set.Bind(bindableHud).For(b => b.Visible).To(vm => vm.IsBusy);

            set.Apply();

            _messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            _token = _messenger.SubscribeOnMainThread<RefreshCharityDetailsView>(OnRefreshView);

            charityKeyFactsLabel = FindViewById<RenrorenTextView>(Resource.Id.charityDescription);
            cherityLogo = FindViewById<ImageView>(Resource.Id.charity_img);
            charityKeyfactsUrl = FindViewById<RenrorenTextView>(Resource.Id.keyfactsUrl);
            // The link label and the key-facts row both run the same handler.
            charityKeyfactsUrl.Click += async delegate
            {
                CharityKeyfacts_ButtonClicked();
            };

            charityKeyfacts = FindViewById<RelativeLayout>(Resource.Id.charity_keyfacts);
            charityKeyfacts.Click += async delegate
            {
                CharityKeyfacts_ButtonClicked();
            };

            _totalDonateCommand = FindViewById<RelativeLayout>(Resource.Id.total_donation_command);
            _totalDonateCommand.Click += async delegate
            {
                DonationHistory_ButtonClicked();
            };

            _textInputEditText = FindViewById<TextInputEditText>(Resource.Id.donate_amount);
            // Limits the amount field to at most two digits after the decimal separator.
            _textInputEditText.SetFilters(new[] { new DecimalFilter(2) });

            _backgroundView = FindViewById<ScrollView>(Resource.Id.cashback_scrollview);
            _backgroundView.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The link text is set only in OnRefreshView, when a key fact is a well-formed URI. Until
        /// then the text is empty and a tap does nothing.
        /// </summary>
        private void CharityKeyfacts_ButtonClicked()
        {
            if (!string.IsNullOrEmpty(charityKeyfactsUrl.Text))
            {
                ViewModel.CharityWebViewLinkCommand.Execute(charityKeyfactsUrl.Text);
            }
        }

        private void OnRefreshView(RefreshCharityDetailsView message)
        {
            _backgroundView.Visibility = ViewStates.Visible;
            if (!string.IsNullOrWhiteSpace(ViewModel.CharityImageUrl))
            {
                // The placeholder stays in place until the download or cache lookup replaces it,
                // and it remains if that lookup fails.
                cherityLogo.SetImageResource(Resource.Drawable.donation_icon_image);
                DownloadCherityLogoBackgroundAsync(ViewModel.CharityImageUrl);
            }
            else
            {
                cherityLogo.SetImageResource(Resource.Drawable.donation_icon_image);
            }

            if (!string.IsNullOrEmpty(ViewModel.CharityKeyFacts))
            {
                // Parts that form a valid URI become the link, and the last such part wins. All
                // other parts are joined into the text label. For example, "Feeds 500
                // families|Runs 3 schools" contains spaces in both parts, so neither forms a valid
                // URI and the label becomes "\n Feeds 500 families\n Runs 3 schools".
                string[] charityKeyFacts = ViewModel.CharityKeyFacts.Split('|');
                string secondLableText = string.Empty;
                for (int i = 0; i < charityKeyFacts.Length; i++)
                {
                    if (Uri.IsWellFormedUriString(charityKeyFacts[i], UriKind.RelativeOrAbsolute))
                    {
                        charityKeyfactsUrl.Text = charityKeyFacts[i];
                    }
                    else
                    {
                        // Each part gets a leading newline and space, so the label always starts
                        // with a line break.
                        secondLableText += "\n " + charityKeyFacts[i];
                    }
                }
                charityKeyFactsLabel.Text = secondLableText;
            }
        }

        private void DonationHistory_ButtonClicked()
        {
            // Passes the current CharityName as the command parameter.
            ViewModel.DonationHistoryViewCommand.Execute(ViewModel.CharityName);
        }

        /// <summary>
        /// Checks the local cache keyed by ViewModel.CharityImageUrl first. On a miss it downloads
        /// imageUrl, caches the bytes and then decodes them. The only caller passes that same URL.
        /// Any exception is written to the console and the placeholder logo stays.
        /// </summary>
        private async void DownloadCherityLogoBackgroundAsync(string imageUrl)
        {
            var vmCherityLogo = await ImageDownloadHelper.GetObjectFromDatabase(ViewModel.CharityImageUrl);
            // Passed as the cache lifetime for the stored image.
            int cachedTimeInHours = 1;
            if (vmCherityLogo != null)
            {
                var aBitmap = BitmapFactory.DecodeByteArray(vmCherityLogo, 0, vmCherityLogo.Length);
                cherityLogo.SetImageBitmap(aBitmap);
            }
            else
            {
                WebClient downloadUsingWebClient = new WebClient();
                byte[] imageData = null;
                try
                {
                    imageData = await downloadUsingWebClient.DownloadDataTaskAsync(imageUrl);
                    // The bytes are cached before decoding, so the next refresh reads them from
                    // the database instead of the network.
                    ImageDownloadHelper.InsertObjectIntoDatabase(ViewModel.CharityImageUrl, imageData, cachedTimeInHours);
                    var aBitmap = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                    cherityLogo.SetImageBitmap(aBitmap);
                }
                catch (TaskCanceledException)
                {
                    Console.WriteLine("Task Canceled!");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.ToString());
                }
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _messenger.Unsubscribe<RefreshCharityDetailsView>(_token);
        }

        /// <summary>
        /// Android input filter that accepts an edit only if the whole field text after the edit
        /// would still match the pattern. Returning an empty string drops the typed characters.
        /// </summary>
        public class DecimalFilter : Java.Lang.Object, IInputFilter
        {
            private string regex = @"[-+]?[0-9]+((\.[0-9]{0," + (1) + @"})?)||(\.)?";
            public DecimalFilter(int digitsAfterZero)
            {
                // With digitsAfterZero 2, "12.34" and "12,5" match and "12.345" does not. At least
                // one digit is needed before the separator.
                regex = @"^[-+]?[0-9]+([.,][0-9]{0," + digitsAfterZero + "})?$";
            }
            public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
            {
                string destText = dest.ToString();
                // Splices the new characters into the current text at [dstart, dend). For example,
                // dest "12.3" with the cursor at 4 and source "4" gives "12.34", which is
                // accepted. Typing "5" next gives "12.345", which is rejected.
                string result = destText.Substring(0, dstart) + source.ToString().Substring(start, end - start) + destText.Substring(dend);
                // An empty result is let through so the user can clear the field.
                if (System.Text.RegularExpressions.Regex.IsMatch(result, regex) || result.Equals(""))
                {
                    return new Java.Lang.String(source.ToString());
                }
                else
                {
                    return new Java.Lang.String(string.Empty);
                }
            }
        }
    }
}
