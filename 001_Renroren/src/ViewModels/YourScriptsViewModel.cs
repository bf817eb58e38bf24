/*
 * Builds the pharmacy scripts screen: on Start it fetches the script history once and flattens the
 * patient's and each dependant's current and past scripts into one summary per script line. It
 * hands these to two child view models, with active lines sorted by next due date and historical
 * lines newest first. A toggle command and a messenger subscription keep a shared "more selected"
 * mode in step with the active list and refresh the button captions. When rows are selected, the
 * command opens either a single-script page or a multi-repeat page. Load failures show a
 * not-connected warning or a generic error page; a not-logged-in failure logs out and returns to
 * the start screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.Pharmacy;
using Renroren.Helpers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class YourScriptsViewModel : BaseViewModel<object>
    {
        /// <summary>
        /// Day-first format with two-digit day and month and a four-digit year, used for both the
        /// next-due and last-collection captions.
        /// </summary>
        private const string DateShortDisplayFormat = "dd/MM/yyyy";

        private readonly IPharmacyManager _pharmacyManager;
        private readonly IMvxMessenger _messenger;

        /// <summary>
        /// Kept for the view model's lifetime because MvvmCross messenger subscriptions are weak by
        /// default and are dropped once their token is collected.
        /// </summary>
        private readonly MvxSubscriptionToken _token;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Backing field for the "more" mode; the command copies it into
        /// ActiveScripts.IsMoreSelected, and the message handler clears both.
        /// </summary>
        private bool _isMoreSelected;

        private IMvxCommand _moreCommand;

        public YourScriptsViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IPharmacyManager pharmacyManager, IMvxMessenger messenger,
            IEventLogger eventLogger, 
            IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) 
            : base (logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "My Scripts";
            _pharmacyManager = pharmacyManager;

            _messenger = messenger;

            //Fires off when a row is selected and to un-select it.
            _token = _messenger.Subscribe<ChangeButtonTextMessage>(OnChangeButtonTextMessageReceived);

            // The active list gets the same messenger and navigation service as this view model;
            // the historical list is display-only and takes neither.
            ActiveScripts = new ActiveScriptsViewModel(_messenger, navigationService);
            HistoricalScripts = new HistoricalScriptsViewModel();
            _navigationService = navigationService;
        }

        public bool IsMoreSelected
        {
            get => _isMoreSelected;
            set => SetProperty(ref _isMoreSelected, value);
        }

        /// <summary>
        /// Shows a space-padded "Select" while "more" mode is off and no active row is selected;
        /// otherwise it shows "Order".
        /// </summary>
        public string EditText
        {
            get
            {
                try
                {
                    // Enumerable.Any throws ArgumentNullException on a null source, so before any
                    // active scripts are assigned the catch below supplies the default caption.
                    var regularEdit = IsMoreSelected == false && ActiveScripts.Scripts.Any(x => x.IsSelected) == false;

                    return regularEdit ? "   Select   " : "Order";
                }
                catch (ArgumentNullException)
                {
                    return "   Select   ";
                }
            }
        }

        /// <summary>
        /// Same rule as EditText but without the padding; both captions are re-raised together
        /// whenever the mode or the selection changes.
        /// </summary>
        public string MoreText
        {
            get
            {
                try
                {
                    var regularMore = IsMoreSelected == false && ActiveScripts.Scripts.Any(x => x.IsSelected) == false;

                    return regularMore ? "Select" : "Order";
                }
                catch (ArgumentNullException)
                {
                    return "Select";
                }
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        public IMvxCommand MoreCommand => _moreCommand ?? (_moreCommand = new MvxCommand(OnMoreOrRepeatSelected));

        public override string AnalyticsPageTitle => $"Pharmacy Your Scripts";

        public ActiveScriptsViewModel ActiveScripts { get; private set; }
        
        public HistoricalScriptsViewModel HistoricalScripts { get; private set; }

        public string BusyMessage => "Fetching pharmacy data";

        public override void Prepare(object parameter)
        {
        }

        /// <summary>
        /// Loading runs after the base start; the fetch handles its own failures and always clears
        /// IsBusy.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            await GetScriptHistoryAsync();
        }

        private async Task GetScriptHistoryAsync()
        {
            // Raising IsBusy here lets the view show BusyMessage; the finally block resets it on
            // every exit path.
            IsBusy = true;

            try
            {
                // A flag records the not-logged-in case so that logout and navigation run outside
                // the inner try, where the generic catch cannot turn their exceptions into the
                // error page.
                var notLoggedIn = 0;
                try
                {
                    var activeScripts = new List<ScriptSummary>();
                    var historicalScripts = new List<ScriptSummary>();

                    //This is called here (as opposed to Prepare/Initialise) in order to avoid caching.
                    var scriptHistory = await _pharmacyManager.GetScriptHistoryAsync();

                    if (scriptHistory != null)
                    {
                        if (scriptHistory.Patient != null)
                        {
                            // The account holder's own lines are tagged -1, while dependants get
                            // 0, 1, 2… in list order, so each summary can be traced back to its
                            // person.
                            AddCurrentScripts(scriptHistory.Patient, activeScripts, -1);
                            AddHistoricalScripts(scriptHistory.Patient, historicalScripts, -1);
                        }
                        if (scriptHistory.Dependants != null && scriptHistory.Dependants.Any())
                        {
                            var dependantIndex = 0;

                            foreach (var dependant in scriptHistory.Dependants)
                            {
                                AddCurrentScripts(dependant, activeScripts, dependantIndex);
                                AddHistoricalScripts(dependant, historicalScripts, dependantIndex);

                                dependantIndex++;
                            }
                        }

                        // Collections are replaced only when there is something to show, so an
                        // empty result leaves the previous collection in place, which may still be
                        // null.
                        if (activeScripts.Any())
                        {
                            // Ascending order by due date; lines without a next repeat date sort
                            // as DateTime.MaxValue and fall to the end. For example, lines due in
                            // 10 days, undated and due in 3 days appear as 3, 10, undated.
                            ActiveScripts.Scripts = new System.Collections.ObjectModel.ObservableCollection<ScriptSummary>(activeScripts.OrderBy(s => s.SortDate));
                        }

                        if (historicalScripts.Any())
                        {
                            // Descending service date puts the most recent collection first.
                            HistoricalScripts.Scripts = new System.Collections.ObjectModel.ObservableCollection<ScriptSummary>(historicalScripts.OrderByDescending(s => s.SortDate));
                        }
                    }
                }
                catch (NotLoggedInException)
                {
                    notLoggedIn = 1;
                }
                catch (NotConnectedException)
                {
                    ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    showGenericError();
                }

                if (notLoggedIn == 1)
                {
                    // Busy is cleared before the awaited logout and navigation, so the overlay
                    // does not stay up during them; the finally block clears it again.
                    IsBusy = false;
                    await _authenticationManager.Logout().ConfigureAwait(false);
                    // The navigation carries a bundle whose only entry is the __CLEAR_STACK__ key
                    // with an empty value.
                    var bundle = new MvxBundle(new Dictionary<string, string>()
                    {
                        { "__CLEAR_STACK__", string.Empty }
                    });
                    await _navigationService.Navigate<StartViewModel>(bundle);
                }         
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Adds one active summary per line of each current script, skipping scripts whose
        /// ScriptLines is null; patient details are read only when current scripts exist.
        /// RepeatsRemaining is the total minus the repeat number, so a total of 5 with repeat
        /// number 2 gives 3. The RPS flag counts when it equals "y" in any case and drives both
        /// HasRPSFlag and CheckboxFlag.
        /// </summary>
        private void AddCurrentScripts(PatientRoot patient, List<ScriptSummary> destination, int dependantIndex)
        {
            if (patient.ScriptCurrent != null)
            {
                var patientDetails = patient.Patient.PatientDetails;

                foreach (var script in patient.ScriptCurrent.Where(s => s.ScriptLines != null))
                {
                    var scriptNumber = script.Prescription.ScriptNo;
                    var doctorName = script.Prescription.Doctor.Name;

                    destination.AddRange(script.ScriptLines.Select(line => new ScriptSummary
                    {
                        ScriptNumber = scriptNumber,
                        DoctorName = doctorName,
                        ItemId = line.ItemId,
                        IsActive = true,
                        MedicationName = line.Name.ReplaceMultipleSpacesWithOne(),
                        PatientName = $"{patientDetails.FirstName} {patientDetails.LastName}",
                        RepeatsRemaining = line.RepeatTotal - line.RepeatNumber,
                        NextDueDate = line.NextRepeatDate?.ToString(DateShortDisplayFormat),
                        NextRepeatDate = line.NextRepeatDate == null
                            ? null
                            : $"Next due date: {line.NextRepeatDate.Value.ToString(DateShortDisplayFormat)}",
                        SortDate = line.NextRepeatDate ?? DateTime.MaxValue,
                        DependantIndex = dependantIndex,
                        HasRPSFlag = (line.RpsFlag.ToLowerInvariant() == "y"),
                        HasBlockRepeatScriptlag = line.blockRepeatScript,
                        CheckboxFlag = line.RpsFlag.ToLowerInvariant() == "y"
                    }));
                }
            }
        }

        /// <summary>
        /// Every line of a past script takes that script's ServiceDate, which serves as both the
        /// sort key and the "Last collection" caption; the next-repeat fields stay unset.
        /// </summary>
        private void AddHistoricalScripts(PatientRoot patient, List<ScriptSummary> destination, int dependantIndex)
        {
            if (patient.ScriptHistory != null)
            {
                var patientDetails = patient.Patient.PatientDetails;

                foreach (var script in patient.ScriptHistory.Where(s => s.ScriptLines != null))
                {
                    var scriptNumber = script.Prescription.ScriptNo;
                    var doctorName = script.Prescription.Doctor.Name;
                    var serviceDate = script.ServiceDate;

                    destination.AddRange(script.ScriptLines.Select(line => new ScriptSummary
                    {
                        ScriptNumber = scriptNumber,
                        DoctorName = doctorName,
                        ItemId = line.ItemId,
                        IsActive = false,
                        MedicationName = line.Name.ReplaceMultipleSpacesWithOne(),
                        PatientName = $"{patientDetails.FirstName} {patientDetails.LastName}",
                        LastCollectionDate = $"Last collection: {serviceDate.ToString(DateShortDisplayFormat)}",
                        SortDate = serviceDate,
                        DependantIndex = dependantIndex
                    }));
                }
            }
        }

        /// <summary>
        /// Called whenever the active list reports a selection change. Once no row is selected,
        /// "more" mode is switched off here, on the sender and on every row, so the add/remove
        /// markers reset. The captions are refreshed whether or not any rows are selected.
        /// </summary>
        private void OnChangeButtonTextMessageReceived(ChangeButtonTextMessage message)
        {
            // The sender is treated as the active-scripts view model, and nothing happens until
            // that model has a list.
            if ((message.Sender as ActiveScriptsViewModel).Scripts != null)
            {

                if (!(message.Sender as ActiveScriptsViewModel).Scripts.Any(x => x.IsSelected))
                {
                    var senderVm = message.Sender as ActiveScriptsViewModel;
                    IsMoreSelected = false;
                    senderVm.IsMoreSelected = false;

                    //To un-check RepeatAdd and RepeatRemove images/booleans
                    foreach (var item in senderVm.Scripts)
                    {
                        item.IsMoreSelected = false;
                    }
                }
                RaisePropertyChanged(() => MoreText);
                RaisePropertyChanged(() => EditText);
            }
        }

        /// <summary>
        /// Toggles "more" mode, pushes the new value to the active list and refreshes the captions
        /// before deciding whether to navigate.
        /// </summary>
        private void OnMoreOrRepeatSelected()
        {
            IsMoreSelected = !IsMoreSelected;
            RaisePropertyChanged(() => MoreText);
            RaisePropertyChanged(() => EditText);
            ActiveScripts.IsMoreSelected = IsMoreSelected;

            /* If scripts is not empty or null,
             * if "more" is not selected or there are rows selected, go to Order page
             */
            if (ActiveScripts.Scripts != null && ActiveScripts.Scripts.Count > 0)
            {
                // Worked cases: a first press with nothing selected turns the mode on and stays
                // put. With two rows selected, a press opens the multi-repeat page with both rows;
                // with exactly one selected row, it opens that script's page.
                if (IsMoreSelected == false || ActiveScripts.Scripts.Any(x => x.IsSelected) == true)
                {
                    //Further, if count is 1, go directly to ViewScriptViewModel
                    if (ActiveScripts.Scripts.Count(x => x.IsSelected) != 0)
                    {
                        if (ActiveScripts.Scripts.Count(x => x.IsSelected) == 1)
                        {
                            _navigationService.Navigate<ViewScriptViewModel, ScriptSummary>(ActiveScripts.Scripts.First(x => x.IsSelected));
                        }
                        else
                        {
                            _navigationService.Navigate<RequestMultipleRepeatsViewModel, List<ScriptSummary>>(
                                ActiveScripts.Scripts.Where(x => x.IsSelected).ToList());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the pharmacy error page with six strings in a fixed order: title, two message
        /// lines, the local number, the international number and an empty call text. The receiving
        /// page reads them by tuple position.
        /// </summary>
        private void showGenericError()
        {
            var title = "Pharmacy Error";
            var line1 = "Please try again later \n";
            var line2 = "or call us on \n\n";
            var telNumZA = "0800 555 0100";
            var line6 = "+27 21 555 0100 (outside SA)";
            var calltext = String.Empty;

            var tuple = new Tuple<string, string, string, string, string, string>(
                title, line1, line2, telNumZA, line6, calltext);

            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(tuple);
        }
    }

}
