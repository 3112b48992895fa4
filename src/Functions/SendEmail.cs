/*
 * Opens the platform email composer prefilled with subject, body and recipients through
 * Xamarin.Essentials. Every exception, including email being unsupported on the device, is caught
 * and not rethrown, so the caller's await always completes normally and gets no sign that
 * composing failed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace dentatsukun.Functions
{
    public class SendEmail
    {
        public SendEmail()
        {
        }

        public async Task SendEmailTasK(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients,
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException)
            {
                // Email is not supported on this device
            }
            catch (Exception)
            {
                // Some other exception occurred
            }
        }
    }
}
