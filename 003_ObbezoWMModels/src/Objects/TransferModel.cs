/*
 * Holds one transfer row keyed by ObbezoWABTransferID, storing its status as an int with a typed
 * enum view over it. The two delegates filter by transfer number and by exact user name.
 */
using System;
using SQLite;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects
{
    public class TransferModel : ISearchable<TransferModel>
    {
        [PrimaryKey]
        public long ObbezoWABTransferID { get; set; }

        public string TransferNumber { get; set; }

        public DateTime? TransferCreatedDate { get; set; }

        public string Username { get; set; }

        public int StatusID { get; set; }

        public long TargetWarehouseID { get; set; }

        /// <summary>
        /// Complete takes the implicit value 2, so it is a value separate from Completed.
        /// </summary>
        public enum TransferStatus
        {
            Live = 0,
            Completed = 1,
            Complete

        }

        /// <summary>
        /// Casts both ways over StatusID, so StatusID 1 reads as Completed. An out-of-range int
        /// gives an unnamed enum value and does not throw.
        /// </summary>
        public TransferStatus Status {
            get { return (TransferStatus)StatusID; }
            set { StatusID = (int)value; }
        }
        
        [JsonIgnore]
        public Func<TransferModel, string, bool> SearchFunction {
            get {
                return (c, filter) => filter.ContainedByCaseInsensitive(c.TransferNumber);
            }
        }

        /// <summary>
        /// The filter must already be lower case, and a null Username throws.
        /// </summary>
        [JsonIgnore]
        public Func<TransferModel, string, bool> SearchByUserName {
            get {
                return (c, filter) => filter.Equals(c.Username.ToLower());
            }
        }
    }
}
