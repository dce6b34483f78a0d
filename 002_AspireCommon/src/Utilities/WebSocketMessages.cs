using System.Text.Json.Serialization;

namespace Aspire.Common.Utilities;

/// <summary>Numbers the media-record WebSocket sends as a whole text message.</summary>
public enum MessageType
{
    MOBILE_CONNECT = 10,
}

/// <summary>Who a media-record WebSocket message comes from (WebSocketMessage.sender).</summary>
public static class WebSocketSender
{
    public const string desktop = "desktop";
    public const string mobile = "mobile";
}

/// <summary>What a media-record WebSocket message asks (WebSocketMessage.type).</summary>
public static class WebSocketType
{
    public const string CloseWss = "CloseWss";
}

/// <summary>
/// A media-record WebSocket message from the phone: {"sender":…,"type":…} when the value is text (a WebSocketType),
/// {"sender":…,"results":…} when it is an upload result.
/// </summary>
public class WeSocketDic<TKey, TValue>
{
    public WeSocketDic(TKey sender, TValue value)
    {
        this.sender = sender;
        // The runtime type decides the slot. A string value fills type, anything else fills
        // results. A null value also goes to results, which leaves both unset.
        if (value is string)
            type = value;
        else
            results = value;
    }

    public TKey sender { get; set; }

    /// <summary>
    /// WhenWritingDefault leaves out whichever slot is unset. ("mobile", "CloseWss") serializes as
    /// {"sender":"mobile","type":"CloseWss"}.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public TValue type { get; set; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public TValue results { get; set; }
}
