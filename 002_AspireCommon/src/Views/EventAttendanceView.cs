/*
 * Shows one event's attendance details as a small card. A bordered date tag fills the left column,
 * and three icon-and-text rows sit beside it: the date, then either the location or the time, then
 * the time zone. The constructor sets the binding context first, then styles the labels, binds
 * their text, and builds the grid. That order matters because Layout reads the event through
 * Details while choosing the middle row.
 */
using System;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

using Aspire.Common.Models;
using Aspire.Common.Utilities;

namespace Aspire.Common.Views;

public class EventAttendanceView : ContentView
{
    /// <summary>
    /// A cast of BindingContext, so it only works once an EventDetails has been assigned; Layout
    /// depends on the constructor doing that first.
    /// </summary>
    private EventDetails Details => (EventDetails)this.BindingContext;

    private FontImageSource _calendarIcon = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Calendar_Day, ColorUtils.AppColor("CaldanexBlue"), 20);
    private FontImageSource _locationIcon = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Location_Dot, ColorUtils.AppColor("CaldanexBlue"), 20);
    private FontImageSource _timeZoneIcon = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Globe, ColorUtils.AppColor("CaldanexBlue"), 20);
    private FontImageSource _clockIcon = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Clock, ColorUtils.AppColor("CaldanexBlue"), 20);

    /// <summary>
    /// The labels are fields so that styling and bindings can be applied before Layout places them.
    /// In the middle row only one of the time or location labels is ever placed.
    /// </summary>
    private Label _timeTagLabel = new Label();
    private Label _dayTimeLabel = new Label();
    private Label _longDateLabel = new Label();
    private Label _locationLabel = new Label();
    private Label _timeZoneLabel = new Label();

    //***** Init

    public EventAttendanceView(EventDetails eventDetails)
    {
        BindingContext = eventDetails;

        // Styling and binding act only on the label and icon fields, so their order does not
        // matter; Layout must come last because it uses those fields.
        this.StyleComponents();
        this.AssignBindings();
        this.Layout();
    }

    //***** Configuration

    private void StyleComponents()
    {
        this._dayTimeLabel.FontSize = 18;
        this._dayTimeLabel.MaxLines = 3;
        this._dayTimeLabel.Margin = 0;
        this._dayTimeLabel.Padding = 0;
        this._dayTimeLabel.VerticalOptions = LayoutOptions.Center;
        this._dayTimeLabel.HorizontalTextAlignment = TextAlignment.Center;
        this._dayTimeLabel.FontAttributes = FontAttributes.Bold;

        this._longDateLabel.FontSize = 14;
        this._longDateLabel.HorizontalTextAlignment = TextAlignment.Start;
        this._longDateLabel.VerticalOptions = LayoutOptions.Center;

        this._locationLabel.FontSize = 14;
        this._locationLabel.HorizontalTextAlignment = TextAlignment.Start;
        this._locationLabel.VerticalOptions = LayoutOptions.Center;

        this._timeZoneLabel.FontSize = 14;
        this._timeZoneLabel.HorizontalTextAlignment = TextAlignment.Start;
        this._timeZoneLabel.VerticalOptions = LayoutOptions.Center;

        this._timeTagLabel.FontSize = 14;
        this._timeTagLabel.HorizontalTextAlignment = TextAlignment.Start;
        this._timeTagLabel.VerticalOptions = LayoutOptions.Center;

        this._calendarIcon.Size = 21;
        this._locationIcon.Size = 21;
        this._timeZoneIcon.Size = 21;
        this._clockIcon.Size = 21;
    }

    private void AssignBindings()
    {
        // String paths are resolved against the EventDetails binding context, so label text
        // follows that object's property values.
        this._dayTimeLabel.SetBinding(Label.TextProperty, "StartDayTimeTag");
        this._longDateLabel.SetBinding(Label.TextProperty, "StartDayTag");
        this._locationLabel.SetBinding(Label.TextProperty, "LocationTag");
        this._timeZoneLabel.SetBinding(Label.TextProperty, "TimeZone");
        this._timeTagLabel.SetBinding(Label.TextProperty, "TimeTag");
    }

    private void Layout()
    {
        // The corner radius is read once from the resources. The background uses a dynamic
        // resource, so it updates if "CardColor" changes later.
        var dateTag = new Border
        {
            Stroke = Colors.Gray,
            StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
            {
                CornerRadius = RUtils.GetInt("CardCornerRadius")
            },
            Padding = 4,

            Content = this._dayTimeLabel
        }
        .DynamicResource(VisualElement.BackgroundColorProperty, "CardColor");

        // Column widths are 90 for the date tag, 32 for the icons, and the remainder for the text.
        // The date tag spans all three equal-height rows.
        var grid = new Grid
        {
            RowDefinitions = Rows.Define(Star, Star, Star),
            ColumnDefinitions = Columns.Define(90, 32, Star),

            VerticalOptions = LayoutOptions.Center,

            ColumnSpacing = 4,

            Children =
            {
                dateTag.Row(0).Column(0).RowSpan(3),
                new Image
                {
                    Source = this._calendarIcon,
                    HorizontalOptions = LayoutOptions.End
                }
                .Row(0).Column(1),
                this._longDateLabel.Row(0).Column(2),
                new Image
                {
                    Source = String.IsNullOrEmpty(Details.PhysicalLocation) ? this._clockIcon : this._locationIcon,
                    HorizontalOptions = LayoutOptions.End
                }
                .Row(1).Column(1),
                (String.IsNullOrEmpty(Details.PhysicalLocation) ? this._timeTagLabel : this._locationLabel).Row(1).Column(2),
                new Image
                {
                    Source = this._timeZoneIcon,
                    HorizontalOptions = LayoutOptions.End
                }
                .Row(2).Column(1),
                this._timeZoneLabel.Row(2).Column(2)
            }
        };

        Content = grid;
    }
}
