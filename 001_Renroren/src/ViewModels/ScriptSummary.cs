/*
 * Holds the bindable state for one script row in a list: its numbers, medication, people, repeat
 * dates and flags. Two flag pairs drive each other. HasRPSFlag and HasNoRPSFlag are kept as
 * opposites, and setting CheckboxFlag recomputes whether the row's checkbox is enabled. Selecting
 * an active row publishes a ScriptSelectionMessage through the messenger. The IsMoreSelected and
 * AnySelected setters keep the derived ShowSelectionOptions binding current.
 */
using System;
using MvvmCross.Plugin.Messenger;
using Renroren.Models.Pharmacy;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class ScriptSummary : MvxViewModel
    {
        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { SetProperty(ref _isActive, value); }
        }

        private long _scriptNumber;
        public long ScriptNumber
        {
            get { return _scriptNumber; }
            set { SetProperty(ref _scriptNumber, value); }
        }

        private long _itemId;
        public long ItemId
        {
            get { return _itemId; }
            set { SetProperty(ref _itemId, value); }
        }

        private string _medicationName;
        public string MedicationName
        {
            get { return _medicationName; }
            set { SetProperty(ref _medicationName, value); }
        }

        private string _doctorName;
        public string DoctorName
        {
            get { return _doctorName; }
            set { SetProperty(ref _doctorName, value); }
        }

        private string _patientName;
        public string PatientName
        {
            get { return _patientName; }
            set { SetProperty(ref _patientName, value); }
        }

        private int _repeatsRemaining;
        public int RepeatsRemaining
        {
            get { return _repeatsRemaining; }
            set { SetProperty(ref _repeatsRemaining, value); }
        }

        private string _nextRepeatDate;
        public string NextRepeatDate
        {
            get { return _nextRepeatDate; }
            set { SetProperty(ref _nextRepeatDate, value); }
        }

        private string _nextDueDate;
        public string NextDueDate
        {
            get { return _nextDueDate; }
            set { SetProperty(ref _nextDueDate, value); }
        }

        private string _lastCollectionDate;
        public string LastCollectionDate
        {
            get { return _lastCollectionDate; }
            set { SetProperty(ref _lastCollectionDate, value); }
        }

        /// <summary>
        /// A real DateTime, unlike the displayed dates, which are kept as strings.
        /// </summary>
        private DateTime _sortDate;
        public DateTime SortDate
        {
            get { return _sortDate; }
            set { SetProperty(ref _sortDate, value); }
        }

        private int _dependantIndex;
        public int DependantIndex
        {
            get { return _dependantIndex; }
            set { SetProperty(ref _dependantIndex, value); }
        }

        private bool _hasRPSFlag;
        public bool HasRPSFlag
        {
            get { return _hasRPSFlag; }
            set
            {
                SetProperty(ref _hasRPSFlag, value);

                // The opposite flag is set only when it is not already the negation; without this
                // check the two setters would call each other forever. Trace: HasRPSFlag = true
                // sets HasNoRPSFlag = false, whose setter sees HasRPSFlag already true and stops.
                // Both flags start false, so they are not opposites until one of them is set.
                if (HasNoRPSFlag != !value)
                {
                    HasNoRPSFlag = !value;
                }
            }
        }

        private bool _hasBlockRepeatScriptlag;
        public bool HasBlockRepeatScriptlag
        {
            get { return _hasBlockRepeatScriptlag; }
            set { SetProperty(ref _hasBlockRepeatScriptlag, value); }
        }

        private bool _checkboxFlag;
        public bool CheckboxFlag
        {
            get { return _checkboxFlag; }
            set
            {
                SetProperty(ref _checkboxFlag, value);

                // The block flag is checked first, then the RPS flag: block true gives disabled,
                // else RPS true gives disabled, else enabled. This runs only when CheckboxFlag is
                // set, so the other two flags must be set first for the result to reflect them.
                if (HasBlockRepeatScriptlag)
                {
                    EnableDisableCheckbox = !HasBlockRepeatScriptlag;
                }
                else if(HasRPSFlag)
                {
                    EnableDisableCheckbox = false;
                }
                else
                {
                    EnableDisableCheckbox = true;
                }
            }
        }

        private bool _enableDisableCheckbox;
        public bool EnableDisableCheckbox
        {
            get { return _enableDisableCheckbox; }
            set { SetProperty(ref _enableDisableCheckbox, value); }
        }
 
        private bool _hasNoRPSFlag;
        public bool HasNoRPSFlag
        {
            get { return _hasNoRPSFlag; }
            set
            {
                // Mirror of the HasRPSFlag setter, with the same guard stopping the mutual
                // recursion.
                SetProperty(ref _hasNoRPSFlag, value);

                if (HasRPSFlag != !value)
                {
                    HasRPSFlag = !value;
                }
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                SetProperty(ref _isSelected, value);

                // Inactive rows change selection silently. The messenger is resolved from the IoC
                // container on each change, and a message is published even when the value did not
                // change.
                if (IsActive)
                {
                    var messenger = MvvmCross.Mvx.IoCProvider.Resolve<IMvxMessenger>();
                    var message = new ScriptSelectionMessage(this, value);
                    messenger.Publish(message);
                }
            }
        }

        private bool _isMoreSelected;
        public bool IsMoreSelected
        {
            get { return _isMoreSelected; }
            set
            {
                SetProperty(ref _isMoreSelected, value);
                // ShowSelectionOptions is computed with no backing field, so each of its two
                // inputs raises its change notification explicitly.
                RaisePropertyChanged(() => ShowSelectionOptions);
            }
        }

        private bool _anySelected;
        public bool AnySelected
        {
            get { return _anySelected; }
            set
            {
                SetProperty(ref _anySelected, value);
                RaisePropertyChanged(() => ShowSelectionOptions);
            }
        }


        private string _hasAlreadyBeenSubmitted;
        public string HasAlreadyBeenSubmitted
        {
            get { return _hasAlreadyBeenSubmitted; }
            set { SetProperty(ref _hasAlreadyBeenSubmitted, value); }
        }

        public bool ShowSelectionOptions
        {
            get { return IsMoreSelected || AnySelected; }
        }

        public string RepeatsRemainingLabel
        {
            // Singular only for exactly one: 1 gives "Repeat left", while 0 or 3 give "Repeats
            // left".
            get { return (RepeatsRemaining == 1 ? "Repeat" : "Repeats") + " left"; }
        }
    }
}
