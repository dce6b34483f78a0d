/*
 * Shows a titled, horizontal row of icon tiles that behave as a single-choice radio group.
 * RadioButtonList lays out a title, a 90-unit-high CollectionView and a subtitle. It renders each
 * RadioButtonModel in Items through a RadioButtonWithIcon template whose icon, text and check
 * state are bound one way from the model. A tap on a tile reaches RadioButtonToggled, which checks
 * that model, unchecks every other model by UIID and raises ItemChosen. The models' property
 * notifications then update each tile's check mark.
 */
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using CommunityToolkit.Maui.Markup;
using static Microsoft.Maui.Controls.LayoutOptions;

namespace Aspire.Common.Components
{
    public partial class RadioButtonModel : ObservableObject
    {
        [ObservableProperty]
        public bool isChecked;

        [ObservableProperty]
        public string text = string.Empty;

        [ObservableProperty]
        public IconSet icon = IconSet.fasl_Question;

        /// <summary>
        /// Identity that RadioButtonToggled compares to tell models apart; it is generated once per
        /// instance, so two models match only if the same string is assigned to both.
        /// </summary>
        public string UIID = Guid.NewGuid().ToString();
    }

    public class RBChosenEventArgs : EventArgs
    {
        public RadioButtonModel Model { get; set; }
    }

    public class RadioButtonList : Grid
    {
        readonly CollectionView _RBItems;
        readonly Label _ListTitle, _SubTitle;

        /// <summary>
        /// Raised after the checked states have been updated, including when the tapped tile was
        /// already checked.
        /// </summary>
        public event EventHandler<RBChosenEventArgs> ItemChosen;

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(RadioButtonList), "");
        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public static readonly BindableProperty SubTitleProperty = BindableProperty.Create(nameof(SubTitle), typeof(string), typeof(RadioButtonList), "");
        public string SubTitle
        {
            get => (string)GetValue(SubTitleProperty);
            set => SetValue(SubTitleProperty, value);
        }

        /// <summary>
        /// defaultValueCreator gives each control its own empty list rather than one list shared by
        /// every instance.
        /// </summary>
        public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(List<RadioButtonModel>), typeof(RadioButtonList), defaultValueCreator: _ => new List<RadioButtonModel>());
        public List<RadioButtonModel> Items
        {
            get => (List<RadioButtonModel>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public RadioButtonList()
        {
            _RBItems = new CollectionView
            {
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal) { ItemSpacing = 8 },
                SelectionMode = SelectionMode.None
            };

            _ListTitle = new Label()
                .FontSize(16)
                .Bold()
                .Start()
                .CenterVertical();

            _SubTitle = new Label()
                .FontSize(12)
              .TextColor(Colors.DarkGray)
                .Bold()
                .Start()
                .CenterVertical();

            // Row 1 is fixed at 90 to fit the 90-unit tiles; the title and subtitle rows size to
            // their text.
            RowDefinitions = Rows.Define(
                Auto,
                90,
                Auto
        );

            Add(_ListTitle.Row(0));
            Add(_RBItems.Row(1).Center());
            Add(_SubTitle.Row(2));

            // Each templated tile takes its model as BindingContext and hooks its Clicked to this
            // list, so taps from every item converge on RadioButtonToggled.
            _RBItems.ItemTemplate = new DataTemplate(() =>
            {
                var v = new RadioButtonWithIcon();

                v.Clicked += RadioButtonToggled;
                v.SetBinding(BindingContextProperty, ".");
                v.SetBinding(RadioButtonWithIcon.IconProperty, "Icon", BindingMode.OneWay);
                v.SetBinding(RadioButtonWithIcon.TextProperty, "Text", BindingMode.OneWay);
                // OneWay: the tile never writes back, so checked state lives only in the models
                // and changes through RadioButtonToggled.
                v.SetBinding(RadioButtonWithIcon.IsCheckedProperty, "IsChecked", BindingMode.OneWay);

                return v;
            });
            // Binds the default list here; later assignments to Items arrive through
            // OnPropertyChanged. Adding to the same List raises no collection-change notification,
            // so only assigning a new list is sure to refresh the view.
            _RBItems.ItemsSource = Items;
        }

        /// <summary>
        /// Senders other than a tile, or tiles without a RadioButtonModel context, are ignored and
        /// raise no event.
        /// </summary>
        void RadioButtonToggled(object sender, EventArgs e)
        {
            if (sender is RadioButtonWithIcon ele)
            {
                if (ele.BindingContext is RadioButtonModel m)
                {
                    m.IsChecked = true;

                    // Example: with models A, B and C where A is checked, tapping B sets B true,
                    // then A and C false, leaving one checked. A model whose UIID equals B's would
                    // stay checked as well.
                    Items.ForEach(item => { 
                        if(item.UIID != m.UIID)
                        {
                            item.IsChecked = false; 
                        }
                    });         

                    ItemChosen?.Invoke(this, new RBChosenEventArgs { Model = m });
                }
            }
        }

        /// <summary>
        /// Bindable property setters report their name here; each branch copies the new value into
        /// the child control that displays it.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TitleProperty.PropertyName)
            {
                _ListTitle.Text = Title;
            }
            else if (propertyName == ItemsProperty.PropertyName)
            {
                _RBItems.ItemsSource = Items;
            }
            else if (propertyName == SubTitleProperty.PropertyName)
            {
                _SubTitle.Text = SubTitle;
            }
        }
    }

    /// <summary>
    /// Square tile with a check mark, icon and label stacked vertically. It reports taps through
    /// Clicked but never changes its own IsChecked, leaving selection to its owner.
    /// </summary>
    public class RadioButtonWithIcon : Border
    {
        public static BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(IconSet), typeof(RadioButtonWithIcon), defaultValue: IconSet.fasl_Question);

        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RadioButtonWithIcon), defaultValue: "");

        public static BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(RadioButtonWithIcon), defaultValue: false);


        readonly VerticalStackLayout _ContentLayout;
        readonly IconImage _Check, _Icon;
        readonly Label _Label;

        public event EventHandler Clicked;

        public IconSet Icon
        {
            get { return (IconSet)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public RadioButtonWithIcon()
        {
            _ContentLayout = new VerticalStackLayout
            {
                Spacing = 8
            };

            _Check = new IconImage
            {
                Icon = IconSet.fas_Circle_Check,
                IconSize = 16,
                IconColor = Colors.Green
            }.Center();

            _Icon = new IconImage
            {
                IconSize = 16
            }
        .Center();

            _Label = new Label
            { 
                FontSize = 16
            }
        .CenterHorizontal();

            // 90 by 90 matches the fixed height of the RadioButtonList row that hosts these tiles.
            HeightRequest = 90;
            WidthRequest = 90;
            Stroke = Colors.Transparent;

            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle
            {
                CornerRadius = 5
            };

            Padding = 8;

            Content = _ContentLayout
                .Center();

            // Dynamic resources keep the tile following later changes to the CardColor and
            // TextColor resource entries.
            this.SetDynamicResource(BackgroundColorProperty, "CardColor");
            _Icon.SetDynamicResource(IconImage.IconColorProperty, "TextColor");
            _Label.SetDynamicResource(Label.TextColorProperty, "TextColor");

            // Hidden to match the false default of IsChecked, since OnPropertyChanged runs only
            // when a value actually changes.
            _Check.IsVisible = false;

            _ContentLayout.Add(_Check);
            _ContentLayout.Add(_Icon);
            _ContentLayout.Add(_Label);
   
                this
                .TapGesture(() =>
                {
                    Clicked?.Invoke(this, EventArgs.Empty);
                });
        }

        /// <summary>
        /// Keeps the child views in step with the bindable properties: the check mark is visible
        /// exactly while IsChecked is true.
        /// </summary>
        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsCheckedProperty.PropertyName)
            {
                _Check.IsVisible = IsChecked;
            }
            else if (propertyName == TextProperty.PropertyName)
            {
                _Label.Text = Text;
            }
            else if (propertyName == IconProperty.PropertyName)
            {
                _Icon.Icon = Icon;
            }
        }
    }
}
