// Stands in for CommunityToolkit.Maui.Markup.GridRowsColumns: row and column definitions written as lists of sizes.
namespace CommunityToolkit.Maui.Markup;

public static class GridRowsColumns
{
	public static GridLength Auto => GridLength.Auto;

	public static GridLength Star => GridLength.Star;

	public static GridLength Stars(double value) => new(value, GridUnitType.Star);

	public static class Rows
	{
		public static RowDefinitionCollection Define(params GridLength[] heights) =>
			new(heights.Select(height => new RowDefinition(height)).ToArray());
	}

	public static class Columns
	{
		public static ColumnDefinitionCollection Define(params GridLength[] widths) =>
			new(widths.Select(width => new ColumnDefinition(width)).ToArray());
	}
}
