/*
 * Sets up an operation master page whose binding context is a nested view model holding five fixed
 * menu entries, each pairing a title with the page type it leads to. The constructor builds the
 * XAML tree first and then exposes its named list view through a public field, so code outside the
 * page can reach the list.
 */
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Obbezo.WM.Views.WorksOrders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OperationMaster : ContentPage
    {
        public ListView ListView;

        public OperationMaster()
        {
            InitializeComponent();

            BindingContext = new OperationMasterViewModel();
            // MenuItemsListView is filled in by InitializeComponent, so this assignment must stay
            // after that call or the public field would be null.
            ListView = MenuItemsListView;
        }

        class OperationMasterViewModel : INotifyPropertyChanged
        {
            private ObservableCollection<OperationMenuItem> menuItems;
            public ObservableCollection<OperationMenuItem> MenuItems
            {
                get => menuItems;
                set
                {
                    // Reassigning the same collection returns early, so no change notification is
                    // raised.
                    if (Equals(menuItems, value)) return;
                    menuItems = value;
                    OnPropertyChanged(nameof(MenuItems));
                }
            }


            public OperationMasterViewModel()
            {
                MenuItems = new ObservableCollection<OperationMenuItem>(new[]
                {
                    new OperationMenuItem { Id = 0, Title = "Operation Information", TargetType = typeof(OperationDetail)},
                    new OperationMenuItem { Id = 1, Title = "Book/Amend Time", TargetType = typeof(OperationBookAmendTime)},
                    new OperationMenuItem { Id = 2, Title = "Complete", TargetType = typeof(Complete)},
                    new OperationMenuItem { Id = 3, Title = "Rework", TargetType = typeof(Rework)},
                    new OperationMenuItem { Id = 4, Title = "Scrap", TargetType = typeof(Scrap)},
                });
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged([CallerMemberName] string propertyName = "")
            {
                // With no subscribers, nothing is raised.
                if (PropertyChanged == null) return;
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
