// Stand-in for MvvmCross (MvvmCross.Binding.BindingContext): fluent binding set. Bind(target) collects
// descriptions; Apply() creates the bindings in the owner's BindingContext (they take its DataContext at once).
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    public class MvxFluentBindingDescriptionSet<TOwningTarget, TSource>
        where TOwningTarget : class, IMvxBindingContextOwner
    {
        private readonly TOwningTarget _owner;
        private readonly List<IMvxFluentBindingApplicable> _descriptions = new List<IMvxFluentBindingApplicable>();

        public MvxFluentBindingDescriptionSet(TOwningTarget bindingContextOwner)
        {
            _owner = bindingContextOwner;
        }

        public MvxFluentBindingDescription<TChildTarget, TSource> Bind<TChildTarget>(TChildTarget childTarget)
            where TChildTarget : class
        {
            var description = new MvxFluentBindingDescription<TChildTarget, TSource>(childTarget);
            _descriptions.Add(description);
            return description;
        }

        public void Apply()
        {
            var context = _owner.BindingContext ?? (_owner.BindingContext = new MvxBindingContext());
            foreach (var description in _descriptions)
            {
                description.Apply(context);
            }
            _descriptions.Clear();
        }
    }
}
