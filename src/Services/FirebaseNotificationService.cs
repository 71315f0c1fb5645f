/*
 * Sends one push notification to one device token through Firebase Cloud Messaging, with Subject
 * as title, Content as body and ToMap output as the data payload.
 */
using System;
using FirebaseAdmin;
using FirebaseAdmin.Messaging;
using Google.Apis.Auth.OAuth2;
using Microsoft.Extensions.Configuration;
using zenneDex.Entities;
using System.Threading.Tasks;

namespace zenneDex.Services
{
    public class FirebaseNotificationService
    {
        public async Task<string> SendNotificationAsync(NotificationModel notification, string deviceToken)
        {
            // Create the message payload using the notification properties
            var message = new Message()
            {
                Token = deviceToken,
                Notification = new FirebaseAdmin.Messaging.Notification // Fully qualify Notification
                {
                    Title = notification.Subject,
                    Body = notification.Content
                },
                Data = notification.ToMap()
            };

            // Send the message using FirebaseMessaging
            try
            {
                // On success the result is the message ID returned by Firebase.
                return await FirebaseMessaging.DefaultInstance.SendAsync(message);
            }
            catch (Exception ex)
            {
                // Any exception becomes a string starting with "Error: ", so callers must check
                // the text instead of catching.
                return "Error: " + ex.Message;
            }
        }
    }
}
