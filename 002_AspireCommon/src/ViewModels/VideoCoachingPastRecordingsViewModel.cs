/*
 * Loads stored video coaching results from the database into a bindable list and offers three
 * popup actions for each item: play the recorded video, show the transcription, or delete the
 * session. Deleting removes the database row first, then the list entry, then the video and audio
 * files if they exist, and finally recomputes the empty-state flag. Any exception is logged and
 * swallowed, so the steps after the failing one are skipped. GetPastSessions replaces the whole
 * collection, so it has to run before the list shows anything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;
using File = System.IO.File;

namespace Aspire.Common.ViewModels;

public partial class VideoCoachingPastRecordingsViewModel : ObservableObject
{
    /// <summary>
    /// GetPastSessions reassigns this wholesale, so a reload gives bound views a new collection
    /// instance rather than item-level change events.
    /// </summary>
    [ObservableProperty] public ObservableCollection<VideoCoachingResult> pastSessions = new ObservableCollection<VideoCoachingResult>();
    [ObservableProperty] private List<PopupAction> itemActions;
    [ObservableProperty] private bool noItemsVisible;

    public VideoCoachingPastRecordingsViewModel()
    {
        // Each action receives the tapped item as an object and does nothing unless it is a
        // VideoCoachingResult.
        ItemActions = new List<PopupAction>()
        {
            new PopupAction()
            {
                Name = LanguageService.Instance["Review Video"],
                Icon =  IconSet.fas_File_Video,
                Action = (source) =>
                {
                    if (source is VideoCoachingResult session)
                    {
                        Presenter.ViewLocalMedia(session.SessionName, LanguageService.Instance["Video Recording"],
                            session.VideoPath);
                    }
                }
            },
            new PopupAction()
            {
                Name = LanguageService.Instance["Review Transcription"],
                Icon =  IconSet.fas_Memo,
                Action = (source) =>
                {
                    if (source is VideoCoachingResult session)
                    {
                        Presenter.ViewLongText(session.SessionName, LanguageService.Instance["Transcription"],
                            session.Transcription);
                    }
                }
            },
            new PopupAction()
            {
                Name = LanguageService.Instance["Delete Session"],
                Icon =  IconSet.fas_Trash,
                Action = async (source) =>
                {
                    if (source is VideoCoachingResult session)
                    {
                        // DeleteSession catches and logs its own errors, so this awaited call does
                        // not throw back into the popup.
                        await DeleteSession(session);
                    }
                }
            },
        };
    }

    public async Task GetPastSessions()
    {
        PastSessions = new ObservableCollection<VideoCoachingResult>(await DatabaseService.Current.Get<VideoCoachingResult>());
        // Drives the empty-state UI; for example, zero stored rows gives true.
        NoItemsVisible = PastSessions.Count == 0;
    }

    public async Task DeleteSession(VideoCoachingResult session)
    {
        try
        {
            // The database delete comes first; if it throws, the item stays in the list and its
            // files stay on disk.
            await DatabaseService.Current.Delete<VideoCoachingResult>(session);
            PastSessions.Remove(session);
            // File.Exists returns false for a null, empty or missing path, so such sessions skip
            // the file delete.
            if (File.Exists(session.VideoPath))
            {
                File.Delete(session.VideoPath);
            }
            
            if (File.Exists(session.AudioPath))
            {
                File.Delete(session.AudioPath);
            }
            
            
            // Recomputed after removal so that deleting the last session shows the empty state.
            NoItemsVisible = PastSessions.Count == 0;
        }
        catch (Exception ex)
        {
            AppLogger.LogError("VideoCoachingPastRecordingsViewModel", "DeleteSession", ex);
        }
    }
   
}
