// Stand-in for MvvmCross (MvvmCross.ViewModels): base of presentation hints passed to ChangePresentation.
namespace MvvmCross.ViewModels
{
    public class MvxPresentationHint
    {
        public MvxPresentationHint()
            : this(new MvxBundle())
        {
        }

        public MvxPresentationHint(MvxBundle body)
        {
            Body = body ?? new MvxBundle();
        }

        public MvxBundle Body { get; }
    }
}
