/*
 * Both properties can be set from any thread, because every dialog call is posted to the
 * activity's UI thread; the single dialog is made on first show and reused after that.
 */
using Android.App;

namespace Renroren.Droid.Controls
{
    /// <summary>
    /// A busy indicator for an activity, made to be bound: setting <see cref="Visible"/> shows or hides a
    /// non-cancelable progress dialog that shows <see cref="Message"/>.
    /// </summary>
    public class BindableHud
    {
        private readonly Activity _activity;
        /// <summary>
        /// Null until the first Show, so the Message setter only updates a dialog that already
        /// exists.
        /// </summary>
        private Dialog _dialog;
        private bool _visible;
        private string _message;

        public BindableHud(Activity activity)
        {
            _activity = activity;
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                if (_dialog != null)
                {
                    // The lambda reads _message when it runs, so quick successive sets show the
                    // latest text.
                    _activity.RunOnUiThread(() => _dialog.SetTitle(_message));
                }
            }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // Repeated sets of the same value are ignored, so binding refreshes do not show or
                // dismiss the dialog again.
                if (_visible == value)
                {
                    return;
                }

                _visible = value;
                if (_visible)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        private void Show()
        {
            _activity.RunOnUiThread(() =>
            {
                // A dialog cannot be shown on a finishing or destroyed activity, so the request is
                // dropped.
                if (_activity.IsFinishing || _activity.IsDestroyed)
                {
                    return;
                }

                if (_dialog == null)
                {
                    _dialog = new Dialog(_activity);
                    _dialog.SetCancelable(false);
                }

                _dialog.SetTitle(_message);
                _dialog.Show();
            });
        }

        private void Hide()
        {
            _activity.RunOnUiThread(() =>
            {
                // Hiding before any show, or hiding twice, does nothing.
                if (_dialog != null && _dialog.IsShowing)
                {
                    _dialog.Dismiss();
                }
            });
        }
    }
}
