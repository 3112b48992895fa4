// Stand-in for the Xamarin.Essentials package on a phone: what the phone hands to other apps
// (browser, file viewer, share sheet, mail, dialer). Each shows on the phone's screen as one
// line on standard output, e.g. "[browser] https://...".
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    /// <summary>
    /// Only Subject, Body and To are kept, unlike Xamarin.Essentials, whose EmailMessage also has
    /// Cc, Bcc, BodyFormat and Attachments.
    /// </summary>
    public class EmailMessage
    {
        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> To { get; set; }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.Out.WriteLine("[browser] " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            var path = request.File.FullPath;
            Console.Out.WriteLine("[open file] " + path + " (" + new FileInfo(path).Length + " bytes)");
            return Task.CompletedTask;
        }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.Out.WriteLine("[share] " + request.Title + ": " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var to = message.To == null ? "" : string.Join(", ", message.To);
            Console.Out.WriteLine("[mail] to: " + to + "; subject: " + message.Subject + "; body: " + message.Body);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Console.Out.WriteLine("[dialer] " + number);
        }
    }
}
