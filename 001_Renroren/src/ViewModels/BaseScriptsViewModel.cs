/*
 * Holds a bindable list of script summaries and a derived flag that is true when the list is null
 * or empty; assigning a new list also raises that flag's change so bound views update.
 */
using System.Collections.ObjectModel;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class BaseScriptsViewModel : MvxViewModel
    {
        private ObservableCollection<ScriptSummary> _scripts;
        public ObservableCollection<ScriptSummary> Scripts
        {
            get => _scripts;
            set
            {
                SetProperty(ref _scripts, value);
                RaisePropertyChanged(() => ShowNoScriptsWarning);
            }
        }

        public bool ShowNoScriptsWarning => Scripts == null || Scripts.Count == 0;
    }
}
