// Stand-in for MvvmCross (MvvmCross.ViewModels): INotifyPropertyChanged base. As MvvmCross does by default
// (ShouldAlwaysRaiseInpcOnUserInterfaceThread), PropertyChanged is raised through the main-thread dispatcher
// (MvxSingleton<IMvxMainThreadDispatcher>.Instance): at once on the UI thread, posted to it from another thread (the
// value itself is stored at once); nothing is dispatched while nobody listens, and without a dispatcher it is raised
// on the calling thread. Exceptions of the listeners are masked (traced) as the dispatcher masks them. The returned
// task is complete at once. InvokeOnMainThread (for subclasses) runs any action the same way. No public properties:
// subclasses are JSON round-tripped by the project.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
            => RaisePropertyChanged(PropertyName(property.Body));

        public virtual Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
            => RaisePropertyChanged(new PropertyChangedEventArgs(whichProperty));

        public virtual Task RaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            if (PropertyChanged == null)
            {
                return Task.CompletedTask;
            }
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, changedArgs));
            return Task.CompletedTask;
        }

        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
            if (dispatcher != null)
            {
                dispatcher.RequestMainThreadAction(action, maskExceptions);
            }
            else
            {
                action();
            }
        }

        private static string PropertyName(Expression body)
        {
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }
            throw new ArgumentException("Expected a property expression like () => Property", nameof(body));
        }
    }
}
