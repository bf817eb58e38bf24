// Stand-in for MvvmCross (MvvmCross.Binding): binding directions. Default = the target binding's DefaultMode.
namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }
}
