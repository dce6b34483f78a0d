// Stands in for CommunityToolkit.Maui.Markup.GridExtensions: a child's row, column and spans in its Grid.
namespace CommunityToolkit.Maui.Markup;

public static class GridExtensions
{
	public static TBindable Row<TBindable>(this TBindable bindable, int row) where TBindable : BindableObject
	{
		Grid.SetRow(bindable, row);
		return bindable;
	}

	public static TBindable Column<TBindable>(this TBindable bindable, int column) where TBindable : BindableObject
	{
		Grid.SetColumn(bindable, column);
		return bindable;
	}

	public static TBindable RowSpan<TBindable>(this TBindable bindable, int span) where TBindable : BindableObject
	{
		Grid.SetRowSpan(bindable, span);
		return bindable;
	}

	public static TBindable ColumnSpan<TBindable>(this TBindable bindable, int span) where TBindable : BindableObject
	{
		Grid.SetColumnSpan(bindable, span);
		return bindable;
	}
}
