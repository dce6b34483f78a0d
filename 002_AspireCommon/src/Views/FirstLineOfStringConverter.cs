/*
 * Binding converter that shortens text for display to at most 30 characters plus an ellipsis.
 */
using System.Globalization;
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Utilities;

namespace Aspire.Common.Views;

public class FirstLineOfStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The default result is the value followed by "...", so "Hello" becomes "Hello..." and
        // null becomes "...".
        string result = $"{value}...";
        if (value is string str && !string.IsNullOrEmpty(str) && str.Length > 30)
        {
            // For longer text, the first 30 characters are kept, trimmed, and stripped of
            // newlines.
            result = str.Substring(0, 30).Trim().Replace("\n", "") + "...";
        }

        return result;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
