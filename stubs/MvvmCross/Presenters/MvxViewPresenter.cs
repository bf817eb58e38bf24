// Stand-in for MvvmCross (MvvmCross.Presenters): presenter base. ChangePresentation turns an MvxClosePresentationHint
// into Close(viewModel) and runs the handler added for the hint's type (or its nearest base type); false if none.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Presenters.Hints;
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public abstract class MvxViewPresenter : IMvxViewPresenter
    {
        private readonly Dictionary<Type, Func<MvxPresentationHint, Task<bool>>> _hintHandlers =
            new Dictionary<Type, Func<MvxPresentationHint, Task<bool>>>();

        public abstract Task<bool> Show(MvxViewModelRequest request);

        public abstract Task<bool> Close(IMvxViewModel viewModel);

        public void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
        {
            lock (_hintHandlers)
            {
                _hintHandlers[typeof(THint)] = hint => action((THint)hint);
            }
        }

        public virtual async Task<bool> ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is MvxClosePresentationHint closeHint)
            {
                return await Close(closeHint.ViewModelToClose).ConfigureAwait(false);
            }
            for (var type = hint.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                Func<MvxPresentationHint, Task<bool>> handler;
                lock (_hintHandlers)
                {
                    _hintHandlers.TryGetValue(type, out handler);
                }
                if (handler != null)
                {
                    return await handler(hint).ConfigureAwait(false);
                }
            }
            return false;
        }
    }
}
