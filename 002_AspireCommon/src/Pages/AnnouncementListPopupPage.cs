/*
 * Shows a list of announcements as tappable cards in a centered popup. Each card shows one
 * notification's JSONStringExtraData text with a chevron. Tapping a card plays a short press
 * animation, then opens that announcement modally if its TypeID parses as an integer. A 50-unit
 * header row holds the title and a close button, and the list fills the rest.
 */
using System.Collections.Generic;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;

namespace Aspire.Common.Pages;

public class AnnouncementListPopupPage : PopupPage
{
    /// <summary>
    /// Vertical list with 8 units between cards.
    /// </summary>
    private readonly CollectionView _Collection = new CollectionView()
    {
        ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Vertical)
        {
            ItemSpacing = 8
        }
    };

    private readonly Label _Title = new Label
    {
        Text = LanguageService.Instance["Announcements"],
        HorizontalOptions = LayoutOptions.Center,
        VerticalOptions = LayoutOptions.Center,
        FontSize = 16,
        FontAttributes = FontAttributes.Bold
    };
    
    private readonly CommonButton _Close = new CommonButton
    {
        Icon = IconSet.fas_Xmark,
        ButtonType = CommonButtonType.Outlined,
        ForegroundColor = ColorUtils.AppColor("TextColor"),
    };

    public AnnouncementListPopupPage(List<RemoteNotification> announcements)
    {
        // A List<T> raises no change notifications, so items added after construction will not
        // appear.
        _Collection.ItemsSource = announcements;
        
        _Collection.ItemTemplate = new DataTemplate(() =>
        {
            var lbl = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 16,
                FontAttributes = FontAttributes.None,
                TextColor = ColorUtils.AppColor("TextColor")
            };
            // The binding path is a plain string, so renaming the model property breaks it
            // silently, with no compile error.
            lbl.SetBinding(Label.TextProperty, "JSONStringExtraData");
            
            var imgArrow = new IconImage
            {
                Icon = IconSet.fas_Chevron_Right,
                IconSize = 24,
                IconColor = ColorUtils.AppColor("TextColor")
            }.Center();
            
            var view = new Border
            {
                StrokeShape = new RoundRectangle
                {
                    CornerRadius = RUtils.GetInt("CardCornerRadius")
                },
                Stroke = Colors.Transparent,
                BackgroundColor = ColorUtils.AppColor("CardColor"),
                Padding = 8,
                Margin = 0,
                Content = new Grid
                {
                    ColumnDefinitions = GridRowsColumns.Columns.Define(GridRowsColumns.Star, 40),
                    ColumnSpacing = 8,
                    Children = { lbl, imgArrow.Column(1) }
                }
            };
            // Binding the card's context to the item itself lets the tap handler read the
            // RemoteNotification back from view.BindingContext.
            view.SetBinding(BindableObject.BindingContextProperty, ".");
            view.TapGesture(async () =>
            {
                // Shrinks the card to 95% and restores it, 70 ms each way, before any navigation
                // starts.
                await view.ScaleTo(0.95, 70);
                await view.ScaleTo(1, 70);
            
                // Only numeric TypeIDs open a page: "42" opens announcement 42, while a
                // non-numeric or empty TypeID does nothing after the animation.
                if (view.BindingContext is RemoteNotification item && int.TryParse(item.TypeID, out var announcementId))
                {
                    // Pushed modally on top of this popup, so closing the announcement returns
                    // here.
                    this.Navigation.PushModalAsync(PageFactory.Announcement(announcementId, true));
                }
            });
            return view;
        });
        
        _Close.Clicked += (s, e) =>
        {
            // Closes the popup by popping the top modal page.
            Navigation.PopModalAsync();
        };
        
        PopupStyle = PopupStyle.Center;
        // Title and close button share row 0: the title is centered and the button sits at the
        // end. The list stretches over row 1.
        PopupContent = new Grid
        {
            BackgroundColor = Colors.Transparent,
            RowDefinitions = GridRowsColumns.Rows.Define(50, GridRowsColumns.Star),
            Children = {
                _Title.Row(0).Center(),
                _Close.Row(0).End().CenterVertical(),
                _Collection.Row(1).Fill()
            }
        };
    }
 }
