/*
 * Represents a barcode that is stored as a SQLite row and exchanged as JSON under short keys. Only
 * ID through FullScannedBarcode are persisted and serialized. The parsed GS1 parts, stock code,
 * batch and serial parts, dates, quantity and batch attributes carry both Ignore and JsonIgnore,
 * so they live in memory only. Two computed flags read those in-memory parts and are never stored.
 */
using Obbezo.WM.Models.Classes.GS1Parser;
using Obbezo.WM.Models.Interfaces;
using Newtonsoft.Json;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Infrastructure;
using Obbezo.WM.Models.Stock;
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace Obbezo.WM.Models.Infrastructure
{
    public class Barcode
    {
        /// <summary>
        /// SQLite assigns ID on insert because of AutoIncrement, so a new row can leave it at 0.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        [JsonProperty("i")]
        public long ID { get; set; }
        [JsonProperty("v")]
        public string Value { get; set; }
        [JsonProperty("d")]
        public string DisplayName { get; set; }
        [JsonProperty("db")]
        public bool DespatchBin { get; set; }
        [JsonProperty("t")]
        public BarcodeType Type { get; set; }
        [JsonProperty("ft")]
        public string ForeignType { get; set; }
        [JsonProperty("f")]
        public long ForeignID { get; set; }

        [JsonProperty("s")]
        public string FullScannedBarcode { get; set; }

        [Ignore]
        [JsonIgnore]
        public Dictionary<GS1.AII, string> ComplexBarcode { get; set; }
        /// <summary>
        /// True when any parsed application identifier starts with "3". For example, an AI of
        /// "3103" gives true and an AI of "10" alone gives false. A null or empty ComplexBarcode
        /// gives false.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool HasQuantityIdentifierInBarcode
            => ComplexBarcode?.Any(a => a.Key.AI.StartsWith("3")) ?? false;

        [Ignore]
        [JsonIgnore]
        public string BarCodeStockCode { get; set; }
        [Ignore]
        [JsonIgnore]
        public string BarCodeBatchSerialNumber { get; set; }

        [Ignore]
        [JsonIgnore]
        public string BarCodeSerialNumber { get; set; }
        [Ignore]
        [JsonIgnore]
        public string BarCodeBatchNumber { get; set; }

        /// <summary>
        /// Both parts must be non-null and non-empty. A batch of "B1" with an empty serial gives
        /// false.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public bool BarCodeBatchAndSerialNumberExist
            => !string.IsNullOrEmpty(BarCodeSerialNumber) && !string.IsNullOrEmpty(BarCodeBatchNumber);
        [Ignore]
        [JsonIgnore]
        public string BarCodeShippingContainer { get; set; }
        /// <summary>
        /// Unset dates stay at default(DateTime), which is DateTime.MinValue, not null.
        /// </summary>
        [Ignore]
        [JsonIgnore]
        public DateTime BarCodeUseByDate { get; set; }
        [Ignore]
        [JsonIgnore]
        public DateTime BarCodeSellByDate { get; set; }

        [Ignore]
        [JsonIgnore]
        public decimal BarCodeQuantity { get; set; }

        [Ignore]
        [JsonIgnore]
        public IEnumerable<ProductGroupBatchAttribute> ProductGroupBatchAttributes { get; set; }
    }
}
