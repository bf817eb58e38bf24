/*
 * Shows the list of active scripts in two modes. Normally a tap opens a script's detail page. In
 * selection mode, entered when any script is selected or the "more" toggle is on, a tap toggles
 * that row's checkbox instead. Each ScriptSelectionMessage from the messenger publishes a
 * button-text message and refreshes every script's AnySelected flag. Scripts comes from the base
 * class and is only read here.
 */
using System.Linq;
using Renroren.Models.Pharmacy;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Renroren.ViewModels
{
    public class ActiveScriptsViewModel : BaseScriptsViewModel
    {
        /// <summary>
        /// Holding this token keeps the subscription alive; MvvmCross messenger subscriptions are
        /// weak by default and stop once the token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxNavigationService _navigationService;
        private bool _isMoreSelected;
        private IMvxCommand _requestRepeatCommand;
        private IMvxCommand _setReminderCommand;
        private MvxCommand<ScriptSummary> _setSelectionCommand;
        private MvxCommand<ScriptSummary> _viewScriptCommand;

        public ActiveScriptsViewModel(IMvxMessenger messenger, IMvxNavigationService navigationService)
        {
            _messenger = messenger;
            _token = _messenger.Subscribe<ScriptSelectionMessage>(OnScriptSelectedUpdated);
            _navigationService = navigationService;
        }

        public bool IsMoreSelected
        {
            get => _isMoreSelected;
            // Copies the new value onto every script so each row follows the page-level "more"
            // mode; with a null or empty list only the page flag changes.
            set
            {
                SetProperty(ref _isMoreSelected, value);

                if (Scripts != null && Scripts.Count > 0)
                {
                    foreach (var script in Scripts)
                    {
                        script.IsMoreSelected = value;
                    }
                }
            }
        }

        public IMvxCommand RequestRepeatCommand =>
            _requestRepeatCommand ??
            (_requestRepeatCommand = new MvxCommand(() => { _navigationService.Navigate<NotImplementedViewModel>(); }));

        public IMvxCommand SetReminderCommand =>
            _setReminderCommand ??
            (_setReminderCommand = new MvxCommand(() => { _navigationService.Navigate<NotImplementedViewModel>(); }));

        public MvxCommand<ScriptSummary> SetSelectionCommand => _setSelectionCommand ?? (_setSelectionCommand = new MvxCommand<ScriptSummary>(ReverseSelection));

        public MvxCommand<ScriptSummary> ViewScriptCommand => _viewScriptCommand ?? (_viewScriptCommand = new MvxCommand<ScriptSummary>(NavigateOrReverseSelection));

        /// <summary>
        /// Only scripts whose checkbox is enabled toggle; the rest ignore the tap.
        /// </summary>
        private static void ReverseSelection(ScriptSummary script)
        {
            if (script.EnableDisableCheckbox )
            {
                script.IsSelected = !script.IsSelected;
            }
        }

        /// <summary>
        /// A tap toggles the row while anything is selected or "more" mode is on. Otherwise all
        /// selection flags are cleared before the summary is passed to the detail page. Scripts
        /// must not be null here.
        /// </summary>
        private void NavigateOrReverseSelection(ScriptSummary summary)
        {
            if (Scripts.Any(x => x.IsSelected) || IsMoreSelected)
            {
                ReverseSelection(summary);
                return;
            }

            foreach (var script in Scripts)
            {
                script.AnySelected = false;
                script.IsSelected = false;
            }

            _navigationService.Navigate<ViewScriptViewModel, ScriptSummary>(summary);
        }

        private void OnScriptSelectedUpdated(ScriptSelectionMessage message)
        {
            // Published for every selection change, before the flags below are refreshed.
            _messenger.Publish(new ChangeButtonTextMessage(this));

            // Every script gets the same AnySelected value, true when at least one is selected;
            // for example, one of five checked sets all five to true.
            if (Scripts.Any(x => x.IsSelected))
            {
                foreach (var script in Scripts)
                {
                    script.AnySelected = true;
                }
            }
            else
            {
                foreach (var script in Scripts)
                {
                    script.AnySelected = false;
                }
            }
        }
    }
}
