// Stand-in for Mono.Android (Android.Widget.RadioGroup): a LinearLayout that keeps at most one of its RadioButton
// children checked: when one is checked, the one checked before is unchecked.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public class RadioGroup : LinearLayout
    {
        private RadioButton _checked;

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CheckedRadioButtonId => _checked?.Id ?? NoId;

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is RadioButton button)
            {
                if (button.Checked)
                {
                    Select(button);
                }

                button.CheckedChange += (sender, args) =>
                {
                    if (args.IsChecked)
                    {
                        Select(button);
                    }
                };
            }
        }

        private void Select(RadioButton button)
        {
            var previous = _checked;
            _checked = button;
            if (previous != null && previous != button)
            {
                previous.Checked = false;
            }
        }
    }
}
