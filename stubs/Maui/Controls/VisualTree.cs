// Stand-in for Microsoft.Maui's IVisualTreeElement and VisualTreeElementExtensions: the element tree as the
// screen's owner (Host, tests) walks it to show and reach what is on the screen.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui
{
	public interface IVisualTreeElement
	{
		IReadOnlyList<IVisualTreeElement> GetVisualChildren();
	}

	public static class VisualTreeElementExtensions
	{
		/// <summary>The element and everything under it, parents before children, in order.</summary>
		public static IReadOnlyList<IVisualTreeElement> GetVisualTreeDescendants(this IVisualTreeElement visualElement)
		{
			var found = new List<IVisualTreeElement>();
			void Walk(IVisualTreeElement element)
			{
				found.Add(element);
				foreach (var child in element.GetVisualChildren()) Walk(child);
			}
			Walk(visualElement);
			return found;
		}
	}
}

namespace Microsoft.Maui.Controls
{
	public abstract partial class Element : IVisualTreeElement
	{
		IReadOnlyList<IVisualTreeElement> IVisualTreeElement.GetVisualChildren() => LogicalChildren.Where(c => c != null).ToList();
	}
}
