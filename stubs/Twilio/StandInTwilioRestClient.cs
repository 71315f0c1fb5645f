// Stand-in for Twilio's REST API (not reachable here): a Twilio.Clients.ITwilioRestClient that the
// tests hand to TwilioClient.SetRestClient. It records each request the SDK builds and answers it
// with a message resource made from that request; nothing leaves the process.
using System.Net;
using System.Text.Json;
using Twilio.Clients;
using Twilio.Http;

namespace Twilio.StandIn
{
    public class StandInTwilioRestClient : ITwilioRestClient
    {
        public StandInTwilioRestClient(string accountSid) => AccountSid = accountSid;

        public string AccountSid { get; }
        public string Region => null!;
        public Twilio.Http.HttpClient HttpClient => throw new NotSupportedException("The stand-in makes no HTTP calls.");

        /// <summary>Every request received, in order.</summary>
        public List<Request> Requests { get; } = new();

        public Response Request(Request request)
        {
            lock (Requests) Requests.Add(request);
            var form = request.PostParams.ToDictionary(p => p.Key, p => p.Value);
            var body = JsonSerializer.Serialize(new
            {
                sid = "SM" + Guid.NewGuid().ToString("N"),
                account_sid = AccountSid,
                to = form.GetValueOrDefault("To"),
                from = form.GetValueOrDefault("From"),
                body = form.GetValueOrDefault("Body"),
                status = "queued",
                direction = "outbound-api",
                num_segments = "1",
                date_created = DateTime.UtcNow.ToString("R"),
                uri = request.ConstructUrl().AbsolutePath
            });
            return new Response(HttpStatusCode.Created, body);
        }

        public Task<Response> RequestAsync(Request request) => Task.FromResult(Request(request));
    }
}
