/*
 * Keeps one persisted settings record. FetchSettings loads the first stored row, or inserts
 * defaults when there is none. It then subscribes to that object's property changes, so each later
 * edit writes the whole record back through Update. Edits are only persisted after FetchSettings
 * has run.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels;

public partial class VideoCoachingSettingsViewModel : ObservableObject
{
    [ObservableProperty] public VideoCoachingSettings settings = new();

    public async Task Insert(VideoCoachingSettings settings)
    {
        // The bound property is set before the insert is awaited, so the UI shows the new settings
        // right away.
        Settings = settings;
        await DatabaseService.Current.Insert(settings);
    }

    public async Task FetchSettings()
    {
        // fetch or insert settings
        var fetchSettings = (await DatabaseService.Current.Get<VideoCoachingSettings>()).FirstOrDefault();
        if (fetchSettings is null)
        {
            Settings = new VideoCoachingSettings();
            await Insert(Settings);
        }
        else
        {
            Settings = fetchSettings;
        }
        
        // The subscription is made after either branch, so edits to freshly inserted defaults are
        // saved as well.
        Settings.PropertyChanged += SettingsChanged;
    }

    /// <summary>
    /// Runs as an event handler and starts one full-record update for every changed property.
    /// </summary>
    private async void SettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        await UpdateSettings();
    }
    
    public async Task UpdateSettings()
    {
        await DatabaseService.Current.Update<VideoCoachingSettings>(Settings);
    }
}
