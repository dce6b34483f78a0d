/*
 * Wraps Android's SpeechRecognizer for speech-to-text. Listen makes sure microphone permission is
 * granted, builds a new recognizer with this object as its listener and starts a free-form
 * recognition intent. The recognizer's callbacks feed ReceivedText: partial results arrive with
 * IsFinal false and the final result with IsFinal true, each carrying only the top hypothesis.
 * EndListen stops the active recognizer; the other callbacks only write debug output or do
 * nothing.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android;
using Android.OS;
using Android.Speech;
using Microsoft.Maui.ApplicationModel;
using static Aspire.Common.Services.LanguageService;
using Android.Runtime;
using Java.Util;
using Android.Content;
using System.Timers;

namespace Aspire.Common.Services.Device
{

    // Text to Speech = Java.Lang.Object
    // Speech to Text = RecognitionListenerAdapter
    public class STTService : global::Java.Lang.Object, IRecognitionListener
    {
        public event EventHandler<TextEventArgs> ReceivedText;
        public event EventHandler PermissionDenied;

        /// <summary>
        /// A single shared instance. Because Recognizer lives on the instance, each Listen through
        /// Current replaces the recognizer from the one before.
        /// </summary>
        public static STTService Current = new STTService();
        public const int VOICE = 10;

        public async Task<bool> HavePermissions()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
            return status == PermissionStatus.Granted; 
        }

        /// <summary>
        /// async void, so the outcome reaches the caller only through completion, never through an
        /// awaited result.
        /// </summary>
        public async void RequestPermissions(Action<bool> completion)
        {
            var status = await Permissions.RequestAsync<Permissions.Microphone>();
            completion.Invoke(status == PermissionStatus.Granted);
        }

        /// <summary>
        /// Null until the first Listen gets past the permission check; later calls replace it.
        /// </summary>
        public SpeechRecognizer? Recognizer { get; private set; }
       
        public async void Listen()
        {
            

            // The earlier recognizer is destroyed before a new one is created, so repeated Listen
            // calls do not leave an earlier session running.
            if (Recognizer != null)
            {
                Recognizer?.Destroy();
            }

            var status = await Permissions.CheckStatusAsync<Permissions.Microphone>();
            // Only Denied or Unknown lead to a request and then to refusal; other statuses, such
            // as Restricted, go on to recognition.
            if (status == PermissionStatus.Denied || status == PermissionStatus.Unknown)
            {
                status = await Permissions.RequestAsync<Permissions.Microphone>();
            }
            if (status == PermissionStatus.Denied || status == PermissionStatus.Unknown)
            {
                // The alert is awaited before PermissionDenied fires, so subscribers learn of the
                // denial only after the user dismisses it.
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Permissions Denied", "Microphone permissions are required to use this feature.", "Dismiss");
                PermissionDenied?.Invoke(this, EventArgs.Empty);
                return;
            }


            var recognizerKey = Android.Content.PM.PackageManager.FeatureMicrophone;

            if (!string.IsNullOrEmpty(recognizerKey))
            {
                if(recognizerKey == Android.Content.PM.PackageManager.FeatureMicrophone)
                {
                    // Built on the application context, with this object receiving the callbacks
                    // in the region below.
                    Recognizer = SpeechRecognizer.CreateSpeechRecognizer(global::Android.App.Application.Context);
                    Recognizer?.SetRecognitionListener(this);

                    var voiceIntent = new Android.Content.Intent(Android.Speech.RecognizerIntent.ActionRecognizeSpeech);
                    voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguageModel, Android.Speech.RecognizerIntent.LanguageModelFreeForm);
                    voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default);
                    // Both silence lengths are 10000 ms, which asks the recognizer to wait ten
                    // seconds of silence before it treats the input as complete.
                    voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 10000);
                    voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 10000);
                    // Turns on OnPartialResults, which streams interim text before OnResults
                    // delivers the final text.
                    voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraPartialResults, true);

                    Recognizer?.StartListening(voiceIntent);
                }
            }        

        }

        public void EndListen()
        {
            // The recognizer stays in place after stopping, until the next Listen destroys it.
            Recognizer?.StopListening();
        }



        #region Transcript Event Handlers

        public void OnBeginningOfSpeech()
        {
            Debug.WriteLine("OnBeginningOfSpeech");
    
        }

        public void OnBufferReceived(byte[]? buffer)
        {
        }

        public void OnEndOfSpeech()
        {
            Debug.WriteLine("OnEndOfSpeech");         
        }

        public void OnError([GeneratedEnum] SpeechRecognizerError error)
        {
            Debug.WriteLine($"OnEror: {error}");
        }

        public void OnEvent(int eventType, Android.OS.Bundle? @params)
        {
        }

        public void OnReadyForSpeech(Android.OS.Bundle? @params)
        {
            Debug.WriteLine("OnReadyForSpeech");
        }

        public void OnRmsChanged(float rmsdB)
        {
        }


        public void OnPartialResults(Android.OS.Bundle? partialResults)
        {
            // Only index 0, the recognizer's top hypothesis, is forwarded, and empty strings are
            // dropped.
            var voice = partialResults?.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
            if (voice?.Count > 0)
            {
                if (!string.IsNullOrEmpty(voice[0]))
                {
                    ReceivedText?.Invoke(this, new TextEventArgs { Text = voice[0] });
                }
            }
        }

        public void OnResults(Android.OS.Bundle? results)
        {
            Debug.WriteLine("OnResults");
            var voice = results?.GetStringArrayList(SpeechRecognizer.ResultsRecognition);
            if (voice?.Count > 0)
            {
                if (!string.IsNullOrEmpty(voice[0]))
                {
                    ReceivedText?.Invoke(this, new TextEventArgs { Text = voice[0], IsFinal = true });
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// IsFinal defaults to false, so partial results leave it unset.
    /// </summary>
    public class TextEventArgs : EventArgs
    {
        public string Text { get; set; }
        public bool IsFinal { get; set; }
    }
}
