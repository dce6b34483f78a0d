/*
 * Backs a floating action button as an observable model. The source generator turns each
 * [ObservableProperty] field into a notifying property (Icon, ForegroundColor, BackgroundColor,
 * Text, Style, ButtonType, Clicked). ClickedActual has the standard event-handler signature, so it
 * can be wired to a control's click event. It forwards the click to the Clicked action and passes
 * this model.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;
using Aspire.Common.Components;
using Aspire.Common.Utilities;

namespace Aspire.Common.Models;

public partial class FABModel : ObservableObject
{
    public void ClickedActual(object sender, EventArgs e)
    {
        // Does nothing when no Clicked action is set. The sender and the event args are dropped,
        // and only the model is passed on.
        Clicked?.Invoke(this);
    }
    
    [ObservableProperty] 
    public IconSet icon = IconSet.fasl_Question;
    
    [ObservableProperty]
    public Color foregroundColor = Colors.White;
    
    /// <summary>
    /// The color is looked up through ColorUtils.AppColor once, when each model is constructed.
    /// </summary>
    [ObservableProperty]
    public Color backgroundColor = ColorUtils.AppColor("CaldanexBlue");
    
    [ObservableProperty]
    public string text = string.Empty;

    [ObservableProperty] 
    public FABType style = FABType.Regular;

    [ObservableProperty] 
    public CommonButtonType buttonType = CommonButtonType.Filled;
    
    /// <summary>
    /// Gets or sets optional events.
    /// </summary>
    [ObservableProperty]
    public Action<FABModel> clicked;
}
