using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using Java.Lang;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace Renroren.Droid.Adapters
{
    /// <summary>
    /// Pager adapter over a fixed list of fragment pages. Each page's fragment is created when the pager asks
    /// for it and gets the page's view model (a page without one loads its own view model when created).
    /// </summary>
    public class MvxViewPagerFragmentAdapter : FragmentPagerAdapter
    {
        public MvxViewPagerFragmentAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments)
            : base(fragmentManager)
        {
            // Copied once, so Count and positions stay fixed even if the given sequence is lazy or
            // changes later.
            Fragments = fragments.ToList();
        }

        public IList<FragmentInfo> Fragments { get; }

        public override int Count => Fragments.Count;

        public override Fragment GetItem(int position)
        {
            var fragmentInfo = Fragments[position];
            // FragmentType must derive from Fragment and have a public parameterless constructor,
            // or this throws.
            var fragment = (Fragment)Activator.CreateInstance(fragmentInfo.FragmentType);

            // Fragments that are not MvvmCross views get no view model.
            if (fragment is IMvxView view && fragmentInfo.ViewModel != null)
            {
                view.ViewModel = fragmentInfo.ViewModel;
            }

            return fragment;
        }

        public override ICharSequence GetPageTitleFormatted(int position)
        {
            // A missing title gives an empty tab label.
            return new Java.Lang.String(Fragments[position].Title ?? string.Empty);
        }

        public class FragmentInfo
        {
            public string Title { get; set; }

            public Type FragmentType { get; set; }

            public IMvxViewModel ViewModel { get; set; }
        }
    }
}
