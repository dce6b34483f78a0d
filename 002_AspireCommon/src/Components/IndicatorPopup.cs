/*
 * Draws a modal status overlay: a translucent backdrop with a centered rounded card that holds a
 * Lottie animation and an optional caption. The bindable Lottie, Status and RepeatCount properties
 * drive it. Each change goes through OnPropertyChanged, which copies the value into the matching
 * child view and calls Layout to add children and size the animation. IsShown follows Loaded and
 * Unloaded, so outside code can tell whether the popup is attached to a page right now.
 */
using System.Runtime.CompilerServices;
using Microsoft.Maui.Controls.Shapes;
using SkiaSharp.Extended.UI.Controls;

namespace Aspire.Common.Components
{
    public class IndicatorPopup : ContentView
    {
        /// <summary>
        /// Animation is disabled at construction. Only Layout turns it on, so nothing plays until
        /// one of the bindable properties changes.
        /// </summary>
        SKLottieView _lottieView;
        Label _statusLabel;
        VerticalStackLayout _layout;
        Border _container;

        public IndicatorPopup()
        {
            _lottieView = new SKLottieView
            {
                IsAnimationEnabled = false,
                IsVisible = true
            };
            
            _statusLabel = new Label
            {
                TextColor = Colors.White,
                FontSize = 16,
                MaxLines = 2,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 180
            };

            // Starts empty. Layout adds the animation and, once a status exists, the label.
            _layout = new VerticalStackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 4
            };

            _container = new Border
            {
                Stroke = Colors.Transparent,
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = Aspire.Common.Utilities.RUtils.GetInt("CardCornerRadius")
                },
                Padding = 8,
                WidthRequest = 200,
                BackgroundColor = Color.FromRgb(56, 56, 54),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            // This fill belongs to the popup itself, so it tints the whole area the popup is
            // placed over, behind the card.
            BackgroundColor = Color.FromRgb(86, 86, 84).WithAlpha(.4f);
            // Copies the property default of -1 now. OnPropertyChanged only runs when RepeatCount
            // is later set to a different value, so the default would otherwise never reach the
            // animation.
            _lottieView.RepeatCount = RepeatCount;
            _container.Content = _layout;
            Content = _container;

            // Keeps IsShown in step with whether the view is in a live visual tree.
            Loaded += IndicatorLoaded;
            Unloaded += IndicatorUnloaded;
        }

        private void IndicatorUnloaded(object? sender, EventArgs e)
        {
            IsShown = false;
        }

        private void IndicatorLoaded(object? sender, EventArgs e)
        {
            IsShown = true;
        }

        /// <summary>
        /// Path of the Lottie file. Each change replaces the animation source with a new file-based
        /// source.
        /// </summary>
        public static readonly BindableProperty LottieProperty = BindableProperty.Create(
            nameof(LottieProperty),
            typeof(string),
            typeof(IndicatorPopup),
            defaultValue: string.Empty);

        public string Lottie
        {
            get => (string)this.GetValue(LottieProperty);
            set => this.SetValue(LottieProperty, value);
        }

        public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(
            nameof(RepeatCountProperty),
            typeof(int),
            typeof(IndicatorPopup),
            defaultValue: -1);

        public int RepeatCount
        {
            get => (int)this.GetValue(RepeatCountProperty);
            set => this.SetValue(RepeatCountProperty, value);
        }

        public static readonly BindableProperty StatusProperty = BindableProperty.Create(
            nameof(StatusProperty),
            typeof(string),
            typeof(IndicatorPopup),
            defaultValue: string.Empty);

        public string Status
        {
            get => (string)this.GetValue(StatusProperty);
            set => this.SetValue(StatusProperty, value);
        }

        public static readonly BindableProperty IsShownProperty = BindableProperty.Create(
            nameof(IsShownProperty),
            typeof(bool),
            typeof(IndicatorPopup),
            defaultValue: false);

        public bool IsShown
        {
            get => (bool)this.GetValue(IsShownProperty);
            set => this.SetValue(IsShownProperty, value);
        }

        /// <summary>
        /// Dispatches on the bindable property name. Each branch pushes the new value into its
        /// child view and then reruns Layout.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == LottieProperty.PropertyName)
            {
                _lottieView.Source = new SKFileLottieImageSource()
                {
                    File = Lottie
                };
                Layout();
            }

            if (propertyName == StatusProperty.PropertyName)
            {
                _statusLabel.Text = Status;
                Layout();
            }

            if (propertyName == RepeatCountProperty.PropertyName)
            {
                _lottieView.RepeatCount = RepeatCount;
                Layout();
            }
        }

        /// <summary>
        /// Safe to call repeatedly because children are only added when absent, so they are never
        /// duplicated. For sizing, an empty Status gives a 100x100 animation, and any text shrinks
        /// it to 70x70 to leave room for the label.
        /// </summary>
        void Layout()
        {
            if (!_layout.Children.Contains(_lottieView))
            {
                _layout.Children.Add(_lottieView);
            }

            if (!string.IsNullOrEmpty(Status))
            {
                if (!_layout.Children.Contains(_statusLabel))
                {
                    _layout.Children.Add(_statusLabel);
                }
            }
            
            _lottieView.HeightRequest = string.IsNullOrEmpty(Status) ? 100 : 70;
            _lottieView.WidthRequest = string.IsNullOrEmpty(Status) ? 100 : 70;
            // Enabling animation here means it begins on the first property change rather than at
            // construction.
            _lottieView.IsAnimationEnabled = true;
        }
    }
}
