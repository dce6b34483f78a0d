/*
 * Holds one recorded video coaching session as a SQLite row, with change-notifying properties
 * generated from each field marked ObservableProperty. Only the video and audio file names are
 * stored; their full paths are built when read, from the app's data directory, and are kept out of
 * the table.
 */
using System;
using System.IO;
using Aspire.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Storage;
using SQLite;
namespace Aspire.Common.Models
{
    public partial class VideoCoachingResult:ObservableObject,IBaseModel
    {
        /// <summary>
        /// The attributes are placed on the generated Id property rather than the field, so
        /// sqlite-net treats that property as the auto-incrementing primary key.
        /// </summary>
        [ObservableProperty]
        [property: PrimaryKey, AutoIncrement]
        public int id;

        [ObservableProperty]
        public int decRosterID;

        [ObservableProperty]
        public string sessionName = string.Empty;

        [ObservableProperty]
        public string videoFilename = string.Empty;

        [ObservableProperty]
        public string audioFilename = string.Empty;


        [ObservableProperty]
        public DateTime recordedOn = DateTime.Now;

        [ObservableProperty]
        public int score = 1000;


        [ObservableProperty]
        public string transcription = string.Empty;


        [ObservableProperty]
        public int timesSpokeTooLoud;


        [ObservableProperty]
        public int timesSpokeTooLow;

        [ObservableProperty]
        public int wordPerMinute;

        [ObservableProperty]
        public int includedWordCount;


        [ObservableProperty]
        public int excludedWordCount;


        [ObservableProperty]
        public int timesGazeMovedAway;

        [ObservableProperty]
        public bool wpmPenaltyApplied;


        [ObservableProperty]
        public bool gazeEnabled = true;


        [ObservableProperty]
        public bool volumeEnabled = true;


        [ObservableProperty]
        public bool wpmEnabled = true;


        [ObservableProperty]
        public int expectedWPM;


        [ObservableProperty]
        public bool inclusionEnabled = true;


        [ObservableProperty]
        public bool exclusionEnabled = true;
		/// <summary>
		/// Ignore keeps this computed path out of the table; the path is rebuilt from the stored
		/// file name each time it is read.
		/// </summary>
		[Ignore]
		public string VideoPath => Path.Combine(FileSystem.AppDataDirectory, VideoFilename);
		[Ignore]
		public string AudioPath => Path.Combine(FileSystem.AppDataDirectory, AudioFilename);
	}
}
