/*
 * A horizontal, scroll-bar-free strip of SimpleTabBarItem cells, one per menu model, that raises
 * RequestedTab with a cell's model when that cell becomes checked.
 */
using CommunityToolkit.Mvvm.Messaging;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;

namespace Aspire.Common.Components
{
    public class SimpleTabBar : ContentView
    {
        public readonly CollectionView TabCollection;

        public event EventHandler<MenuItemEventArgs> RequestedTab;

        public SimpleTabBar()
        {
            TabCollection = new CollectionView { ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 0 }, BackgroundColor = Colors.Transparent ,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never, VerticalScrollBarVisibility = ScrollBarVisibility.Never, Margin = 0 };

            BackgroundColor = Colors.Transparent;

            TabCollection.ItemTemplate = new DataTemplate(() =>
            {
                var view = new SimpleTabBarItem();
                view.SetBinding(BindingContextProperty, ".");
                // Each cell receives its menu model both as binding context and as Model.
                view.SetBinding(SimpleTabBarItem.ModelProperty, ".");
                // BottomNavTotal supplies the count the cell divides the screen width by.
                view.SetBinding(SimpleTabBarItem.GroupCountProperty, "BottomNavTotal");
                // Two-way, so tapping a cell writes the model's IsSelected, and changing the model
                // updates the cell.
                view.SetBinding(SimpleTabBarItem.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
                view.CheckedChanged += RequestedTabHasChanged;
                return view;
            });

            Content = TabCollection;
        }

        private void RequestedTabHasChanged(object sender, CheckedChangedEventArgs e)
        {
            var v = (sender as SimpleTabBarItem);
            // Only a transition to checked requests navigation; unchecking a tab is ignored.
            if (v != null && e.Value == true)
            {
                AppLogger.LogInformation("SimpleTabBar", "RequestedTabHasChanged", v.Model?.Route ?? "no route");
                RequestedTab?.Invoke(this, new MenuItemEventArgs {  NavTo = v.Model });
            }
        }
    }
}
