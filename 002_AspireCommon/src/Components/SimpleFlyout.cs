/*
 * Presents flyout menu entries as a vertical, scrollbar-free list of SimpleFlyoutItemView rows and
 * turns their interactions into one RequestedFlyoutItem event. Each row binds its checked state
 * two-way to IsSelected and its visibility to InMoreMenu. A row becoming checked forwards
 * navigation only for items without children. A row's own request forwards only when the target
 * has a non-empty route, after a close-flyout-expand message is sent.
 */
using CommunityToolkit.Maui.Markup;


using static Microsoft.Maui.Controls.LayoutOptions;

using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using Aspire.Common.Services;
using Aspire.Common.Utilities;

namespace Aspire.Common.Components
{
    public class SimpleFlyout : ContentView
    {
        public readonly CollectionView FlyoutCollection;

        public event EventHandler<MenuItemEventArgs> RequestedFlyoutItem;

        public SimpleFlyout()
        {
            FlyoutCollection = new CollectionView
            {
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
                {
                    ItemSpacing = 0
                },
                BackgroundColor = Colors.Transparent,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Margin = 0
            };

            BackgroundColor = Colors.Transparent;

            // Both handlers are attached to each row the template creates, so every row reports
            // into this same SimpleFlyout.
            FlyoutCollection.ItemTemplate = new DataTemplate(() =>
            {
                var siv = new SimpleFlyoutItemView();

                siv.SetBinding(BindingContextProperty, ".");
                siv.SetBinding(SimpleFlyoutItemView.FlyoutItemProperty, ".");
                siv.SetBinding(SimpleFlyoutItemView.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
                siv.SetBinding(IsVisibleProperty, "InMoreMenu");

                siv.CheckedChanged += NavFromFlyout;
                siv.RequestedFlyoutItem += RequestedFlyoutItemFromItem;

                return siv;
            });

            Content = FlyoutCollection;
        }

        /// <summary>
        /// Requests with no target or an empty Route are dropped; a new MenuItemEventArgs carrying
        /// only NavTo is raised rather than the incoming one.
        /// </summary>
        void RequestedFlyoutItemFromItem(object sender, MenuItemEventArgs e)
        {
            if (e.NavTo != null && !string.IsNullOrEmpty(e.NavTo.Route))
            {
                AppMessagingService.Send("SimpleFlyout", "close-flyout-expand", new { });

                AppLogger.LogInformation("SimpleFlyout", "Forwarding", e.NavTo?.Route ?? "no route");

                RequestedFlyoutItem?.Invoke(this, new MenuItemEventArgs { NavTo = e.NavTo });
            }
        }

        /// <summary>
        /// Only a change to checked counts, and items with children are skipped, so checking a
        /// parent entry does not navigate.
        /// </summary>
        void NavFromFlyout(object sender, CheckedChangedEventArgs e)
        {
            if (sender is SimpleFlyoutItemView view && e.Value && view.FlyoutItem.Children.Count == 0)
            {
                AppLogger.LogInformation("SimpleFlyout", "NavFromFlyout", view.FlyoutItem?.Route ?? "no route");
                RequestedFlyoutItem?.Invoke(this, new MenuItemEventArgs { NavTo = view.FlyoutItem });
            }
        }
    }
}
