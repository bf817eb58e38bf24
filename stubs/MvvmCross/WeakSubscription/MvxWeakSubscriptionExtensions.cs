// Stand-in for MvvmCross (MvvmCross.WeakSubscription): PropertyChanged subscription that holds its handler's target
// weakly, so a view model does not keep its bindings (and views) alive. Dispose unsubscribes. Bindings use it.
using System;
using System.ComponentModel;
using System.Reflection;

namespace MvvmCross.WeakSubscription
{
    public static class MvxWeakSubscriptionExtensions
    {
        public static MvxNotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source,
            EventHandler<PropertyChangedEventArgs> eventHandler)
            => new MvxNotifyPropertyChangedEventSubscription(source, eventHandler);
    }

    public sealed class MvxNotifyPropertyChangedEventSubscription : IDisposable
    {
        /// <summary>
        /// MvvmCross holds the source through a WeakReference; this stub holds it strongly.
        /// </summary>
        private readonly INotifyPropertyChanged _source;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly EventHandler<PropertyChangedEventArgs> _staticHandler;
        private bool _subscribed;

        public MvxNotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, EventHandler<PropertyChangedEventArgs> eventHandler)
        {
            _source = source;
            // A static handler has no target: this stub keeps calling it, where MvvmCross
            // unsubscribes at the first event without calling it.
            if (eventHandler.Target == null)
            {
                _staticHandler = eventHandler;
            }
            else
            {
                _target = new WeakReference(eventHandler.Target);
                _method = eventHandler.Method;
            }
            _source.PropertyChanged += OnPropertyChanged;
            _subscribed = true;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_staticHandler != null)
            {
                _staticHandler(sender, e);
                return;
            }
            var target = _target.Target;
            if (target == null)
            {
                Dispose();
                return;
            }
            try
            {
                _method.Invoke(target, new[] { sender, e });
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        public void Dispose()
        {
            if (_subscribed)
            {
                _subscribed = false;
                _source.PropertyChanged -= OnPropertyChanged;
            }
        }
    }
}
