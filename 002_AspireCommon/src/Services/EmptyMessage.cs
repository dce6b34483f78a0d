namespace Aspire.Common.Services;

/// <summary>A message with no data (the "login-success" and "need-handshake" payloads; also named LoginSuccessMessage).</summary>
public class EmptyMessage
{
}
