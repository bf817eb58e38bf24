// Stand-in for MvvmCross (MvvmCross.Binding.Bindings.Target): binds an event of the target (EventHandler or
// EventHandler<T>, e.g. Click) to an ICommand: raising the event executes the command (parameter null) when
// CanExecute.
using System;
using System.Reflection;
using System.Windows.Input;

namespace MvvmCross.Binding.Bindings.Target
{
    public class MvxEventHandlerEventInfoTargetBinding : MvxTargetBinding
    {
        private static readonly MethodInfo OnEventMethod =
            typeof(MvxEventHandlerEventInfoTargetBinding).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly EventInfo _event;
        private readonly Delegate _handler;
        private ICommand _command;

        public MvxEventHandlerEventInfoTargetBinding(object target, EventInfo targetEventInfo)
            : base(target)
        {
            _event = targetEventInfo;
            _handler = Delegate.CreateDelegate(targetEventInfo.EventHandlerType, this, OnEventMethod);
            _event.AddEventHandler(target, _handler);
        }

        public override Type TargetType => typeof(ICommand);

        public override void SetValue(object value) => _command = value as ICommand;

        // (object sender, TArgs e) with TArgs a reference type deriving from EventArgs.
        public static bool IsEventHandlerLike(EventInfo eventInfo)
        {
            var parameters = eventInfo.EventHandlerType?.GetMethod("Invoke")?.GetParameters();
            return parameters != null
                && parameters.Length == 2
                && parameters[0].ParameterType == typeof(object)
                && typeof(EventArgs).IsAssignableFrom(parameters[1].ParameterType)
                && !parameters[1].ParameterType.IsValueType;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            var command = _command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                _event.RemoveEventHandler(Target, _handler);
            }
            base.Dispose(isDisposing);
        }
    }
}
