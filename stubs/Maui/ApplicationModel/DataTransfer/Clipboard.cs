// Stand-in for Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard (MAUI Essentials): the clipboard's text,
// shown to the person at the screen when set.
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public interface IClipboard
{
    bool HasText { get; }
    Task SetTextAsync(string? text);
    Task<string?> GetTextAsync();
}

public static class Clipboard
{
    public static IClipboard Default { get; } = new ScreenClipboard();

    sealed class ScreenClipboard : IClipboard
    {
        /// <summary>
        /// Kept in this process, not the system clipboard.
        /// </summary>
        string? _text;

        public bool HasText => !string.IsNullOrEmpty(_text);

        public Task SetTextAsync(string? text)
        {
            _text = text;
            Screen.Tell(text == null ? "Clipboard cleared" : $"Copied: {text}");
            return Task.CompletedTask;
        }

        public Task<string?> GetTextAsync() => Task.FromResult(_text);
    }
}
