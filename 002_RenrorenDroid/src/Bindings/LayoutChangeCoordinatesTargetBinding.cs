using System;
using Android.Views;
using Renroren.Models;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace Renroren.Droid.Bindings
{
    /// <summary>
    /// "LayoutChange" on a View: reports the view's coordinates (a <see cref="Frame"/> of its left, top, width and
    /// height) to the view model each time the view is laid out. The view model's value is never pushed to the view.
    /// </summary>
    public class LayoutChangeCoordinatesTargetBinding : MvxTargetBinding
    {
        /// <summary>
        /// The view that holds the handler: it blocks a second subscription and lets Dispose detach
        /// from that same view.
        /// </summary>
        private View _subscribed;

        public LayoutChangeCoordinatesTargetBinding(View target) : base(target)
        {
        }

        public override Type TargetType => typeof(Frame);

        public override MvxBindingMode DefaultMode => MvxBindingMode.OneWayToSource;

        /// <summary>
        /// Empty on purpose of the mode: the view model's value is never applied to the view.
        /// </summary>
        public override void SetValue(object value)
        {
        }

        public override void SubscribeToEvents()
        {
            if (_subscribed == null && Target is View view)
            {
                _subscribed = view;
                view.LayoutChange += OnLayoutChange;
            }
        }

        private void OnLayoutChange(object sender, View.LayoutChangeEventArgs e)
        {
            // Edges are turned into a size: left 10 and right 110 give Width 100; top 20 and
            // bottom 70 give Height 50.
            FireValueChanged(new Frame
            {
                X = e.Left,
                Y = e.Top,
                Width = e.Right - e.Left,
                Height = e.Bottom - e.Top
            });
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed != null)
            {
                _subscribed.LayoutChange -= OnLayoutChange;
                _subscribed = null;
            }

            base.Dispose(isDisposing);
        }
    }
}
