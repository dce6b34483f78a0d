/*
 * Stores a named speech text with the time it was added, as a SQLite row whose Id the database
 * assigns on insert.
 */
using System;
using Aspire.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using SQLite;

namespace Aspire.Common.Models
{
    public partial class WrittenSpeech:ObservableObject, IBaseModel
    {
        [ObservableProperty]
        [property: AutoIncrement, PrimaryKey]
        public int id;

        [ObservableProperty]
        public int decRosterID;


        [ObservableProperty]
        public string name = string.Empty;


        [ObservableProperty]
        public string content = string.Empty;


        /// <summary>
        /// Defaults to the local time when the object is constructed.
        /// </summary>
        [ObservableProperty]
        public DateTime addedOn = DateTime.Now;
    }
}
