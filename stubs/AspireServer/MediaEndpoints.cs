// Stand-in for the Aspire portal server (see README): media recording — upload tokens, uploads and
// deletes of stored files, the transcription call, and the WebSocket that relays between the phone
// and the desktop page that asked for the recording (ENDPOINTS.md 45-48, 50).
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static AspireServer.DataStore;

namespace AspireServer;

/// <summary>
/// Registers the media-record routes. tokenData reads a token from the store, and
/// getEncryptedMediaRecordToken mints a random hex token for the signed-in user. The upload route
/// either deletes a listed file of the token's user or saves the posted file under that user's
/// folder, within the company's size limit. The transcription route returns only a duration note
/// for 16-bit WAV audio that has a sample louder than 500. The WebSocket route gives each
/// connection with a known token to Relay, which groups sockets into rooms by token and passes
/// messages to the other side.
/// </summary>
public static class MediaEndpoints
{
    public static void Map(WebApplication app, Portal portal)
    {
        var store = portal.Store;

        app.MapGet("api/mediarecord/tokenData", (HttpContext context) => portal.ForCompany(context, company =>
        {
            if (!store.MediaTokens.TryGetValue(context.Request.Query["token"].ToString(), out var token))
            {
                return Results.NotFound();
            }
            return Portal.Json(new
            {
                courseId = Int(token, "courseId").ToString(),
                rosterId = Int(token, "rosterId").ToString(),
                type = Str(token, "type"),
                genericId = Int(token, "genericId").ToString(),
                defaultMediaFolder = $"uploads/{Int(token, "rosterId")}",
            });
        }));

        app.MapGet("api/mediarecord/getEncryptedMediaRecordToken", (HttpContext context) => portal.ForUser(context, (company, user) =>
        {
            JsonNode? request;
            try
            {
                request = JsonNode.Parse(context.Request.Query["mediaRequestData"].ToString());
            }
            catch (System.Text.Json.JsonException)
            {
                return Results.BadRequest();
            }
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
            store.MediaTokens[token] = new JsonObject
            {
                ["token"] = token, ["type"] = Str(request, "type"), ["genericId"] = Int(request, "genericId"),
                ["rosterId"] = Int(user, "RosterID"), ["courseId"] = CourseIdOf(company),
            };
            return Portal.Json(token);
        }));

        app.MapPost("api/mediarecord/upload", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var file = form.Files.GetFile("file");
            byte[] bytes = System.Array.Empty<byte>();
            if (file is not null)
            {
                using var memory = new MemoryStream();
                await file.CopyToAsync(memory);
                bytes = memory.ToArray();
            }
            return portal.ForCompany(context, company =>
            {
                var method = context.Request.Query["method"].ToString();
                if (!store.MediaTokens.TryGetValue(context.Request.Query["rtok"].ToString(), out var token) || store.User(Int(token, "rosterId")) is not JsonObject user)
                {
                    return Portal.Json(new { Message = "InvalidToken", Status = "failure", Timeout = 0, AdditionalData = "", Transcription = "" });
                }
                var rosterId = Int(user, "RosterID");
                var folder = Path.Combine(store.UploadFolder, rosterId.ToString());
                var deletePath = form["deleteVirtualPath"].ToString();
                if (deletePath != "")
                {
                    // only the user's own files: /uploads/{rosterId}/{name}
                    var local = Path.Combine(folder, Path.GetFileName(deletePath));
                    var record = Objects(user["uploads"]).FirstOrDefault(upload => Str(upload, "path") == deletePath);
                    if (record is null || !File.Exists(local))
                    {
                        return Portal.Json(new { Message = "NotFound", Status = "failure", Timeout = 0, AdditionalData = deletePath, Transcription = "" });
                    }
                    File.Delete(local);
                    user["uploads"]!.AsArray().Remove(record);
                    return Portal.Json(new { Message = "Deleted", Status = "success", Timeout = 0, AdditionalData = deletePath, Transcription = "" });
                }
                if (file is null || bytes.Length == 0)
                {
                    return Portal.Json(new { Message = "NoFile", Status = "failure", Timeout = 0, AdditionalData = "", Transcription = "" });
                }
                if (bytes.Length > Int(company, "maxUploadMB") * 1024L * 1024L)
                {
                    return Portal.Json(new { Message = "FileTooLarge", Status = "failure-too-large", Timeout = 0, AdditionalData = "", Transcription = "" });
                }
                Directory.CreateDirectory(folder);
                var genericId = int.TryParse(form["genericId"], out var given) ? given : Int(token, "genericId");
                var name = $"{method}-{genericId}-{DateTime.UtcNow:yyyyMMddHHmmssfff}{Path.GetExtension(file.FileName)}";
                File.WriteAllBytes(Path.Combine(folder, name), bytes);
                var path = $"/uploads/{rosterId}/{name}";
                Array(user, "uploads").Add(new JsonObject { ["method"] = method, ["genericId"] = genericId, ["path"] = path, ["fileName"] = form["fileName"].ToString() });
                if (method == "profilepicture")
                {
                    user["profileImgUrl"] = $"https://{context.Request.Host}{path}";
                }
                return Portal.Json(new { Message = $"Uploaded {file.FileName}", Status = "success", Timeout = 0, AdditionalData = path, Transcription = "" });
            });
        });

        app.MapPost("api/transcribe/wav", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var file = form.Files.GetFile("file");
            using var memory = new MemoryStream();
            if (file is not null)
            {
                await file.CopyToAsync(memory);
            }
            return portal.ForCompany(context, company =>
                store.MediaTokens.ContainsKey(context.Request.Query["rtok"].ToString()) && file is not null
                    ? Portal.Json(new { Transcription = Describe(memory.ToArray()) })
                    : Results.BadRequest());
        });

        var rooms = new Dictionary<string, List<(System.Net.WebSockets.WebSocket Socket, string Side)>>();
        app.Map("WebServices/wssGenericMediaRecordMessenger.ashx", async (HttpContext context) =>
        {
            var token = context.Request.Query["token"].ToString();
            bool known;
            lock (store)
            {
                known = store.MediaTokens.ContainsKey(token);
            }
            if (!context.WebSockets.IsWebSocketRequest || !known)
            {
                context.Response.StatusCode = known ? 400 : 404;
                return;
            }
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await Relay(rooms, token, socket);
        });
    }

    /// <summary>The stand-in does not recognise speech: it says how long the audio is and whether it holds sound.</summary>
    static string Describe(byte[] wav)
    {
        if (wav.Length < 44 || Encoding.ASCII.GetString(wav, 0, 4) != "RIFF")
        {
            return "";
        }
        var channels = BitConverter.ToInt16(wav, 22);
        var rate = BitConverter.ToInt32(wav, 24);
        var bits = BitConverter.ToInt16(wav, 34);
        var samples = (wav.Length - 44) / Math.Max(1, bits / 8 * channels);
        var loud = false;
        for (var at = 44; bits == 16 && at + 1 < wav.Length && !loud; at += 2)
        {
            loud = Math.Abs(BitConverter.ToInt16(wav, at)) > 500;
        }
        return loud ? $"[{(double)samples / Math.Max(1, rate):0.0} seconds of speech]" : "";
    }

    static readonly SemaphoreSlim Sending = new(1, 1);

    static JsonObject? ParseObject(string text)
    {
        try
        {
            return JsonNode.Parse(text) as JsonObject;
        }
        catch (System.Text.Json.JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// One room a token. "9" is a keep-alive; {"sender":"init","type":"mobile"|"desktop"} says which side a
    /// connection is, and each side then hears "10" once the other side is there; any other text goes to the other side.
    /// </summary>
    static async Task Relay(Dictionary<string, List<(System.Net.WebSockets.WebSocket Socket, string Side)>> rooms, string token, System.Net.WebSockets.WebSocket socket)
    {
        var side = "";
        lock (rooms)
        {
            if (!rooms.TryGetValue(token, out var members))
            {
                rooms[token] = members = new();
            }
            members.Add((socket, side));
        }
        var buffer = new byte[64 * 1024];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var text = new StringBuilder();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    text.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                }
                while (!result.EndOfMessage);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }
                var message = text.ToString();
                List<(System.Net.WebSockets.WebSocket Socket, string Side)> sendTo;
                string send = message;
                lock (rooms)
                {
                    var members = rooms[token];
                    var init = message.Contains("\"init\"") ? ParseObject(message) : null;
                    if (init is not null && Str(init, "sender") == "init")
                    {
                        side = Str(init, "type");
                        members[members.FindIndex(member => member.Socket == socket)] = (socket, side);
                    }
                    var others = members.Where(member => member.Socket != socket && member.Side != "" && member.Side != side).ToList();
                    if (message == "9")
                    {
                        sendTo = new();
                    }
                    else if (init is not null && others.Count > 0)
                    {
                        send = "10";
                        sendTo = others.Append((socket, side)).ToList();
                    }
                    else
                    {
                        sendTo = init is null ? others : new();
                    }
                }
                foreach (var member in sendTo.Where(member => member.Socket.State == WebSocketState.Open))
                {
                    await Sending.WaitAsync();
                    try
                    {
                        await member.Socket.SendAsync(Encoding.UTF8.GetBytes(send), WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                    finally
                    {
                        Sending.Release();
                    }
                }
            }
            if (socket.State == WebSocketState.CloseReceived)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
        }
        catch (WebSocketException)
        {
            // the other end went away
        }
        finally
        {
            lock (rooms)
            {
                rooms[token].RemoveAll(member => member.Socket == socket);
            }
        }
    }
}
