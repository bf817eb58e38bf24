/*
 * Shows one prescription line and lets the user request a repeat of it, either by submitting
 * straight away or by moving on to a repeat prescription service confirmation screen. Prepare
 * stores the script number, item id and dependant index from the summary and makes sure user
 * settings hold a submit record for the item. Initialize then loads the script history, picks the
 * patient or a dependant, and fills the doctor, payment, RPS and pharmacy properties. The pharmacy
 * can be changed through the store locator, whose choice comes back as a PharmacySelectedMessage.
 * Several boolean pairs keep each other opposite through their setters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.Pharmacy;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Renroren.Enumerations;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Prepare must run before Initialize, because Initialize and the request builders read the
    /// _itemId, _scriptNumber and _dependantIndex that Prepare stores.
    /// </summary>
    public class ViewScriptViewModel : BaseViewModel<ScriptSummary>
    {
        /// <summary>
        /// Identifies the single script line this screen is about; it keys the SubmitScriptsData
        /// records and selects the line within the script.
        /// </summary>
        long _itemId;
        /// <summary>
        /// Matched against Prescription.ScriptNo to find the script in the loaded history.
        /// </summary>
        long _scriptNumber;
        /// <summary>
        /// A value of zero or more indexes ScriptHistoryResponse.Dependants, and a negative value
        /// selects the main patient.
        /// </summary>
        int _dependantIndex;
		/// <summary>
		/// Set to true only at the very end of Initialize, after every await there has finished.
		/// </summary>
		bool _startupComplete;

		/// <summary>
		/// Held for the life of the view model, because the MvvmCross messenger drops a
		/// subscription once its token is no longer referenced.
		/// </summary>
		readonly MvxSubscriptionToken _tokenPharmacy;
		readonly IPharmacyManager _pharmacyManager;

		readonly IStoreLocatorManager _storeLocatorManager;
		readonly IMvxMessenger _messenger;
		public bool _enableRepeatButton;
		/// <summary>
		/// Filled by Initialize and read again by createScriptRequest, which looks up the script
		/// and patient in it a second time.
		/// </summary>
		ScriptHistoryResponse _scriptHistory;
		/// <summary>
		/// The PatientRoot of the patient or dependant chosen by _dependantIndex in Initialize; it
		/// feeds the medical aid screens and the submission result.
		/// </summary>
		PatientRoot _patientDetails;
		/// <summary>
		/// Starts as the script's store id and is replaced when another pharmacy is picked; it is
		/// passed on to the confirmation screen.
		/// </summary>
		string _pharmacyId;

		readonly IMvxNavigationService _navigationService;

		/// <summary>
		/// The subscription made here is how a pharmacy chosen on the store locator screen gets
		/// back to this view model, through OnPharmacySelected.
		/// </summary>
		public ViewScriptViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
			IPharmacyManager pharmacyManager,
			IStoreLocatorManager storeLocatorManager,
			IMvxMessenger messenger,
			IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
			IMvxNavigationService navigationService) 
		: base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "My Script";
			_pharmacyManager = pharmacyManager;
			_storeLocatorManager = storeLocatorManager;
			_messenger = messenger;
            _tokenPharmacy = messenger.Subscribe<PharmacySelectedMessage>(OnPharmacySelected);
            _navigationService = navigationService;
        }

		public override string AnalyticsPageTitle => "My Script";

		string _medicationName;
        public string MedicationName
        {
            get { return _medicationName; }
            set { SetProperty(ref _medicationName, value); }
        }

        string _patientName;
        public string PatientName
        {
            get { return _patientName; }
            set { SetProperty(ref _patientName, value); }
        }

        int _repeatsRemaining;
        public int RepeatsRemaining
        {
            get { return _repeatsRemaining; }
            set
            {
                // RepeatsRemainingLabel depends on this value, so it is re-raised only when
                // SetProperty reports a real change.
                if (SetProperty(ref _repeatsRemaining, value))
                    RaisePropertyChanged(() => RepeatsRemainingLabel);
            }
        }

        public string RepeatsRemainingLabel
        {
            // A count of 1 gives "Repeat left", and any other count, such as 0 or 2, gives
            // "Repeats left".
            get { return (RepeatsRemaining == 1 ? "Repeat" : "Repeats") + " left"; }  
        }

        public string RepeatsRemainingLabelText
        {
            // With RepeatsRemaining at 3 this reads "3 Repeats left".
            get { return $"{RepeatsRemaining} {RepeatsRemainingLabel}"; }
        }

        string _medicalAidDetailsConvertedToString;
        public string MedicalAidDetailsConvertedToString
        {
            get { return _medicalAidDetailsConvertedToString; }
            set { SetProperty(ref _medicalAidDetailsConvertedToString, value); }
        }

        public string SendMedicalDetailsWithSpecialInstruction
        {
            // A null string concatenates as empty in C#, so with no comments the result starts
            // with a single space before the medical aid text.
            get { return AdditionalComments + " " + MedicalAidDetailsConvertedToString; }
        }

        public string NextRepeatDueDateStaticText
        {
            get { return "This medication is not yet due for a repeat. \nThe next repeat due date is"; }
        }

        public string NextRepeatDueDateLabelText
        {
            // Uses NextDueDate, not NextRepeatDate, after the fixed sentence.
            get { return NextRepeatDueDateStaticText + " " + NextDueDate; }
        }

        string _nextRepeatDate;
        public string NextRepeatDate
        {
            get { return _nextRepeatDate; }
            set { SetProperty(ref _nextRepeatDate, value); }
        }

        string _nextDueDate;
        public string NextDueDate
        {
            get { return _nextDueDate; }
            set { SetProperty(ref _nextDueDate, value); }
        }

        string _lastCollectionDate;
        public string LastCollectionDate
        {
            get { return _lastCollectionDate; }
            set { SetProperty(ref _lastCollectionDate, value); }
        }

        string _prescribedBy;
        public string PrescribedBy
        {
            get { return _prescribedBy; }
            set { SetProperty(ref _prescribedBy, value); }
        }

        string _doctorsContactNumber;
        public string DoctorsContactNumber
        {
            get { return _doctorsContactNumber; }
            set { SetProperty(ref _doctorsContactNumber, value); }
        }

        string _collectionPharmacy;
        public string CollectionPharmacy
        {
            get { return _collectionPharmacy; }
            set { SetProperty(ref _collectionPharmacy, value); }
        }

        string _collectionPharmacyId;
        public string CollectionPharmacyId
        {
            get { return _collectionPharmacyId; }
            set { SetProperty(ref _collectionPharmacyId, value); }
        }

        string _collectionPharmacyAddress;
        public string CollectionPharmacyAddress
        {
            get { return _collectionPharmacyAddress; }
            set { SetProperty(ref _collectionPharmacyAddress, value); }
        }

        string _collectionPharmacyContactNumber;
        public string CollectionPharmacyContactNumber
        {
            get { return _collectionPharmacyContactNumber; }
            set { SetProperty(ref _collectionPharmacyContactNumber, value); }
        }

        string _paymentMethod;
        public string PaymentMethod
        {
            get { return _paymentMethod; }
            set { SetProperty(ref _paymentMethod, value); }
        }

        string _allergies;
        public string Allergies
        {
            get { return _allergies; }
            set { SetProperty(ref _allergies, value); }
        }

        bool _acceptsGenericSubstitutions;
        public bool AcceptsGenericSubstitutions
        {
            get { return _acceptsGenericSubstitutions; }
            set
            {
                // GenericSubstitutions is the Yes/No text of this flag, so it is re-raised when
                // the flag changes.
                if (SetProperty(ref _acceptsGenericSubstitutions, value))
                    RaisePropertyChanged(() => GenericSubstitutions);
            }
        }

        public string GenericSubstitutions
        {
            get { return AcceptsGenericSubstitutions ? "Yes" : "No"; }
        }

        string _additionalComments;
        public string AdditionalComments
        {
            get { return _additionalComments; }
            set { SetProperty(ref _additionalComments, value); }
        }

        bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        bool _isRepeatEnabled;
        public bool IsRepeatEnabled
        {
            get { return _isRepeatEnabled; }
            set
			{
				SetProperty(ref _isRepeatEnabled, value);
			}
        }

        bool _showDueDateLabelInRPSFlow;
        public bool ShowDueDateLabelInRPSFlow
        {
            get { return _showDueDateLabelInRPSFlow; }
            set { SetProperty(ref _showDueDateLabelInRPSFlow, value); }
        }

        bool _isEnableSubmitButtonInRPSFlow;
        public bool IsEnableSubmitButtonInRPSFlow
        {
            get { return _isEnableSubmitButtonInRPSFlow; }
            set { SetProperty(ref _isEnableSubmitButtonInRPSFlow, value); }
        }

        bool _isRepeatAllowed;
        public bool IsRepeatAllowed
        {
            get { return _isRepeatAllowed; }
            // The mirror between this property and IsRepeatHidden stops after one bounce. Setting
            // this to true while IsRepeatHidden is true sets IsRepeatHidden to false, and that
            // setter finds this property already true, so it assigns nothing further.
            set
            {
                if (SetProperty(ref _isRepeatAllowed, value))
                    RequestRepeatCommand.RaiseCanExecuteChanged();

                // Ensure repeat hidden state is the opposite of repeat allowed in any case
                if (IsRepeatHidden == value)
                    IsRepeatHidden = !value;
            }
        }

        bool _isRepeatHidden;
        public bool IsRepeatHidden
        {
            get { return _isRepeatHidden; }
            set
			{
				SetProperty(ref _isRepeatHidden, value);

				// Ensure repeat allowed state is the opposite of hidden in any case
				if (IsRepeatAllowed == value)
					IsRepeatAllowed = !value;
			}
        }

        bool _showRpsSwitch;
        public bool ShowRpsSwitch
        {
            get { return _showRpsSwitch; }
            // Prepare relies on this mirror. Setting false while both are still at their default
            // false makes SetProperty change nothing, but it finds HideRpsSwitch equal to false
            // and sets it to true.
            set 
            {
				SetProperty(ref _showRpsSwitch, value);

				// Ensure hide state is the opposite of show in any case
				if (HideRpsSwitch == value)
					HideRpsSwitch = !value;
			}
        }

        bool _hideRpsSwitch;
        public bool HideRpsSwitch
        {
            get { return _hideRpsSwitch; }
            set 
            { 
				SetProperty(ref _hideRpsSwitch, value);

				// Ensure show state is the opposite of hide in any case
				if (ShowRpsSwitch == value)
					ShowRpsSwitch = !value;
			}
        }

        string _repeatPrescriptionService;
        public string RepeatPrescriptionService
        {
            get { return _repeatPrescriptionService; }
            set { SetProperty(ref _repeatPrescriptionService, value); }
        }

        bool _isRpsEnabled;
        public bool IsRpsEnabled
        {
            get { return _isRpsEnabled; }
            // The branches run only on a real change, so a flag that loads as false leaves both
            // button flags at their defaults. Turning it off enables submit unless repeats are
            // disabled, in which case submit stays off and the due date label shows. Turning it on
            // disables submit, and it shows the due date label when repeats are disabled.
            // IsRepeatEnabled must already be set, as Prepare does, for these checks to see the
            // right value.
            set
            {
                if (SetProperty(ref _isRpsEnabled, value))
                {
					if (!value)
                    {
                        IsEnableSubmitButtonInRPSFlow = true;

						if (!IsRepeatEnabled)
						{
							IsEnableSubmitButtonInRPSFlow = false;
                            ShowDueDateLabelInRPSFlow = true;
						}
                    }
					else
					{
                        IsEnableSubmitButtonInRPSFlow = false;

						if (!IsRepeatEnabled)
						{
							ShowDueDateLabelInRPSFlow = true;
						}
					}
					// The Yes/No text also goes into the submitted script line's RpsFlag.
					RaisePropertyChanged(() => FriendlyRPSEnabled);
                }
            }
        }

        bool _isRepeatButtonBelowInstructionViewVisible;
        public bool IsRepeatButtonBelowInstructionViewVisible
        {
            get { return _isRepeatButtonBelowInstructionViewVisible; }
            set { SetProperty(ref _isRepeatButtonBelowInstructionViewVisible, value); }
        }

        bool _isRepeatButtonBelowPrescriptionViewVisible;
        public bool IsRepeatButtonBelowPrescriptionViewVisible
        {
            get { return _isRepeatButtonBelowPrescriptionViewVisible; }
            set { SetProperty(ref _isRepeatButtonBelowPrescriptionViewVisible, value); }
        }

        public string FriendlyRPSEnabled
        {
            get { return IsRpsEnabled ? "Yes" : "No"; }
        }

        public string RpsTooltip
        {
            get { return "Renroren Repeat Prescription Service is a convenient way to manage your repeat prescriptions, saving you time and energy. The service is FREE."; }
        }

        bool _isRpsTooltipVisible;
        public bool IsRpsTooltipVisible
        {
            get { return _isRpsTooltipVisible; }
            set 
            {
				SetProperty(ref _isRpsTooltipVisible, value);

				// Ensure Hidden state is the opposite of visible in any case
				if (IsRpsTooltipHidden == value)
					IsRpsTooltipHidden = !value;
			}
        }

        bool _hideRPSFlag;
        public bool HideRPSFlag
        {
            get { return _hideRPSFlag; }
            set { SetProperty(ref _hideRPSFlag, value); }
        }

        bool _hasMedicalAidData;
        public bool HasMedicalAidData
        {
            get { return _hasMedicalAidData; }
            set { SetProperty(ref _hasMedicalAidData, value); }
        }

        bool _isRpsTooltipHidden;
        public bool IsRpsTooltipHidden
        {
            get { return _isRpsTooltipHidden; }
            set 
            { 
				SetProperty(ref _isRpsTooltipHidden, value);

				// Ensure visile state is the opposite of hidden in any case
				if (IsRpsTooltipVisible == value)
					IsRpsTooltipVisible = !value;
			}
        }

        IMvxCommand _setPaymentMethodMedicalAid;
        public IMvxCommand SetPaymentMethodMedicalAid
        {
            get
            {
                // Created once and cached in the field, so every binding gets the same command
                // instance.
                return _setPaymentMethodMedicalAid ?? (_setPaymentMethodMedicalAid = new MvxCommand(() =>
                {
                    showMedicalAidView();
                }));
            }
        }

        IMvxCommand _selectPharmacyCommand;
        public IMvxCommand SelectPharmacyCommand
        {
            get
            {
                // The picked pharmacy comes back through PharmacySelectedMessage, not through the
                // navigation result.
                return new MvxCommand(() =>
                {
                    GoToStoreLocator();
                });
            }
        }

		/// <summary>
		/// Both flags are true and travel as a Tuple&lt;bool, bool&gt; in the order: pharmacy
		/// change, opened from this view.
		/// </summary>
		Task<bool> GoToStoreLocator()
		{
			var isFromPharmacyChange = true;
			var isFromViewScriptView = true;
			var result = new Tuple<bool, bool>(isFromPharmacyChange, isFromViewScriptView);
			
			return _navigationService.Navigate<StoreLocatorViewModel, Tuple<bool, bool>>(result);
		}

        /// <summary>
        /// Only the id, name and address change, and CollectionPharmacyContactNumber keeps its old
        /// value. _pharmacyId is kept in step with CollectionPharmacyId so that the direct submit
        /// and the confirmation screen both use the new store.
        /// </summary>
        void OnPharmacySelected(PharmacySelectedMessage message)
		{
			CollectionPharmacyId = message.Id;
			CollectionPharmacy = message.Name;
			CollectionPharmacyAddress = message.Address;
			_pharmacyId = message.Id;
        }

		/// <summary>
		/// Setting IsPaymentMethodMedicalAid also clears IsPaymentMethodInStore through its mirror
		/// setter. With HasMedicalAidData set, the saved-details screen opens, prefilled with the
		/// patient's medical aid, which Initialize marks present only when it is non-null.
		/// Otherwise the empty form opens with blank aid fields. Any exception, such as one from
		/// _patientDetails still being null before Initialize finishes, is caught and ignored, and
		/// only the payment flag is left changed.
		/// </summary>
		public void showMedicalAidView()
		{
			try
			{
				IsPaymentMethodMedicalAid = true;
				var isForDependent = _dependantIndex < 0;
				if (HasMedicalAidData)
				{
					var savedDetails = new MedicalAidData
					{
						HybrisId = _patientDetails.Patient.PatientIdentifier.HybrisId,
						MarconiId = _patientDetails.Patient.PatientIdentifier.MarconiId,
						FirstName = _patientDetails.Patient.PatientDetails.FirstName,
						LastName = _patientDetails.Patient.PatientDetails.LastName,
						ContactNumber = _patientDetails.Patient.PatientDetails.ContactNumber,
						PreferredPharmacy = _patientDetails.Patient.PatientDetails.PreferredPharmacy,
						Line1PhysicalAddress = _patientDetails.Patient.PatientDetails.PhysicalAddress.Line1,
						Line2PhysicalAddress = _patientDetails.Patient.PatientDetails.PhysicalAddress.Line2,
						Suburb = _patientDetails.Patient.PatientDetails.PhysicalAddress.Suburb,
						Postalcode = _patientDetails.Patient.PatientDetails.PhysicalAddress.PostalCode,
						MedicalAidName = _patientDetails.Patient.PatientDetails.MedicalAid.Name,
						MedicalAidNumber = _patientDetails.Patient.PatientDetails.MedicalAid.Number,
						MedicalAidCode = _patientDetails.Patient.PatientDetails.MedicalAid.Code,
						MedicalAidDependantCode = _patientDetails.Patient.PatientDetails.MedicalAid.DependantCode,
						DependantIndex = 0,
						IsForDependent = isForDependent
					};

					_navigationService.Navigate<SavedMedicalAidDetailsViewModel, MedicalAidData>(savedDetails);
				}
				else
				{
					var newDetails = new MedicalAidData
					{
						HybrisId = _patientDetails.Patient.PatientIdentifier.HybrisId,
						MarconiId = _patientDetails.Patient.PatientIdentifier.MarconiId,
						FirstName = _patientDetails.Patient.PatientDetails.FirstName,
						LastName = _patientDetails.Patient.PatientDetails.LastName,
						ContactNumber = _patientDetails.Patient.PatientDetails.ContactNumber,
						PreferredPharmacy = _patientDetails.Patient.PatientDetails.PreferredPharmacy,
						Line1PhysicalAddress = _patientDetails.Patient.PatientDetails.PhysicalAddress.Line1,
						Line2PhysicalAddress = _patientDetails.Patient.PatientDetails.PhysicalAddress.Line2,
						Suburb = _patientDetails.Patient.PatientDetails.PhysicalAddress.Suburb,
						Postalcode = _patientDetails.Patient.PatientDetails.PhysicalAddress.PostalCode,
						MedicalAidName = string.Empty,
						MedicalAidNumber = string.Empty,
						MedicalAidCode = string.Empty,
						MedicalAidDependantCode = 0,
						DependantIndex = 0,
						IsForDependent = isForDependent
				};

					_navigationService.Navigate<MedicalAidDetailsViewModel, MedicalAidData>(newDetails);
				}
			}
			catch(Exception)
			{ }
		}

		IMvxAsyncCommand _requestRepeatCommand;
        public IMvxAsyncCommand RequestRepeatCommand
        {
            get
            {
                // This is the direct-submit path; NextViewCommand is the path through the
                // confirmation screen.
                return _requestRepeatCommand ?? (_requestRepeatCommand = new MvxAsyncCommand(async () =>
                {
                    await SubmitScriptAsync().ConfigureAwait(false);
                }));
            }
        }

        IMvxCommand _nextViewCommand;
        public IMvxCommand NextViewCommand
        {
            get
            {
                return _nextViewCommand ?? (_nextViewCommand = new MvxCommand(() =>
                {
                    moveToNextViewForRPSConfirmation();
                }));
            }
        }

        bool _isAcceptGeneric;
        public bool IsAcceptGeneric
        {
            get { return _isAcceptGeneric; }
            set { SetProperty(ref _isAcceptGeneric, value); }
        }

        bool _isPaymentMethodMedicalAid;
        public bool IsPaymentMethodMedicalAid
        {
            get { return _isPaymentMethodMedicalAid; }
            set
            {
                // Together with IsPaymentMethodInStore, this forms a pair that stays opposite.
                // Initialize setting this to false therefore turns in-store payment on.
                SetProperty(ref _isPaymentMethodMedicalAid, value);
                // Ensure payment method in store state is the opposite of medical aid in case of a cross-binding
                if (IsPaymentMethodInStore == value)
                    IsPaymentMethodInStore = !value;
            }
        }

        bool _isPaymentMethodInStore;
        public bool IsPaymentMethodInStore
        {
            get { return _isPaymentMethodInStore; }
            set
            {
                SetProperty(ref _isPaymentMethodInStore, value);
                // Ensure payment method medical aid state is the opposite of in store in case of a cross-binding
                if (IsPaymentMethodMedicalAid == value)
                    IsPaymentMethodMedicalAid = !value;
            }
        }

        IMvxCommand _setReminderCommand;
        public IMvxCommand SetReminderCommand
        {
            get
            {
                return _setReminderCommand ?? (_setReminderCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<NotImplementedViewModel>();
                }));
            }
        }

        /// <summary>
        /// Only the properties that come straight from the summary are filled here; the details
        /// that need the server are left to Initialize.
        /// </summary>
        public override void Prepare(ScriptSummary parameter)
        {
            _scriptNumber = parameter.ScriptNumber;
            _itemId = parameter.ItemId;
            _dependantIndex = parameter.DependantIndex;

            IsActive = parameter.IsActive;
            PatientName = parameter.PatientName;
            MedicationName = parameter.MedicationName;
            RepeatsRemaining = parameter.RepeatsRemaining;
            NextRepeatDate = parameter.NextRepeatDate;
            NextDueDate = parameter.NextDueDate;
            LastCollectionDate = parameter.LastCollectionDate;
            // Only active scripts can be repeated, and the mirror setter hides the repeat control
            // for inactive ones.
            IsRepeatAllowed = IsActive;
            ShowRpsSwitch = false;
            // Placeholder text that GetPharmacyDetailsAsync replaces; it stays if the store id is
            // not numeric.
            CollectionPharmacy = "loading...";
            HideRPSFlag = !parameter.HasRPSFlag;// use this to hide the RPS section

            var submitScriptRecord = new SubmitScriptRecord
            {
                IsSubmitted = false,
                ItemId = _itemId
            };

            // The list is read, extended and assigned back to the setting. A record that already
            // exists for the item is left as it is, so an earlier IsSubmitted of true survives a
            // revisit.
            var lstSubmitScriptData = _userSettings.SubmitScriptsData;
            var test = lstSubmitScriptData.Any(s => s.ItemId == _itemId);

            if (!test)
            {
                lstSubmitScriptData.Add(submitScriptRecord);
                _userSettings.SubmitScriptsData = lstSubmitScriptData;
            }

			IsRepeatEnabled = !parameter.HasBlockRepeatScriptlag;

			// Blocked repeats move the repeat button: below the instructions when the RPS section
			// is hidden, or below the prescription when it is shown. The backing fields are
			// written directly, so no change notification is raised.
			if (HideRPSFlag && !IsRepeatEnabled)
			{
				_isRepeatButtonBelowInstructionViewVisible = true;
			}
			else if (!HideRPSFlag && !IsRepeatEnabled)
			{
				_isRepeatButtonBelowPrescriptionViewVisible = true;
			}
		}

        /// <summary>
        /// The order matters. Submitted records are applied first, then the history is loaded, and
        /// the RPS and pharmacy details are filled only when the script is found. Allergies and
        /// generic preference come from the patient whenever the history loaded.
        /// </summary>
        public override async Task Initialize()
        {
            IsPaymentMethodMedicalAid = false;

            var getscriptSubmitRecord = from record in _userSettings.SubmitScriptsData
                where record.ItemId == _itemId
                          select record;

            // A record marked submitted turns repeats off and places the button with the same
            // HideRPSFlag rule that Prepare uses for blocked repeats.
            foreach (var submitScriptRecord in getscriptSubmitRecord)
            {
                if (submitScriptRecord.IsSubmitted == true)
                {
					IsRepeatEnabled = false;

					if (HideRPSFlag)
					{
						_isRepeatButtonBelowInstructionViewVisible = true;
					}
					else
					{
						_isRepeatButtonBelowPrescriptionViewVisible = true;
					}
				}
            }
            IsAcceptGeneric = true;
            // A null result means GetScriptHistoryAsync already handled a failure, so everything
            // except _startupComplete is skipped.
            _scriptHistory = await GetScriptHistoryAsync();

            if(_scriptHistory != null)
            {
				var responseData = _dependantIndex >= 0 ? _scriptHistory.Dependants[_dependantIndex] : _scriptHistory.Patient;
				_patientDetails = responseData;
                // Active scripts are searched in ScriptCurrent and others in ScriptHistory, taking
                // the first script whose ScriptNo matches.
                var data = (IsActive ? responseData.ScriptCurrent : responseData.ScriptHistory).FirstOrDefault(s => s.Prescription.ScriptNo == _scriptNumber);

				// Whether the patient has a medical aid decides the default payment method and the
				// screen that showMedicalAidView opens.
				if (responseData.Patient.PatientDetails.MedicalAid != null)
				{
					IsPaymentMethodMedicalAid = true;
					HasMedicalAidData = true;
				}
				else
				{
					IsPaymentMethodMedicalAid = false;
				}

				if (data != null)
				{
					var singlemedication = data.ScriptLines.FirstOrDefault(s => s.ItemId == _itemId);

					PrescribedBy = data.Prescription.Doctor.Name;
					DoctorsContactNumber = data.Prescription.Doctor.ContactNumber;
					PaymentMethod = FormatPaymentMethod(data.MedicalAid);
					// The switch is shown only for an active script whose flag is "Y" or "N". For
					// example, "M" hides the switch, leaves IsRpsEnabled false and shows the label
					// that GetRpsLabel maps for "M".
					ShowRpsSwitch = IsActive && (singlemedication.RpsFlag == "Y" || singlemedication.RpsFlag == "N");
					IsRpsEnabled = singlemedication.RpsFlag == "Y";
					RepeatPrescriptionService = GetRpsLabel(singlemedication.RpsFlag);
					CollectionPharmacyId = data.Pharmacy.StoreId;
					_pharmacyId = data.Pharmacy.StoreId;

					// The history's store id is loaded here, so a pharmacy picked earlier through
					// the messenger is overwritten when this runs later.
					await GetPharmacyDetailsAsync(_pharmacyId).ConfigureAwait(false);
				}

				Allergies = responseData.Patient.PatientDetails.Allergies;
				AcceptsGenericSubstitutions = responseData.Patient.PatientDetails.AcceptGeneric;
			}
			_startupComplete = true;
        }

        /// <summary>
        /// Any flag other than "Y", "N" or "M", including null, gives null, which leaves the label
        /// empty.
        /// </summary>
        static string GetRpsLabel(string rpsFlag)
        {
            switch (rpsFlag)
            {
                case "Y":
                    return "Yes";
                case "N":
                    return "No";
                case "M":
                    return "Managed by MedXpress";
                default:
                    return null;
            }
        }
        /// <summary>
        /// Store ids that are not numeric are skipped without a call. For example, "0123" parses to
        /// 123, while null or "" leaves the pharmacy as "loading...".
        /// </summary>
        private async Task GetPharmacyDetailsAsync(string pharmacyId)
        {
            int i;
            if (int.TryParse(pharmacyId, out i))
            {
                try
                {
                    var data = await _storeLocatorManager.GetStoreDetailAsync(i).ConfigureAwait(false);
                    if (data != null)
                    {
                        CollectionPharmacy = data.DisplayName;
                        // A null Address gives a null address, but a null FormattedAddress makes
                        // Trim throw. The general catch below then replaces the name that was just
                        // set with the error text.
                        CollectionPharmacyAddress = data.Address?.FormattedAddress.Trim();
                    }
                }
                catch (NotConnectedException)
				{
					// The failure is reported to the user, but the pharmacy text stays as it was.
					IsBusy = false;
					ShowNotConnectedWarning();
				}
                catch (Exception){
                    CollectionPharmacy = "Unable to retrieve pharmacy details";
	            }
            }
        }

        /// <summary>
        /// Private cover counts as in-store, compared case-insensitively. For example, "Private"
        /// gives "In-store", and Name "X" with Number "123" gives "X: 123". A non-null aid with a
        /// null Name would throw here.
        /// </summary>
        static string FormatPaymentMethod(MedicalAidDetails medicalAid)
        {
            if (medicalAid == null || medicalAid.Name.ToUpperInvariant() == "PRIVATE")
                return "In-store";

            return $"{medicalAid.Name}: {medicalAid.Number}";
        }

        /// <summary>
        /// Every caught failure falls through to return null, and the finally block resets IsBusy
        /// on every path, including a successful return.
        /// </summary>
        async Task<ScriptHistoryResponse> GetScriptHistoryAsync()
        {
            IsBusy = true;

            try
            {
                return await _pharmacyManager.GetScriptHistoryAsync().ConfigureAwait(false);
            }
            catch (NotLoggedInException)
            {
                // An expired login logs the user out and opens the start screen with a bundle
                // carrying the "__CLEAR_STACK__" key.
                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);
                var bundle = new MvxBundle(new Dictionary<string, string>
                {
                    ["__CLEAR_STACK__"] = string.Empty
                });
                await _navigationService.Navigate<StartViewModel>(bundle);
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch 
            {
                showGenericError();
            }
            finally 
            {
                IsBusy = false;
            }

            return null;
        }


        /// <summary>
        /// Medical aid details kept in user settings take priority over the server's details
        /// whenever their name is not blank; there is one set for dependants and one for the
        /// patient. The text form is written to the backing field, so no notification is raised,
        /// and SendMedicalDetailsWithSpecialInstruction reads it later. For example, name A, number
        /// 1 and code 2 give " Medical Aid Name: A  Medical Aid Number: 1  Medical Aid
        /// DependentCode: 2". In the fallback branch the caller's object itself is returned.
        /// </summary>
        private MedicalAidDetails UpdateMedicalAidDetails(bool isForDependent, MedicalAidDetails medDetailsObj)
        {
            MedicalAidDetails mobj = new MedicalAidDetails();
            if (isForDependent)
            {
                if (!string.IsNullOrWhiteSpace(_userSettings.DependentMedicalAidName))
                {
                    string ma_name = " Medical Aid Name: " + _userSettings.DependentMedicalAidName;
                    string ma_number = " Medical Aid Number: " + _userSettings.DependentMedicalAidNumber;
                    string ma_depcode = string.Format(" {0} {1}", "Medical Aid DependentCode:", _userSettings.DependentMedicalAidDependentCode);
                    _medicalAidDetailsConvertedToString = ma_name + " " + ma_number + " " + ma_depcode;
                    mobj.Name = _userSettings.DependentMedicalAidName;
                    mobj.Number = _userSettings.DependentMedicalAidNumber;
                    mobj.DependantCode = _userSettings.DependentMedicalAidDependentCode;
                }
                else
                {
                    mobj = medDetailsObj;
                    string ma_name = " Medical Aid Name: " + mobj.Name;
                    string ma_number = " Medical Aid Number: " + mobj.Number;
                    string ma_depcode = string.Format(" {0} {1}", "Medical Aid DependentCode:", mobj.DependantCode);
                    _medicalAidDetailsConvertedToString = ma_name + " " + ma_number + " " + ma_depcode;

                }
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(_userSettings.MedicalAidName))
                {
                    string ma_name = " Medical Aid Name: " + _userSettings.MedicalAidName;
                    string ma_number = " Medical Aid Number: " + _userSettings.MedicalAidNumber;
                    string ma_depcode = string.Format(" {0} {1}", "Medical Aid DependentCode:", _userSettings.MedicalAidDependentCode);
                    _medicalAidDetailsConvertedToString = ma_name + " " + ma_number + " " + ma_depcode;
                    mobj.Name = _userSettings.MedicalAidName;
                    mobj.Number = _userSettings.MedicalAidNumber;
                    mobj.DependantCode = _userSettings.MedicalAidDependentCode;
                }
                else
                {
                    mobj = medDetailsObj;
                    string ma_name = " Medical Aid Name: " + mobj.Name;
                    string ma_number = " Medical Aid Number: " + mobj.Number;
                    string ma_depcode = string.Format(" {0} {1}", "Medical Aid DependentCode:", mobj.DependantCode);
                    _medicalAidDetailsConvertedToString = ma_name + " " + ma_number + " " + ma_depcode;

                }
            }
            return mobj;

        }

        /// <summary>
        /// Once these are null, the blank-name checks in UpdateMedicalAidDetails fall back to the
        /// server's medical aid details.
        /// </summary>
        public void clearMedicalAidCachedData()
        {
            _userSettings.DependentMedicalAidName = null;
            _userSettings.DependentMedicalAidNumber = null;
            _userSettings.DependentMedicalAidDependentCode = null;
            _userSettings.MedicalAidName = null;
            _userSettings.MedicalAidNumber = null;
            _userSettings.MedicalAidDependentCode = null;
        }

        /// <summary>
        /// The script is always searched in ScriptCurrent, whatever IsActive is. The request
        /// carries only the selected line, and CollectionPharmacyId supplies both the preferred
        /// pharmacy and the store. A new GUID order number is made on every call.
        /// </summary>
        SubmitScriptRequest createScriptRequest()
        {
            var data = _dependantIndex >= 0 ? _scriptHistory.Dependants[_dependantIndex] : _scriptHistory.Patient;
            var script = data.ScriptCurrent.FirstOrDefault(s => s.Prescription.ScriptNo == _scriptNumber);
            var patientDetails = data.Patient.PatientDetails;
            var selectedMedication = script.ScriptLines.FirstOrDefault(s => s.ItemId == _itemId);
            var isForSelf = _dependantIndex < 0;

            SubmitScriptRequest obj = new SubmitScriptRequest
            {
                IsForSelf = _dependantIndex < 0,
                Patient = new SubmitScriptRequest.SubmitScriptPatientRoot
                {
                    PatientDetails = new PatientScriptDetails
                    {
                        AcceptGeneric = IsAcceptGeneric,
                        Allergies = Allergies,
                        ClubCardId = patientDetails.ClubCardId,
                        ContactNumber = patientDetails.ContactNumber,
                        DateOfBirth = patientDetails.DateOfBirth,
                        FirstName = patientDetails.FirstName,
                        LastName = patientDetails.LastName,
                        Gender = patientDetails.Gender,
                        IdNumber = patientDetails.IdNumber,
                        IsMyMedicinePatient = patientDetails.IsMyMedicinePatient,
                        PhysicalAddress = patientDetails.PhysicalAddress,
                        PreferredPharmacy = CollectionPharmacyId,
                        Relationship = patientDetails.Relationship,
                        Title = patientDetails.Title,
                        LinkedMarconiId = patientDetails.LinkedMarconiId
                    },
                    PatientIdentifier = new PatientId
                    {
                        MarconiId = data.Patient.PatientIdentifier.MarconiId
                    }
                },
                Script = new SubmitScriptRequest.SubmitScriptDetail
                {
                    Prescription = new SubmitScriptRequest.PrescriptionDetails
                    {
                        Doctor = script.Prescription.Doctor,
                        ScriptNo = script.Prescription.ScriptNo.ToString(CultureInfo.InvariantCulture),
                        ScriptType = script.Prescription.ScriptType
                    },
                    ScriptLines = new[] {selectedMedication},
                    Pharmacy = new SubmitScriptRequest.PharmacyIdentifier
                    {
                        StoreId = CollectionPharmacyId
                    },
                    OrderNo = Guid.NewGuid().ToString()
                }
            };


            if (IsPaymentMethodMedicalAid)
            {
                // This has to run before AdditionalComments is assigned below, because it
                // refreshes the medical aid text that SendMedicalDetailsWithSpecialInstruction
                // appends.
                var medObj = UpdateMedicalAidDetails(!isForSelf, patientDetails.MedicalAid);

                obj.Script.MedicalAid = new MedicalAidDetails();
                obj.Script.MedicalAid = medObj;
            }

            //Concatenate medical aid details with special instructions
            obj.Script.AdditionalComments = SendMedicalDetailsWithSpecialInstruction;

            // ScriptLines holds only the selected medication, so this marks that line for
            // dispensing and bumps its repeat number, for example from 2 to 3. Its RpsFlag becomes
            // the "Yes"/"No" text of the switch.
            foreach (var line in obj.Script.ScriptLines)
            {
                if (line.ItemId == _itemId)
                {
                    line.Dispense = true;
                    line.RepeatNumber++;
                    line.RpsFlag = FriendlyRPSEnabled;
                }
                else
                    line.Dispense = false;
            }

            return obj;
        }

        /// <summary>
        /// The medical aid text is refreshed here and the returned details are discarded, so only
        /// the user's choices and ids are passed on to the confirmation screen.
        /// </summary>
        void moveToNextViewForRPSConfirmation()
        {
            var isForSelf = _dependantIndex < 0;

            if (IsPaymentMethodMedicalAid )
            {
                UpdateMedicalAidDetails(!isForSelf, _patientDetails.Patient.PatientDetails.MedicalAid);
            }
            

            var RPSData = new RPSConfirmationData
            {
                IsPaymentMethodMedicalAid = IsPaymentMethodMedicalAid,
                IsAcceptGenericsFlag = IsAcceptGeneric,
                SpecialInstructions = AdditionalComments,
                IsScriptForDependent = isForSelf,
                SelectedScriptNumber = _scriptNumber,
                SelectedItemId = _itemId,
                DependentIndex = _dependantIndex,
                PharmacyId = _pharmacyId
            };
            //Navigate from ViewScriptView to next RPSConfirmationView
            _navigationService.Navigate<RPSConfirmationViewModel, RPSConfirmationData>(RPSData);
        }

        /// <summary>
        /// The medical aid settings are cleared after any returned result, whether it succeeded or
        /// not. When an exception is thrown they are kept.
        /// </summary>
        async Task SubmitScriptAsync()
        {
            IsBusy = true;
            try
            {
				var request = createScriptRequest();
				var result = await _pharmacyManager.RequestRepeatAsync(request).ConfigureAwait(false);
                IsBusy = false;

                if (result.Code == "Success")
                {
                    // Removes the cached script history from Akavache's LocalMachine cache so that
                    // the next load fetches the updated scripts.
                    await BlobCache.LocalMachine.InvalidateObject<ScriptHistoryResponse>(CacheKey.ScriptHistory.ToString());
                    // This screen is closed before the result screen opens, so going back does not
                    // return to a script that has already been submitted.
                    await _navigationService.Close(this);

                    var data = new ScriptSubmission
                    {
                        ReferenceNumber = result.RequestForMedicineId,
                        ContactNumber = _patientDetails.Patient.PatientDetails.ContactNumber,
                        PharmacyName = CollectionPharmacy,
                        StoreId = CollectionPharmacyId,
                        IsRepeat = true,
                        IsMyMedicinePatient = _patientDetails.Patient.PatientDetails.IsMyMedicinePatient,
                        ShowRepeatPrescriptionView = HideRPSFlag,
                        DependantIndex = _dependantIndex,
                        IsActive = IsActive,
                        ScriptNumber = _scriptNumber,
                        ItemId = _itemId
                    };
	                await _navigationService.Navigate<NewScriptSubmissionViewModel, ScriptSubmission>(data).ConfigureAwait(false);
                }
                else
                {
                    showGenericError();
                }

               
                clearMedicalAidCachedData();
                result = null;

            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
	            await _authenticationManager.Logout().ConfigureAwait(false);
                var bundle = new MvxBundle(new Dictionary<string, string>
                {
                    ["__CLEAR_STACK__"] = string.Empty
                });

                await _navigationService.Navigate<StartViewModel>(bundle);
            }
            catch (NotConnectedException)
            {
                IsBusy = false;
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                IsBusy = false;
                showGenericError();
            }
        }
        /// <summary>
        /// The tuple gives the error screen a title, a message split over lines, two contact
        /// numbers and an empty last item.
        /// </summary>
        void showGenericError()
        {
			var data = new Tuple<string, string, string, string, string, string>(
				"Pharmacy Error", 
				"Please try again later \n", 
				"or call us on \n\n", 
				"0860 000 000", 
				"+27 21 000 0000 (outside SA)", 
				string.Empty
			);
	
			_navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(data);
        }
    }
}
