// Stand-in for MvvmCross (MvvmCross.Binding.Bindings): what one binding connects: the target's property (or custom
// binding name), the dotted source path on the data context ("" = the data context itself), converter and mode.
// The fluent binding set builds these; the Android part can build them from layout MvxBind attributes.
using MvvmCross.Converters;

namespace MvvmCross.Binding.Bindings
{
    public class MvxBindingDescription
    {
        public string TargetName { get; set; }

        public string SourcePath { get; set; }

        public IMvxValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public MvxBindingMode Mode { get; set; }
    }
}
