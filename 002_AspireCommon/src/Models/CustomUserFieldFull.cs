
/*
 * Describes a user-defined field (type, rules, contents, options) and holds an untyped MAUIControl
 * slot for a control object attached at runtime. UpdateCustFieldsRequest pairs a roster id with
 * the list of fields being changed.
 */
namespace Aspire.Common.Models;

#nullable enable
public class CustomUserFieldFull
{
#pragma warning disable CS8632  
	/// <summary>
	/// A public field, not a property, typed as nullable object so that any control instance can be
	/// stored on the model.
	/// </summary>
	public object? MAUIControl;
#pragma warning restore CS8632
	public int pkCustomFieldID { get; set; }
	public string strName { get; set; } = string.Empty;
	public int intType { get; set; }
	public bool bitIsRequired { get; set; }
	public string dispType { get; set; } = string.Empty;
	public string strContents { get; set; } = string.Empty;
	public bool bitReadOnly { get; set; }
	public int isEditable { get; set; }
	public int intEditType { get; set; }
	public int intStatus { get; set; }
	public string strSource { get; set; } = string.Empty;
	/// <summary>
	/// intBehavior is a string, despite its int prefix.
	/// </summary>
	public string intBehavior { get; set; }= string.Empty;
	public string strBehavior { get; set; }= string.Empty;
	public string strOpts { get; set; }= string.Empty;
}

public class UpdateCustFieldsRequest
{
	public int RosterID { get; set; }
	public List<CustomUserFieldFull> FieldsBeingUpdated { get; set; } = new();
}
