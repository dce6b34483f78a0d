/*
 * Builds a card showing an instructor's photo, name, role and email, laid out in a padded rounded
 * border. Each constructor creates the same child views and then calls UI, which binds them to the
 * BindingContext and assembles the layout. Setting the Instructor property makes it the
 * BindingContext; setting ContentColor or BGColor restyles the card. Both Instructor and
 * ContentColor changes run the default-image check, which swaps a placeholder file name for a
 * tinted icon.
 */
using Aspire.Common.Models;
using Aspire.Common.Utilities;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;

namespace Aspire.Common.Views;

public class InstructorView : ContentView
{
    private Border _contentBacking;
    private Image _instructorImage;
    private Label _instructorName;
    private Label _role;
    private Label _email;

    /// <summary>
    /// The key given here becomes PropertyName, which OnPropertyChanged compares against to tell
    /// which property changed.
    /// </summary>
    public static readonly BindableProperty InstructorProperty = BindableProperty.Create(nameof(InstructorProperty), typeof(Instructor), typeof(InstructorView), null, BindingMode.OneWay);
    public Instructor Instructor
    {
        get { return (Instructor)GetValue(InstructorProperty); }
        set { SetValue(InstructorProperty, value); }
    }

    public static readonly BindableProperty BGColorProperty = BindableProperty.Create(nameof(BGColorProperty), typeof(Color), typeof(InstructorView), null, BindingMode.OneWay);
    public Color BGColor
    {
        get { return (Color)GetValue(BGColorProperty); }
        set { SetValue(BGColorProperty, value); }
    }

    public static readonly BindableProperty ContentColorProperty = BindableProperty.Create(nameof(ContentColorProperty), typeof(Color), typeof(InstructorView), null, BindingMode.OneWay);
    public Color ContentColor
    {
        get { return (Color)GetValue(ContentColorProperty); }
        set { SetValue(ContentColorProperty, value); }
    }

    /// <summary>
    /// Only the binding context is set here. The default-image check runs later, when Instructor or
    /// ContentColor is set.
    /// </summary>
    public InstructorView(Instructor instructor)
    {
        _contentBacking = new Border
        {
            Stroke = Colors.Transparent,
            StrokeShape = new RoundRectangle { CornerRadius = RUtils.GetInt("CardCornerRadius") },
            Padding = new Thickness(8)
        };

        _instructorImage = new Image
        {
            HeightRequest = 90,
            WidthRequest = 90,
            Aspect = Aspect.AspectFill
        };

        _instructorName = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 1,
        };

        _role = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.None,
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 1,
        };

        _email = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.None,
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 1,
        };

        BindingContext = instructor;

        UI();
    }

    /// <summary>
    /// Used when no instructor is known at construction. The Instructor property supplies the data
    /// later, which also sets the BindingContext.
    /// </summary>
    public InstructorView()
    {
        _contentBacking = new Border
        {
            Stroke = Colors.Transparent,
            StrokeShape = new RoundRectangle { CornerRadius = RUtils.GetInt("CardCornerRadius") },
            Padding = new Thickness(8)
        };

        _instructorImage = new Image
        {
            HeightRequest = 90,
            WidthRequest = 90,
            Aspect = Aspect.AspectFill
        };

        _instructorName = new Label
        {
            FontSize = 14,
            FontAttributes = FontAttributes.Bold,
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 1,
        };

        _role = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.None,
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 1,
        };

        _email = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.None,
            HorizontalTextAlignment = TextAlignment.Center,
            MaxLines = 1,
        };

        UI();
    }

    /// <summary>
    /// The bindings resolve against the current BindingContext. Whenever OnPropertyChanged replaces
    /// that context, the labels and image update without being rebuilt.
    /// </summary>
    private void UI()
    {
        _instructorImage.SetBinding(Image.SourceProperty, "Image");
        _instructorName.SetBinding(Label.TextProperty, "name");
        _role.SetBinding(Label.TextProperty, "Role");
        _email.SetBinding(Label.TextProperty, "Email");

        _contentBacking.Content = new VerticalStackLayout
        {
            Children =
                {
                    new Border
                    {
                        // A corner radius of 45 on the 90 by 90 image rounds it into a circle,
                        // because 90 / 2 = 45.
                        Stroke = Colors.Transparent,
                        StrokeShape = new RoundRectangle {CornerRadius = 45},
                        BackgroundColor = Colors.Transparent,
                        Padding = new Thickness(0),
                        Margin = new Thickness(0),
                        Content = _instructorImage
                    },
                    _instructorName,
                    _role,
                    _email
                }
        };

        Content = _contentBacking;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        // Each branch compares against the PropertyName that SetValue reports for that bindable
        // property, so other property changes fall through untouched.
        if(propertyName == InstructorProperty.PropertyName)
        {
            BindingContext = Instructor;
            DealWithDefaultImage(Instructor);
        }
        else if(propertyName == ContentColorProperty.PropertyName)
        {
            _instructorName.TextColor = ContentColor;
            _role.TextColor = ContentColor;
            _email.TextColor = ContentColor;

            // Runs again so a placeholder icon is regenerated in the new ContentColor. Without it,
            // the icon would keep the colour it was drawn with.
            DealWithDefaultImage((Instructor)BindingContext);
        }
        else if(propertyName == BGColorProperty.PropertyName)
        {
            // Only the outer backing is coloured; the inner image border stays transparent.
            _contentBacking.BackgroundColor = BGColor;
        }
    }

    private void DealWithDefaultImage(Instructor instructor)
    {
        // With no instructor, nothing is shown to replace, so the image keeps its current source.
        if (instructor == null)
        {
            return;
        }

        // The placeholder file name is replaced by a solid user icon drawn at size 48 in
        // ContentColor. If ContentColor is not yet set, the icon is drawn with a null colour until
        // ContentColor arrives.
        if (instructor.Image == "account_circle_outline.png")
        {
            _instructorImage.Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Circle_User, ContentColor, 48);
            _instructorImage.VerticalOptions = LayoutOptions.Center;
            _instructorImage.HorizontalOptions = LayoutOptions.Center;
        }
        else
        {
            // Assigning Source directly in the placeholder branch replaces the binding, so it is
            // applied again here. This lets the image follow the instructor's Image value once
            // more.
            _instructorImage.SetBinding(Image.SourceProperty, "Image");
            _instructorImage.Aspect = Aspect.AspectFill;
        }
    }
}
