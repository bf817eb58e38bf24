// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Presenters.Attributes): marks a view shown as an activity
// (what the presenter does for every activity anyway).
using System;

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>
    /// Carries no settings in this stub, unlike the MvvmCross attribute, which also has
    /// presentation options such as Extras.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MvxActivityPresentationAttribute : Attribute
    {
    }
}
