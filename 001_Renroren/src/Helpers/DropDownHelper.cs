/*
 * Finds a dropdown item by its Id string, returning null when the id is empty or nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using Renroren.Models;

namespace Renroren.Helpers
{
    public static class DropDownHelper
    {
        public static DropDownItem LookupDropdownFromId(string id, IList<DropDownItem> dropDownItems)
        {
            if (string.IsNullOrEmpty(id) || !dropDownItems.Any())
            {
                return null;
            }
            // Uses ordinal string equality; with duplicate Ids the earliest item wins.
            return dropDownItems.FirstOrDefault(d => d.Id == id);
        }
    }
}
