/*
 * Holds view-model state for a labeled text entry and a simple announcement record. The marked
 * fields get change-notifying properties from the CommunityToolkit source generator. The Action
 * fields are callback slots that an owner fills in.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;

namespace Aspire.Common.Models;

public partial class AnnotatedLabelModel : ObservableObject
{
    [ObservableProperty]
    public string placeholder = string.Empty;

    [ObservableProperty]
    public Keyboard keyboardType = Keyboard.Default;

    [ObservableProperty]
    public bool isPassword = false;

    [ObservableProperty]
    public bool isTextPredictionOn = false;

    [ObservableProperty]
    public string text = string.Empty;

    [ObservableProperty]
    public Color textColor = Colors.White;

    [ObservableProperty]
    public bool isReadOnly = false;

    public Action? FocusEntry;
    public Action? UnfocusEntry;

    public Action<string, string>? TextHasChanged;
    public Action? TextHasHardReset;
    /// <summary>
    /// Has the TextChanged event shape, so it can be attached to an input view's event. It forwards
    /// the old and new text and does nothing while no callback is set.
    /// </summary>
    public void TextChanged(object sender, TextChangedEventArgs e)
    {
        TextHasChanged?.Invoke(e.OldTextValue, e.NewTextValue);
    }

    public void TextHardReset(object sender, EventArgs e)
    {
        TextHasHardReset?.Invoke();
    }
}

public class Announcement
{
    public int pkAnnounceID { get; set; }
    public string Style { get; set; } = "";
    public string strTitle { get; set; } = "";
    public string strMessage { get; set; } = "";
}
