// Stand-in for Mono.Android (Android.App.Dialog, AlertDialog, DatePickerDialog): Show() records an AlertDialog on
// the device (Device.Dialogs). A test answers it the Android way: GetButton((int)DialogButtonType.Positive)
// .PerformClick() runs the button's handler and dismisses; ClickItem(which) picks a single-choice row (test hook).
// A DatePickerDialog's positive button reports its DatePicker's date to the listener.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Android.App
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3,
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public string Title { get; private set; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public void SetTitle(string title) => Title = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void Show()
        {
            IsShowing = true;
        }

        public virtual void Dismiss()
        {
            IsShowing = false;
        }

        /// <summary>
        /// Cancel only dismisses here; Android's Dialog.cancel also notifies a cancel listener
        /// before dismissing.
        /// </summary>
        public void Cancel() => Dismiss();
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<DialogButtonType, Button> _buttons = new Dictionary<DialogButtonType, Button>();
        private EventHandler<DialogClickEventArgs> _itemHandler;
        private IListAdapter _items;
        private string[] _itemTexts;
        private bool _recorded;

        protected AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        public int CheckedItem { get; private set; } = -1;

        // Stand-in: the texts of the single-choice rows.
        public IReadOnlyList<string> Items
        {
            get
            {
                if (_itemTexts != null)
                {
                    return _itemTexts;
                }

                var texts = new List<string>();
                for (var i = 0; _items != null && i < _items.Count; i++)
                {
                    texts.Add(_items.GetItem(i)?.ToString());
                }

                return texts;
            }
        }

        public void SetMessage(string message) => Message = message;

        /// <summary>
        /// Buttons exist as soon as SetButton runs, so this finds them even before Show; Android
        /// returns null until the dialog has been created or shown.
        /// </summary>
        public Button GetButton(int whichButton)
        {
            return _buttons.TryGetValue((DialogButtonType)whichButton, out var button) ? button : null;
        }

        public void SetButton(DialogButtonType which, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var button = new Button(Context) { Text = text ?? string.Empty };
            button.Click += (sender, args) =>
            {
                OnButtonClicked(which, handler);
                Dismiss();
            };
            _buttons[which] = button;
        }

        // Test hook: the user taps row `which` of the single-choice list.
        public void ClickItem(int which)
        {
            CheckedItem = which;
            _itemHandler?.Invoke(this, new DialogClickEventArgs(which));
        }

        public override void Show()
        {
            base.Show();
            if (!_recorded)
            {
                _recorded = true;
                Device.RecordDialog(this);
            }
        }

        internal virtual void OnButtonClicked(DialogButtonType which, EventHandler<DialogClickEventArgs> handler)
        {
            handler?.Invoke(this, new DialogClickEventArgs((int)which));
        }

        public override string ToString() => $"AlertDialog {{ {Title}: {Message} }}";

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private readonly List<Action<AlertDialog>> _steps = new List<Action<AlertDialog>>();

            public Builder(Context context)
            {
                _context = context;
            }

            public Context Context => _context;

            public Builder SetTitle(string title) => Add(d => d.SetTitle(title));

            public Builder SetTitle(int titleId) => Add(d => d.SetTitle(_context.GetString(titleId)));

            public Builder SetMessage(string message) => Add(d => d.SetMessage(message));

            public Builder SetMessage(int messageId) => Add(d => d.SetMessage(_context.GetString(messageId)));

            public Builder SetCancelable(bool cancelable) => Add(d => d.SetCancelable(cancelable));

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(d => d.SetButton(DialogButtonType.Positive, text, handler));

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(d => d.SetButton(DialogButtonType.Negative, text, handler));

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Add(d => d.SetButton(DialogButtonType.Neutral, text, handler));

            public Builder SetSingleChoiceItems(IListAdapter adapter, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                return Add(d =>
                {
                    d._items = adapter;
                    d.CheckedItem = checkedItem;
                    d._itemHandler = handler;
                });
            }

            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
            {
                return Add(d =>
                {
                    d._itemTexts = items;
                    d.CheckedItem = checkedItem;
                    d._itemHandler = handler;
                });
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                foreach (var step in _steps)
                {
                    step(dialog);
                }

                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }

            private Builder Add(Action<AlertDialog> step)
            {
                _steps.Add(step);
                return this;
            }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        private readonly IOnDateSetListener _listener;

        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int month, int dayOfMonth) : base(context)
        {
            _listener = listener;
            DatePicker = new DatePicker(context);
            DatePicker.UpdateDate(year, month, dayOfMonth);
            // The button texts are fixed English strings here, where Android takes them from its
            // localized resources.
            SetButton(DialogButtonType.Positive, "OK", null);
            SetButton(DialogButtonType.Negative, "Cancel", null);
        }

        public DatePicker DatePicker { get; }

        public void UpdateDate(int year, int month, int dayOfMonth) => DatePicker.UpdateDate(year, month, dayOfMonth);

        /// <summary>
        /// The handler argument is ignored in this override, so only the date listener hears about
        /// a positive click.
        /// </summary>
        internal override void OnButtonClicked(DialogButtonType which, EventHandler<DialogClickEventArgs> handler)
        {
            if (which == DialogButtonType.Positive)
            {
                _listener?.OnDateSet(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth);
            }
        }

        public interface IOnDateSetListener : Android.Runtime.IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }
}
