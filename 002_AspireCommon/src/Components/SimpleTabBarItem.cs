/*
 * A single bottom-navigation icon cell whose tap toggles IsChecked. The toggle recolors the icon
 * and raises CheckedChanged. Its visibility comes from the model's InBottomNav flag, and its width
 * is an equal share of the screen, recomputed when display information changes. Display and
 * app-message subscriptions are made on Loaded and removed on Unloaded, so they exist only while
 * the cell is in the visual tree.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Markup;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Microsoft.Maui.Devices;

namespace Aspire.Common.Components
{
    public class SimpleTabBarItem : Grid
    {
        /// <summary>
        /// Registered as "ModelProperty", so OnPropertyChanged compares against
        /// ModelProperty.PropertyName, not the CLR name.
        /// </summary>
        public static readonly BindableProperty ModelProperty = BindableProperty.Create("ModelProperty", typeof(MenuItemModel), typeof(SimpleTabBarItem), null);
        /// <summary>
        /// Divisor for the cell's width; the -1 default is expected to be replaced by
        /// SimpleTabBar's BottomNavTotal binding before Loaded.
        /// </summary>
        public static readonly BindableProperty GroupCountProperty = BindableProperty.Create("GroupCount", typeof(int), typeof(SimpleTabBarItem), -1);
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(SimpleTabBarItem), false);

        private readonly IconImage _Image = new IconImage { BackgroundColor = Colors.Transparent };

        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        public MenuItemModel Model
        {
            get { return (MenuItemModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public int GroupCount
        {
            get { return (int)GetValue(GroupCountProperty); }
            set { SetValue(GroupCountProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public SimpleTabBarItem()
        {
            BackgroundColor = Colors.Transparent;
            _Image.IconSize = 25;
            Children.Add(_Image.Center());

            Loaded += HasLoaded;
            Unloaded += HasUnloaded;

            // Flipping IsChecked goes through OnPropertyChanged, which restyles the icon and
            // raises CheckedChanged.
            this.TapGesture(() =>
            {
                IsChecked = !IsChecked;
            });
        }

        /// <summary>
        /// Mirrors HasLoaded so the display handler and messaging registration do not outlive the
        /// cell's time on screen.
        /// </summary>
        private void HasUnloaded(object? sender, EventArgs e)
        {
            DeviceDisplay.Current.MainDisplayInfoChanged -= DispInfoChanged;
            AppMessagingService.Unregister(this);
        }

        private void HasLoaded(object? sender, EventArgs e)
        {
            // Style and width are applied at load because bound values may already be set by then.
            ApplyStyle();
            ApplyWidth();

            DeviceDisplay.Current.MainDisplayInfoChanged += DispInfoChanged;

            AppMessagingService.Register(this, (_, message) =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Only theme changes are acted on; other message types are ignored.
                    GotInternalMessage(message.Value);
                });
            });
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ModelProperty.PropertyName && Model != null)
            {
                _Image.Icon = Model.Icon;
                // Cells whose model is not flagged for the bottom nav are hidden but stay in the
                // collection.
                IsVisible = Model.InBottomNav;
                ApplyStyle();
            }
            else if (propertyName == IsCheckedProperty.PropertyName)
            {
                ApplyStyle();
                CheckedChanged?.Invoke(this, new CheckedChangedEventArgs(IsChecked));
            }
        }

        public void GotInternalMessage(TalrarelMessage message)
        {
            if (message.MessageType == "theme-changed")
            {
                ApplyStyle();
            }
        }

        private void ApplyStyle()
        {
            // Checked cells use the selected bottom-nav color; unchecked cells use the disabled
            // color.
            if (IsChecked)
            {
                _Image.IconColor = ColorUtils.AppColor("BottomNavSelected");
            }
            else
            {
                _Image.IconColor = ColorUtils.AppColor("DisabledColor");
            }
        }

        private void ApplyWidth()
        {
            var di = DeviceDisplay.Current.MainDisplayInfo;
            // Pixel width is converted to device-independent units and split evenly: a 1080-pixel
            // display at density 3 gives 360, and with GroupCount 4 each cell requests 90.
            WidthRequest = di.Width / di.Density / GroupCount;
        }

        private void DispInfoChanged(object? sender, DisplayInfoChangedEventArgs e)
        {
            // Rotation or other display changes recompute the width share.
            ApplyWidth();
        }
    }
}
