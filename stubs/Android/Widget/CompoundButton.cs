// Stand-in for Mono.Android (Android.Widget.CompoundButton, CheckBox, RadioButton): Checked is kept and raises
// CheckedChange; PerformClick toggles first, as a tap does (a radio button only checks itself), on the main thread
// like every tap (see View).
using System;
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }

                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            if (!OnMainThread)
            {
                return Android.App.Device.OnMainThread(Context, PerformClick);
            }

            // This stub toggles only when Enabled. Android's CompoundButton.PerformClick toggles
            // even a disabled button, since the enabled check lies in touch handling.
            if (Enabled)
            {
                Toggle();
            }

            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }
    }
}
