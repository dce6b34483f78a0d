/*
 * Shows a participant as a tappable card: a rounded 50-pixel picture or an initials placeholder,
 * stacked above the full name and the company. The four bindable properties have no change
 * delegates of their own. Each change reaches OnPropertyChanged, which rewrites the name and
 * company labels and calls SetupPFP to decide which of the two rounded borders fills the top slot
 * of the stack. A tap plays a short shrink-and-restore animation and then invokes Clicked. The
 * constructor adds both borders, so both stay in the stack until a name or picture is first set.
 */
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using System.Runtime.CompilerServices;
using System;
using Aspire.Common.Components;
using Aspire.Common.Services;
using CommunityToolkit.Maui.Layouts;
using Microsoft.Maui.Controls.Shapes;
namespace Aspire.Common.Views;

public class ParticipantView : ContentView
{
    /// <summary>
    /// All four properties use a null default, one-way binding and no change delegate, so every
    /// display update depends on the OnPropertyChanged override matching the registered property
    /// name.
    /// </summary>
    public static readonly BindableProperty FirstNameProperty = BindableProperty.Create(
        propertyName: "FirstName",
        returnType: typeof(string),
        declaringType: typeof(ParticipantView),
        defaultValue: default(string),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate),
        propertyChanging: default(BindableProperty.BindingPropertyChangingDelegate),
        coerceValue: default(BindableProperty.CoerceValueDelegate),
        validateValue: default(BindableProperty.ValidateValueDelegate),
        defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate));

    public static readonly BindableProperty LastNameProperty = BindableProperty.Create(
        propertyName: "LastName",
        returnType: typeof(string),
        declaringType: typeof(ParticipantView),
        defaultValue: default(string),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate),
        propertyChanging: default(BindableProperty.BindingPropertyChangingDelegate),
        coerceValue: default(BindableProperty.CoerceValueDelegate),
        validateValue: default(BindableProperty.ValidateValueDelegate),
        defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate));

    public static readonly BindableProperty CompanyProperty = BindableProperty.Create(
        propertyName: "Company",
        returnType: typeof(string),
        declaringType: typeof(ParticipantView),
        defaultValue: default(string),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate),
        propertyChanging: default(BindableProperty.BindingPropertyChangingDelegate),
        coerceValue: default(BindableProperty.CoerceValueDelegate),
        validateValue: default(BindableProperty.ValidateValueDelegate),
        defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate));

    /// <summary>
    /// When non-null, the picture takes priority over the initials placeholder in SetupPFP.
    /// </summary>
    public static readonly BindableProperty ProfileImageProperty = BindableProperty.Create(
        propertyName: "ProfileImage",
        returnType: typeof(ImageSource),
        declaringType: typeof(ParticipantView),
        defaultValue: default(ImageSource),
        defaultBindingMode: BindingMode.OneWay,
        propertyChanged: default(BindableProperty.BindingPropertyChangedDelegate),
        propertyChanging: default(BindableProperty.BindingPropertyChangingDelegate),
        coerceValue: default(BindableProperty.CoerceValueDelegate),
        validateValue: default(BindableProperty.ValidateValueDelegate),
        defaultValueCreator: default(BindableProperty.CreateDefaultValueDelegate));


    /// <summary>
    /// Index 0 of this stack is the picture slot; SetupPFP removes both borders and reinserts one
    /// of them there.
    /// </summary>
    private readonly VerticalStackLayout _ContentLayout;
    /// <summary>
    /// Wraps _ProfileImage and is in the layout only while ProfileImage is set, apart from the
    /// initial state after construction.
    /// </summary>
    private readonly Border _ProfileImageHolder;
    /// <summary>
    /// Wraps the initials label and is shown whenever no picture is set.
    /// </summary>
    private readonly Border _ImagePlaceholderLayout;
    /// <summary>
    /// Renders HTML so that SetupPFP can bold the initials.
    /// </summary>
    private readonly Label _ImagePlaceHolder;
    private readonly Image _ProfileImage;
    private readonly Label _FullName;
    private readonly Label _Company;

    /// <summary>
    /// This is a delegate property rather than an event, so assigning it replaces any previous
    /// handler; AnimateClick invokes it only after the animation finishes.
    /// </summary>
    public EventHandler Clicked { get; set; }

	/// <summary>
	/// Async void so the tap callback can start it without awaiting. It scales to 95% over 70 ms
	/// and back to full size over 70 ms, so Clicked fires about 140 ms after the tap, with this
	/// view as sender.
	/// </summary>
	async void AnimateClick()
	{
        await this.ScaleTo(0.95, 70,null);
        await this.ScaleTo(1, 70,null);
        Clicked?.Invoke(this, new EventArgs());
    }

    public string FirstName
    {
        get
        {
            return (string)GetValue(FirstNameProperty);
        }
        set
        {
            SetValue(FirstNameProperty, value);
        }
    }

    public string LastName
    {
        get
        {
            return (string)GetValue(LastNameProperty);
        }
        set
        {
            SetValue(LastNameProperty, value);
        }
    }

    public string Company
    {
        get
        {
            return (string)GetValue(CompanyProperty);
        }
        set
        {
            SetValue(CompanyProperty, value);
        }
    }

    public ImageSource ProfileImage
    {
        get
        {
            return (ImageSource)GetValue(ProfileImageProperty);
        }
        set
        {
            SetValue(ProfileImageProperty, value);
        }
    }

    /// <summary>
    /// Builds the widget tree once; later property changes only alter label text, the image source
    /// and which border sits at index 0.
    /// </summary>
    public ParticipantView()
    {
        _ContentLayout = new VerticalStackLayout()
        {
            Spacing = 4
        };

        // A corner radius of 25 around 50-by-50 content makes this border a circle.
        _ProfileImageHolder = new Border()
        {
            Stroke = Colors.Transparent,
            StrokeShape = new RoundRectangle()
            {
                CornerRadius = 25
            },
            BackgroundColor = ColorUtils.AppColor("CardColor"),
            Padding = 0,
            Margin = 0,
        };

        _ImagePlaceholderLayout = new Border()
        {
            Stroke = Colors.Transparent,
            StrokeShape = new RoundRectangle()
            {
                CornerRadius = 25
            },
            BackgroundColor = ColorUtils.AppColor("CardColor"),
            Padding = 0,
            Margin = 0,
        };

        _ImagePlaceHolder = new Label()
        {
            FontSize = 12,
            TextType = TextType.Html,
            TextColor= ColorUtils.AppColor("TextColor"),
            HeightRequest = 50,
            WidthRequest = 50,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center
        };
        _ProfileImage = new Image()
        {
            HeightRequest = 50,
            WidthRequest = 50,
            Aspect = Aspect.AspectFill
        };
        // Width is capped at 120 with up to two wrapped lines, so a long name grows the card
        // downward instead of sideways.
        _FullName = new Label()
        {
            FontSize = 16,
            LineBreakMode = LineBreakMode.WordWrap,
            MaximumWidthRequest = 120,
            MaxLines = 2,
            HorizontalTextAlignment = TextAlignment.Center
        };
        _Company = new Label()
        {
            FontSize = 14,
            LineBreakMode = LineBreakMode.WordWrap,
            MaximumWidthRequest = 120,
            MaxLines = 2,
            HorizontalTextAlignment = TextAlignment.Center
        };

        _ProfileImageHolder.Content = _ProfileImage;
        _ImagePlaceholderLayout.Content = _ImagePlaceHolder;

        // Both borders are added here, so the stack reads picture, placeholder, name, company
        // until SetupPFP first runs.
        _ContentLayout.Add(_ProfileImageHolder.Center());
        _ContentLayout.Add(_ImagePlaceholderLayout.Center());
        _ContentLayout.Add(_FullName.Center());
        _ContentLayout.Add(_Company.Center());

        this.TapGesture(() =>
        {
            AnimateClick();
        });     

        
        Content = _ContentLayout;
    }

    /// <summary>
    /// Runs for every property change on the view, including inherited ones, so each branch tests
    /// for one of this view's registered names.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);


        if (propertyName == FirstNameProperty.PropertyName)
        {
            // Whichever name arrives first still yields a two-part string: FirstName "Ann" with no
            // LastName gives "Ann ", and when LastName "Lee" arrives the other branch writes "Ann
            // Lee".
            var last = String.IsNullOrEmpty(LastName) ? "" : LastName;
            _FullName.Text = FirstName + " " + last;
            // The initials depend on the names, so the picture slot is rebuilt even when only a
            // name changed.
            SetupPFP();
        }
        else if (propertyName == LastNameProperty.PropertyName)
        {
            var first = String.IsNullOrEmpty(FirstName) ? "" : FirstName;
            _FullName.Text = first + " " + LastName;
            SetupPFP();
        }
        else if (propertyName == CompanyProperty.PropertyName)
        {
            _Company.Text = Company;
        }
        else if (propertyName == ProfileImageProperty.PropertyName)
        {
            SetupPFP();
        }

    }

    /// <summary>
    /// Decides what occupies index 0 of the stack. Removing both borders first means only one of
    /// them is present afterwards, whichever was shown before.
    /// </summary>
    private void SetupPFP()
    {
        _ContentLayout.Remove(_ImagePlaceholderLayout);
        _ContentLayout.Remove(_ProfileImageHolder);
		ImageSource src;
		// A set picture wins over initials, and the early return keeps the placeholder out of the
		// layout.
		if (ProfileImage is not null && (src = ProfileImage) != null)
		{

			_ProfileImage.Source = src;
			_ContentLayout.Insert(0, _ProfileImageHolder);
            return;
		}

		// Null names become empty strings so that their Length can be tested.
		string firstname = FirstName ?? "", lastname = LastName ?? "";
		if (firstname.Length > 0 && lastname.Length > 0)
		{
			// For "Ann" and "Lee" this shows a bold "A L". If either name is empty, the label
			// keeps its previous text and the placeholder is still inserted below.
			_ImagePlaceHolder.Text = $"<b>{firstname[0]} {lastname[0]}</b>";

		}
		_ContentLayout.Insert(0, _ImagePlaceholderLayout);
	}

}
