/*
 * Password field that adds a tappable show/hide icon on its end side and switches the text between
 * masked and plain display. InitialiseFields reads optional layout attributes, prepares both icon
 * drawables and hooks AfterTextChanged. Typing shows the icon; clearing the text masks it again
 * and hides the icon. OnTouchEvent hit-tests the icon to toggle visibility, and
 * OnSaveInstanceState/OnRestoreInstanceState carry the icon and visibility flags through a
 * PasswordEditTextSavedState parcel.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Java.Interop;

namespace Renroren.Droid.Controls
{
    public class PasswordEditText : TextInputEditText
    {
        /// <summary>
        /// Pixels added to the icon width when hit-testing taps, so the touch target is wider than
        /// the drawn icon.
        /// </summary>
        private const int ExtraTappableArea = 50;
        /// <summary>
        /// Alpha on the 0–255 scale; the hide drawable gets 137 and the show drawable gets 96
        /// unless the layout disables icon alpha.
        /// </summary>
        private const int AlphaIconEnabled = 137;
        private const int AlphaIconDisabled = 96;

        /// <summary>
        /// Default drawable resource ids, kept when the layout does not supply its own through the
        /// styleable attributes.
        /// </summary>
        private int showPasswordIcon = 2131492969;
        private int hidePasswordIcon = 2131492970;
        private Drawable showPasswordDrawable;
        private Drawable hidePasswordDrawable;
        private Drawable startDrawable;

        /// <summary>
        /// True while the text is shown in plain form; it picks both the transformation method and
        /// which icon is drawn.
        /// </summary>
        private bool passwordVisible;
        private bool isRightToLeft;
        private bool showingIcon;
        /// <summary>
        /// Set by SetError so that the next non-empty text change resets the compound drawables and
        /// shows the icon again.
        /// </summary>
        private bool setErrorCalled;
        private bool hoverShowsPassword;
        private bool disableIconAlpha;
        /// <summary>
        /// True between a Down that toggled visibility in hover mode and the matching Up, which
        /// toggles it back.
        /// </summary>
        private bool handlingHoverEvent;

        public PasswordEditText(Context context)
            : this(context, null)
        {
        }

        public PasswordEditText(Context context, IAttributeSet attrs)
            : this(context, attrs, 0)
        {
        }

        public PasswordEditText(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            // The one- and two-argument constructors reach this one with defStyleAttr 0; the
            // IntPtr constructor does not, so a wrapped instance skips InitialiseFields.
            this.InitialiseFields(attrs, defStyleAttr);
        }
        protected PasswordEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }
        /// <summary>
        /// Initialises the fields.
        /// </summary>
        /// <param name="attrs">Attrs.</param>
        /// <param name="defStyleAttr">Def style attribute.</param>
        public void InitialiseFields(IAttributeSet attrs, int defStyleAttr)
        {
            if (attrs != null)
            {
                // The numeric indexes below are positions in the PasswordEditText styleable array,
                // and Recycle in finally releases the TypedArray even if a read throws.
                TypedArray ta = Context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.PasswordEditText, defStyleAttr, 0);

                try
                {
                    this.showPasswordIcon = ta.GetResourceId(3, this.showPasswordIcon);
                    this.hidePasswordIcon = ta.GetResourceId(2, this.hidePasswordIcon);
                    this.hoverShowsPassword = ta.GetBoolean(1, false);
                    this.disableIconAlpha = ta.GetBoolean(0, false);
                }
                finally
                {
                    ta.Recycle();
                }
            }

            // Mutate gives this view its own drawable state, so the alpha set below does not
            // change other users of the same resource.
            this.hidePasswordDrawable = ContextCompat.GetDrawable(Context, this.hidePasswordIcon).Mutate();
            this.showPasswordDrawable = ContextCompat.GetDrawable(Context, this.showPasswordIcon).Mutate();

            if (!this.disableIconAlpha)
            {
                hidePasswordDrawable.Alpha = AlphaIconEnabled;
                showPasswordDrawable.Alpha = AlphaIconDisabled;
            }

            Typeface type = Typeface.CreateFromAsset(Context.Assets, "fonts/ITCAvantGardeStd-Md.ttf");
            this.SetTypeface(type, TypefaceStyle.Normal);  // Sets default

            // RTL puts the icon on the left and the start drawable on the right; compound drawable
            // index 0 is left and 2 is right.
            this.isRightToLeft = this.IsRightToLeftLanguage();

            Drawable[] drawables = this.GetCompoundDrawables();

            this.startDrawable = isRightToLeft ? drawables[2] : drawables[0];

            // Unsubscribed again in Dispose.
            this.AfterTextChanged += this.HandleAfterTextChanged;
        }

        /// <summary>
        /// Handling Screen Rotation Changes.
        /// </summary>
        /// <returns>The Parclable data</returns>
        public override IParcelable OnSaveInstanceState()
        {
            // Only the two flags are added to the base state, so the restore step can redraw the
            // icon and reapply masking.
            return new PasswordEditTextSavedState(base.OnSaveInstanceState(), this.showingIcon, this.passwordVisible);
        }

        /// <summary>
        /// Restores the instance state.
        /// </summary>
        /// <param name="state">State.</param>
        public override void OnRestoreInstanceState(IParcelable state)
        {
            // The base state is restored first, then masking and the icon are reapplied from the
            // saved flags; any other parcelable goes straight to the base class.
            if (state is PasswordEditTextSavedState saveState)
            {
                base.OnRestoreInstanceState(saveState.SuperState);
                this.showingIcon = saveState.IsShowingIcon();
                this.passwordVisible = saveState.IsPasswordVisible();
                this.HandlePasswordInputVisibility();
                this.ShowPasswordVisibilityIndicator(this.showingIcon);
                return;
            }

            base.OnRestoreInstanceState(state);
        }

        /// <summary>
        /// Seterrors the specified error and icon.
        /// </summary>
        /// <param name="error">Error.</param>
        /// <param name="icon">Icon.</param>
        public override void SetError(Java.Lang.ICharSequence error, Drawable icon)
        {
            base.SetError(error, icon);
            this.setErrorCalled = true;
        }

        /// <summary>
        /// Ontouch Event.
        /// </summary>
        /// <returns><c>true</c>, if touch event was oned, <c>false</c> otherwise.</returns>
        /// <param name="e">Touch event object.</param>
        public override bool OnTouchEvent(MotionEvent e)
        {
            // Without a visible icon there is nothing to hit-test, so the base class handles the
            // event unchanged.
            if (!this.showingIcon)
            {
                return base.OnTouchEvent(e);
            }

            Rect bounds = showPasswordDrawable.Bounds;
            int x = (int)e.GetX();
            // Example: with Width 600 and an icon 48 wide, left-to-right taps at x ≥ 502 hit the
            // icon; right-to-left, taps at x ≤ 98 hit it.
            int hitboxEnd = isRightToLeft ? bounds.Width() + ExtraTappableArea : Width - bounds.Width() - ExtraTappableArea;

            switch (e.Action)
            {
                // In hover mode a press on the icon shows the password while the finger is down,
                // and changing the action to Cancel hands the base view a cancel instead of a
                // press.
                case MotionEventActions.Down:
                    // Check for Hover Down
                    if (this.hoverShowsPassword && (this.isRightToLeft ? x <= hitboxEnd : x >= hitboxEnd))
                    {
                        // Toggle password visibility
                        this.TogglePasswordIconVisibility();
                        e.Action = MotionEventActions.Cancel;
                        this.handlingHoverEvent = true;
                    }

                    break;
                // Up toggles when a hover press is active, undoing the Down toggle, or when
                // released over the icon, which is the plain tap toggle.
                case MotionEventActions.Up:
                    // If Down happened remains true if Up on icon
                    if (!this.handlingHoverEvent && !(this.isRightToLeft ? x <= hitboxEnd : x >= hitboxEnd))
                    {
                        break;
                    }

                    this.TogglePasswordIconVisibility();
                    e.Action = MotionEventActions.Cancel;
                    this.handlingHoverEvent = false;
                    break;
            }

            return base.OnTouchEvent(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.AfterTextChanged -= this.HandleAfterTextChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Handles the after text changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event handler.</param>
        void HandleAfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
            // Non-empty text makes sure the icon is shown; empty text forces masking and removes
            // the icon, so a new entry always starts hidden.
            if (e.Editable.Length() > 0)
            {
                if (this.setErrorCalled)
                {
                    // SetError may have replaced the compound drawables, so the start drawable is
                    // put back before the icon is redrawn.
                    this.SetCompoundDrawables(this.isRightToLeft ? null : this.startDrawable, null, this.isRightToLeft ? this.startDrawable : null, null);
                    this.setErrorCalled = false;
                    this.ShowPasswordVisibilityIndicator(true);
                }

                if (!this.showingIcon)
                {
                    this.ShowPasswordVisibilityIndicator(true);
                }
            }
            else
            {
                this.passwordVisible = false;
                this.HandlePasswordInputVisibility();
                this.ShowPasswordVisibilityIndicator(false);
            }
        }

        /// <summary>
        /// Returns true if the language is a Right-To-Left language, false otherwise
        /// </summary>
        /// <returns><c>true</c>, if is right to left language, <c>false</c> otherwise.</returns>
        bool IsRightToLeftLanguage()
        {
            // LayoutDirection exists only from API 17 (JellyBeanMr1) on; older devices are always
            // treated as left-to-right.
            if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBeanMr1)
            {
                return false;
            }

            return this.Resources.Configuration.LayoutDirection == LayoutDirection.Rtl;
        }

        /// <summary>
        /// Shows the password visibility indicator.
        /// </summary>
        /// <param name="shouldShowIcon">If set to <c>true</c> should show icon.</param>
        void ShowPasswordVisibilityIndicator(bool shouldShowIcon)
        {
            if (shouldShowIcon)
            {
                // The icon offers the opposite action: while the text is visible it shows the hide
                // drawable, otherwise the show drawable.
                Drawable drawable = this.passwordVisible ? this.hidePasswordDrawable : this.showPasswordDrawable;
                this.showingIcon = true;

                this.SetCompoundDrawablesWithIntrinsicBounds(
                    this.isRightToLeft ? drawable : this.startDrawable,
                    null,
                    this.isRightToLeft ? this.startDrawable : drawable,
                    null
                );
            }
            else
            {
                // Removes the icon but keeps the start drawable on its side.
                this.SetCompoundDrawables(this.isRightToLeft ? null : this.startDrawable, null, this.isRightToLeft ? this.startDrawable : null, null);
                this.showingIcon = false;
            }
        }

        /// <summary>
        /// Toggles the visibility of the custom drawable.
        /// </summary>
        void TogglePasswordIconVisibility()
        {
            this.passwordVisible = !this.passwordVisible;  // Flip boolean
            this.HandlePasswordInputVisibility();
            this.ShowPasswordVisibilityIndicator(true);
        }

        void HandlePasswordInputVisibility()
        {
            // The selection is saved and then set again, so swapping the transformation method
            // leaves the caret and selection in place.
            int start = this.SelectionStart;
            int end = this.SelectionEnd;

            // Plain display uses HideReturnsTransformationMethod and masked display uses
            // PasswordTransformationMethod, the same pair that BoolToTransformationMethodConverter
            // returns.
            TransformationMethod = this.passwordVisible ? HideReturnsTransformationMethod.Instance : (ITransformationMethod)PasswordTransformationMethod.Instance;

            this.SetSelection(start, end);
        }

        /// <summary>
        /// Saves the state of the draw able when screen rotation occurs.
        /// </summary>
        protected class PasswordEditTextSavedState : BaseSavedState
        {
            /// <summary>
            /// Parcelable state; the two flags are written as single bytes after the base state,
            /// and the parcel constructor must read them in the same order.
            /// </summary>
            private readonly bool _showingIcon;
            private readonly bool _passwordVisible;

            public PasswordEditTextSavedState(IParcelable superState, bool showingIcon, bool passwordVisible) : base(superState)
            {
                this._showingIcon = showingIcon;
                this._passwordVisible = passwordVisible;
            }

            public PasswordEditTextSavedState(Parcel source) : base(source)
            {
                this._showingIcon = source.ReadByte() != 0;
                this._passwordVisible = source.ReadByte() != 0;
            }

            /// <summary>
            /// Exports the static CREATOR field that Android looks up to rebuild this state from a
            /// parcel.
            /// </summary>
            [ExportField("CREATOR")]
            public static PasswordEditTextSavedStateCreator InitializeCreator() => new PasswordEditTextSavedStateCreator();

            public bool IsShowingIcon()
            {
                return this._showingIcon;
            }

            public bool IsPasswordVisible()
            {
                return this._passwordVisible;
            }

            public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteByte(this._showingIcon ? (sbyte)1 : (sbyte)0);
                dest.WriteByte(this._passwordVisible ? (sbyte)1 : (sbyte)0);
            }

            public class PasswordEditTextSavedStateCreator : Java.Lang.Object, IParcelableCreator
            {
                public Java.Lang.Object CreateFromParcel(Parcel source)
                {
                    return new PasswordEditTextSavedState(source);
                }

                public Java.Lang.Object[] NewArray(int size)
                {
                    return new PasswordEditTextSavedState[size];
                }
            }
        }
    }
}
