/*
 * Sends an order-tracking SMS through Twilio by filling a configured template with the user's
 * name, order id, a tracking link and the tracking number. It returns without sending when any
 * Twilio setting, the recipient phone or the template is blank.
 */
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;
using zenneDex.Entities;

namespace zenneDex.Services
{
    public class TwilioService
    {
        public async Task SendOrderTrackingSmsAsync(OAuthSettings settings, string userPhone, string userName, long orderId, string trackingNumber)
        {
            if (string.IsNullOrWhiteSpace(settings.TwilioAccountSid) || string.IsNullOrWhiteSpace(settings.TwilioAuthToken) || string.IsNullOrWhiteSpace(settings.TwilioPhoneNumber))
                return;

            if (string.IsNullOrWhiteSpace(userPhone) || string.IsNullOrWhiteSpace(settings.TwilioShippmentTemplate)) return;
           
            // Initializes the static Twilio client on every call, so the following CreateAsync
            // uses these credentials.
            Twilio.TwilioClient.Init(settings.TwilioAccountSid, settings.TwilioAuthToken);
            string trackingUrl = "https://shipping.example/tracking?awb=" + trackingNumber;
            // For example, template "Hi {{1}}, order {{2}}" with name Ana and order 42 becomes "Hi
            // Ana, order 42".
            string messageBody = settings.TwilioShippmentTemplate
                   .Replace("{{1}}", userName)
                   .Replace("{{2}}", orderId.ToString())
                   .Replace("{{3}}", trackingUrl)
                   .Replace("{{4}}", trackingNumber);

                await MessageResource.CreateAsync(
                    to: new PhoneNumber(FormatPhoneNumber(userPhone)),
                    from: new PhoneNumber(settings.TwilioPhoneNumber),
                    body: messageBody
                );
            
        }

        private string FormatPhoneNumber(string phone)
        {            
            phone = phone.Trim();
            // For example, " 15551234 " becomes "+15551234"; an input already starting with "+" is
            // only trimmed.
            return phone.StartsWith("+") ? phone : "+" + phone; 
        }
    }
}
