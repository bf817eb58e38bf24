/*
 * Base for view models that check their properties with MvvmValidation's ValidationHelper and
 * publish the results as a bindable dictionary of errors keyed by property name. Subclasses
 * register their rules in ConfigureValidation, which Start runs after the base start, so rules
 * exist only once the view model has started. Both Validate overloads replace the whole Errors
 * dictionary with entries marked ForceValidate. SetError updates a single key with ForceValidate
 * false and an optional live-validation flag. While validation is suspended, both Validate
 * overloads report success and leave Errors untouched.
 */
namespace Renroren.ViewModels
{
    using System;
    using System.Linq;
    using System.Linq.Expressions;
    using Helpers;
    using Interfaces;
    using Managers;
    using Models;
    using MvvmCross.Logging;
    using MvvmValidation;
    using Extensions;
    using MvvmCross.Navigation;

    public abstract class BaseValidationViewModel<T> : BaseViewModel<T>
    {
        #region Private Data Members

        private ObservableDictionary<string, TValidationError> _errors;

        #endregion

        #region Members

        protected ValidationHelper Validator { get; set; }
        /// <summary>
        /// Keys are property names such as "Username"; assigning a new dictionary raises a change
        /// so bound views re-read every entry at once.
        /// </summary>
        public ObservableDictionary<string, TValidationError> Errors
        {
            get { return _errors; }
            set { SetProperty(ref _errors, value); }
        }

        #endregion

        #region Override Methods

        public override void Start()
        {
            base.Start();

            // Runs after base.Start, so any rule that reads state set in Prepare sees that state.
            ConfigureValidation();
        }

        protected abstract void ConfigureValidation();

        #endregion

        #region Construction

        protected BaseValidationViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            // Errors and Validator are created here, so Errors and Validator are never null when a
            // subclass adds to or reads them.
            Errors = new ObservableDictionary<string, TValidationError>();

            Validator = new ValidationHelper();
        }

        #endregion

        #region Validation methods

        /// <summary>
        /// Validates every registered rule. Because Errors is rebuilt rather than edited, entries
        /// added by hand since the last call are dropped.
        /// </summary>
        protected virtual bool Validate()
        {
            if (Validator.IsValidationSuspended)
            {
                return true;
            }

            var validationResult = Validator.ValidateAll();

            var validatedErrors = validationResult.AsObservableDictionary();

            Errors =
                new ObservableDictionary<string, TValidationError>(
                    validatedErrors.ToDictionary(x => x.Key, x => new TValidationError { ForceValidate = true, Message = x.Value }));

            return validationResult.IsValid;
        }

        /// <summary>
        /// Same as the parameterless overload, but it runs only the rules of the property named by
        /// the expression. The resulting dictionary still replaces Errors as a whole.
        /// </summary>
        protected virtual bool Validate(Expression<Func<object>> propertyExpression)
        {
            if (Validator.IsValidationSuspended)
            {
                return true;
            }

            var validationResult = Validator.Validate(propertyExpression);

            var validatedErrors = validationResult.AsObservableDictionary();

            Errors = new ObservableDictionary<string, TValidationError>(validatedErrors.ToDictionary(x =>
                x.Key,
                x =>
                    new TValidationError
                    {
                        ForceValidate = true,
                        Message = x.Value
                    }));

            return validationResult.IsValid;
        }

        /// <summary>
        /// Unlike Validate, this writes only the one key for the property. It leaves the other
        /// entries of Errors in place, so bound views keep showing errors already on display.
        /// </summary>
        protected bool SetError<T0>(Expression<Func<T0>> propertyExpression, bool doLiveValidation = false)
        {
            var propertyName = GetPropertyName(propertyExpression);

            var validationResult = Validator.Validate(propertyName);

            var validatedErrors = validationResult.AsObservableDictionary();

            Errors[propertyName] = new TValidationError
            {
                ForceValidate = false,
                Message = validatedErrors[propertyName],
                DoLiveValidation = doLiveValidation
            };

            return validationResult.IsValid;
        }

        /// <summary>
        /// Returns the member name for a plain property access, e.g. () =&gt; Username gives
        /// "Username". It returns null for any other expression body, such as a method call.
        /// </summary>
        private static string GetPropertyName<T0>(Expression<Func<T0>> propertyExpression)
        {
            string propertyName = null;
            if (propertyExpression.Body is MemberExpression memberExpression)
            {
                propertyName = memberExpression.Member.Name;
            }
            return propertyName;
        }

        #endregion
    }
}
