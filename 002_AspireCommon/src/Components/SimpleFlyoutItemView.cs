/*
 * A flyout menu row that shows a model's icon, translated name and, when the model has children, a
 * chevron that opens a nested SimpleFlyout beneath the row. Assigning FlyoutItem lays out the row.
 * IsChecked drives the label styling and raises CheckedChanged, which owners use to act on a
 * selection. Selections inside the nested flyout reach the owner through RequestedFlyoutItem. App
 * messages are handled on the main thread to retranslate, recolor or collapse the row.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Markup;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using LanguageService = Aspire.Common.Services.LanguageService;

namespace Aspire.Common.Components
{
    public class SimpleFlyoutItemView : Grid
    {
        /// <summary>
        /// The registered name is "FlyoutItemProperty", not "FlyoutItem", so OnPropertyChanged must
        /// compare against FlyoutItemProperty.PropertyName rather than the CLR property name.
        /// </summary>
        public static readonly BindableProperty FlyoutItemProperty = BindableProperty.Create("FlyoutItemProperty", typeof(MenuItemModel), typeof(SimpleFlyoutItemView), null);
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(SimpleFlyoutItemView), false);

        private readonly IconImage _IconImage;
        private readonly Label _ItemLabel;
        private readonly IconImage _ExpandImage;
        /// <summary>
        /// Holds FlyoutItem.Children and is in this grid's Children only while the row is expanded.
        /// </summary>
        private readonly SimpleFlyout _ExpandMenu;
        /// <summary>
        /// Attached to this grid itself, next to the constructor's tap gesture, and only while
        /// FlyoutItem has children.
        /// </summary>
        private TapGestureRecognizer _ExpandTap;

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;
        public event EventHandler<MenuItemEventArgs> RequestedFlyoutItem;

        public MenuItemModel FlyoutItem
        {
            get { return (MenuItemModel)GetValue(FlyoutItemProperty); }
            set { SetValue(FlyoutItemProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public SimpleFlyoutItemView()
        {
            _IconImage = new IconImage { IconSize = 20 };
            _ItemLabel = new Label { MaxLines = 3, MinimumWidthRequest = 160, HorizontalTextAlignment = TextAlignment.Start, LineBreakMode = LineBreakMode.TailTruncation };
            _ExpandImage  = new IconImage { IconSize = 16, Icon = IconSet.fas_Chevron_Down, IsVisible = false};
            _ExpandMenu = new SimpleFlyout { Margin = new Thickness(0, 0, 0, 0) };
            _ExpandTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };

            ColumnSpacing = 8;
            MinimumHeightRequest = 40;
            Padding = new Thickness(6, 8, 0, 8);
            // Column 0 holds the icon, column 1 the label and column 2 the chevron; row 0 is the
            // 40-unit header and row 1 receives the sub-menu when expanded.
            ColumnDefinitions = GridRowsColumns.Columns.Define(20, GridLength.Star, 16);
            RowDefinitions = GridRowsColumns.Rows.Define(40, GridLength.Star);
            Children.Add(_IconImage.Column(0).Center().RowSpan(2));
            Children.Add(_ItemLabel.Column(1).CenterVertical().RowSpan(2));
            Children.Add(_ExpandImage.Column(2).Center().RowSpan(2));

            _ExpandImage.IconColor = ColorUtils.AppColor("TextColor");

            // Handling is marshalled to the main thread because it touches controls; any exception
            // there is logged and does not propagate.
            AppMessagingService.Register(this, (_, msg) =>
            {
                if (msg == null) { return; }
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        DealWithTalrarelMessage(msg.Value);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.LogInformation("SimpleFlyout", "DealWithTalrarelMessage", "CAUGHT INFORMATIONAL EXCEPTION >>> " + ex);
                    }
                });
            });
            _ExpandTap.Tapped += ToggleExpand;
            _ExpandMenu.RequestedFlyoutItem += RequestedNav;
            // Push, None and AngularAdminHeader items toggle their model's IsSelected; any other
            // navigation type raises CheckedChanged(true) without changing IsChecked.
            this.TapGesture(() =>
            {
                if (FlyoutItem != null && (FlyoutItem.NavigationType == MenuItemNavType.Push || FlyoutItem.NavigationType == MenuItemNavType.None ||
                    FlyoutItem.NavigationType == MenuItemNavType.AngularAdminHeader))
                {
                    FlyoutItem.IsSelected = !FlyoutItem.IsSelected;
                }
                else
                {
                    CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(true));
                }
            });
        }

        /// <summary>
        /// Triggered when a selection happens in the expanded sub menu. Passes the request
        /// on to the owner of the navigation.
        /// </summary>
        private void RequestedNav(object sender, MenuItemEventArgs e)
        {
            // Clears this parent item's selection before forwarding; the sub-menu's original
            // sender is passed on, not this view.
            FlyoutItem.IsSelected = false;

            RequestedFlyoutItem?.Invoke(sender, e);
        }

        /// <summary>
        /// Undoes the constructor's registration when the instance is finalized.
        /// </summary>
        ~SimpleFlyoutItemView()
        {
            AppMessagingService.Unregister(this);
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            // This runs on every model assignment, so each step is repeatable: the icon is removed
            // and re-added only when shown, and the expand recognizer is added only if absent.
            if (propertyName == FlyoutItemProperty.PropertyName && FlyoutItem != null)
            {
                _IconImage.IconColor = ColorUtils.AppColor("MoreMenuItemIconColor");
                _IconImage.Icon = FlyoutItem.Icon;
                _ItemLabel.Text = LanguageService.Instance[FlyoutItem.Name];

                this.Children.Remove(_IconImage);
                // Items using the question icon show no icon, and the label widens to span columns
                // 0 and 1.
                if (FlyoutItem.Icon == IconSet.fasl_Question)
                {
                    _IconImage.IsVisible = false;
                    _ItemLabel.Column(0).ColumnSpan(2);
                }
                else
                {
                    _IconImage.IsVisible = true;
                    this.Children.Add(_IconImage);
                    _ItemLabel.Column(1).ColumnSpan(1);
                }

                _ExpandMenu.FlyoutCollection.ItemsSource = FlyoutItem.Children;
                // The chevron and the expand tap are both enabled only when the model has at least
                // one child.
                _ExpandImage.IsVisible = FlyoutItem.Children.Count > 0;
                if (FlyoutItem.Children.Count > 0)
                {
                    if (!GestureRecognizers.Contains(_ExpandTap)) GestureRecognizers.Add(_ExpandTap);
                }
                else
                {
                    GestureRecognizers.Remove(_ExpandTap);
                }
            }
            else if (propertyName == IsVisibleProperty.PropertyName)
            {
                // Hidden rows collapse to zero height; visible rows are fixed at 50, above the 40
                // minimum.
                this.HeightRequest = this.IsVisible ? 50 : 0;
            }
            else if (propertyName == IsCheckedProperty.PropertyName)
            {
                // Checked rows use bold text in the icon accent color; unchecked rows use plain
                // text in the normal text color.
                if (IsChecked)
                {
                    _ItemLabel.FontAttributes = FontAttributes.Bold;
                    _ItemLabel.TextColor = ColorUtils.AppColor("MoreMenuItemIconColor");
                }
                else
                {
                    _ItemLabel.FontAttributes = FontAttributes.None;
                    _ItemLabel.TextColor = ColorUtils.AppColor("TextColor");
                }

                // Raised on both checking and unchecking, with the new value.
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(IsChecked));
            }
        }

        private void DealWithTalrarelMessage(TalrarelMessage message)
        {
            if (message == null) { return; }

            // Language changes are accepted only from the LanguageService sender; the label is
            // looked up again by the model's Name key.
            if (message.ControlId == "LanguageService" && message.MessageType == "language-changed")
            {
                _ItemLabel.Text = LanguageService.Instance[FlyoutItem.Name];
            }
            else if (message.MessageType == "theme-changed")
            {
                // Reapplies the same label color choice that the IsChecked branch of
                // OnPropertyChanged makes.
                _ItemLabel.TextColor = IsChecked == false? ColorUtils.AppColor("TextColor") : ColorUtils.AppColor("MoreMenuItemIconColor");
                _ExpandImage.IconColor = ColorUtils.AppColor("TextColor");
            }
            else if (message.MessageType == "close-flyout-expand")
            {
                // Lets other code collapse every expanded row by broadcasting one message.
                CloseExpand();
            }
        }

        /// <summary>
        /// Acts as a toggle between CloseExpand() and OpenExpand().
        /// </summary>
        private void ToggleExpand(object sender, EventArgs e)
        {
            if (FlyoutItem.Children.Count == 0) { return; }

            // The chevron icon serves as the expansion state: down means collapsed, up means
            // expanded.
            if (_ExpandImage.Icon == IconSet.fas_Chevron_Down)
            {
                OpenExpand();
            }
            else if (_ExpandImage.Icon == IconSet.fas_Chevron_Up)
            {
                CloseExpand();
            }
        }

        private void CloseExpand()
        {
            _ExpandImage.Icon = IconSet.fas_Chevron_Down;

            // Header controls then span both rows again, filling the height freed by the removed
            // sub-menu.
            this.Children.Remove(_ExpandMenu);

            _IconImage.RowSpan(2);
            _ItemLabel.RowSpan(2);
            _ExpandImage.RowSpan(2);
        }

        private void OpenExpand()
        {
            _ExpandImage.Icon = IconSet.fas_Chevron_Up;

            // The sub-menu fills row 1 across all three columns, and the header controls shrink to
            // row 0 so it appears beneath them.
            this.Children.Add(_ExpandMenu.Row(1).RowSpan(1).Column(0).ColumnSpan(3));

            _IconImage.RowSpan(1);
            _ItemLabel.RowSpan(1);
            _ExpandImage.RowSpan(1);
        }
    }
}
