// Stand-in for MvvmCross (MvvmCross.Droid.Support.V4.MvxViewPagerFragmentAdapter): a fragment pager adapter over
// FragmentInfo pages (fragment type, title, view model). GetItem creates the page's fragment and gives it the
// page's view model (or one loaded through IoC when the page has none); the page title is FragmentInfo.Title.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using Java.Lang;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Droid.Support.V4
{
    public class MvxViewPagerFragmentAdapter : FragmentPagerAdapter
    {
        public MvxViewPagerFragmentAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments)
            : base(fragmentManager)
        {
            Fragments = fragments.ToList();
        }

        public IReadOnlyList<FragmentInfo> Fragments { get; }

        public override int Count => Fragments.Count;

        public override Fragment GetItem(int position)
        {
            var info = Fragments[position];
            var fragment = (Fragment)Activator.CreateInstance(info.FragmentType);
            if (fragment is IMvxView view)
            {
                view.ViewModel = info.ViewModel ?? MvxAndroidViewHelper.LoadViewModel(info.FragmentType);
            }
            return fragment;
        }

        public override ICharSequence GetPageTitleFormatted(int position) => new Java.Lang.String(Fragments[position].Title ?? string.Empty);

        public class FragmentInfo
        {
            public string Title { get; set; }

            public Type FragmentType { get; set; }

            public IMvxViewModel ViewModel { get; set; }
        }
    }
}
