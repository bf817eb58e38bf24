// Stand-in for Mono.Android (Android.Text): char sequences with spans (kept, not rendered), Html.FromHtml
// (tags stripped to the plain text), input filters and the text-change event arguments; Linkify's MatchOptions
// (android:autoLink).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Runtime;
using Java.Lang;

namespace Android.Text
{
    public interface ISpanned : ICharSequence
    {
    }

    public interface ISpannable : ISpanned
    {
        void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags);
    }

    public interface IEditable : ISpannable
    {
    }

    public interface IInputFilter : IJavaObject
    {
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34,
    }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        private readonly string _text;

        public SpannedString(string text)
        {
            _text = text ?? string.Empty;
        }

        public int Length() => _text.Length;

        public char CharAt(int index) => _text[index];

        public override string ToString() => _text;
    }

    public class SpannableStringBuilder : Java.Lang.Object, IEditable
    {
        private readonly System.Text.StringBuilder _text;
        private readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> _spans = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableStringBuilder()
        {
            _text = new System.Text.StringBuilder();
        }

        public SpannableStringBuilder(string text)
        {
            _text = new System.Text.StringBuilder(text ?? string.Empty);
        }

        public SpannableStringBuilder(ICharSequence text) : this(text?.ToString())
        {
        }

        public IReadOnlyList<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> Spans => _spans;

        public int Length() => _text.Length;

        public char CharAt(int index) => _text[index];

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > _text.Length || start > end)
            {
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
            }

            _spans.Add((what, start, end, flags));
        }

        public SpannableStringBuilder Append(string text)
        {
            _text.Append(text);
            return this;
        }

        public override string ToString() => _text.ToString();
    }

    public static class Html
    {
        [Flags]
        public enum FromHtmlOptions
        {
            ModeLegacy = 0,
            ModeCompact = 63,
        }

        public static ISpanned FromHtml(string source)
        {
            if (source == null)
            {
                return new SpannedString(string.Empty);
            }

            var text = Regex.Replace(source, @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</\s*p\s*>", "\n\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            return new SpannedString(WebUtility.HtmlDecode(text).Trim());
        }

        public static ISpanned FromHtml(string source, FromHtmlOptions flags) => FromHtml(source);
    }

    public class TextPaint : Paint
    {
        public int BaselineShift { get; set; }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text;
            Start = start;
            BeforeCount = before;
            AfterCount = after;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod : IJavaObject
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }

    public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static HideReturnsTransformationMethod Instance { get; } = new HideReturnsTransformationMethod();
    }
}

namespace Android.Text.Style
{
    public abstract class CharacterStyle : Java.Lang.Object
    {
        protected CharacterStyle()
        {
        }

        protected CharacterStyle(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract void UpdateDrawState(TextPaint tp);
    }

    public abstract class MetricAffectingSpan : CharacterStyle
    {
        protected MetricAffectingSpan()
        {
        }

        protected MetricAffectingSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract void UpdateMeasureState(TextPaint p);
    }

    public class RelativeSizeSpan : MetricAffectingSpan
    {
        public RelativeSizeSpan(float proportion)
        {
            SizeChange = proportion;
        }

        public RelativeSizeSpan(Android.OS.Parcel src)
        {
            SizeChange = 1f;
        }

        protected RelativeSizeSpan(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public float SizeChange { get; }

        public override void UpdateDrawState(TextPaint ds)
        {
            ds.TextSize *= SizeChange;
        }

        public override void UpdateMeasureState(TextPaint ds)
        {
            ds.TextSize *= SizeChange;
        }
    }
}

namespace Android.Text.Util
{
    [Flags]
    public enum MatchOptions
    {
        WebUrls = 1,
        EmailAddresses = 2,
        PhoneNumbers = 4,
        MapAddresses = 8,
        All = 15
    }
}
