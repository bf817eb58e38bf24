// Stand-in for the attribute handling of Android's view constructors: applies the layout attributes the stand-in
// understands (android:id, visibility, enabled, contentDescription, text, hint, autoLink, checked, src) to a view
// being inflated.
using System;
using Android.Support.Design.Widget;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Internal
{
    /// <summary>
    /// Reads attributes only from an XmlAttributeSet, copying each one it finds onto the view in
    /// turn (id, visibility, enabled, content description, then the text, hint, link, checked or
    /// image attributes the view's type takes); any other IAttributeSet returns at once and leaves
    /// the view untouched, whereas Android's view constructors read their attributes from whatever
    /// AttributeSet they are given.
    /// </summary>
    internal static class ViewAttributes
    {
        public static void Apply(View view, IAttributeSet attrs)
        {
            if (attrs is not XmlAttributeSet xml)
            {
                return;
            }

            var id = xml.ResolveReference(xml.Android("id"));
            if (id != null)
            {
                view.Id = id.Value;
            }

            var visibility = xml.Android("visibility");
            if (visibility != null)
            {
                view.Visibility = ParseVisibility(visibility);
            }

            if (bool.TryParse(xml.Android("enabled"), out var enabled))
            {
                view.Enabled = enabled;
            }

            view.ContentDescription = xml.ResolveText(xml.Android("contentDescription"));
            var hint = xml.ResolveText(xml.Android("hint"));
            switch (view)
            {
                case TextView textView:
                    if (hint != null)
                    {
                        textView.Hint = hint;
                    }

                    var text = xml.ResolveText(xml.Android("text"));
                    if (text != null)
                    {
                        textView.Text = text;
                    }

                    var autoLink = xml.Android("autoLink");
                    if (autoLink != null)
                    {
                        textView.AutoLinkMask = ParseAutoLink(autoLink);
                    }

                    if (view is CompoundButton button && bool.TryParse(xml.Android("checked"), out var isChecked))
                    {
                        button.Checked = isChecked;
                    }

                    break;
                case TextInputLayout inputLayout when hint != null:
                    inputLayout.Hint = hint;
                    break;
                case ImageView imageView:
                    var src = xml.ResolveReference(xml.Android("src"));
                    if (src != null)
                    {
                        imageView.SetImageResource(src.Value);
                    }

                    break;
            }
        }

        private static MatchOptions ParseAutoLink(string value)
        {
            var options = (MatchOptions)0;
            foreach (var name in value.Split('|'))
            {
                options |= name.Trim() switch
                {
                    "none" => 0,
                    "web" => MatchOptions.WebUrls,
                    "email" => MatchOptions.EmailAddresses,
                    "phone" => MatchOptions.PhoneNumbers,
                    "map" => MatchOptions.MapAddresses,
                    "all" => MatchOptions.All,
                    _ => throw new InflateException($"Unknown android:autoLink '{value}'."),
                };
            }

            return options;
        }

        public static ViewStates ParseVisibility(string value)
        {
            switch (value)
            {
                case "gone":
                    return ViewStates.Gone;
                case "invisible":
                    return ViewStates.Invisible;
                case "visible":
                    return ViewStates.Visible;
                default:
                    throw new InflateException($"Unknown android:visibility '{value}'.");
            }
        }
    }
}
