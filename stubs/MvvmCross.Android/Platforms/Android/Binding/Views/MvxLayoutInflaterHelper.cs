// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.Views, the binding layout inflater): the inflater of
// a binding context owner (an activity's own, a fragment's host activity's, else one on the application context),
// and binding inflation: a layout inflated through a copy of the inflater whose factory notes each view's
// local:MvxBind (xmlns:local="http://schemas.android.com/apk/res-auto"); once the layout is inflated, each pair of
// it becomes a binding of that view in the binding context (IMvxValueConverterLookup names the converters). As in
// MvvmCross, a plain LayoutInflater.Inflate outside binding inflation makes no bindings.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Bindings;
using MvvmCross.Binding.Parse;
using MvvmCross.Converters;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    internal static class MvxLayoutInflaterHelper
    {
        public const string ResAutoNamespace = "http://schemas.android.com/apk/res-auto";

        public static LayoutInflater InflaterFor(IMvxBindingContextOwner owner)
        {
            switch (owner)
            {
                case Activity activity:
                    return activity.LayoutInflater;
                case global::Android.Support.V4.App.Fragment fragment when fragment.Activity != null:
                    return fragment.Activity.LayoutInflater;
                default:
                    var context = Application.Context
                        ?? throw new InvalidOperationException($"BindingInflate: {owner?.GetType().Name} has no context to inflate with");
                    return LayoutInflater.From(context);
            }
        }

        public static View BindingInflate(LayoutInflater inflater, IMvxBindingContext context, int resourceId, ViewGroup root, bool attachToRoot)
        {
            var factory = new BindingFactory(inflater);
            var binding = inflater.CloneInContext(inflater.Context);
            binding.Factory2 = factory;
            var view = binding.Inflate(resourceId, root, attachToRoot);
            var converters = Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve(out IMvxValueConverterLookup lookup) ? lookup : null;
            foreach (var (target, text) in factory.Bound)
            {
                foreach (var description in MvxBindingDescriptionParser.Parse(text, converters))
                {
                    context.RegisterBinding(target, new MvxFullBinding(target, description));
                }
            }
            return view;
        }

        // Creates the views as the inflater would (after the inflater's own factory, if any) and notes their MvxBind.
        private sealed class BindingFactory : Java.Lang.Object, LayoutInflater.IFactory2
        {
            private readonly LayoutInflater _inflater;

            public BindingFactory(LayoutInflater inflater)
            {
                _inflater = inflater;
            }

            public List<(View Target, string Text)> Bound { get; } = new List<(View, string)>();

            public View OnCreateView(View parent, string name, Context context, IAttributeSet attrs)
                => Note(_inflater.Factory2?.OnCreateView(parent, name, context, attrs) ?? Create(name, context, attrs), attrs);

            public View OnCreateView(string name, Context context, IAttributeSet attrs) => Note(Create(name, context, attrs), attrs);

            private View Create(string name, Context context, IAttributeSet attrs)
                => _inflater.Factory?.OnCreateView(name, context, attrs) ?? _inflater.CreateView(name, null, attrs);

            private View Note(View view, IAttributeSet attrs)
            {
                var text = attrs?.GetAttributeValue(ResAutoNamespace, "MvxBind");
                if (view != null && !string.IsNullOrWhiteSpace(text))
                {
                    Bound.Add((view, text));
                }
                return view;
            }
        }
    }
}
