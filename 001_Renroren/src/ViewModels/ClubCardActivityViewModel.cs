/*
 * Loads customer details when the page starts and maps the loyalty data onto two child view
 * models, CashbackRewards and PointsActivity, for the page to bind to. Start calls
 * GetCustomerDetailsAsync, which fetches from ICustomerManager, stores the customer id as HybrisId
 * and passes the response to the mapping method. A NotLoggedInException logs the user out and
 * returns to StartViewModel. A NotConnectedException is ignored, and any other exception shows an
 * error screen. Each child is filled only when its part of the response is present, so a missing
 * section leaves earlier values in place.
 */
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Renroren.ViewModels
{
	public class ClubCardActivityViewModel : BaseViewModel<object>
	{
		private readonly ICustomerManager _customerManager;
		private readonly IMvxNavigationService _navigationService;
		private readonly IMvxLogProvider _logProvider;


		public ClubCardActivityViewModel(IMvxLogProvider logProvider,
			IUserSettings userSettings,
			ICustomerManager customerManager,
			IEventLogger eventLogger,
			IAuthenticationManager authenticationManager,
			IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
		{
			Heading = "Renroren Points";
			_customerManager = customerManager;
			CashbackRewards = new CashbackRewardsViewModel();
			PointsActivity = new PointsActivityViewModel();
			_navigationService = navigationService;
			_logProvider = logProvider;

		}

		public override string AnalyticsPageTitle => "Renroren Points";

		public CashbackRewardsViewModel CashbackRewards { get; private set; }

		public PointsActivityViewModel PointsActivity { get; private set; }


		public override async void Start()
		{
			base.Start();
			// Passing false keeps IsBusy false during this initial load.
			await GetCustomerDetailsAsync(false).ConfigureAwait(false);
		}

		public override void Prepare(object parameter)
		{

		}

		private async Task GetCustomerDetailsAsync(bool showLoadingIndicator)
		{
			IsBusy = showLoadingIndicator;
			try
			{
				var customerResponse = await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);
				// A null response stores a null HybrisId, which makes BaseViewModel.Start skip
				// page-view tracking for view models started afterwards.
				_userSettings.HybrisId = customerResponse?.CustomerId;
				cashbackRewardsAndPointsActivityOfflineData(customerResponse);
			}
			catch (NotLoggedInException)
			{
				IsBusy = false;
				await _authenticationManager.Logout().ConfigureAwait(false);
				// The bundle's single entry is the __CLEAR_STACK__ key with an empty value, the
				// same bundle BaseViewModel uses after a registration error.
				var bundle = new MvxBundle(new System.Collections.Generic.Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
				await _navigationService.Navigate<StartViewModel>(bundle);
			}
			catch (NotConnectedException)
			{
				/* show error here only if there is no offline data to display */
			}
			catch (Exception)
			{
				showGenericError();
			}
			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Returns without changes on a null response or null LoyaltyDetails. The cashback and
		/// points sections are mapped independently, so one can be filled while the other is
		/// absent.
		/// </summary>
		private void cashbackRewardsAndPointsActivityOfflineData(CustomerResponse customerResponse)
		{
			var customerLoyaltyDetails = customerResponse?.LoyaltyDetails;
			if (customerLoyaltyDetails != null)
			{
				var customerCbrAfricaCbrAccount = customerLoyaltyDetails.CbrStatement?.AfricaCbrAccount;
				var customerPointsStatement = customerLoyaltyDetails.PointsStatement;

				if (customerCbrAfricaCbrAccount != null)
				{
					CashbackRewards.Cashback = customerCbrAfricaCbrAccount.CbrBalance.ParseDecimal();
					// Transactions are listed newest issue date first, each with its issued amount
					// parsed to decimal.
					CashbackRewards.CashbackRewards =
						new ObservableCollection<CashbackReward>(
							customerCbrAfricaCbrAccount
								.CbrTransactionList
								.OrderByDescending(r => r.IssueDate)
								.Select(r => new CashbackReward()
								{
									Amount = r.AmountIssued.ParseDecimal(),
									IssueDate = r.IssueDate,
									ExpiryDate = r.ExpiryDate
								}));
				}

				if (customerPointsStatement != null)
				{
					var debug = JsonConvert.SerializeObject(customerPointsStatement);
					// Equivalent cashback is the points balance divided by ten, so a balance
					// parsing to 250 gives 25; the same figure goes to both children.
					PointsActivity.EquivalentCashback = customerPointsStatement.AfricaAccount.PointsBalance.ParseDecimal() / 10;
					CashbackRewards.EquivalentCashback = customerPointsStatement.AfricaAccount.PointsBalance.ParseDecimal() / 10;
					PointsActivity.PointsActivityFromDate = customerPointsStatement.StartDate;
					PointsActivity.PointsActivityToDate = customerPointsStatement.EndDate;
					PointsActivity.PointsActivityTotal = customerPointsStatement.AfricaAccount.PointsBalance.ParseInt();
					PointsActivity.PointsEarned = customerPointsStatement.AfricaAccount.PointsBuckets.Balance.ParseInt();

					if (customerPointsStatement.AfricaAccount.PointsBuckets.PointList != null)
					{
						// Only the item named "Renroren Points" gets a CommandName; the others get
						// null, and GetTooltip returns null for names it does not know.
						PointsActivity.PointsBreakdown =
							new ObservableCollection<PointsEarnedViewModel>(
								customerPointsStatement.AfricaAccount.PointsBuckets.PointList.Select(
									p => new PointsEarnedViewModel(_logProvider, _navigationService)
									{
										Name = p.Name,
										Value = p.Value,
										CommandName = p.Name == "Renroren Points" ? "RenrorenPoints" : null,
										Tooltip = GetTooltip(p.Name)
									}));
					}
					else
					{
						// With no point list, a single zero-value Renroren Points row is shown
						// instead.
						PointsActivity.PointsBreakdown = new ObservableCollection<PointsEarnedViewModel>();
						PointsActivity.PointsBreakdown.Add(new PointsEarnedViewModel(_logProvider, _navigationService)
						{
							Name = "Renroren Points",
							Value = "0",
							Tooltip = GetTooltip("Renroren Points")
						});
					}

					PointsActivity.AmountSpent = customerPointsStatement.AfricaAccount.TotalSpent.ParseDecimal();
					// Math.Min puts Partner Points second when the list has at least one row and
					// first when it is empty; with three rows, for example, it goes in at index 1.
					PointsActivity.PointsBreakdown.Insert(Math.Min(1, PointsActivity.PointsBreakdown.Count), new PointsEarnedViewModel(_logProvider, _navigationService)
					{
						Name = "Partner Points",
						Value = customerPointsStatement.AfricaAccount.PartnerPoints.Balance,
						CommandName = "PartnerPoints",
						Tooltip = "ClubCard Points earned when you purchase goods or service from our partners"
					});
				}
			}
		}

		/// <summary>
		/// Builds a heading and five message lines, the last one empty, and shows them through
		/// PharmacyErrorViewModel.
		/// </summary>
		private void showGenericError()
		{
			var heading = "Error";
			var line1 = "Please try again later \n";
			var line2 = "or call us on \n\n";
			var line3 = "0800 555 0100";
			var line4 = "+27 21 555 0100 (outside SA)";
			var line5 = string.Empty;

			var parameter = new Tuple<string, string, string, string, string, string>(heading, line1, line2, line3, line4, line5);
			_navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(parameter);
		}

		/// <summary>
		/// Maps known point category names to tooltip text by exact, case-sensitive match; any
		/// other name gives null.
		/// </summary>
		private static string GetTooltip(string name)
		{
			switch (name)
			{
				case "Renroren Points":
					return "ClubCard Points earned when shopping at Renroren";
				case "Bonus Points":
					return "Bonus Points are extra points earned, like Double Bonus Points";
				case "Pharmacy Points":
					return "Pharmacy Points are earned on dispensing fees or clinic services";
				default:
					return null;
			}
		}
	}
}
