// Stand-in for MvvmCross (MvvmCross.ViewModels): base of presentation hints passed to ChangePresentation.
namespace MvvmCross.ViewModels
{
    public class MvxPresentationHint
    {
    }
}
