/*
 * A Xamarin.Forms ListView with compiled XAML, adding two bindable properties: text to show when
 * the list is empty (default "No items to display.") and a floating-action-button flag (default
 * false). Each setter returns early when the value is unchanged, otherwise stores it with SetValue
 * and calls OnPropertyChanged.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SiListView : ListView
	{
        #region Bindable Properties
        /// <summary>
        /// Defines the NoItemsText Property.  
        /// </summary>
        public static readonly BindableProperty NoItemsTextProperty =
            BindableProperty.Create(propertyName: nameof(NoItemsText),
                                    returnType:   typeof(string),
                                    declaringType:typeof(SiListView),
                                    defaultValue: "No items to display.",
                                    defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Defines the HasFAB Property.  
        /// </summary>
        public static readonly BindableProperty HasFABProperty =
            BindableProperty.Create(propertyName: nameof(HasFAB),
                                    returnType:   typeof(bool),
                                    declaringType:typeof(SiListView),
                                    defaultValue: false,
                                    defaultBindingMode: BindingMode.TwoWay);
        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless constructor, which XAML uses, picks RecycleElement so cell views are
        /// reused while scrolling; the other overload lets callers pick the strategy.
        /// </summary>
        public SiListView() : base(ListViewCachingStrategy.RecycleElement)
		{
			InitializeComponent();
		}

		public SiListView(ListViewCachingStrategy strategy) : base(strategy)
		{
			InitializeComponent();
		}
		#endregion

		#region Properties
		/// <summary>
		/// This is displayed centered in the list area when no item is present
		/// </summary>
		public string NoItemsText
		{
			get => (string)GetValue(NoItemsTextProperty);
			set
			{
				// Ordinal comparison, so a value differing only in letter case counts as a change
				// and is written.
				if (string.Equals(NoItemsText, value, StringComparison.Ordinal))
					return;

				SetValue(NoItemsTextProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// This will toggele the display of the fab option
		/// </summary>
		public bool HasFAB
		{
			get => (bool)GetValue(HasFABProperty);
			set
			{
				// Bindings write through SetValue directly, so this early return applies only to
				// assignments made through the property in code.
				if (HasFAB == value)
					return;

				SetValue(HasFABProperty, value);
				OnPropertyChanged();
			}
		}
		#endregion

	}
}
