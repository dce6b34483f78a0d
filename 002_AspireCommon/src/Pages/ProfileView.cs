/*
 * Shows the user's profile as a grid, with a transparent navigation bar in a 50-unit top row and a
 * list of profile items below, all driven by a ProfileViewModel set as the binding context. The
 * constructor builds the controls and connects the view model's LogOut and TakeProfPic actions to
 * app messages and a modal capture page. Loading fills the list through SetupContent and fetches
 * the pending-task count for the bell badge, and unloading clears the content and edit state
 * again. Language and theme messages are handled on the main thread to refresh the title, texts,
 * colors and bell icon.
 */
using Aspire.Common.Services;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Aspire.Common.Components;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages
{
    public class ProfileView : Microsoft.Maui.Controls.Grid
    {
        private readonly IStatusIndicatorManager _statusIndicator;
        /// <summary>
        /// Casts BindingContext on every read, so it throws if BindingContext is ever replaced with
        /// something that is not a ProfileViewModel.
        /// </summary>
        private ProfileViewModel _ProfileVM { get { return (ProfileViewModel)this.BindingContext; } }
        private readonly NavBar _NavBar;
        private readonly Label _PageTitle;
        private CollectionView _ProfileItems;
        private Grid _TopRightActionsContainer;
        private readonly TalrarelBadge _NotificationsCountBadge;
        private readonly IconImage _NotificationBadgeImage;
        public ProfileView(IStatusIndicatorManager statusIndicator, ProfileViewModel profileVM)
        {
            _NavBar = new NavBar() { BackgroundColor = Colors.Transparent };
            _PageTitle = new Label() { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, FontSize = 16, FontAttributes = FontAttributes.Bold, Text = "" };
            _ProfileItems = new CollectionView() { Margin = new Thickness(8, 8, 8, 0), VerticalScrollBarVisibility = ScrollBarVisibility.Never, BackgroundColor = Colors.Transparent, ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical) { ItemSpacing = 8 } };
            _TopRightActionsContainer = new Grid() { ColumnDefinitions = Columns.Define(Star), ColumnSpacing = 0, Margin = new Thickness(0, 0, 12, 0) };
            _NotificationsCountBadge = new TalrarelBadge() { BadgeBackgroundColor = ColorUtils.AppColor("CaldanexBlue"), BadgeBorderColor = Colors.Transparent, BadgeBorderThickness = 0, BadgePosition = BadgePositions.TopRight, BadgeSizeRatio = .75f, BadgeTextColor = Colors.White, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.End };
            _NotificationBadgeImage = new IconImage() { BackgroundColor = Colors.Transparent, Aspect = Aspect.AspectFit, WidthRequest = 25, HeightRequest = 25, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            _statusIndicator = statusIndicator;
            RowDefinitions = Rows.Define(50, Star);
            BackgroundColor = Colors.Transparent;
            // The view model has to be assigned here, before the item template and the LogOut and
            // TakeProfPic assignments below, because those reach it through _ProfileVM.
            BindingContext = profileVM;
            _ProfileItems.SetBinding(ItemsView.ItemsSourceProperty, "PageContent");
            _ProfileItems.ItemTemplate = new DataTemplate(() =>
            {
                // Each list item gets its own ProfileContentView that shares the view model's
                // ProfileService, and the "." path binds ProfileContent to the whole item.
                ProfileContentView _content = new ProfileContentView(_ProfileVM.ProfileService);
                _content.SetBinding(ProfileContentView.ProfileContentProperty, ".");
                return _content;
            });
            // Logging out is signalled by a message addressed to LandingPage rather than by
            // navigating from here, and the empty dictionary carries no data.
            _ProfileVM.LogOut = () => AppMessagingService.Send(nameof(LandingPage),"user-logout",new Dictionary<string,string>());
            // Opens a capture page modally, and its completion callback broadcasts an
            // updated-profile-picture message under this view's name.
            _ProfileVM.TakeProfPic = () => Navigation.PushModalAsync(PageFactory.MediaCapture("/mr/profilepicture-1", () => AppMessagingService.Send(nameof(ProfileView),"updated-profile-picture",new Dictionary<string,string>())));
            _NavBar.BackIcon = IconSet.fas_Chevron_Left;
            _NavBar.BackIconSize = 25;
            _NavBar.SetDynamicResource(NavBar.BackIconColorProperty, "TextColor");
            _NavBar.FlyoutIcon = IconSet.fas_Bars;
            _NavBar.FlyoutIconSize = 25;
            _NavBar.SetDynamicResource(NavBar.FlyoutIconColorProperty, "TextColor");
            _NavBar.TitleView = _PageTitle;
            _NavBar.IsBackEnabled = false;
            _NavBar.IsFlyoutEnabled = false;
            _NavBar.BackgroundColor = Colors.Transparent;
            _PageTitle.Text = LanguageService.Instance[LanguageServiceTags.ProfilePageTitle].ToString();
            _NotificationsCountBadge.Parent = _NotificationBadgeImage;
            _NavBar.ActionsView = _TopRightActionsContainer;
            Children.Add(_NavBar.Row(0));
            Children.Add(_ProfileItems.Row(1));
            // Handling is posted to the main thread so that GotInternalMessage can update controls
            // whatever thread the message was sent on.
            AppMessagingService.Register(this, (sender, msg) => MainThread.BeginInvokeOnMainThread(() => GotInternalMessage(msg.Value)));
            this.Loaded += HasLoaded;
            this.Unloaded += HasUnloaded;
        }
        ~ProfileView()
        {
            AppMessagingService.Unregister(this);
        }

        void GoToPendingTasks(object sender, EventArgs e) => Navigation.PushAsync(PageFactory.PendingTasks());
        private void HasUnloaded(object sender, EventArgs e)
        {
            _NotificationsCountBadge.Clicked -= GoToPendingTasks;
            // Emptying PageContent leaves no stale items in the list, and the next Loaded calls
            // SetupContent again.
            _ProfileVM.PageContent.Clear();
            _ProfileVM.DisableAllEntries();
            _ProfileVM.ResetEditButton();
        }

        private void HasLoaded(object sender, EventArgs e)
        {
            // Because this subscribes here and HasUnloaded unsubscribes, repeated load and unload
            // cycles leave exactly one click handler on the badge.
            _NotificationsCountBadge.Clicked += GoToPendingTasks;
            _ProfileVM.SetupContent();
            FetchPendingTaskCount();
        }

        private void FetchPendingTaskCount()
        {
            // The count comes back through a callback, so the badge text, bell image and action
            // area change only when that callback runs.
            _ProfileVM.GetPendingTasks(count =>
            {
                var bell = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Bell_On, ColorUtils.AppColor("TextColor"), 20);
                _NotificationsCountBadge.BadgeText = count;
                _NotificationBadgeImage.Source = bell;
                // Clearing first means that a repeated fetch replaces the badge rather than adding
                // a second copy.
                _TopRightActionsContainer.Children.Clear();
                _TopRightActionsContainer.Children.Add(_NotificationsCountBadge.Column(1));
            });
        }

        #region TalrarelMessaging
        public void GotInternalMessage(TalrarelMessage message)
        {
            if (message.ControlId == nameof(LanguageService) && message.MessageType == "language-changed")
            {
                _PageTitle.Text = LanguageService.Instance[LanguageServiceTags.ProfilePageTitle].ToString();
                _ProfileVM.UpdateTitles();
            }
            // A language change matches both blocks, so it refreshes the texts and then also the
            // colors and bell icon, which a theme change alone refreshes.
            if (
                (message.ControlId == nameof(UIUtils) && message.MessageType == "theme-changed") 
                || 
                (message.ControlId == nameof(LanguageService) && message.MessageType == "language-changed")
                )
            {
                _NotificationBadgeImage.Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Bell_On, ColorUtils.AppColor("TextColor"), 20);
                _ProfileVM.UpdateColors();
            }
        }

        #endregion TalrarelMessaging
    }
}
