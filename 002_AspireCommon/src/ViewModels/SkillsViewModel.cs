/*
 * Holds the skills shown while a user's skills are edited. ApplyQueryAttributes takes the user
 * from the navigation parameters and fills SelectedSkills from the user's comma-separated Skills
 * string. FetchSkills clears SkillsCached and refills it from a list built in a background task.
 * FilterSkills then copies the cached skills that match the search into the bound Skills
 * collection.
 */
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Aspire.Common.ViewModels;

public partial class SkillsViewModel : BaseViewModel, IQueryAttributable
{
    private readonly IProfileService _profileService;
    [ObservableProperty]
    private AspireUser? currentUser;

    public List<string> SkillsCached { get; set; }
    public ObservableCollection<string> Skills { get; set; }
    public ObservableCollection<string> SelectedSkills { get; set; }

    public SkillsViewModel(IProfileService profileService)
    {
        _profileService = profileService;
        SkillsCached = new List<string>();
        Skills = new ObservableCollection<string>();
        SelectedSkills = new ObservableCollection<string>();
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.ContainsKey("AspireUser"))
        {
            var user = (AspireUser)query["AspireUser"];
            if (user != null)
            {
                CurrentUser = user;
                // The text "a,b" gives two selected skills. Parts are not trimmed, so "a, b" keeps
                // the leading space in " b". Entries are appended to whatever SelectedSkills
                // already holds.
                var skills = user.Skills.Split(",");
                foreach (var skill in skills)
                    SelectedSkills.Add(skill);
            }
        }
    }

    public void FetchSkills()
    {
        SkillsCached.Clear();
        Task.Run(() =>
        {
            List<string> skills = new List<string>();
            // Changes to SkillsCached and to the bound Skills collection are sent to the main
            // thread rather than made on the background task.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                skills.ForEach(skill => SkillsCached.Add(skill));
                FilterSkills();
            });
        });
    }

    /// <summary>
    /// Rebuilds Skills from the cache on every call. An empty search restores every cached skill.
    /// Otherwise the match is a case-insensitive substring test, so "py" matches "Python".
    /// </summary>
    public void FilterSkills(string search = "")
    {
        Skills.Clear();
        if (string.IsNullOrEmpty(search))
        {
            SkillsCached.ForEach(Skills.Add);
            return;
        }

        var loweredSearch = search.ToLower();
        SkillsCached.ForEach(skill =>
        {
            if (skill.ToLower().Contains(loweredSearch))
                Skills.Add(skill);
        });
    }
}
