/*
 * Backs the "more" menu screen. Each bindable command does one of three things: navigates straight
 * to another view model, opens a web page in the in-app browser view model, or runs a multi-step
 * action. Most commands are built on first read of their property and cached in a field, so the
 * view binds to one instance. The shopping, help and competition commands are rebuilt on every
 * read. Shopping fetches a category tree, stores it as JSON in user settings and then navigates.
 * Sign-out unsubscribes push notifications, logs out and opens the start screen, in that order.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.PushNotifications;
using Renroren.Models.ShoppingLists;
using Renroren.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Plugin.Settings;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Holds nothing but a title and has no behaviour of its own.
    /// </summary>
    public class HomePageItem
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// Prepare ignores its object parameter, so navigating to this screen needs no data.
    /// </summary>
    public class MoreMenuViewModel : BaseViewModel<object>
    {
        /// <summary>
        /// Read only by the shopping handler, which uses it to fetch the category tree.
        /// </summary>
        readonly IWishListManager _wishListManager;
        /// <summary>
        /// Read only by the unsubscribe step of sign-out.
        /// </summary>
        readonly IPushNotificationManager _pushNotificationManager;
        bool _pageAllowsClubCardInTopBar;
        bool _isSoftLoggedIn;
        string _version;
        /// <summary>
        /// Backing fields for commands created lazily on first read. The shop, help and competition
        /// commands have no field and are rebuilt on every read.
        /// </summary>
        IMvxCommand _myProfileCommand;
        IMvxCommand _settingsCommand;
        IMvxCommand _contactUsCommand;
        IMvxCommand _messageInboxCommand;
        IMvxCommand _appOnlyDealsCommand;
        IMvxCommand _signOutCommand;
        
        /// <summary>
        /// Every navigation in this class goes through this reference, which is also passed to the
        /// base constructor.
        /// </summary>
        readonly IMvxNavigationService _navigationService;

        public MoreMenuViewModel(
            IMvxLogProvider logProvider, IUserSettings userSettings, IAuthenticationManager authenticationManager,
            IEventLogger eventLogger, IWishListManager wishListManager, IPushNotificationManager pushNotificationManager,IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _wishListManager = wishListManager;
            _pushNotificationManager = pushNotificationManager;
            // Assigned through the property so the change notification fires. The club card is
            // still shown only if HasClubCard from the base class is also true.
            PageAllowsClubCardInTopBar = true;
            _navigationService = navigationService;
        }

        public override void Prepare(object parameter)
        {
            
        }

        public override string AnalyticsPageTitle
        {
            get
            {
                return "Ellipsis Menu";
            }
        }

        public bool PageAllowsClubCardInTopBar
        {
            get
            {
                return _pageAllowsClubCardInTopBar;
            }
            set
            {
                SetProperty(ref _pageAllowsClubCardInTopBar, value);
            }
        }

        /// <summary>
        /// True only when this page allows the card and the user has one. It raises no change
        /// notification of its own.
        /// </summary>
        public bool ShowClubCardInTopBar => PageAllowsClubCardInTopBar && HasClubCard;

        /// <summary>
        /// The getter reads user settings on every get, so it reflects the stored login state
        /// rather than the local field.
        /// </summary>
        public bool IsSoftLoggedIn
        {
            get
            {
                return _userSettings.IsSoftLoggedIn;
            }
            set
            {
                SetProperty(ref _isSoftLoggedIn, value);
            }
        }

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                SetProperty(ref _version, value);
            }
        }

        public IMvxCommand MyProfileCommand
        {
            get
            {
                // A soft-logged-in user opens the profile. Anyone else gets an explanatory error
                // dialog, and this menu view model is closed.
                return _myProfileCommand ?? (_myProfileCommand =
                           new MvxCommand(() => {
                               if (IsSoftLoggedIn)
                               {
                                   _navigationService.Navigate<MyProfileViewModel>();
                               } else {
                                   ShowError("My profile", "To access My profile, we need additional information. Select SIGN IN or JOIN to proceed.");
                                   _navigationService.Close(this);
                               }
                          }));
            }
        }

        public IMvxCommand SettingsCommand
        {
            get
            {
                return _settingsCommand ?? (_settingsCommand =
                           new MvxCommand(() =>
                           {
                               // A navigation exception is turned into the generic error screen
                               // instead of escaping the command.
                               try
                               {
                                   _navigationService.Navigate<SettingsViewModel>(); 
                               }
                               catch (System.Exception)
                               {
                                   showGenericError();
                               }
                               
                           }));
            }
        }

        public IMvxCommand ContactUsCommand
        {
            get
            {
                return _contactUsCommand ?? (_contactUsCommand =
                           new MvxCommand(() => 
                    {
                        // The contact screen's bool parameter is passed as false, the value named
                        // forPharmacy here.
                        bool forPharmacy = false;
                        _navigationService.Navigate<ContactDetailsViewModel,bool>(forPharmacy);
                    }));
            }
        }

        public IMvxCommand MessageInboxCommand
        {
            get
            {
                return _messageInboxCommand ?? (_messageInboxCommand =
                           new MvxCommand(() =>
                           {
                               _navigationService.Navigate<MessageInboxViewModel>();
                           }));
            }
        }

        public IMvxCommand AppOnlyDealsCommand
        {
            get
            {
                return _appOnlyDealsCommand ?? (_appOnlyDealsCommand =
                           new MvxCommand(() =>
                           {
                               _navigationService.Navigate<AppOnlyDealsViewModel>();
                           }));
            }
        }

        public IMvxCommand ShopOnlineCommand
        {
            get
            {
                // Builds a new command on every read. It calls the async void handler, so the
                // command returns before the category fetch finishes.
                return new MvxCommand(() =>
                {
                    OnShoppingCategoryClicked();
                });
            }
        }

        /// <summary>
        /// Fetches the categories under parent id 1 and saves them to user settings as a JSON
        /// string, then opens the category screen with no parameter. A null response stops
        /// silently. NotLoggedInException and NotConnectedException show nothing. Any other
        /// exception shows a retry dialog. The finally block clears IsBusy on every path.
        /// </summary>
        async void OnShoppingCategoryClicked()
        {
            int parentCategoryId = 1;
            IsBusy = true;
            try
            {
                // With a null manager the null-conditional yields a null task, and awaiting it
                // throws. That exception lands in the general catch and shows the connection error
                // dialog.
                var categoryResponse = await _wishListManager?.GetShoppingCategoryResponseAsync(parentCategoryId);

                if (categoryResponse != null)
                    {
                        _userSettings.ShoppingCategoryResponseString =
                            JsonConvert.SerializeObject(categoryResponse);
                        // Busy is cleared before the navigation is awaited, so the indicator is
                        // off while the next screen opens.
                        IsBusy = false;
                        await _navigationService.Navigate<ShopOnilneCategoryViewModel>();
                    }
                    else
                    {
                        IsBusy = false;
                    }
                
            }catch (NotLoggedInException)
            {
                IsBusy = false;
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception)
            {
                IsBusy = false;
                ShowError("Connection error", "Please try again");
            }
            finally
            {
                IsBusy = false;
            }
        }

        public IMvxCommand HelpCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Opens the help page in the in-app browser through OpenWebView.
                    OpenWebView("https://shop.example/help?utm_medium=app&utm_source=app");
                });
            }
        }
        
        public IMvxCommand LinkToCompetitionCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Same route as help: a fixed link handed to OpenWebView.
                    OpenWebView("https://shop.example/competitions/view?utm_medium=app&utm_source=app");
                });
            }
        }

        /// <summary>
        /// Null or empty links are ignored. Otherwise the link is paired with true in a tuple and
        /// passed to the browser view model. Because it is async void, callers cannot await it or
        /// observe its exceptions.
        /// </summary>
        async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var tupleViewStrWithNewSession = new Tuple<string, bool>(webViewLink, true);
                await _navigationService.Navigate<ShopOnlineViewModel,Tuple<string, bool>>(tupleViewStrWithNewSession);
            }
        }
        
        public IMvxCommand SignOutCommand
        {
            get
            {
                // An async command, so the steps of SignOutAsync run in sequence when it executes.
                return _signOutCommand ?? (_signOutCommand =
                           new MvxAsyncCommand(SignOutAsync));
            }
        }

        /// <summary>
        /// Unsubscribing runs first, while the user is still logged in. It swallows its own
        /// exceptions, so it never blocks the logout. An exception from Logout would skip the
        /// navigation to the start screen.
        /// </summary>
        async Task SignOutAsync()
        {
            await UnSubscribeCustomerFromReceivingNotifications();
           await _authenticationManager.Logout();
            await _navigationService.Navigate<StartViewModel>();
        }

        async Task UnSubscribeCustomerFromReceivingNotifications()
        {
            try
            {
                CrossSettings.Current.GetValueOrDefault("appleToken", (string)null);
                DateTime now = DateTime.Now;

                // The request carries the iOS subscription and device ids saved in user settings,
                // stamped with local time.
                var req = new UnSubscribeRequest
                {
                    Subscription_ID = _userSettings.PushSubscriptionIdiOS,
                    Device_ID = _userSettings.PushDeviceIdiOS,
                    Metadata = new MetaDataUnSubscribe(),
                    DateTime = now
                };
                var response = await _pushNotificationManager.UnSubscribeUserForPushAsync(req);
                
                // Only a "success" status clears both stored ids, removes the cached message list
                // keyed by the user's email from the local-machine cache, and flushes that cache.
                // Any other status leaves settings and cache unchanged.
                if (response.Status == "success")
                {
                    _userSettings.PushSubscriptionIdiOS = null;
                    _userSettings.PushDeviceIdiOS = null;
                    await Akavache.JsonSerializationMixin.InvalidateObject<List<MessageListItem>>(Akavache.BlobCache.LocalMachine, _userSettings.EmailAddress);
                    await Akavache.BlobCache.LocalMachine.Flush();
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Packs a title and four message lines into a six-string tuple for the pharmacy error view
        /// model. The last item is empty. The navigation task is not awaited.
        /// </summary>
        void showGenericError()
        {
            string title = "Error";
            string message = "Please try again later \n";
            string message1 = "or call us on \n\n";
            string message2 = "0800 000 000";
            string message3 = "+27 00 000 0000 (outside SA)";
            string message4 = string.Empty;

            var tupleValues = new Tuple<string, string, string, string, string, string>(title, message, message1, message2, message3, message4);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(tupleValues);
        }
    }
}
