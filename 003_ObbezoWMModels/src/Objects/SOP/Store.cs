/*
 * Store entry that supports searching by its StoreID.
 */
using Newtonsoft.Json;
using Obbezo.WM.Models.Interfaces;
using Obbezo.WM.Models.Classes;
using System;

namespace Obbezo.WM.Models.Objects.SOP
{
	public class Store : ISearchable<Store>
    {
        public string StoreID { get; set; }
        [JsonIgnore]
        public Func<Store, string, bool> SearchFunction
        {
            get
            {
                // JsonIgnore keeps this delegate out of serialization. The match is handed to
                // ContainedByCaseInsensitive, called on the filter text with the store's ID.
                return (c, filter) => filter.ContainedByCaseInsensitive(c.StoreID);
            }
        }
    }
}
