/*
 * Holds written speeches from the database in a bindable list and keeps it in step with database
 * writes. Insert and delete change the database first, then the list, and then recompute the
 * empty-state flag. The popup actions open the editor for a speech, passing this view model, or
 * delete it; a failed delete is logged and shown as a short error toast. GetSpeeches replaces the
 * list wholesale.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Aspire.Common.ViewModels
{
    public partial class WrittenSpeechesViewModel : ObservableObject
    {
        [ObservableProperty] public ObservableCollection<WrittenSpeech> speeches = new();
        [ObservableProperty] public bool noItemsUIVisible;

        [ObservableProperty] public List<PopupAction> itemActions = new();
        
        public WrittenSpeechesViewModel()
        {
            ItemActions.Add(new PopupAction()
            {
                Name = LanguageService.Instance["Edit"],
                Icon = IconSet.fas_Pen,
                Action = (item) =>
                {
                    // Items that are not a WrittenSpeech are ignored.
                    if (item is WrittenSpeech speech)
                        Presenter.EditWrittenSpeech(this, speech);
                }
            });
            
            // Delete
            ItemActions.Add(new PopupAction()
            {
                Name = LanguageService.Instance["Delete"],
                Icon = IconSet.fas_Trash,
                Action = async (item) =>
                {
                    if (item is WrittenSpeech speech)
                    {
                        try
                        {
                            // DeleteSpeech has no catch of its own, so database errors surface
                            // here.
                            await DeleteSpeech(speech);
                        }
                        catch (Exception ex)
                        {
                            AppLogger.LogError(nameof(WrittenSpeechesViewModel), nameof(DeleteSpeech), ex);
                            await Toast.Make(LanguageService.Instance["Error"], ToastDuration.Short, 14).Show();
                        }
                    }
                }
            });
        }

        public async Task InsertSpeech(WrittenSpeech speech)
        {
            await DatabaseService.Current.Insert(speech);
            // The speech is added only after the insert succeeds; a throwing insert leaves the
            // list unchanged.
            Speeches.Add(speech);
            NoItemsUIVisible = Speeches.Count == 0;
        }

        public async Task DeleteSpeech(WrittenSpeech speech)
        {
            await DatabaseService.Current.Delete(speech);
            Speeches.Remove(speech);
            // Recomputed after removal so that deleting the last speech shows the empty state.
            NoItemsUIVisible = Speeches.Count == 0;
        }
        
        public async Task UpdateSpeech(WrittenSpeech speech)
        {
            // Only the database row changes; the list and the empty-state flag are left as they
            // are.
            await DatabaseService.Current.Update(speech);
        }

        public async Task GetSpeeches()
        {
            Speeches = new ObservableCollection<WrittenSpeech>(await DatabaseService.Current.Get<WrittenSpeech>());
            NoItemsUIVisible = Speeches.Count == 0;
        }
    }
}
