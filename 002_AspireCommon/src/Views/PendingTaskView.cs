/*
 * Renders a pending task either as a bold section heading or as a tappable card, depending on the
 * task's style. The PendingTask property-changed callback rebuilds the whole content each time a
 * new task is assigned. Tapping a card plays a brief scale animation and then reports the task
 * through the Tapped delegate.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Layouts;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

public class PendingTaskView : ContentView
{
	/// <summary>
	/// The default is a new PendingTask, but the change callback runs only when a different value
	/// is set, so the content stays empty until then. A null task leaves the previous content in
	/// place.
	/// </summary>
	public static BindableProperty PendingTaskProperty = BindableProperty.Create(
		$"{nameof(PendingTaskProperty)}", typeof(PendingTask), typeof(PendingTaskView), new PendingTask(), BindingMode.OneWay, default(BindableProperty.ValidateValueDelegate), new BindableProperty.BindingPropertyChangedDelegate((BindableObject bindable, object oldvalue, object newvalue) =>
		{
			var pendingTaskView = ((PendingTaskView)bindable);
			var pt = (PendingTask)newvalue;

			if (pendingTaskView is not null && pt is not null)
			{
				// The style "LPType0" marks a heading row; every other style, including null, gets
				// the full card.
				if (pt.style == "LPType0")
					pendingTaskView.Content = pendingTaskView.HeaderLabel(pt.title);
				else
					pendingTaskView.Content = pendingTaskView.FullPendingTaskCard(pt);

			}
		}), default(BindableProperty.BindingPropertyChangingDelegate),
		default(BindableProperty.CoerceValueDelegate), default(BindableProperty.CreateDefaultValueDelegate));

	public PendingTask PendingTask
	{
		get { return (PendingTask)GetValue(PendingTaskProperty); }
		set { SetValue(PendingTaskProperty, value); }
	}

	/// <summary>
	/// Uses the language service's entry for the key only when it differs from the key itself;
	/// otherwise the raw header is shown.
	/// </summary>
	Label HeaderLabel(string header)
	{
		string text = header;
		if(LanguageService.Instance[header]!= header)
			text = LanguageService.Instance[header];
		return new Label() { Text = text, FontSize = 21, FontAttributes = FontAttributes.Bold };
	}
    Border FullPendingTaskCard(PendingTask task)
    {
        var mainOutter = new Border();
        // The dynamic resource keeps the card background in step with CardColor if that resource
        // is replaced at run time.
        mainOutter.SetDynamicResource(BackgroundColorProperty, "CardColor");
        var chevRight = new IconImage();
        var chevRightSrc = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Chevron_Right, ColorUtils.AppColor("TextColor"), 20);
        chevRightSrc.SetDynamicResource(FontImageSource.ColorProperty, "TextColor");
        chevRight.Source = chevRightSrc;

        var title = new Label() { VerticalOptions = LayoutOptions.Center, Text = task.title, TextType = TextType.Html, MaxLines = 2, FontSize = 14, FontAttributes = FontAttributes.Bold };
        var status = new Label() { VerticalOptions = LayoutOptions.Start, Text = task.app_Status, TextType = TextType.Text, MaxLines = 2, FontSize = 12 };

        mainOutter.Padding = 8;
        mainOutter.StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle()
        {
            CornerRadius = RUtils.GetInt("CardCornerRadius")
        };
        mainOutter.StrokeThickness = 0;

        // Title and status stack in the star column; the chevron sits in the fixed 30-wide column
        // and spans both rows so that it stays vertically centred.
        mainOutter.Content = new Grid()
        {
            ColumnDefinitions = Columns.Define(Star, 30),
            RowDefinitions = Rows.Define(Star, Auto),
            ColumnSpacing = 8,
            Children =
            {
                title.Column(0).Row(0),
                status.Column(0).Row(1),
                chevRight.End().CenterVertical().Column(1).RowSpan(2)
            }
        };

        // Animates the whole view, not just the border, and passes the task captured when this
        // card was built.
        mainOutter.TapGesture(async () =>
        {
            await this.ScaleTo(0.95, 62, Easing.Linear);
            await this.ScaleTo(1, 62, Easing.Linear);
            Tapped?.Invoke(task);
        });
        return mainOutter;
    }
    /// <summary>
    /// This is a public delegate field; while it is null, a tap only animates.
    /// </summary>
    public Action<PendingTask> Tapped;

}
