// Stand-in for MvvmCross (MvvmCross.Converters): special converter results. UnsetValue (value of the wrong type,
// or no conversion) and DoNothing both leave the binding's other side unchanged.
namespace MvvmCross.Converters
{
    public static class MvxBindingConstant
    {
        public static readonly object UnsetValue = new object();

        public static readonly object DoNothing = new object();
    }
}
