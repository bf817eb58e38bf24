/*
 * Selects the row layout for store detail items by their runtime type, using the layout id itself
 * as the view type.
 */
using System;
using System.Collections.Generic;
using Renroren.Droid.Controls;
using Renroren.ViewModels;
using MvvmCross.Droid.Support.V7.RecyclerView.ItemTemplates;

namespace Renroren.Droid.Helpers
{
    public class StoreDetailTemplateSelector : IMvxTemplateSelector
    {
        private readonly Dictionary<Type, int> _typeMapping;

        public StoreDetailTemplateSelector()
        {
            // The lookup is by exact type, so a subclass of a mapped type or any other type throws
            // KeyNotFoundException.
            _typeMapping = new Dictionary<Type, int>
            {
                { typeof(StoreDetailHeading), 2131427557 },
                { typeof(StoreDetailSpace), 2131427560 },
                { typeof(StoreDetailOpeningHours), 2131427558 },
                { typeof(StoreDetailPhoneNumber), 2131427559 }
            };
        }

        public int ItemTemplateId { get; set; }

        /// <summary>
        /// Because GetItemViewType already returns the layout id, this maps it back unchanged.
        /// </summary>
        public int GetItemLayoutId(int fromViewType) => fromViewType;

        public int GetItemViewType(object forItemObject) => _typeMapping[forItemObject.GetType()];
    }
}
