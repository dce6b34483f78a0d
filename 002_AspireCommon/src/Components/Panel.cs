namespace Aspire.Common.Components;

/// <summary>A plain layout panel (named by TrainingSearchView's alias; no member of it is used).</summary>
public class Panel : Grid
{
}
