/*
 * Drives a record, review and upload cycle for audio that is paired with another client over a
 * WebSocket. A navigation deep link starts the socket, and the last path segment of that link
 * becomes the token for both the socket query string and the upload. The recorder writes a file,
 * and the player loads it to report its length and play it back. Upload sends the file, gets a
 * transcription and pushes both to the peer over the socket. Closing the socket, from either side,
 * raises the disconnect and dismiss callbacks on the main thread.
 */
using System.Text.Json;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Device;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;

namespace Aspire.Common.ViewModels;

public class AudioRecordingViewModel : BaseViewModel, IQueryAttributable
{
    private readonly IFileServices _fileServices;

    private IRecordAudio recordingService;
    private IAudioPlayer audioPlayerService;
    private IVideoCoachingService videoCoachingService;

    /// <summary>
    /// Path returned by the recorder. It is empty when no recording is kept on disk, and
    /// DeletePreviousRecording then has nothing to delete.
    /// </summary>
    private string _currentFilePath = "";
    private string _currentFileName = "";
    private WebSocket _webSocket;

    /// <summary>
    /// The deep-link token. It is reused as the upload token and, when the user is not logged in,
    /// as the transcription token.
    /// </summary>
    private string _redisToken = "";
    public string DeepLinkQuery = "";

    /// <summary>
    /// Raised on close with whether an upload succeeded during this session.
    /// </summary>
    public Action<bool> DismissPage;

    public Action WebSocketConnected;

    public Action WebSocketDisconnected;

    /// <summary>
    /// Set by the first MOBILE_CONNECT message and never reset in this class.
    /// </summary>
    private bool _isWebSocketConnected;

    private bool _uploadedRecording; // : NOTE - Track if a Recording was Made and Uploaded to Dismiss to Correct page

    public AudioRecordingViewModel(IRecordAudio recordingService, IAudioPlayer audioPlayerService,
        IFileServices fileServices, IVideoCoachingService videoCoachingService)
    {
        this.recordingService = recordingService;
        this.audioPlayerService = audioPlayerService;
        this.videoCoachingService = videoCoachingService;
        _fileServices = fileServices;
    }

    public void StartRecording()
    {
        // Deletes the previous file before recording, so only one recording is kept at a time.
        DeletePreviousRecording();
        recordingService.StartRecord("AppRecord");
    }

    public void StopRecording(Action<int> completion)
    {
        _currentFilePath = recordingService.StopRecord();
        // The completion runs only after the player has loaded the file. It runs on the main
        // thread and receives the duration in milliseconds.
        audioPlayerService.InitFromPath(_currentFilePath, () =>
        {
            _currentFileName = StringUtils.GetFinalElementFromPath(_currentFilePath);
            MainThread.BeginInvokeOnMainThread(() =>
            {
                completion.Invoke(audioPlayerService.TotalPlayTimeInMilliSeconds());
            });
        });
    }

    public void DeletePreviousRecording()
    {
        // Does nothing when no recording is held.
        if (string.IsNullOrEmpty(_currentFilePath)) return;
        try
        {
            File.Delete(_currentFilePath);
            // The fields are cleared only after a successful delete; if Delete throws, they keep
            // the old path.
            _currentFilePath = "";
            _currentFileName = "";
        }
        catch (Exception ex)
        {
            AppLogger.LogError("AudioRecordingViewModel", "DeletePreviousRecording", ex);
        }
    }

    public void SeekTo(int millis)
    {
        audioPlayerService.SeekToMillis(millis);
    }

    public void Play()
    {
        audioPlayerService.Play();
    }

    public void Pause()
    {
        audioPlayerService.Pause();
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.ContainsKey("kDeepLinkQuery"))
        {
            DeepLinkQuery = query["kDeepLinkQuery"]?.ToString() ?? "";
            this.StartWebSocket();
        }
    }

    public void StartWebSocket()
    {
        var url = SessionService.CurrentClientDomain;
        var wssUrl = $"wss://{url}/WebServices/wssGenericMediaRecordMessenger.ashx";
        // For a deep link ending in "/abc123", the token is "abc123".
        var token = StringUtils.GetFinalElementFromPath(DeepLinkQuery);
        var querystring = wssUrl + "?token=" + token;
        _redisToken = token;

        // Any socket error closes the session, and closing also dismisses the page.
        _webSocket = new WebSocket(querystring, (error) =>
        {
            CloseWebSocket();
        }, (message) => { OnWebSocketMessage(message); });
    }

    private void OnWebSocketError(Exception ex)
    {
        CloseWebSocket();
    }

    private void OnWebSocketMessage(string message)
    {
        var success = int.TryParse(message, out var id);

        // Only the first numeric message equal to MOBILE_CONNECT is treated as the handshake.
        // Later messages, even that same code, go to JSON parsing, and parse failures are only
        // logged.
        if (!_isWebSocketConnected && success && id == (int)MessageType.MOBILE_CONNECT)
        {
            _isWebSocketConnected = true;
            MainThread.BeginInvokeOnMainThread(() => { this.WebSocketConnected?.Invoke(); });
            return;
        }

        DeserializeMessage(message);
    }

    private void DeserializeMessage(string message)
    {
        try
        {
            var json = JsonSerializer.Deserialize<WebSocketMessage>(message);
            // Only a desktop "CloseWss" message ends the session; any other parsed message is
            // ignored.
            if (json?.sender == "desktop")
            {
                if (json?.type == "CloseWss")
                {
                    CloseWebSocket();
                }
            }
        }
        catch (Exception ex)
        {
            AppLogger.LogError("AudioRecordingViewModel", $"DesearlizeMessage({message})", ex);
        }
    }

    public void CloseWebSocket()
    {
        try
        {
            // Tells the peer that this side is closing before the socket is closed.
            var msg = JsonSerializer.Serialize(new { sender = "mobile", type = "CloseWss" });
            _webSocket?.SendMessage(msg);
            _webSocket?.Close();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.WebSocketDisconnected?.Invoke();
                DismissPage?.Invoke(_uploadedRecording);
            });
        }
        catch (Exception ex)
        {
            AppLogger.LogError("AudioRecordingViewModel", $"CloseWebSocket", ex);
        }
    }

    public async Task Upload()
    {
        // The upload name is the file name up to its first dot, so "rec.wav" gives "rec". A site
        // id of -1 is passed.
        var response = await _fileServices.UploadMediaRecordingAngular(_redisToken, _currentFilePath,
            "courseaudio", -1, _currentFileName.Split(".")[0], _currentFileName);
        if (!string.IsNullOrEmpty(response.Status) && response.Status.ToLower() == "success")
        {
            var tokenToUse = _redisToken;
            // A logged-in user gets a fresh token for "audiotranscription". Otherwise the
            // deep-link token is used with the "courseaudio" method.
            if (SessionService.IsLoggedIn)
            {
                tokenToUse = await _fileServices.GetRedisToken("audiotranscription");
            }

            var transcription = await videoCoachingService.TranscribeWAV(SessionService.IsLoggedIn ? "audiotranscription" : "courseaudio", tokenToUse, _currentFilePath);
            response.Transcription = transcription.CleanCaldanexProductNames();

            // The upload result, with its transcription, goes to the peer. Setting the flag makes
            // the dismiss report the upload, and the file is then deleted. On a non-success status
            // nothing is sent and the file is kept.
            var msg = JsonSerializer.Serialize(new { sender = "mobile", results = response });
            _webSocket?.SendMessage(msg);
            _uploadedRecording = true;

            DeletePreviousRecording();
        }
    }

    public double CurrentVoiceLevel()
    {
        return recordingService.CurrentDecibelReading();
    }
}
