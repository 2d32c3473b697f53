/*
 * Wraps an inner items view named list in a pull-to-refresh container and exposes bindable
 * properties for it. ItemTemplate and SelectionMode reach list through property-changed callbacks,
 * so values from a binding or a setter both get forwarded. NoItemsText and HasFAB are only stored
 * here, for XAML bindings to read.
 */
namespace Obbezo.WM.Controls
{
    public partial class SiCollectionView : RefreshView
    {
        #region Properties
        // NoItemsText
        public static readonly BindableProperty NoItemsTextProperty =
            BindableProperty.Create("NoItemsText", typeof(string), typeof(SiCollectionView), "No items to display.", BindingMode.TwoWay);
        public string NoItemsText
        {
            get => (string)GetValue(NoItemsTextProperty);
            set
            {
                // Each setter returns early on an equal value, so an unchanged assignment raises
                // no SetValue call and no OnPropertyChanged notification.
                if (NoItemsText == value)
                    return;

                SetValue(NoItemsTextProperty, value);
                OnPropertyChanged();
            }
        }
        
        // ItemTemplate
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(SiCollectionView), defaultValue: default(DataTemplate), propertyChanged: (BindableObject sicv, object oldValue, object newValue) => ((SiCollectionView)sicv).list.ItemTemplate = (DataTemplate)newValue);
        /// <summary>
        /// Forwarding happens in the callback, not in this setter, so list always follows the
        /// bindable value.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set
            {
                // The static Equals accepts null on either side, so assigning null to an already
                // null template returns early.
                if (Equals(ItemTemplate, value))
                    return;

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        // SelectionMode
        public static readonly BindableProperty SelectionModeProperty=
            BindableProperty.Create("SelectionMode", typeof(SelectionMode), typeof(SiCollectionView), null, BindingMode.OneWay, null, (BindableObject sicv, object oldValue, object newValue) => { ((SelectableItemsView)((SiCollectionView)sicv).list).SelectionMode = (SelectionMode)newValue; });
        /// <summary>
        /// The callback casts list to SelectableItemsView before assigning the mode.
        /// </summary>
        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set
            {
                if (SelectionMode == value)
                    return;

                SetValue(SelectionModeProperty, value);
                OnPropertyChanged();
            }
        }

        // HasFAB
        public static readonly BindableProperty HasFABProperty =
            BindableProperty.Create("HasFAB", typeof(bool), typeof(SiCollectionView), default(bool), BindingMode.TwoWay);
        /// <summary>
        /// Defaults to false and binds two-way.
        /// </summary>
        public bool HasFAB
        {
            get => (bool)GetValue(HasFABProperty);
            set
            {
                if (HasFAB == value)
                    return;

                SetValue(HasFABProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        public SiCollectionView()
        {
            // This builds the XAML children, including list, which both forwarding callbacks
            // dereference.
            InitializeComponent();
        }

    }
}
