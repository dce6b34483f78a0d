/*
 * Holds the user's display preferences as an observable object: a dark-mode flag, two placeholder
 * strings, the current language and the list of available cultures. The CommunityToolkit source
 * generator turns each [ObservableProperty] field into a property that raises change
 * notifications. Cultures is derived from AvailableCultures on every read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
 using System;
#pragma warning disable CA1507 // Use nameof to express symbol names
#pragma warning disable CA1305 // Specify IFormatProvider
 namespace Aspire.Common.Models;

#nullable enable
public partial class AspireUserPreferences : ObservableObject
{
    public bool IsDarkModeOn { get; set; } = false;
    
    /// <summary>
    /// The generator produces a DarkModePlaceholder property from this field, and that property
    /// raises PropertyChanged when it is set.
    /// </summary>
    [ObservableProperty]
    public string darkModePlaceholder = "";
    
    [ObservableProperty]
    public string languagePlaceholder = "";
    public string CurrentLanguage { get; set; }= "";
    
    public  List<UserLanguage> AvailableCultures { get; set; } = new();

    /// <summary>
    /// Builds a new list from each culture's Description on every read, in the order of
    /// AvailableCultures. An empty AvailableCultures gives an empty list, and edits to the returned
    /// list do not reach AvailableCultures.
    /// </summary>
    public List<string> Cultures
    {
        get
        {
            List<string> cultures = new();
            AvailableCultures.ForEach(culture =>
            {
                cultures.Add(culture.Description);
            });
            return cultures;
            
        }
    }
}
