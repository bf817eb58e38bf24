/*
 * Drives the second registration step, which lists the user's dependants and then finishes the
 * process. `Prepare` must run first: it sets the two mode flags and the heading, and the flags
 * decide both the button text and what `NextCommand` does. Dependant rows are built only from
 * `DependantsUpdatedMessage` notifications, which are applied on the main thread. The two tooltip
 * flags are kept as opposites of each other and toggled by a command.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.Pharmacy;
using Renroren.PresentationHints;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Renroren.ViewModels
{
    public class RegisterMedicalProfileStep2ViewModel
        : BaseViewModel<Tuple<bool, bool, string>>
    {
        private bool _isSubmittingAScript;
        private bool _isFromScriptProfile;
        /// <summary>
        /// Holding the token keeps the messenger subscription alive for the life of this view
        /// model, because MvvmCross messenger subscriptions can be dropped once their token is
        /// collected.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        private readonly IMvxNavigationService _navigationService;
        private ObservableCollection<DependantSummaryViewModel> _dependants;
        private bool _isDependantsTooltipVisible;
        private bool _isDependantsTooltipHidden;

        private IMvxCommand _nextCommand;
        private IMvxCommand _addDependantCommand;
        private IMvxCommand _toggleDependantsTooltipCommand;

        public RegisterMedicalProfileStep2ViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
            IEventLogger eventLogger, IMvxMessenger messenger, IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger,
            authenticationManager, navigationService)
        {
            // The subscription starts in the constructor, so messages can arrive before `Prepare`
            // has run.
            _token = messenger.Subscribe<DependantsUpdatedMessage>(OnDependantsUpdated);
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Pharmacy Registration Step 2";
        
        public ObservableCollection<DependantSummaryViewModel> Dependants
        {
            get => _dependants;
            set => SetProperty(ref _dependants, value);
        }
        
        /// <summary>
        /// Returns 0 while `Dependants` is null. Adding to the collection does not raise this
        /// property, so `OnDependantsUpdated` raises it by hand.
        /// </summary>
        public int NumberOfDependants => Dependants?.Count ?? 0;

        public string DependantsTooltip => "Once registered for Online Script Management, please keep in mind that you can only view script information for children under 16 years of age.";

        /// <summary>
        /// Both flags start false. Once either is set, the pair stays opposite: setting visible to
        /// false while hidden is false sets hidden to true. The nested setter then finds visible
        /// already differs from its value, so the recursion stops.
        /// </summary>
        public bool IsDependantsTooltipVisible
        {
            get => _isDependantsTooltipVisible;
            set
            {
                SetProperty(ref _isDependantsTooltipVisible, value);
                if (IsDependantsTooltipHidden == value)
                {
                    IsDependantsTooltipHidden = !value;
                }
            }
        }
        
        public bool IsDependantsTooltipHidden
        {
            get => _isDependantsTooltipHidden;
            set 
            {
                SetProperty(ref _isDependantsTooltipHidden, value);
                if (IsDependantsTooltipVisible == value)
                {
                    IsDependantsTooltipVisible = !value;
                }
            }
        }

        /// <summary>
        /// Depends on the flag set in `Prepare`, which is why `Prepare` raises this property
        /// afterwards.
        /// </summary>
        public string NextButtonMessage => _isSubmittingAScript ? "Submit a script" : "Finish";

        /// <summary>
        /// Lower-cases the button text. For example, "Finish" gives "...click to finish."
        /// </summary>
        public string NoDependantsMessage => $"Should you not wish to add a child at this stage, click to {NextButtonMessage.ToLowerInvariant()}.";

        public IMvxCommand NextCommand => _nextCommand ?? (_nextCommand =
                                              new MvxCommand(() =>
                                              {
                                                  // The registration process is closed before moving
                                                  // on, so the next screen or success message replaces
                                                  // the whole flow.
                                                  _navigationService.ChangePresentation(new BackPresentationHint(BackNavigation.CloseProcess));
                                                  
                                                  if (_isSubmittingAScript)
                                                  {
                                                      var animate = false;
                                                      // Passes false as the bool parameter of the script
                                                      // submission view model.
                                                      _navigationService.Navigate<SubmitScriptViewModel, bool>(animate);
                                                  }
                                                  else
                                                  {
                                                      ShowSuccess(
                                                          "Thank you for registering for the Medora Script Management service",
                                                          "One of our Pharmacy Service Centre consultants will contact you to confirm your details within 1 business day.\n\nWe will notify you when this service has been enabled.");
                                                  }
                                              }));

        public IMvxCommand AddDependantCommand => _addDependantCommand ?? (_addDependantCommand = new MvxCommand(() =>
        {
            string marconiId = null;
            // Opens the dependant editor with a null string parameter.
            _navigationService.Navigate<EditDependantViewModel, string>(marconiId);
        }));

        public IMvxCommand ToggleDependantsTooltipCommand => _toggleDependantsTooltipCommand ?? (_toggleDependantsTooltipCommand = new MvxCommand(() => IsDependantsTooltipVisible = !IsDependantsTooltipVisible));

        /// <summary>
        /// Item1 and Item2 are the mode flags and Item3 is an optional heading. This tuple layout
        /// must match the one the parent builds in `StartSecondStep`.
        /// </summary>
        public override void Prepare(Tuple<bool, bool, string> parameter)
        {
            _isFromScriptProfile = parameter.Item1;
            _isSubmittingAScript = parameter.Item2;
            // A null heading falls back by mode. For example, (false, true, null) gives "Submit a
            // script".
            Heading = parameter.Item3 ?? (_isSubmittingAScript ? "Submit a script" : "Manage your scripts");
            
            RaisePropertyChanged(() => NextButtonMessage);
        }
        
        /// <summary>
        /// Marshals every update to the main thread, because the bound collection and its rows are
        /// changed here.
        /// </summary>
        private void OnDependantsUpdated(DependantsUpdatedMessage message)
        {
            MvxSingleton<IMvxMainThreadDispatcher>.Instance.RequestMainThreadAction(() =>
            {
                if (Dependants == null)
                {
                    // The collection is created on first use through the setter, so bindings get
                    // the new instance.
                    Dependants = new ObservableCollection<DependantSummaryViewModel>();
                }

                // New entries are appended with the relationship fixed to "Child". For other
                // entries, only the name is updated.
                if (message.IsNew)
                {
                    Dependants.Add(new DependantSummaryViewModel(LogProvider, _navigationService)
                    {
                        Name = message.Name,
                        Id = message.MarconiId,
                        Relationship = "Child"
                    });
                    
                    RaisePropertyChanged(() => NumberOfDependants);
                }
                else
                {
                    // If the id is unknown, the update is ignored. If ids repeat, only the first
                    // match is renamed.
                    var item = Dependants.FirstOrDefault(d => d.Id == message.MarconiId);
                    if (item != null)
                    {
                        item.Name = message.Name;
                    }
                }
            }, true);
        }
    }
}
