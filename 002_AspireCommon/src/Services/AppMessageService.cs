/*
 * Wraps the default WeakReferenceMessenger so that app parts can broadcast and receive
 * TalrarelAppMessage notifications. Each notification carries a control id, a message-type string
 * and an arbitrary payload. Recipients register a handler, senders call Send with the three
 * values, and Unregister drops a recipient's subscription. Because the messenger holds recipients
 * weakly, a recipient that has been collected stops receiving even if it never unregistered.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Aspire.Common.Services
{
    public class TalrarelMessage
    {
        public TalrarelMessage()
        {
        }
        public TalrarelMessage(string controlId, string messageType, object messageData)
        {
            ControlId = controlId;
            MessageType = messageType;
            MessageData = messageData;
        }
        public string ControlId { get; set; }
        public string MessageType { get; set; }
        public object MessageData { get; set; }
    }
    public class TalrarelAppMessage : ValueChangedMessage<TalrarelMessage> 
    {
        public TalrarelAppMessage(string controlId, string messageType, object messageData) : base(new TalrarelMessage(controlId, messageType, messageData))
        {
        }
    }
    public static class AppMessagingService
    {
        public static void Register(object recipient, MessageHandler<object, TalrarelAppMessage> handler)
        {
            // The toolkit throws if the same recipient is already registered for
            // TalrarelAppMessage, so each recipient registers here once, or unregisters first.
            WeakReferenceMessenger.Default.Register<TalrarelAppMessage>(recipient, (sender, appMessage) =>
            {
                handler(sender, appMessage);
            });
        }

        /// <summary>
        /// Registers a handler for any message class, not just TalrarelAppMessage.
        /// </summary>
        public static void Register<TMessage>(object recipient, MessageHandler<object, TMessage> handler) where TMessage : class
        {
            WeakReferenceMessenger.Default.Register(recipient, handler);
        }

        /// <summary>
        /// Delivery to every registered handler finishes before this returns the message that was
        /// sent.
        /// </summary>
        public static TalrarelAppMessage Send(string controlId, string messageType, object messageData = null) 
        {
            return WeakReferenceMessenger.Default.Send(new TalrarelAppMessage(controlId, messageType, messageData));
        }

        public static void Unregister(object recipient)
        {
            WeakReferenceMessenger.Default.Unregister<TalrarelAppMessage>(recipient);
        }
    }
}
