// Stand-in for MvvmCross (MvvmCross.Binding.Bindings.Target): binds a public property of the target by reflection.
// For TwoWay it reports changes from an event named <Property>Changed (EventHandler or EventHandler<T>), else from
// INotifyPropertyChanged when the target implements it.
using System;
using System.ComponentModel;
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxPropertyInfoTargetBinding : MvxConvertingTargetBinding
    {
        private static readonly MethodInfo OnTargetEventMethod =
            typeof(MvxPropertyInfoTargetBinding).GetMethod(nameof(OnTargetEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly PropertyInfo _property;
        private EventInfo _changedEvent;
        private Delegate _changedHandler;
        private INotifyPropertyChanged _notifying;

        public MvxPropertyInfoTargetBinding(object target, PropertyInfo targetPropertyInfo)
            : base(target)
        {
            _property = targetPropertyInfo;
        }

        public override Type TargetType => _property.PropertyType;

        protected override void SetValueImpl(object target, object value) => _property.SetValue(target, value);

        /// <summary>
        /// Unlike MvvmCross, whose MvxPropertyInfoTargetBinding hooks no events and leaves a
        /// &lt;Property&gt;Changed event to MvxWithEventPropertyInfoTargetBinding, this stub
        /// listens to that event or to INotifyPropertyChanged itself.
        /// </summary>
        public override void SubscribeToEvents()
        {
            var target = Target;
            if (target == null || _changedHandler != null || _notifying != null)
            {
                return;
            }
            var changedEvent = target.GetType().GetEvent(_property.Name + "Changed");
            if (changedEvent != null && MvxEventHandlerEventInfoTargetBinding.IsEventHandlerLike(changedEvent))
            {
                _changedEvent = changedEvent;
                _changedHandler = Delegate.CreateDelegate(changedEvent.EventHandlerType, this, OnTargetEventMethod);
                changedEvent.AddEventHandler(target, _changedHandler);
            }
            else if (target is INotifyPropertyChanged notifying)
            {
                _notifying = notifying;
                notifying.PropertyChanged += OnTargetPropertyChanged;
            }
        }

        private void OnTargetEvent(object sender, EventArgs e) => FireValueChanged(_property.GetValue(Target));

        private void OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _property.Name)
            {
                FireValueChanged(_property.GetValue(Target));
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                if (_changedHandler != null)
                {
                    _changedEvent.RemoveEventHandler(Target, _changedHandler);
                    _changedHandler = null;
                }
                if (_notifying != null)
                {
                    _notifying.PropertyChanged -= OnTargetPropertyChanged;
                    _notifying = null;
                }
            }
            base.Dispose(isDisposing);
        }
    }
}
