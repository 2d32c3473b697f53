/*
 * Holds one sales order row for a bindable UI list, maps each stored field to a short JSON key
 * with Newtonsoft attributes, and raises change notifications through ObservableObject. Read-only
 * properties are computed from stored ones: the earliest promised date, the box list text, the
 * despatch icon and the despatch colour. Setters that feed those values also raise notifications
 * for them, so bound views stay in step without the computed properties holding any state. The box
 * collection is rebuilt on assignment and watched for later edits. SearchFunction lets a generic
 * search match a filter against five of the text fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Obbezo.WM.Models.Classes;
using Obbezo.WM.Models.Classes.Enums;
using Obbezo.WM.Models.Interfaces;
using System.Collections.ObjectModel;
using Color = Xamarin.Forms.Color;

namespace Obbezo.WM.Models.SOP;

/// <summary>
/// Every notifying setter uses the same steps. It returns early when the new value equals the
/// stored one, so an assignment that changes nothing raises no event. Then it stores the value and
/// raises notifications for any computed properties that depend on it, followed by its own.
/// </summary>
public class SOPOrderReturn : ObservableObject, ISearchable<SOPOrderReturn>
{
	private long sopOrderReturnID;
	private string beingPickedBy;
	private string obbezoCourierDelServiceDesc;
	private string analysisCode1;
	private string analysisCode2;
	private string analysisCode3;
	private string analysisCode4;
	private string analysisCode5;
	private string analysisCode6;
	private string analysisCode7;
	private string analysisCode8;
	private string analysisCode9;
	private string analysisCode10;
	private string analysisCode11;
	private string analysisCode12;
	private string analysisCode13;
	private string analysisCode14;
	private string analysisCode15;
	private string analysisCode16;
	private string analysisCode17;
	private string analysisCode18;
	private string analysisCode19;
	private string analysisCode20;
	private string documentNo;
	private string customerName;
	private long customerID;
	private DateTime? dateTimeCreated;
	private long addressCheckSum;
	private DateTime? headerPromisedDate;
	private IEnumerable<DateTime> promisedDates;
	/// <summary>
	/// Starts as an empty dictionary, so GRNAttachments is never null unless a null is assigned
	/// through its setter.
	/// </summary>
	private Dictionary<string, Stream> grnAttachments = new();
	/// <summary>
	/// Starts null, and BoxNumbersFormatted handles that by returning an empty string.
	/// </summary>
	private ObservableCollection<string> _boxNumbers;
	private string customerAccountNo;
	private string customerDocumentNo;
	private PickStates pickState;
	private string countryCode;
	private string priority;
	private long allocatedStatusID;
	private bool tiltedPdPick;
	private bool isWavePick;
	private bool distributionOrder;
	private long obbezoWABVanPickLineID;
	private bool anyIsEnableCatchWeight;
	private bool isWeighingScalesMode;
	private bool accountIsOnHold;
	private bool isSelected;
	private SuccessResult despatchResult;

	/// <summary>
	/// Leaves PromisedDates null, and EarliestDate treats null as having no promised dates.
	/// </summary>
	public SOPOrderReturn()
	{ }

	/// <summary>
	/// Null entries are dropped lazily. PromisedDates therefore holds a deferred query that
	/// re-reads the source sequence each time it is enumerated. A null argument throws as soon as
	/// Where is called.
	/// </summary>
	public SOPOrderReturn(IEnumerable<DateTime?> promisedDates) =>
		PromisedDates = promisedDates.Where(c => c.HasValue).Select(c => c!.Value);

	/// <summary>
	/// Serialized JSON uses these short keys rather than the property names. Changing a key string
	/// breaks reading any payload that uses the old key, while renaming the C# property does not.
	/// </summary>
	[Newtonsoft.Json.JsonProperty("id")]
	public long SOPOrderReturnID
	{
		get => sopOrderReturnID;
		set
		{
			if (sopOrderReturnID == value) return;
			sopOrderReturnID = value;
			OnPropertyChanged(nameof(SOPOrderReturnID));
		}
	}

	[Newtonsoft.Json.JsonProperty("pb")]
	public string BeingPickedBy
	{
		get => beingPickedBy;
		set
		{
			// string.Equals here is ordinal and case-sensitive, and two nulls count as equal. A
			// change of letter case alone therefore still raises a notification.
			if (string.Equals(beingPickedBy, value)) return;
			beingPickedBy = value;
			OnPropertyChanged(nameof(BeingPickedBy));
		}
	}

	[Newtonsoft.Json.JsonProperty("cd")]
	public string? ObbezoCourierDelServiceDesc
	{
		get => obbezoCourierDelServiceDesc;
		set
		{
			if (string.Equals(obbezoCourierDelServiceDesc, value)) return;
			obbezoCourierDelServiceDesc = value;
			// ObbezoCourierDelServiceDescExists is derived from this value and has no setter of
			// its own to raise its notification.
			OnPropertyChanged(nameof(ObbezoCourierDelServiceDescExists));
			OnPropertyChanged(nameof(ObbezoCourierDelServiceDesc));
		}
	}

	/// <summary>
	/// Derived and excluded from JSON. It is false for null or an empty string but true for
	/// whitespace.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public bool ObbezoCourierDelServiceDescExists => !string.IsNullOrEmpty(ObbezoCourierDelServiceDesc);

	[Newtonsoft.Json.JsonProperty("a1")]
	public string AnalysisCode1
	{
		get => analysisCode1;
		set
		{
			if (string.Equals(analysisCode1, value)) return;
			analysisCode1 = value;
			OnPropertyChanged(nameof(AnalysisCode1));
		}
	}

	[Newtonsoft.Json.JsonProperty("a2")]
	public string AnalysisCode2
	{
		get => analysisCode2;
		set
		{
			if (string.Equals(analysisCode2, value)) return;
			analysisCode2 = value;
			OnPropertyChanged(nameof(AnalysisCode2));
		}
	}

	[Newtonsoft.Json.JsonProperty("a3")]
	public string AnalysisCode3
	{
		get => analysisCode3;
		set
		{
			if (string.Equals(analysisCode3, value)) return;
			analysisCode3 = value;
			OnPropertyChanged(nameof(AnalysisCode3));
		}
	}

	[Newtonsoft.Json.JsonProperty("a4")]
	public string AnalysisCode4
	{
		get => analysisCode4;
		set
		{
			if (string.Equals(analysisCode4, value)) return;
			analysisCode4 = value;
			OnPropertyChanged(nameof(AnalysisCode4));
		}
	}

	[Newtonsoft.Json.JsonProperty("a5")]
	public string AnalysisCode5
	{
		get => analysisCode5;
		set
		{
			if (string.Equals(analysisCode5, value)) return;
			analysisCode5 = value;
			OnPropertyChanged(nameof(AnalysisCode5));
		}
	}

	[Newtonsoft.Json.JsonProperty("a6")]
	public string AnalysisCode6
	{
		get => analysisCode6;
		set
		{
			if (string.Equals(analysisCode6, value)) return;
			analysisCode6 = value;
			OnPropertyChanged(nameof(AnalysisCode6));
		}
	}

	[Newtonsoft.Json.JsonProperty("a7")]
	public string AnalysisCode7
	{
		get => analysisCode7;
		set
		{
			if (string.Equals(analysisCode7, value)) return;
			analysisCode7 = value;
			OnPropertyChanged(nameof(AnalysisCode7));
		}
	}

	[Newtonsoft.Json.JsonProperty("a8")]
	public string AnalysisCode8
	{
		get => analysisCode8;
		set
		{
			if (string.Equals(analysisCode8, value)) return;
			analysisCode8 = value;
			OnPropertyChanged(nameof(AnalysisCode8));
		}
	}

	[Newtonsoft.Json.JsonProperty("a9")]
	public string AnalysisCode9
	{
		get => analysisCode9;
		set
		{
			if (string.Equals(analysisCode9, value)) return;
			analysisCode9 = value;
			OnPropertyChanged(nameof(AnalysisCode9));
		}
	}

	[Newtonsoft.Json.JsonProperty("a10")]
	public string AnalysisCode10
	{
		get => analysisCode10;
		set
		{
			if (string.Equals(analysisCode10, value)) return;
			analysisCode10 = value;
			OnPropertyChanged(nameof(AnalysisCode10));
		}
	}

	[Newtonsoft.Json.JsonProperty("a11")]
	public string AnalysisCode11
	{
		get => analysisCode11;
		set
		{
			if (string.Equals(analysisCode11, value)) return;
			analysisCode11 = value;
			OnPropertyChanged(nameof(AnalysisCode11));
		}
	}

	[Newtonsoft.Json.JsonProperty("a12")]
	public string AnalysisCode12
	{
		get => analysisCode12;
		set
		{
			if (string.Equals(analysisCode12, value)) return;
			analysisCode12 = value;
			OnPropertyChanged(nameof(AnalysisCode12));
		}
	}

	[Newtonsoft.Json.JsonProperty("a13")]
	public string AnalysisCode13
	{
		get => analysisCode13;
		set
		{
			if (string.Equals(analysisCode13, value)) return;
			analysisCode13 = value;
			OnPropertyChanged(nameof(AnalysisCode13));
		}
	}

	[Newtonsoft.Json.JsonProperty("a14")]
	public string AnalysisCode14
	{
		get => analysisCode14;
		set
		{
			if (string.Equals(analysisCode14, value)) return;
			analysisCode14 = value;
			OnPropertyChanged(nameof(AnalysisCode14));
		}
	}

	[Newtonsoft.Json.JsonProperty("a15")]
	public string AnalysisCode15
	{
		get => analysisCode15;
		set
		{
			if (string.Equals(analysisCode15, value)) return;
			analysisCode15 = value;
			OnPropertyChanged(nameof(AnalysisCode15));
		}
	}

	[Newtonsoft.Json.JsonProperty("a16")]
	public string AnalysisCode16
	{
		get => analysisCode16;
		set
		{
			if (string.Equals(analysisCode16, value)) return;
			analysisCode16 = value;
			OnPropertyChanged(nameof(AnalysisCode16));
		}
	}

	[Newtonsoft.Json.JsonProperty("a17")]
	public string AnalysisCode17
	{
		get => analysisCode17;
		set
		{
			if (string.Equals(analysisCode17, value)) return;
			analysisCode17 = value;
			OnPropertyChanged(nameof(AnalysisCode17));
		}
	}

	[Newtonsoft.Json.JsonProperty("a18")]
	public string AnalysisCode18
	{
		get => analysisCode18;
		set
		{
			if (string.Equals(analysisCode18, value)) return;
			analysisCode18 = value;
			OnPropertyChanged(nameof(AnalysisCode18));
		}
	}

	[Newtonsoft.Json.JsonProperty("a19")]
	public string AnalysisCode19
	{
		get => analysisCode19;
		set
		{
			if (string.Equals(analysisCode19, value)) return;
			analysisCode19 = value;
			OnPropertyChanged(nameof(AnalysisCode19));
		}
	}

	[Newtonsoft.Json.JsonProperty("a20")]
	public string AnalysisCode20
	{
		get => analysisCode20;
		set
		{
			if (string.Equals(analysisCode20, value)) return;
			analysisCode20 = value;
			OnPropertyChanged(nameof(AnalysisCode20));
		}
	}

	[Newtonsoft.Json.JsonProperty("no")]
	public string DocumentNo
	{
		get => documentNo;
		set
		{
			if (string.Equals(documentNo, value)) return;
			documentNo = value;
			OnPropertyChanged(nameof(DocumentNo));
		}
	}

	[Newtonsoft.Json.JsonProperty("cn")]
	public string CustomerName
	{
		get => customerName;
		set
		{
			if (string.Equals(customerName, value)) return;
			customerName = value;
			OnPropertyChanged(nameof(CustomerName));
		}
	}

	[Newtonsoft.Json.JsonProperty("cid")]
	public long CustomerID
	{
		get => customerID;
		set
		{
			if (customerID == value) return;
			customerID = value;
			OnPropertyChanged(nameof(CustomerID));
		}
	}

	[Newtonsoft.Json.JsonProperty("dtc")]
	public DateTime? DateTimeCreated
	{
		get => dateTimeCreated;
		set
		{
			// Nullable.Equals treats two nulls as equal and a null against any value as different,
			// so clearing a set date notifies.
			if (Nullable.Equals(dateTimeCreated, value)) return;
			dateTimeCreated = value;
			OnPropertyChanged(nameof(DateTimeCreated));
		}
	}

	[Newtonsoft.Json.JsonProperty("acs")]
	public long AddressCheckSum
	{
		get => addressCheckSum;
		set
		{
			if (addressCheckSum == value) return;
			addressCheckSum = value;
			OnPropertyChanged(nameof(AddressCheckSum));
		}
	}

	[Newtonsoft.Json.JsonProperty("hpd")]
	public DateTime? HeaderPromisedDate
	{
		get => headerPromisedDate;
		set
		{
			if (Nullable.Equals(headerPromisedDate, value)) return;
			headerPromisedDate = value;
			// EarliestDate reads this value, so it is notified first.
			OnPropertyChanged(nameof(EarliestDate));
			OnPropertyChanged(nameof(HeaderPromisedDate));
		}
	}

	[Newtonsoft.Json.JsonProperty("pd")]
	public IEnumerable<DateTime> PromisedDates
	{
		get => promisedDates;
		set
		{
			// Equals falls back to the sequence's own Equals, which for lists and LINQ queries is
			// reference identity. A new sequence holding the same dates counts as a change, but
			// editing the current sequence in place raises nothing.
			if (Equals(promisedDates, value)) return;
			promisedDates = value;
			OnPropertyChanged(nameof(EarliestDate));
			OnPropertyChanged(nameof(PromisedDates));
		}
	}

	public Dictionary<string, Stream> GRNAttachments
	{
		get => grnAttachments;
		set
		{
			// Replacement is detected by the dictionary instance, so adding or removing entries in
			// the current dictionary raises no notification.
			if (Equals(grnAttachments, value)) return;
			grnAttachments = value;
			OnPropertyChanged(nameof(GRNAttachments));
		}
	}

	[Newtonsoft.Json.JsonProperty("ssccs")]
	public ObservableCollection<string> BoxNumbers
	{
		get => _boxNumbers;

		set
		{
			// The stored field is the filtered copy made below, not the caller's collection.
			// Assigning the caller's original again passes this check and rebuilds the copy. Later
			// edits to the caller's collection are not seen.
			if (Equals(_boxNumbers, value)) return;
			_boxNumbers = value;
			OnPropertyChanged(nameof(BoxNumbersFormatted));
			OnPropertyChanged(nameof(BoxNumbers));

			// A null assignment stays null, and no handler is attached.
			if (_boxNumbers != null)
			{
				// Drops null and empty entries and duplicates. For example, "A", "", "A", null,
				// "B" becomes a collection holding only "A" and "B". Both notifications fire again
				// because BoxNumbers now returns this new instance.
				_boxNumbers = new ObservableCollection<string>(_boxNumbers
					.Where(w => !string.IsNullOrEmpty(w))
					.ToList()
					.Distinct());

				OnPropertyChanged(nameof(BoxNumbersFormatted));
				OnPropertyChanged(nameof(BoxNumbers));

				// The new instance has no handlers yet, so removing first only guarantees that a
				// single subscription exists.
				_boxNumbers.CollectionChanged -= _boxNumbers_CollectionChanged;
				_boxNumbers.CollectionChanged += _boxNumbers_CollectionChanged;
			}
		}
	}

	/// <summary>
	/// Refreshes the formatted text when boxes are added or removed after assignment. Entries added
	/// this way are not filtered for empty values or duplicates.
	/// </summary>
	private void _boxNumbers_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) =>
		OnPropertyChanged(nameof(BoxNumbersFormatted));

	/// <summary>
	/// Lists each box on its own line using Environment.NewLine and skips entries equal to
	/// "Unboxed". For example, "B1", "Unboxed", "B2" gives "B1" and "B2" on two lines. A null or
	/// empty collection gives "".
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public string BoxNumbersFormatted => BoxNumbers == null
		? ""
		: string.Join(Environment.NewLine, BoxNumbers.Where(w => w != "Unboxed"));

	[Newtonsoft.Json.JsonProperty("can")]
	public string CustomerAccountNo
	{
		get => customerAccountNo;
		set
		{
			if (string.Equals(customerAccountNo, value)) return;
			customerAccountNo = value;
			OnPropertyChanged(nameof(CustomerAccountNo));
		}
	}

	[Newtonsoft.Json.JsonProperty("cdn")]
	public string? CustomerDocumentNo
	{
		get => customerDocumentNo;
		set
		{
			if (string.Equals(customerDocumentNo, value)) return;
			customerDocumentNo = value;
			OnPropertyChanged(nameof(CustomerDocumentNo));
		}
	}

	[Newtonsoft.Json.JsonProperty("pick")]
	public PickStates PickState
	{
		get => pickState;
		set
		{
			if (pickState == value) return;
			pickState = value;
			OnPropertyChanged(nameof(PickState));
		}
	}

	[Newtonsoft.Json.JsonProperty("cc")]
	public string CountryCode
	{
		get => countryCode;
		set
		{
			if (string.Equals(countryCode, value)) return;
			countryCode = value;
			OnPropertyChanged(nameof(CountryCode));
		}
	}

	/// <summary>
	/// Computed from Priority and excluded from JSON; the Priority setter raises its notification.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public bool HasPriority => !string.IsNullOrEmpty(Priority);

	[Newtonsoft.Json.JsonProperty("prio")]
	public string Priority
	{
		get => priority;
		set
		{
			if (string.Equals(priority, value)) return;
			priority = value;
			OnPropertyChanged(nameof(HasPriority));
			OnPropertyChanged(nameof(Priority));
		}
	}

	[Newtonsoft.Json.JsonProperty("asid")]
	public long AllocatedStatusID
	{
		get => allocatedStatusID;
		set
		{
			if (allocatedStatusID == value) return;
			allocatedStatusID = value;
			OnPropertyChanged(nameof(AllocatedStatusID));
		}
	}

	[Newtonsoft.Json.JsonProperty("tp")]
	public bool TiltedPdPick
	{
		get => tiltedPdPick;
		set
		{
			if (tiltedPdPick == value) return;
			tiltedPdPick = value;
			OnPropertyChanged(nameof(TiltedPdPick));
		}
	}

	[Newtonsoft.Json.JsonProperty("wp")]
	public bool IsWavePick
	{
		get => isWavePick;
		set
		{
			if (isWavePick == value) return;
			isWavePick = value;
			OnPropertyChanged(nameof(IsWavePick));
		}
	}

	[Newtonsoft.Json.JsonProperty("do")]
	public bool DistributionOrder
	{
		get => distributionOrder;
		set
		{
			if (distributionOrder == value) return;
			distributionOrder = value;
			OnPropertyChanged(nameof(DistributionOrder));
		}
	}

	[Newtonsoft.Json.JsonProperty("vplid")]
	public long ObbezoWABVanPickLineID
	{
		get => obbezoWABVanPickLineID;
		set
		{
			if (obbezoWABVanPickLineID == value) return;
			obbezoWABVanPickLineID = value;
			OnPropertyChanged(nameof(ObbezoWABVanPickLineID));
		}
	}

	[Newtonsoft.Json.JsonProperty("iscw")]
	public bool AnyIsEnableCatchWeight
	{
		get => anyIsEnableCatchWeight;
		set
		{
			if (anyIsEnableCatchWeight == value) return;
			anyIsEnableCatchWeight = value;
			OnPropertyChanged(nameof(AnyIsEnableCatchWeight));
		}
	}

	/// <summary>
	/// This and the following three properties are excluded from JSON, so they are local view state
	/// that a deserialized instance does not carry.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public bool IsWeighingScalesMode
	{
		get => isWeighingScalesMode;
		set
		{
			if (isWeighingScalesMode == value) return;
			isWeighingScalesMode = value;
			OnPropertyChanged(nameof(IsWeighingScalesMode));
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public bool AccountIsOnHold
	{
		get => accountIsOnHold;
		set
		{
			if (accountIsOnHold == value) return;
			accountIsOnHold = value;
			OnPropertyChanged(nameof(AccountIsOnHold));
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public bool IsSelected
	{
		get => isSelected;
		set
		{
			if (isSelected == value) return;
			isSelected = value;
			OnPropertyChanged(nameof(IsSelected));
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public SuccessResult DespatchResult
	{
		get => despatchResult;
		set
		{
			// The icon and colour are both computed from this value and have no setters, so both
			// are notified here.
			if (despatchResult == value) return;
			despatchResult = value;
			OnPropertyChanged(nameof(DespatchStatusIcon));
			OnPropertyChanged(nameof(DespatchStatusIconColor));
			OnPropertyChanged(nameof(DespatchResult));
		}
	}

	/// <summary>
	/// Success maps to a check icon, and NoDespatchNote, NoInvoice, ProblemWithMessageService and
	/// Error all map to the same alert icon. Any other value gives an empty string, which shows no
	/// icon.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public string DespatchStatusIcon
	{
		get
		{
			switch (DespatchResult)
			{
				case SuccessResult.Success:
					return MaterialIcons.CheckCircleOutline;
				case SuccessResult.NoDespatchNote:
					return MaterialIcons.AlertCircleOutline;
				case SuccessResult.NoInvoice:
					return MaterialIcons.AlertCircleOutline;
				case SuccessResult.ProblemWithMessageService:
					return MaterialIcons.AlertCircleOutline;
				case SuccessResult.Error:
					return MaterialIcons.AlertCircleOutline;
				default:
					return string.Empty;
			}
		}
	}

	/// <summary>
	/// Success is green, and the three outcomes where the operation finished with something missing
	/// are yellow. Error is red, and any other value is white.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public Color DespatchStatusIconColor
	{
		get
		{
			switch (DespatchResult)
			{
				case SuccessResult.Success:
					return Color.Green;
				case SuccessResult.NoDespatchNote:
					return Color.Yellow;
				case SuccessResult.NoInvoice:
					return Color.Yellow;
				case SuccessResult.ProblemWithMessageService:
					return Color.Yellow;
				case SuccessResult.Error:
					return Color.Red;
				default:
					return Color.White;
			}
		}
	}

	/// <summary>
	/// With no promised dates (null or empty), this returns HeaderPromisedDate, which may be null.
	/// Otherwise it returns the minimum of the promised dates and the header date, with a missing
	/// header replaced by DateTime.MaxValue so it can never be chosen. For example, promised D1
	/// earlier than D2 with no header gives D1, and a header earlier than D1 gives the header. The
	/// second branch never returns null. PromisedDates is enumerated twice, once by Count and once
	/// by Min.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public DateTime? EarliestDate => (PromisedDates?.Count() ?? 0) == 0
		? HeaderPromisedDate
		: PromisedDates.Concat(new List<DateTime> { HeaderPromisedDate ?? DateTime.MaxValue }).Min();

	/// <summary>
	/// The order, tote and container kind a picked wave line is split over (DespatchSOPPickedVM.ToteSplit).
	/// </summary>
	public string SalesOrder { get; set; }
	/// <summary>
	/// Unlike the stored properties above, these are plain auto-properties. Changing them raises no
	/// notification, so bound views do not refresh.
	/// </summary>
	public string Tote { get; set; }
	public ShippingContainerType ShippingContainerType { get; set; }

	/// <summary>
	/// Excluded from JSON. Each read returns a new delegate that uses its argument rather than this
	/// instance, so it can test any order. It passes the filter together with DocumentNo,
	/// CustomerName, CountryCode, Priority and CustomerDocumentNo to ContainedByCaseInsensitive,
	/// and the result of that call decides the match.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public Func<SOPOrderReturn, string, bool> SearchFunction
	{
		get => (c, filter) => filter.ContainedByCaseInsensitive(c.DocumentNo, c.CustomerName, c.CountryCode, c.Priority, c.CustomerDocumentNo);
	}
}
