/*
 * Shows a 75-high row with an aspect-fit image on the left and a bold label of at most two lines
 * filling the rest, driven by the Name and ImageURL bindable properties. The controls are built
 * once in the constructor, and afterwards only their Text and Source change, so the change
 * callbacks rely on the constructor having run.
 */
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;

namespace Aspire.Common.Views;

public class PageHeaderView : ContentView
{
    Image _headerImage;
    Label _headerLabel;

    #region BindableProperties
    /// <summary>
    /// With an empty-string default, an unset name leaves the label empty and never runs the
    /// callback.
    /// </summary>
    public static readonly BindableProperty NameProperty = BindableProperty.Create(
        propertyName: "NameProperty",
        returnType: typeof(string),
        declaringType: typeof(PageHeaderView),
        defaultValue: "",
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, oldval, newval) =>
        {
            if (bindable is PageHeaderView view)
                view._headerLabel.Text = (string)newval;
        });

    public static readonly BindableProperty ImageURLProperty = BindableProperty.Create(
        propertyName: "ImageURLProperty",
        returnType: typeof(string),
        declaringType: typeof(PageHeaderView),
        defaultValue: "",
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, oldval, newval) =>
        {
            if (bindable is PageHeaderView view)
            {
                string logoUrl = (string)newval;

                // A non-empty value containing no slash is used as the source unchanged. Anything
                // else, including an empty string, goes through
                // StringUtils.ValidateImageUrlString, and if that throws, the error is logged and
                // the previous image stays.
                if (!string.IsNullOrEmpty(logoUrl) && logoUrl.Contains("/") == false)
                {
                    view._headerImage.Source = logoUrl;
                    return;
                }

                try
                {
                    var url = StringUtils.ValidateImageUrlString((string)newval);
                    view._headerImage.Source = url;
                }
                catch (Exception ex)
                {
                    AppLogger.LogError(bindable.GetType().Name, "ImageUrlProperty", ex);
                }
            }
        });

    public string Name
    {
        get => (string)GetValue(NameProperty);
        set => SetValue(NameProperty, value);
    }

    public string ImageURL
    {
        get => (string)GetValue(ImageURLProperty);
        set => SetValue(ImageURLProperty, value);
    }
    #endregion

    /// <summary>
    /// Both controls exist before any property is assigned from an object initializer, which the
    /// callbacks above depend on.
    /// </summary>
    public PageHeaderView()
    {
        _headerImage = new Image
        {
            Aspect = Aspect.AspectFit,
            HeightRequest = 75
        };

        _headerLabel = new Label
        {
            FontSize = 21,
            VerticalOptions = LayoutOptions.Center,
            MaxLines = 2,
            FontAttributes = FontAttributes.Bold,
        };

        Content = new Grid
        {
            ColumnDefinitions = Columns.Define(75, Star),
            ColumnSpacing = 8,
            HeightRequest = 75,
            Children =
            {
                _headerImage.Column(0),
                _headerLabel.Column(1)
            }
        };
    }
}
