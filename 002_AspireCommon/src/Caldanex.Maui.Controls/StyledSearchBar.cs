/*
 * Builds a search box that collapses to a magnifying-glass icon and expands into an icon plus a
 * text entry inside a rounded border. Tapping the icon flips IsExpanded, and OnPropertyChanged
 * sends that change, like every other bindable property change, on to the child views, so the
 * layout depends on property state rather than on the tap itself. PlaceChildren rebuilds the grid
 * on each expand, collapse or OpenFrom change and then raises SearchIsExpandedChanged. Typing
 * flows back out through Text and SearchHasChanged. Focus swaps the border stroke between
 * HighlightColor and ContentColor.
 */
using System.Runtime.CompilerServices;
using Aspire.Common;
using Aspire.Common.Components;
using CommunityToolkit.Maui.Core.Platform;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using static Microsoft.Maui.Controls.Brush;
using static CommunityToolkit.Maui.Markup.GesturesExtensions;
using static CommunityToolkit.Maui.Markup.GridExtensions;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using static CommunityToolkit.Maui.Markup.ViewExtensions;
using static Microsoft.Maui.Controls.BindableObjectExtensions;

namespace Caldanex.Maui.Controls;

public class StyledSearchBar : ContentView
{
    #region Bindable Properties
    
    public static readonly BindableProperty ContentColorProperty = BindableProperty.Create(
        nameof(ContentColor),
        typeof(Color),
        typeof(StyledSearchBar),
        null,
        BindingMode.TwoWay);
    
    public Color ContentColor
    {
        get => (Color)GetValue(ContentColorProperty);
        set => SetValue(ContentColorProperty, value);
    }
    
    public static readonly BindableProperty HighlightColorProperty = BindableProperty.Create(
        nameof(HighlightColor),
        typeof(Color),
        typeof(StyledSearchBar),
        null,
        BindingMode.TwoWay);
    
    public Color HighlightColor
    {
        get => (Color)GetValue(HighlightColorProperty);
        set => SetValue(HighlightColorProperty, value);
    }
    
    /// <summary>
    /// Defaults to collapsed. Any change, whether from a binding, code or the icon tap, reruns
    /// PlaceChildren.
    /// </summary>
    public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(
        nameof(IsExpanded),
        typeof(bool),
        typeof(StyledSearchBar), false,
        BindingMode.TwoWay);

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }
    
    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
        nameof(Placeholder),
        typeof(string),
        typeof(StyledSearchBar),
        null,
        BindingMode.TwoWay);
    
    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }
    
    /// <summary>
    /// Kept in step with the entry in both directions: OnSearchChanged writes the typed text here,
    /// and OnPropertyChanged pushes outside changes into the entry.
    /// </summary>
    public static readonly BindableProperty TextProperty = BindableProperty.Create(
        nameof(Text),
        typeof(string),
        typeof(StyledSearchBar),
        null,
        BindingMode.TwoWay);
    
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }
    
    public static readonly BindableProperty SearchIconProperty = BindableProperty.Create(
        nameof(SearchIcon),
        typeof(IconSet),
        typeof(StyledSearchBar),
        null,
        BindingMode.TwoWay);
    
    public IconSet SearchIcon
    {
        get => (IconSet)GetValue(SearchIconProperty);
        set => SetValue(SearchIconProperty, value);
    }
    
    public static readonly BindableProperty SearchIconColorProperty = BindableProperty.Create(
        nameof(SearchIconColor),
        typeof(Color),
        typeof(StyledSearchBar),
        null,
        BindingMode.TwoWay);
    
    public Color SearchIconColor
    {
        get => (Color)GetValue(SearchIconColorProperty);
        set => SetValue(SearchIconColorProperty, value);
    }
    
    public static readonly BindableProperty SearchIconSizeProperty = BindableProperty.Create(
        nameof(SearchIconSize),
        typeof(double),
        typeof(StyledSearchBar),
        null,
        BindingMode.TwoWay);
    
    public double SearchIconSize
    {
        get => (double)GetValue(SearchIconSizeProperty);
        set => SetValue(SearchIconSizeProperty, value);
    }
    
    /// <summary>
    /// Only the collapsed layout reads this. It picks the edge (start or end) that the icon-only
    /// border sits against, so the bar appears to open from that side.
    /// </summary>
    public static readonly BindableProperty OpenFromProperty = BindableProperty.Create(
        nameof(OpenFrom),
        typeof(SearchOpenDirections),
        typeof(StyledSearchBar),
        SearchOpenDirections.FromRight,
        BindingMode.TwoWay);
    
    public SearchOpenDirections OpenFrom
    {
        get => (SearchOpenDirections)GetValue(OpenFromProperty);
        set => SetValue(OpenFromProperty, value);
    }
    #endregion
    
    private readonly Grid gridSearch;
    private readonly Border borderSearch;
    private readonly IconImage imageSearchIcon;
    private readonly Entry entrySearch;
    
    public StyledSearchBar()
    {
        // Column 0 is fixed at 30 units for the icon. The star column gives the entry the rest of
        // the width, and the entry is added only while expanded.
        gridSearch = new Grid { ColumnDefinitions = Columns.Define(30, Star), VerticalOptions = LayoutOptions.Center };
        borderSearch = new Border
        {
            Padding = DeviceInfo.Current.Platform == DevicePlatform.iOS ? new Thickness(8, 4, 8, 4) : new Thickness(8, 0, 8, 0),
            StrokeShape = new RoundRectangle { CornerRadius = 5 }
        };
        imageSearchIcon = new IconImage
        {
            Aspect = Aspect.AspectFit,
            Margin = new Thickness(2),
            Icon = IconSet.fas_Magnifying_Glass
            
        };
        entrySearch = new Entry { VerticalOptions = LayoutOptions.Center, FontSize = 18 };
        
        // Pointing the binding context at the control itself lets the "ContentColor" path bound in
        // OnSearchUnfocused resolve to this control's own property.
        BindingContext = this;
        BackgroundColor = Colors.Transparent;
        
        borderSearch.Background = Colors.Transparent;
        
        entrySearch.Focused += OnSearchFocused;
        entrySearch.Unfocused += OnSearchUnfocused;
        entrySearch.TextChanged += OnSearchChanged;
        
        // The tap only flips the bindable property. The resulting property change, not this
        // lambda, rebuilds the layout.
        imageSearchIcon.TapGesture (() => { IsExpanded = !IsExpanded;});
        
        borderSearch.Content = gridSearch;
        Content = borderSearch;
        
        // IsExpanded starts false, so this first call takes the collapsed branch and leaves only
        // the icon in the grid.
        PlaceChildren();
    }
    
    /// <summary>
    /// BindableObject calls this after a property value changes. Each branch copies one bindable
    /// property into the matching child view, and names with no branch fall through untouched.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == ContentColorProperty.PropertyName)
        {
            entrySearch.TextColor = ContentColor;
            // The placeholder is drawn in the content colour at 60% opacity, so it reads fainter
            // than typed text.
            entrySearch.PlaceholderColor = ContentColor.WithAlpha(0.6f);
            // The outline shows only while expanded; a collapsed bar keeps a transparent stroke
            // even after the colour changes.
            borderSearch.Stroke = IsExpanded ? ContentColor : Colors.Transparent;
        }
        else if (propertyName == PlaceholderProperty.PropertyName)
        {
            entrySearch.Placeholder = Placeholder;
        }
        else if (propertyName == TextProperty.PropertyName)
        {
            // When this echoes a value that OnSearchChanged just took from the entry, it matches
            // the entry's current text, so no second change is raised and the two handlers do not
            // loop.
            entrySearch.Text = Text;
        }
        else if (propertyName == IsExpandedProperty.PropertyName || propertyName == OpenFromProperty.PropertyName)
        {
            PlaceChildren();
        }
        else if (propertyName == SearchIconProperty.PropertyName)
        {
            imageSearchIcon.Icon = SearchIcon;
        }
        else if (propertyName == SearchIconColorProperty.PropertyName)
        {
            imageSearchIcon.IconColor = SearchIconColor;
        }
        else if (propertyName == SearchIconSizeProperty.PropertyName)
        {
            imageSearchIcon.IconSize = SearchIconSize;
        }
    }
    
    #region Event Handlers
    
    /// <summary>
    /// With no HighlightColor set, focusing leaves the current stroke in place.
    /// </summary>
    private void OnSearchFocused(object sender, FocusEventArgs e)
    {
        if (HighlightColor is null) return;
        
        borderSearch.Stroke = HighlightColor;
    }
    
    private void OnSearchChanged(object sender, TextChangedEventArgs e)
    {
        // Copying the new text into Text updates any two-way binding on the control before
        // subscribers of SearchHasChanged are notified.
        Text = e.NewTextValue;
        
        SearchHasChanged?.Invoke(this, e);
    }
    
    private void OnSearchUnfocused(object sender, FocusEventArgs e)
    {
        // The stroke is bound to ContentColor rather than assigned once, so it drops the highlight
        // and then follows later ContentColor changes.
        borderSearch.SetBinding(Border.StrokeProperty, "ContentColor");
    }
    
    /// <summary>
    /// Clears the grid and refills it for the current IsExpanded and OpenFrom. Expanding shows the
    /// icon and entry; collapsing hides the keyboard first and then shows the icon alone.
    /// </summary>
    private async void PlaceChildren()
    {
        gridSearch.Children.Clear();
        
        if (IsExpanded)
        {
            borderSearch.FillHorizontal().CenterVertical();
            borderSearch.Stroke = ContentColor;
            
            // Both children are re-added, because the grid was emptied above.
            gridSearch.Children.Add(imageSearchIcon.Column(0));
            gridSearch.Children.Add(entrySearch.Column(1));
        }
        else
        {
            // Awaiting here returns control to the caller. IsExpanded can flip before the method
            // resumes, so it is checked again below.
            await entrySearch.HideKeyboardAsync(CancellationToken.None);
            if (IsExpanded) return; // expanded again while the keyboard hid: that expansion placed the children
            
            // Clearing the entry fires its TextChanged, so OnSearchChanged sets Text to empty and
            // raises SearchHasChanged as part of collapsing.
            entrySearch.Text = "";
            borderSearch.BackgroundColor = Colors.Transparent;

            // For example, with FromRight the border is aligned to the end and fills vertically.
            // Its only content is the 30-unit icon column, so the collapsed bar sits at the right
            // edge.
            switch (OpenFrom)
            {
                case SearchOpenDirections.FromLeft:
                    borderSearch.Start().FillVertical();
                    break;
                
                case SearchOpenDirections.FromRight:
                    borderSearch.End().FillVertical();
                    break;
            }
            
            borderSearch.Stroke = Colors.Transparent;
            
            gridSearch.Children.Add(imageSearchIcon.Column(0));
        }
        
        // Raised once per placement that runs to the end. A collapse cut short by the re-expansion
        // check above does not raise it.
        SearchIsExpandedChanged?.Invoke(this, new SearchBarExpandedEventArgs { IsExpanded = IsExpanded });
    }
    
    #endregion

    #region Events
    public event EventHandler<SearchBarExpandedEventArgs> SearchIsExpandedChanged;
    public event EventHandler<TextChangedEventArgs> SearchHasChanged;
    #endregion
}
