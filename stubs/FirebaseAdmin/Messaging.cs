// Stand-in for the FirebaseAdmin SDK (not served here): only the messaging members the program
// calls. Nothing is sent to Firebase; each message is checked, recorded in Sent and answered with
// a message id in the form Firebase Cloud Messaging uses.
namespace FirebaseAdmin.Messaging
{
    public class Notification
    {
        public string? Title { get; set; }
        public string? Body { get; set; }
    }

    public class Message
    {
        public string? Token { get; set; }
        public Notification? Notification { get; set; }
        public IReadOnlyDictionary<string, string>? Data { get; set; }
    }

    public class FirebaseMessaging
    {
        public static FirebaseMessaging DefaultInstance { get; } = new();

        public List<(string Id, Message Message)> Sent { get; } = new();

        public Task<string> SendAsync(Message message)
        {
            if (string.IsNullOrWhiteSpace(message.Token))
                throw new ArgumentException("Message must contain a device token.");

            lock (Sent)
            {
                var id = $"projects/stand-in/messages/{Sent.Count + 1}";
                Sent.Add((id, message));
                return Task.FromResult(id);
            }
        }
    }
}
