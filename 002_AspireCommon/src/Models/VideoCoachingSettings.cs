/*
 * Defines an observable, SQLite-stored record of video coaching options tied to decRosterID, plus
 * fixed integer constants. The CommunityToolkit generator turns each [ObservableProperty] field
 * into a public property that raises change notifications.
 */
using Aspire.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace Aspire.Common.Models;

public partial class VideoCoachingSettings : ObservableObject, IBaseModel
{
    /// <summary>
    /// The property: attributes land on the generated property, making it an auto-incrementing
    /// primary key.
    /// </summary>
    [ObservableProperty] [property: AutoIncrement, PrimaryKey] public int id;
    [ObservableProperty] public int decRosterID;
    /// <summary>
    /// The initializers are the defaults for new objects: 250 pacing, expectedWMP 150, all checks
    /// enabled.
    /// </summary>
    [ObservableProperty] public int pacingMS = 250;
    [ObservableProperty] public bool gazeEnabled=true;
    [ObservableProperty] public bool volumeEnabled=true;
    [ObservableProperty] public bool wpmEnabled=true;
    [ObservableProperty] public int expectedWMP = 150;
    [ObservableProperty] public bool inclusionEnabled=true;
    [ObservableProperty] public bool exclusionEnabled=true;

    [ObservableProperty]
    public string inclusionWords = string.Empty;
    [ObservableProperty]
    public string exclusionWords = string.Empty;
}

public class VideoCoachingConsts
{
    public const int INCLUSION_PTS = 13;
    public const int EXCLUSION_PTS = 12;
    public const int WPM_PENALTY = 150;
    public const int GAZE_PENALTY = 15;
    public const int LOUD_PENALTY = 18;
    public const int LOW_PENALTY = 8;
}
