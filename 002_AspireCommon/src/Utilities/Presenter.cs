/*
 * Shows popups modally over the application's main page, building most of them through PageFactory
 * and two of them directly. Each method starts PushModalAsync without awaiting it, so it returns
 * before the popup appears, and the caller receives neither completion nor errors from the push.
 * Application.Current and its MainPage must already exist when these methods are called.
 */
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;

namespace Aspire.Common.Utilities
{
    public static class Presenter
    {
        /// <summary>
        /// The long-text popup is constructed here directly rather than through PageFactory.
        /// </summary>
        public static void ViewLongText(string title, string subtitle, string longText)
        {
            Application.Current.MainPage
                .Navigation
                .PushModalAsync(new ViewLongTextPopupPage(title, subtitle, longText));
        }

        public static void ViewLocalMedia(string title, string subtitle, string mediaPath)
        {
            Application.Current.MainPage
                .Navigation
                .PushModalAsync(PageFactory.ViewMedia(title, subtitle, mediaPath));
        }

        public static void ViewVideoCoachingPastRecordings()
        {
            Application.Current.MainPage
                .Navigation
                .PushModalAsync(PageFactory.VideoCoachingPastRecordings());
        }
 
        public static void ViewVideoCoachingSettings()
        {
            Application.Current.MainPage
                .Navigation
                .PushModalAsync(PageFactory.VideoCoachingSettings());
        }

        public static void EditWrittenSpeech(WrittenSpeechesViewModel viewModel, WrittenSpeech speech)
        {
            Application.Current.MainPage
                .Navigation
                .PushModalAsync(PageFactory.EditWrittenSpeech(viewModel, speech));
        }

        public static void PickSpeech(Action<WrittenSpeech> completion)
        {
            Application.Current.MainPage
                .Navigation
                .PushModalAsync(PageFactory.PickSpeech(completion));
        }

        /// <summary>
        /// discardName and discardAction default to null and are forwarded unchanged, including
        /// when null.
        /// </summary>
        public static void GetString(string title, string subtitle, string actionName, Action<string> completion, string discardName = null, Action discardAction = null)
        {
            Application.Current.MainPage
                .Navigation
                .PushModalAsync(new GetStringPopupView(
                    title,
                    subtitle,
                    actionName,
                    completion,
                    discardName,
                    discardAction
                ));
        }
    }
}
