// Stand-in for Mono.Android (Android.Widget.RadioGroup): a LinearLayout whose radio buttons are checked one at a
// time: checking one of its radio buttons unchecks the others.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is RadioButton radio)
            {
                // A button added while already checked leaves the other checked buttons as they
                // are here, while Android's RadioGroup unchecks the one checked before.
                radio.CheckedChange += OnRadioCheckedChange;
            }
        }

        public override void RemoveView(View view)
        {
            if (view is RadioButton radio)
            {
                radio.CheckedChange -= OnRadioCheckedChange;
            }

            base.RemoveView(view);
        }

        private void OnRadioCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (!e.IsChecked)
            {
                return;
            }

            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton other && other != sender)
                {
                    other.Checked = false;
                }
            }
        }
    }
}
