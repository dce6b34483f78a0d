/*
 * Drives a screen that captures a photo or video and uploads it. Query attributes given at
 * construction pick a deep-link or non-deep-link query, derive the capture type and title from it,
 * and may flag a spoofed socket. For deep links, StartWebSocket opens a socket keyed by the
 * query's last path element. The first MOBILE_CONNECT message raises WebSocketConnected, and a
 * desktop CloseWss message or any socket error closes the socket and dismisses the page. Upload
 * resolves a generic id and uploads the file. On success it reports the response over the socket
 * or dismisses the page, then runs completion on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using Aspire.Plugin.Utilities;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.ApplicationModel;
using SQLite;
using static Aspire.Common.Utilities.StringUtils;

namespace Aspire.Common.ViewModels;

public class VideoPhotoCaptureViewModel : BaseViewModel, IQueryAttributable
{
    public const string VIDEO_FILE_NAME = "temp.mp4";
    public const string PHOTO_FILE_NAME = "temp.png";


    private readonly IFileServices _fileServices;
    /// <summary>
    /// Only DeriveTitleFromQuery sets this. If the query is neither photo nor video, the default is
    /// kept, and Upload names the file as video because it only checks for Photo.
    /// </summary>
    public MRCaptureType CaptureType;
    private bool _isWSSSpoofed = false;
    /// <summary>
    /// Set after a successful upload and passed to DismissPage, so the page knows whether content
    /// was sent.
    /// </summary>
    private bool _uploadedContent = false;
    /// <summary>
    /// Makes the connect event fire once; later messages, even a repeated MOBILE_CONNECT, go to
    /// deserialization.
    /// </summary>
    private bool _isWebSocketConnected = false;
    private WebSocket _webSocket;
    
    
    public string Title { get; set; } = "";
    public string DeepLinkQuery = "";
    public string NonDeepLinkQuery = "";
    
    public Action<bool> DismissPage;
    public Action<string> ShowErrorWithKey;
    public Action WebSocketConnected;
    public Action WebSocketDisconnected;
    
    public VideoPhotoCaptureViewModel(IFileServices fileServices,
        Dictionary<string, object> parameters)
    {
        _fileServices = fileServices;
        ApplyQueryAttributes(parameters);
    }
    
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The deep-link key takes precedence: when both keys are present, only the deep-link query
        // is stored and used for the title.
        if (query.ContainsKey("kDeepLinkQuery"))
        {
            DeepLinkQuery = query["kDeepLinkQuery"].ToString() ?? "";
            DeriveTitleFromQuery(DeepLinkQuery);
        }
        else if (query.ContainsKey("kNonDeepLinkQuery"))
        {
            NonDeepLinkQuery = query["kNonDeepLinkQuery"].ToString() ?? "";
            DeriveTitleFromQuery(NonDeepLinkQuery);
        }
        
        // Is WSS Task spoofed
        if (query.ContainsKey("kSpoofedWebSocket"))
        {
            // The as-string cast yields null for non-string values, so only the string "1" turns
            // spoofing on; nothing here turns it back off.
            var value = query["kSpoofedWebSocket"] as string;
            if (value != null && value == "1")
            {
                _isWSSSpoofed = true;
            }
        }
    }
    
    // Set the screen title on the basis of query type
    public void DeriveTitleFromQuery(string query)
    {
        if (DeepLinkUtil.isPhotoResponse(query))
        {
            CaptureType = MRCaptureType.Photo;
            // When the query matches neither photo nor video, both Title and CaptureType keep
            // their earlier values.
            Title = LangService["CapturePhoto"].ToString();
        }
        else if (DeepLinkUtil.isVideoResponse(query))
        {
            CaptureType = MRCaptureType.Video;
            Title = LangService["CaptureVideo"].ToString();
        }
    }
    
    public void StartWebSocket()
    {
        var domain = SessionService.CurrentClientDomain;
        var url = $"wss://{domain}/WebServices/wssGenericMediaRecordMessenger.ashx";
        // The token is the last path element of DeepLinkQuery, which ties the socket to the
        // deep-link flow.
        var token = StringUtils.GetFinalElementFromPath(DeepLinkQuery);
        var fullUrl = url + "?token=" + token;
        _webSocket = new WebSocket(fullUrl, OnWebSocketError, OnWebSocketMessage);
    }

    private void OnWebSocketError(Exception ex)
    {
        // Any socket error is treated as the end of the session: CloseWebSocket sends close,
        // closes the socket and dismisses the page.
        CloseWebSocket();
        return;
    }
    
    private void OnWebSocketMessage (string message)
    {
        // If this is first mobile message,
        // then fire the web socket connected event
        if (   !_isWebSocketConnected 
            && int.TryParse(message, out int socketMsg) 
            && socketMsg == (int)MessageType.MOBILE_CONNECT)
        {
            _isWebSocketConnected = true;
            // Marshalled with BeginInvokeOnMainThread so that subscribers run on the main thread.
            MainThread.BeginInvokeOnMainThread (() =>
            {
                WebSocketConnected?.Invoke();
            });
        }
        // Deserialize incoming object
        else
        {
            DeserializeMessage(message);
        }
    }

    private void DeserializeMessage(string message)
    {
        try
        {
            // Non-JSON or malformed messages throw and are ignored by the empty catch; only a
            // desktop CloseWss message acts.
            var wsMessage = System.Text.Json.JsonSerializer.Deserialize<WebSocketMessage>(message);
            if (wsMessage?.sender == WebSocketSender.desktop)
            {
                if (wsMessage?.type == WebSocketType.CloseWss)
                {
                    CloseWebSocket();
                }
            }
        }
        catch { }
    }
    
    public void CloseWebSocket()
    {
        try
        {
            // Tells the other side that the mobile end is closing before the local socket is
            // closed.
            var dict = new WeSocketDic<string, string>("mobile", "CloseWss");
            var message = System.Text.Json.JsonSerializer.Serialize(dict);
            _webSocket?.SendMessage(message);
            _webSocket?.Close();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                WebSocketDisconnected?.Invoke();
                // Dismissal carries whether an upload succeeded, so the page can report the
                // outcome.
                DismissPage?.Invoke(_uploadedContent);
            });
        }
        catch (Exception ex)
        {
            AppLogger.LogError("VideoPhotoCaptureViewModel", "CloseWebSocket", ex);
        }
    }

    public async void Upload(string contentPath, Action completion)
    {

        string fileName;
        if (CaptureType == MRCaptureType.Photo)
        {
            // A fresh path is generated and then cut to its final element, so only the bare file
            // name is sent with the upload.
            fileName = StringUtils.GeneratePathForFileWithExtension(".jpeg", "/AppImgCap");
        }
        else
        {
            fileName = StringUtils.GeneratePathForFileWithExtension(".mp4", "/AppVidCap");
        }
        fileName = StringUtils.GetFinalElementFromPath(fileName);
        
        var response = new MediaRecordResponse();
        string lastPathComponent;
        // The non-deep-link query is used here when set; ApplyQueryAttributes stores at most one
        // of the two queries.
        if (!string.IsNullOrEmpty(NonDeepLinkQuery))
        {
            lastPathComponent = StringUtils.GetFinalElementFromPath(NonDeepLinkQuery);
        }
        else
        {
            lastPathComponent = StringUtils.GetFinalElementFromPath(DeepLinkQuery);
        }
        
        var genID = 0;
        var redisData = new MediaRecordData();
        try
        {
            // For a non-deep-link query the id is parsed from the path element; otherwise it comes
            // from the fetched data's genericId. Any failure leaves genID at 0 and is logged only
            // as information.
            if (!string.IsNullOrEmpty(NonDeepLinkQuery))
            {
                genID = StringUtils.GetGenericIdFrom(lastPathComponent);
            }
            else
            {
                redisData = await _fileServices.GetRedisDataFor(lastPathComponent);
                genID = int.Parse(redisData.genericId);
            }
        }
        catch (Exception ex)
        {
            var jsonData = JsonSerializer.Serialize(redisData);
            AppLogger.LogInformation("LogToCloud", "Upload", $"|{lastPathComponent}|{jsonData}|INFORMATIONAL CAUGHT EXCEPTION {ex}");
        }
        
        // Method – from path
        var method = StringUtils.GetUploadMethodFrom(lastPathComponent);
        // The upload goes ahead even when genID fell back to 0.
        response = await _fileServices.UploadMediaRecordingAngular(lastPathComponent, contentPath, method, genID, "appMR", fileName, "", 0);

        // The status is compared after ToLower, so "Success" matches too. Any other status,
        // including an empty one, neither dismisses the page nor shows an error.
        if (!string.IsNullOrEmpty(response.Status) && response.Status.ToLower() == "success")
        {
            _uploadedContent = true;

            // Angular website
            if (!string.IsNullOrEmpty(DeepLinkQuery))
            {
                var dict = new WeSocketDic<string, MediaRecordResponse>("mobile", response);
                var message = System.Text.Json.JsonSerializer.Serialize(dict);
                _webSocket?.SendMessage(message);
                
                // When spoofing was flagged, the page is dismissed right after sending instead of
                // waiting for a socket close.
                if (_isWSSSpoofed)
                {
                    WebSocketDisconnected?.Invoke();
                    DismissPage?.Invoke(_uploadedContent);
                }
            }
            else if (!string.IsNullOrEmpty(NonDeepLinkQuery))
            {
                DismissPage?.Invoke(_uploadedContent);
            }
        }
        else if (!string.IsNullOrEmpty(response.Status) && response.Status.ToLower() == "failure-too-large")
        {
            // The server message is passed to the error callback on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>ShowErrorWithKey?.Invoke(response.Message));
        }

        // Runs whenever the upload call returns a response, whether it succeeded or failed.
        MainThread.BeginInvokeOnMainThread(() => completion());
    }
}
