/*
 * Holds one stock transfer as a row keyed by StockTransferID, with routing, schedule, courier,
 * signature and project fields. The properties have no JsonProperty keys, so Newtonsoft uses their
 * own names. TransferMethod is a nullable code, and the WarehouseTransferMethod enum names its
 * project value.
 */
using System;
using SQLite;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Interfaces;
using Newtonsoft.Json;

namespace Obbezo.WM.Models.Objects
{
    public class StockTransferModel : ISearchable<StockTransferModel>
    {
        [PrimaryKey]
        public long StockTransferID { get; set; }

        public string Reference { get; set; }

        public string Description { get; set; }

        public string SourceWarehouseName { get; set; }

        public string Destination { get; set; }

        public int Priority { get; set; }

        public DateTime? RequiredDate { get; set; }

        public DateTime? DespatchDate { get; set; }

        public string SpecialInstructions { get; set; }

        public string Courier { get; set; }

        public string DelCode { get; set; }

        /// <summary>
        /// Typed by the nested PickStatus enum.
        /// </summary>
        public PickStatus Status { get; set; }

        public string DeliveryAddress { get; set; }

        public string SignedBy { get; set; }

        /// <summary>
        /// Holds the captured signature as a JSON string.
        /// </summary>
        public string SignatureJson { get; set; }

        public long SiJcJobID { get; set; }

        public string ProjectReference { get; set; }

        #region Non-server fields

        /// <summary>
        /// JsonIgnore keeps the delegate out of serialized output.
        /// </summary>
        [JsonIgnore]
        public Func<StockTransferModel, string, bool> SearchFunction {
            get {
                return (c, filter) => filter.ContainedByCaseInsensitive(c.Reference);
            }
        }

        #endregion

        /// <summary>
        /// Complete takes the implicit value 3, the number after Full.
        /// </summary>
        public enum PickStatus
        {
            None = 0,
            Partial = 1,
            Full = 2,
            Complete
        }

        /// <summary>
        /// Null means no method was recorded. 1 matches WarehouseTransferMethod.Project.
        /// </summary>
        public int? TransferMethod { get; set; }
    }

    /// <summary>
    /// The StockTransferModel.TransferMethod value of a transfer to a project.
    /// </summary>
    public enum WarehouseTransferMethod { Project = 1 }
}
