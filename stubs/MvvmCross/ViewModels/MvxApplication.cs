// Stand-in for MvvmCross (MvvmCross.ViewModels): the app object. Initialize registers services and the app start;
// CreatableTypes() = the concrete public classes of the assembly of the MvxApplication subclass.
using System;
using System.Collections.Generic;
using MvvmCross.IoC;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

        // Registers IMvxAppStart as MvxAppStart<TViewModel> (constructed now, like MvvmCross).
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.IoCProvider.ConstructAndRegisterSingleton<IMvxAppStart, MvxAppStart<TViewModel>>();
    }
}
