/*
 * Popup sheet showing a title, a description and action buttons. The caller fills in the text,
 * then awaits AwaitSelection, which shows the popup and returns the chosen action string. A
 * clicked button's AutomationId is used as an index into _actions, and its entry becomes the
 * result.
 */
using CommunityToolkit.Maui.Views;
using System.Diagnostics.CodeAnalysis;

namespace Aspire.Common.Views.Base;

public partial class NanoAspSheet : Popup
{
    #region Class Members and CTOR
    private Label _titleLabel;
   
    private string[] _actions;

    public NanoAspSheet()
	{
		InitializeComponent();
        _titleLabel = new Label();
        _actions = new string[10];
    }
    #endregion

    #region Class Methods

    [Obsolete]

    public void UpdateNanoAspSheetText(string title, string description, string actionOne, string actionTwo)
	{
        // Starts a new 10-slot array with only the two action texts, at index 0 and 1.
        _actions = new string[10];
        TitleLabel.Text = title;
        DescriptionLabel.Text = description;
        FirstActionButton.Text = actionOne;
        SecondActionButton.Text = actionTwo;
        _actions[0] = actionOne;
        _actions[1] = actionTwo;
    }

    public void UpdateNanoAspSheetText(string title, string description, string actionOne, string actionTwo, string[] actions)
    {
        UpdateNanoAspSheetText(title, description, actionOne, actionTwo);
        // The caller's array replaces the default, so button AutomationIds index into it.
        _actions = actions;

        SeconButtonRow.Height = 65;
    }

    public async Task<string> AwaitSelection()
	{
        var result = await this.ShowPopupAsync<NanoAspSheetClosedArgs>();

        // Returns null when the sheet closes without a result.
        return result.Result?.Result;
    }

    private void OnButtonClicked(object? sender, EventArgs e)
	{
        var buttonid = ((Button)sender).AutomationId;
        if (!String.IsNullOrWhiteSpace(buttonid))
		{
            // For example, an AutomationId of "1" returns _actions[1]. A non-numeric id throws
            // FormatException, and an index past the array throws IndexOutOfRangeException.
            Close(new NanoAspSheetClosedArgs(_actions[int.Parse(buttonid)].ToString()));
        }
        else
		{
            // A blank AutomationId closes with no result, so AwaitSelection yields null.
            Close();
		}
	}
    #endregion Class Methods
}


public record NanoAspSheetClosedArgs(string Result);
