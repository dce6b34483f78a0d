// Stand-in plumbing (not a MAUI type): the person at the phone's screen. The Host sets these to its
// terminal; tests set their own. Alerts, prompts, pickers, the fingerprint reader and the speech
// recogniser ask through Ask; Launcher, Browser, Email, Share and Clipboard tell through Tell.
namespace Microsoft.Maui;

public static class Screen
{
    /// <summary>Asks the person: a question, an initial text (or null), and the choices (none: free text). Null: cancelled.</summary>
    public static Func<string, string?, string[], Task<string?>> Ask = (question, initial, choices) => Task.FromResult<string?>(null);

    /// <summary>Shows the person something the app handed outside itself (a URL opened, an email, a share).</summary>
    public static Action<string> Tell = text => { };

    /// <summary>Raised when what the screen shows may have changed.</summary>
    public static event Action? Changed;

    public static void Refresh() => Changed?.Invoke();
}
