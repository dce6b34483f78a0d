/*
 * Builds a profile page as an ordered collection of typed content items (a user header, a skills
 * list, a row of three action buttons, then twelve text entries) and drives editing of those
 * entries. SetupContent fetches the user, copies each property into its entry model, then wires
 * every entry's text-change callback to write straight back into the fetched user object, so edits
 * change _user in place. The pen/check button toggles the entries between read-only and editable;
 * confirming sends that same _user to the profile service and, on success, reloads the fields from
 * it. The photo and sign-out buttons only forward to actions the host sets, and the pending-task
 * count is fetched off the UI thread and handed back on the main thread.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using static Aspire.Common.Utilities.ColorUtils;

namespace Aspire.Common.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// SetupContent clears and refills this collection; the order of its Add calls is the order
        /// of the items, each tagged with a ProfileContentType and carrying the model for that
        /// item.
        /// </summary>
        public ObservableCollection<ProfileContent> PageContent { get; set; } = new ObservableCollection<ProfileContent>();

        public readonly IProfileService ProfileService;

        /// <summary>
        /// Filled from the user's comma-separated Skills string; this same list instance is handed
        /// to the Skills content item as its model.
        /// </summary>
        private List<string> Skills = new List<string>();
        private AspireUser? _user = null;

        /// <summary>
        /// Every entry model starts read-only, so the page opens in view mode until the edit button
        /// unlocks them.
        /// </summary>
        private AnnotatedLabelModel _firstNameModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _lastNameModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _emailModel = new AnnotatedLabelModel { KeyboardType = Keyboard.Email, IsReadOnly = true };
        private AnnotatedLabelModel _usernameModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _countryModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _cityModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _stateModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _zipModel = new AnnotatedLabelModel { KeyboardType = Keyboard.Numeric, IsReadOnly = true };
        private AnnotatedLabelModel _phoneModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _titleModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _departmentModel = new AnnotatedLabelModel { IsReadOnly = true };
        private AnnotatedLabelModel _propertyModel = new AnnotatedLabelModel { IsReadOnly = true };

        private readonly IPendingTasksService _pendingTasksService;

        /// <summary>
        /// Built once in the constructor and reused each time SetupContent rebuilds the page, so
        /// the edit button keeps its pen or check state across rebuilds unless ResetEditButton is
        /// called.
        /// </summary>
        FABModel _profilePictureAction, _editProfileAction, _logoutAction;
        /// <summary>
        /// Set by the host page; each is invoked with a null-conditional call, so a button whose
        /// action was never assigned does nothing.
        /// </summary>
        public Action TakeProfPic, LogOut;

        public ProfileViewModel(IProfileService profileService, IPendingTasksService pendingTasksService)
        {
            ProfileService = profileService;
            _pendingTasksService = pendingTasksService;
            _usernameModel.IsReadOnly = true;

            _profilePictureAction = new FABModel
            {
                Style = FABType.Small,
                Icon = IconSet.fas_Camera,
                BackgroundColor = AppColor("CaldanexBlue"),
                ForegroundColor = Colors.White,
                Clicked = TakeProfilePicture
            };
            _editProfileAction = new FABModel
            {
                Style = FABType.Small,
                Icon = IconSet.fas_Pen,
                BackgroundColor = AppColor("CaldanexBlue"),
                ForegroundColor = Colors.White,
                Clicked = EditProfile
            };
            _logoutAction = new FABModel
            {
                Style = FABType.Small,
                Icon = IconSet.fas_Right_From_Bracket,
                BackgroundColor = AppColor("BerryRed"),
                ForegroundColor = Colors.White,
                Clicked = (model) => { LogOut?.Invoke(); }
            };
            // Fills placeholders and the sign-out label before the first SetupContent; it can be
            // called again later to refresh the localized texts.
            UpdateTitles();
        }

        /// <summary>
        /// Only the sign-out button gets a text label here; the photo and edit buttons show just
        /// their icons.
        /// </summary>
        public void UpdateTitles()
        {
            _firstNameModel.Placeholder = LangService["FirstName"];
            _lastNameModel.Placeholder = LangService["LastName"];
            _emailModel.Placeholder = LangService["Email"];
            _usernameModel.Placeholder = LangService["Username"];
            _countryModel.Placeholder = LangService["Country"];
            _cityModel.Placeholder = LangService["City"];
            _stateModel.Placeholder = LangService["State"];
            _zipModel.Placeholder = LangService["PostalCode"];
            _phoneModel.Placeholder = LangService["PhoneNumber"];
            _titleModel.Placeholder = LangService["Title"];
            _propertyModel.Placeholder = LangService["Property"];
            _departmentModel.Placeholder = LangService["Department"];
            _logoutAction.Text = LangService["SignOut"];
        }

        public void UpdateColors()
        {
        }

        /// <summary>
        /// The current mode is read from the button's own icon: pen means view mode and moves to
        /// editing, check means edit mode and saves; any other icon leaves everything unchanged.
        /// </summary>
        async void EditProfile(FABModel model)
        {
            if (model.Icon == IconSet.fas_Pen)
            {
                //Edit Mode
                model.Icon = IconSet.fas_Check;
                model.BackgroundColor = Colors.Green;
                EnableAllEntries();
            }
            else if (model.Icon == IconSet.fas_Check)
            {
                //Save and Exit
                model.Icon = IconSet.fas_Pen;
                // The button is switched back to view mode before the save finishes and flipped
                // back to the check state below if the service reports failure.
                model.BackgroundColor = AppColor("CaldanexBlue");
                //Save Here
                if (!await ProfileService.SaveUser(_user ?? new AspireUser()))
                {
                    // not saved: the edits stay in the fields, still open to edit
                    model.Icon = IconSet.fas_Check;
                    model.BackgroundColor = Colors.Green;
                    // On failure the entries are left unlocked and the method returns before the
                    // lock, message and reload steps.
                    await Application.Current.MainPage.DisplayAlert(LangService["Error"], LangService["ErrorSavingProfile"], LangService["OK"]);
                    return;
                }
                // Entries are locked again only after the save succeeds.
                DisableAllEntries();
                // Posts the message from the main thread under this view model's name, the key
                // "updated-profile-picture" and an empty object payload, for whatever subscribers
                // listen on that key.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    AppMessagingService.Send(nameof(ProfileViewModel), "updated-profile-picture", new object());
                });
                // Reloads the user from the service so the entries show the stored values rather
                // than the typed text.
                await UpdateFields();
            }
        }

        void TakeProfilePicture(FABModel model)
        {
            TakeProfPic?.Invoke();
        }

        /// <summary>
        /// The username entry is not touched here or in EnableAllEntries, so it stays read-only in
        /// both modes.
        /// </summary>
        public void DisableAllEntries()
        {
            _firstNameModel.IsReadOnly = true;
            _lastNameModel.IsReadOnly = true;
            _emailModel.IsReadOnly = true;
            _countryModel.IsReadOnly = true;
            _cityModel.IsReadOnly = true;
            _stateModel.IsReadOnly = true;
            _zipModel.IsReadOnly = true;
            _phoneModel.IsReadOnly = true;
            _titleModel.IsReadOnly = true;
            _propertyModel.IsReadOnly = true;
            _departmentModel.IsReadOnly = true;
        }

        void EnableAllEntries()
        {
            _firstNameModel.IsReadOnly = false;
            // Asks the first-name entry to take focus through its FocusEntry callback, if the view
            // has set one.
            _firstNameModel.FocusEntry?.Invoke();
            _lastNameModel.IsReadOnly = false;
            _emailModel.IsReadOnly = false;
            _countryModel.IsReadOnly = false;
            _cityModel.IsReadOnly = false;
            _stateModel.IsReadOnly = false;
            _zipModel.IsReadOnly = false;
            _phoneModel.IsReadOnly = false;
            _titleModel.IsReadOnly = false;
            _propertyModel.IsReadOnly = false;
            _departmentModel.IsReadOnly = false;
        }

        /// <summary>
        /// Handlers are assigned with = rather than +=, so calling SetupContent again replaces them
        /// instead of stacking duplicates; each reads the _user field when it runs, so after
        /// UpdateFields swaps in a new user object the edits go to that new object.
        /// </summary>
        void SetupEventListener()
        {
            if (_user == null) return;
            _firstNameModel.TextHasChanged = (_, newVal) => { _user.FirstName = newVal; };
            _lastNameModel.TextHasChanged = (_, newVal) => { _user.LastName = newVal; };
            _emailModel.TextHasChanged = (_, newVal) => { _user.Email = newVal; };
            _usernameModel.TextHasChanged = (_, newVal) => { _user.UserName = newVal; };
            _countryModel.TextHasChanged = (_, newVal) => { _user.Country = newVal; };
            _cityModel.TextHasChanged = (_, newVal) => { _user.City = newVal; };
            _stateModel.TextHasChanged = (_, newVal) => { _user.State = newVal; };
            _zipModel.TextHasChanged = (_, newVal) => { _user.PostalCode = newVal; };
            _phoneModel.TextHasChanged = (_, newVal) => { _user.PhoneNumber = newVal; };
            _titleModel.TextHasChanged = (_, newVal) => { _user.Title = newVal; };
            _propertyModel.TextHasChanged = (_, newVal) => { _user.Property = newVal; };
            _departmentModel.TextHasChanged = (_, newVal) => { _user.Department = newVal; };
        }

        async Task UpdateFields()
        {
            // Refreshes only the entry texts; PageContent and the skills list are left as they
            // were.
            _user = await ProfileService.GetUser();
            _firstNameModel.Text = _user.FirstName;
            _lastNameModel.Text = _user.LastName;
            _emailModel.Text = _user.Email;
            _usernameModel.Text = _user.UserName;
            _countryModel.Text = _user.Country;
            _cityModel.Text = _user.City;
            _stateModel.Text = _user.State;
            _zipModel.Text = _user.PostalCode;
            _phoneModel.Text = _user.PhoneNumber;
            _titleModel.Text = _user.Title;
            _propertyModel.Text = _user.Property;
            _departmentModel.Text = _user.Department;
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; the header item is added before the
        /// user fetch and every other item after it returns.
        /// </summary>
        public async void SetupContent()
        {
            PageContent.Clear();
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.UserHeader });
            _user = await ProfileService.GetUser();
            Skills.Clear();
            try
            {
                // The string is split on commas with empty pieces dropped but not trimmed, e.g.
                // "C#, SQL,,Excel" gives "C#", " SQL" and "Excel"; any exception here, such as a
                // null Skills value, is swallowed and the page is built with whatever was added.
                foreach (string skill in _user.Skills.Split(",", StringSplitOptions.RemoveEmptyEntries))
                {
                    Skills.Add(skill);
                }
            }
            catch { }
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Skills, ContentModel = Skills });

            // A new list is built on each call, but it holds the same three button models created
            // in the constructor.
            var actionCollection = new List<FABModel>();
            actionCollection.Add(_profilePictureAction);
            actionCollection.Add(_editProfileAction);
            actionCollection.Add(_logoutAction);
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Actions, ContentModel = actionCollection });
            _firstNameModel.Text = _user.FirstName;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _firstNameModel });
            _lastNameModel.Text = _user.LastName;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _lastNameModel });
            _emailModel.Text = _user.Email;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _emailModel });
            _usernameModel.Text = _user.UserName;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _usernameModel });
            _countryModel.Text = _user.Country;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _countryModel });
            _cityModel.Text = _user.City;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _cityModel });
            _stateModel.Text = _user.State;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _stateModel });
            _zipModel.Text = _user.PostalCode;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _zipModel });
            _phoneModel.Text = _user.PhoneNumber;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _phoneModel });
            _titleModel.Text = _user.Title;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _titleModel });
            _departmentModel.Text = _user.Department;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _departmentModel });
            _propertyModel.Text = _user.Property;
            PageContent.Add(new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = _propertyModel });
            // Wired last, once _user holds the freshly fetched user and every entry text has been
            // set.
            SetupEventListener();
        }

        /// <summary>
        /// Only restores the edit button to its view-mode look; the entries' read-only state is not
        /// changed here.
        /// </summary>
        public void ResetEditButton()
        {
            _editProfileAction.Icon = IconSet.fas_Pen;
            _editProfileAction.BackgroundColor = AppColor("CaldanexBlue");
        }

        /// <summary>
        /// The count is fetched on a thread-pool task and completion runs on the main thread; if
        /// the service call throws, the task ends and completion is never called.
        /// </summary>
        public void GetPendingTasks(Action<int> completion)
        {
            Task.Run(async () =>
            {
                var taskCount = await _pendingTasksService.GetCountOfPendingTasks();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    completion(taskCount);
                });
            });
        }
    }
}
