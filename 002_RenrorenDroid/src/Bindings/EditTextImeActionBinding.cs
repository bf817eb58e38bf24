/*
 * Binds an EditText's keyboard action key to a command. The constructor subscribes to EditorAction
 * at once, SetValue only stores the latest command, each key press runs that command if it can
 * execute, and Dispose removes the handler.
 */
using System;
using System.Windows.Input;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;

namespace Renroren.Droid.Bindings
{
    /// <summary>
    /// "ImeAction" on an EditText: the keyboard's action key (Done, Next, Go...) executes the bound command.
    /// </summary>
    public class EditTextImeActionBinding : MvxTargetBinding<EditText, ICommand>
    {
        private ICommand _command;

        public EditTextImeActionBinding(EditText target) : base(target)
        {
            target.EditorAction += OnEditorAction;
        }

        protected override void SetValue(ICommand value)
        {
            _command = value;
        }

        private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Read once so the CanExecute check and Execute use the same command.
            var command = _command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
                e.Handled = true;
            }
            else
            {
                // Left unhandled so the keyboard's default action, such as moving focus on Next,
                // still happens.
                e.Handled = false;
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && Target != null)
            {
                Target.EditorAction -= OnEditorAction;
            }

            base.Dispose(isDisposing);
        }
    }
}
