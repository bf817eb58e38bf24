// Stand-in for Mono.Android (Android.Widget.TextView, EditText, Button): text, hint, typeface, colours, compound
// drawables and filters are kept. Setting Text goes through the virtual SetText(ICharSequence, BufferType) like on
// Android (so subclasses see it), applies the input filters, then raises TextChanged and AfterTextChanged.
// Test hook: OnEditorAction(action) plays the keyboard's action key and raises EditorAction.
// AutoLinkMask (android:autoLink) with PhoneNumbers: a tap on a text holding a phone number follows the link as
// Linkify's span does, an ACTION_VIEW intent for tel:<number> (the dialer, outside the app).
using System;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    public class TextView : View
    {
        private static readonly IInputFilter[] NoFilters = new IInputFilter[0];
        private static readonly Regex PhoneNumber = new Regex(@"\+?\d[\d ]{5,}\d");
        private ICharSequence _text = new Java.Lang.String(string.Empty);
        private Drawable[] _compoundDrawables = new Drawable[4];
        private IInputFilter[] _filters = NoFilters;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public enum BufferType
        {
            Normal = 0,
            Spannable = 1,
            Editable = 2,
        }

        public string Text
        {
            get => _text?.ToString() ?? string.Empty;
            set => SetText(new Java.Lang.String(value ?? string.Empty), BufferType.Normal);
        }

        public ICharSequence TextFormatted
        {
            get => _text;
            set => SetText(value, BufferType.Normal);
        }

        public string Hint { get; set; }

        public ICharSequence HintFormatted
        {
            get => Hint == null ? null : new Java.Lang.String(Hint);
            set => Hint = value?.ToString();
        }

        public string Error { get; set; }

        public Typeface Typeface { get; set; }

        public float TextSize { get; set; } = 14f;

        public Color CurrentTextColor { get; private set; } = Color.Black;

        public GravityFlags Gravity { get; set; }

        public PaintFlags PaintFlags { get; set; }

        public TextPaint Paint { get; } = new TextPaint();

        public ITransformationMethod TransformationMethod { get; set; }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public MatchOptions AutoLinkMask { get; set; }

        public int Length() => Text.Length;

        public override bool PerformClick()
        {
            var number = (AutoLinkMask & MatchOptions.PhoneNumbers) != 0 ? PhoneNumber.Match(Text) : Match.Empty;
            if (!number.Success || !OnMainThread || !Enabled)
            {
                return base.PerformClick();
            }

            Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("tel:" + number.Value.Replace(" ", string.Empty))));
            return true;
        }

        public virtual void SetText(ICharSequence text, BufferType type)
        {
            text ??= new Java.Lang.String(string.Empty);
            foreach (var filter in _filters)
            {
                var filtered = filter.FilterFormatted(text, 0, text.Length(), new SpannedString(string.Empty), 0, 0);
                if (filtered != null)
                {
                    text = filtered;
                }
            }

            var before = Text;
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(before, 0, before.Length, text.Length()));
            _text = text;
            SelectionStart = SelectionEnd = text.Length();
            var now = Text;
            TextChanged?.Invoke(this, new TextChangedEventArgs(now, 0, before.Length, now.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(text as IEditable ?? new SpannableStringBuilder(now)));
        }

        public void SetText(string text, BufferType type) => SetText(new Java.Lang.String(text ?? string.Empty), type);

        public void SetText(ICharSequence text) => SetText(text, BufferType.Normal);

        public void SetText(int resid) => SetText(Context.Resources.GetString(resid), BufferType.Normal);

        public void SetHint(int resid) => Hint = Context.Resources.GetString(resid);

        public void SetTextColor(Color color) => CurrentTextColor = color;

        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;

        public void SetTypeface(Typeface tf) => Typeface = tf;

        public virtual void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf == null ? null : Typeface.Create(tf, style);

        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? NoFilters;

        public IInputFilter[] GetFilters() => (IInputFilter[])_filters.Clone();

        public virtual void SetError(ICharSequence error, Drawable icon) => Error = error?.ToString();

        public void SetError(ICharSequence error) => SetError(error, null);

        public Drawable[] GetCompoundDrawables() => (Drawable[])_compoundDrawables.Clone();

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            _compoundDrawables = new[] { left, top, right, bottom };
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            SetCompoundDrawables(left, top, right, bottom);
        }

        public void SetCompoundDrawablesWithIntrinsicBounds(int left, int top, int right, int bottom)
        {
            SetCompoundDrawables(ResourceDrawable.For(left), ResourceDrawable.For(top), ResourceDrawable.For(right), ResourceDrawable.For(bottom));
        }

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(int start, int top, int end, int bottom)
        {
            SetCompoundDrawablesWithIntrinsicBounds(start, top, end, bottom);
        }

        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom)
        {
            SetCompoundDrawables(start, top, end, bottom);
        }

        // The keyboard's action key (Done, Next, Go...) pressed in this view: raises EditorAction (test hook).
        public virtual void OnEditorAction(ImeAction actionCode)
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs(false, actionCode));
        }

        internal void SetSelectionRange(int start, int end)
        {
            var length = Text.Length;
            if (start < 0 || end < 0 || start > length || end > length)
            {
                throw new IndexOutOfRangeException($"setSelection({start}, {end}) out of range for length {length}");
            }

            SelectionStart = start;
            SelectionEnd = end;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public EditText(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public void SetSelection(int index) => SetSelectionRange(index, index);

        public void SetSelection(int start, int stop) => SetSelectionRange(start, stop);

        public void SelectAll() => SetSelectionRange(0, Text.Length);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
