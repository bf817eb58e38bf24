/*
 * Custom app start whose first navigation goes to StartViewModel whatever hint is passed, using
 * the navigation service kept from the constructor.
 */
using System;
using System.Threading.Tasks;
using Renroren.Services;
using Renroren.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

public class AppStart : MvxAppStart
{
    readonly IAuthenticationService _authenticationService;
    private readonly IMvxNavigationService _navigationServices;

    public AppStart(IMvxApplication app, IMvxNavigationService navigationServices)
        : base(app, navigationServices)
    {
        _navigationServices = navigationServices;
    }

    protected override Task NavigateToFirstViewModel(object hint = null)
    {
        try
        {

            return _navigationServices.Navigate<StartViewModel>();
        }
        catch (Exception)
        {

        }
        // Reached only when Navigate throws: the exception is swallowed and null is returned
        // instead of a task.
        return null;

    }
}
