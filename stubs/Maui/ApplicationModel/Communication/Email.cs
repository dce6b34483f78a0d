// Stand-in for Microsoft.Maui.ApplicationModel.Communication.Email, EmailMessage and EmailBodyFormat (MAUI
// Essentials): the composed email is handed to the person at the screen.
namespace Microsoft.Maui.ApplicationModel.Communication;

public enum EmailBodyFormat { PlainText, Html }

public class EmailMessage
{
    public string? Subject { get; set; }
    public string? Body { get; set; }
    public EmailBodyFormat BodyFormat { get; set; }
    public List<string> To { get; set; } = new();
}

public interface IEmail
{
    Task ComposeAsync(EmailMessage? message);
}

public static class Email
{
    public static IEmail Default { get; } = new ScreenEmail();

    sealed class ScreenEmail : IEmail
    {
        public Task ComposeAsync(EmailMessage? message)
        {
            // Ignores BodyFormat, unlike MAUI, which honours it.
            Screen.Tell($"Email to {string.Join(", ", message?.To ?? [])}: {message?.Subject}\n{message?.Body}");
            return Task.CompletedTask;
        }
    }
}
