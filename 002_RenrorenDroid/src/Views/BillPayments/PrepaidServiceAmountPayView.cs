/*
 * Shows a prepaid service payment screen whose amount field only accepts a decimal number with at
 * most two fraction digits. DecimalFilter works out the text the field would hold after each edit
 * and keeps the edit only when that text matches its pattern or is empty.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using Renroren.ViewModels.BillPayments;
using MvvmCross.Platforms.Android.Views;

namespace Renroren.Droid.Views.BillPayments
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait,Theme = "@style/AppTheme.Forms", ResizeableActivity = true, WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateAlwaysHidden)]
    public class PrepaidServiceAmountPayView : MvxActivity<PrepaidServiceAmountPayViewModel>
    {
        private TextInputEditText _textInputEditText;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            RequestWindowFeature(WindowFeatures.NoTitle);
            SetContentView(Resource.Layout.PrepaidServicePayView);
            _textInputEditText = FindViewById<TextInputEditText>(Resource.Id.amount);
            _textInputEditText.SetFilters(new IInputFilter[] { new DecimalFilter(2) });
        }
        public class DecimalFilter : Java.Lang.Object, IInputFilter
        {
            /// <summary>
            /// The constructor always overwrites this initial pattern, so it never takes part in
            /// matching.
            /// </summary>
            string regex = @"[-+]?[0-9]+((\.[0-9]{0,"+1+"})?)||(\\.)?";

            public DecimalFilter(int digitsAfterZero)
            {
                // Digits are required at the start, followed by an optional '.' or ',' and up to
                // digitsAfterZero digits. With 2, "12", "12." and "3,75" pass and "12.345" fails.
                regex = "[-+]?^[0-9]+([.,][0-9]{0," + digitsAfterZero + "})?$";
            }
			public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
			{
				// This builds the prospective text: the kept prefix, the inserted slice, and the
				// kept suffix. Typing "5" at the end of "12.34" (dstart = dend = 5) yields
				// "12.345", which is rejected.
				string result = dest.ToString().Substring(0, dstart) + source.ToString().Substring(start, end - start) + dest.ToString().Substring(dend);
				if (System.Text.RegularExpressions.Regex.IsMatch(result, regex)
                    || result.Equals(""))
				{
                    return new Java.Lang.String(source.ToString());
				}

				// An empty return drops the inserted text, while returning source keeps the edit
				// unchanged.
				return new Java.Lang.String(string.Empty);
			}
		}
    }


}
