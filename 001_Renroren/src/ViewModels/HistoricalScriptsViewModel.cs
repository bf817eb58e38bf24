/*
 * View model for historical scripts, built on the shared scripts base view model, exposing one
 * command that takes a ScriptSummary.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Services;

namespace Renroren.ViewModels
{
    public class HistoricalScriptsViewModel : BaseScriptsViewModel
    {
        private MvxCommand<ScriptSummary> _viewScriptCommand;
        /// <summary>
        /// The command is created on first read and cached in the field, so every later read
        /// returns the same instance to bindings.
        /// </summary>
        public ICommand ViewScriptCommand => _viewScriptCommand ?? (_viewScriptCommand = new MvxCommand<ScriptSummary>(scriptSummary =>
        {
            
        }));

        public HistoricalScriptsViewModel()
        {
           
        }
    }
}
