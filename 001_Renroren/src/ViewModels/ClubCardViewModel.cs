/*
 * Shows the signed-in customer's loyalty card details: name, card number, barcode image and card
 * attribute. Start fills these from the customer JSON cached in user settings, then fetches fresh
 * details through the customer manager and overwrites them. Both paths copy each value back into
 * user settings. Prepare runs before Start and only records the bool it is given as WasShaken.
 * When the fetch fails, the user is logged out, the error is ignored, or a generic error screen
 * opens, depending on the exception type.
 */
using System;
using System.Linq.Expressions;
using Renroren.Enumerations;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;

namespace Renroren.ViewModels
{
    public class ClubCardViewModel : BaseViewModel<bool>
    {
		private readonly ICustomerManager _customerManager;
		private readonly IMvxNavigationService _navigationService;
		private string _fullName;
		/// <summary>
		/// Raw image bytes decoded from the base64 barcode string in the customer response.
		/// </summary>
		private byte[] _barCodeImage;
		private string _clubCardNumber;
        private ClubCardAttribute _clubCardAttribute;
        private bool _wasShaken;
		private IMvxCommand _viewActivityCommand;

		public ClubCardViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, ICustomerManager customerManager, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
			_customerManager = customerManager;
			_navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Virtual ClubCard";

        public string FullName
		{
			get => _fullName;
			set => SetProperty(ref _fullName, value);
		}

        public byte[] BarcodeImage
        {
            get => _barCodeImage;
            set => SetProperty(ref _barCodeImage, value);
        }

        public string ClubCardNumber
		{
			get => _clubCardNumber;
			set => SetProperty(ref _clubCardNumber, value);
		}

        public ClubCardAttribute ClubCardAttribute
        {
            get => _clubCardAttribute;
            set
            {
                // SetProperty returns true only when the value actually changed, so the dependent
                // HasClubCardAttribute notification fires only then.
                if (SetProperty(ref _clubCardAttribute, value))
                    RaisePropertyChanged(() => HasClubCardAttribute);
            }
        }

        /// <summary>
        /// Computed with no backing field, so the ClubCardAttribute setter has to raise its change
        /// notification for bindings to update.
        /// </summary>
        public bool HasClubCardAttribute => ClubCardAttribute != ClubCardAttribute.None;

        public bool WasShaken
        {
            get => _wasShaken;
            set => SetProperty(ref _wasShaken, value);
        }

        /// <summary>
        /// Created on first access and cached in the field, so every later read returns the same
        /// command instance.
        /// </summary>
        public IMvxCommand ViewActivityCommand => _viewActivityCommand ?? (_viewActivityCommand = new MvxCommand(() =>
        {
            // Closes this screen before opening the activity screen, so the activity screen is not
            // stacked on top of the card screen.
            _navigationService.Close(this);
            _navigationService.Navigate<ClubCardActivityViewModel>();
        }));

        public override void Prepare(bool parameter)
        {
            WasShaken = parameter;
        }

        /// <summary>
        /// Cached data is applied synchronously first, so the view has values while the server
        /// request is running; the fetch then replaces them.
        /// </summary>
        public override async void Start()
		{
            base.Start();

            LoadViewWithCustomerResponseDataFromServer();

			await GetCardDetailsAsync().ConfigureAwait(false);
		}

		void LoadViewWithCustomerResponseDataFromServer()
		{
			// With no cached response, the properties stay unset until GetCardDetailsAsync
			// completes.
			if (!string.IsNullOrWhiteSpace(_userSettings.CustomerDetailsResponseString))
			{
				var customerResponse = JsonConvert.DeserializeObject<CustomerResponse>(_userSettings.CustomerDetailsResponseString);
				_userSettings.HybrisId = customerResponse?.CustomerId;

				ClubCardNumber = customerResponse.LoyaltyDetails?.ClubCardNumber;
                _userSettings.ClubCardNumber = ClubCardNumber;

                FullName = $"{customerResponse.FirstName} {customerResponse.LastName}";
                _userSettings.FullName = FullName;

                // The barcode is replaced only when the response carries one; otherwise the
                // previous BarcodeImage and stored barcode remain.
                if (!string.IsNullOrEmpty(customerResponse.BarCodeClubCardImage))
                {
                    _userSettings.ClubCardBarcode = customerResponse.BarCodeClubCardImage;
                    BarcodeImage = Convert.FromBase64String(customerResponse.BarCodeClubCardImage);
                }

                // ClubCardHelper derives the attribute from the segment details; the setter also
                // updates HasClubCardAttribute.
                ClubCardAttribute = ClubCardHelper.GetCardAttribute(customerResponse.SegmentDetails);
                _userSettings.ClubCardAttributeType = ClubCardAttribute;
            }
		}

		async System.Threading.Tasks.Task GetCardDetailsAsync()
		{
			IsBusy = true;

			try
			{
				var customerResponse =
					await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);

				_userSettings.HybrisId = customerResponse?.CustomerId;

				ClubCardNumber = customerResponse.LoyaltyDetails?.ClubCardNumber;
                _userSettings.ClubCardNumber = ClubCardNumber;

                FullName = $"{customerResponse.FirstName} {customerResponse.LastName}";
                _userSettings.FullName = FullName;

                if (!string.IsNullOrEmpty(customerResponse.BarCodeClubCardImage))
				{
                    _userSettings.ClubCardBarcode = customerResponse.BarCodeClubCardImage;
                    BarcodeImage = Convert.FromBase64String(customerResponse.BarCodeClubCardImage);
				}

                ClubCardAttribute = ClubCardHelper.GetCardAttribute(customerResponse.SegmentDetails);
                _userSettings.ClubCardAttributeType = ClubCardAttribute;
			}
			catch (Exceptions.NotLoggedInException)
			{
				// Cleared before logging out, so the busy indicator is off during the logout and
				// the navigation; the finally block clears it again.
				IsBusy = false;
				await _authenticationManager.Logout().ConfigureAwait(false);
				// The start screen is opened with a bundle whose only entry is the __CLEAR_STACK__
				// key with an empty value.
				var bundle = new MvxBundle(new System.Collections.Generic.Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
				await _navigationService.Navigate<ViewModels.StartViewModel>(bundle);
			}
			catch (Exceptions.NotConnectedException)
			{
			}
			catch (Exception)
			{
				showGenericError();
			}
			finally
			{
				// Runs on every path, including the not-connected case, which otherwise does
				// nothing and keeps whatever the cache supplied.
				IsBusy = false;
			}
		}

        /// <summary>
        /// Packs six strings into a tuple in this order: title, two body lines, two phone lines and
        /// an empty final item. It then opens the error screen with that tuple.
        /// </summary>
        void showGenericError()
        {
            var title = "Error";
            var body = "Please try again later \n";
            var body1 = "or call us on \n\n";
            var phone = "0800 000 000";
            var phone2 = "+27 00 000 0000 (outside SA)";
            var prescriptionID = string.Empty;
            var bundle = new Tuple<string, string, string, string, string, string>(title, body, body1, phone, phone2, prescriptionID);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(bundle);
        }
    }
}
