// Stand-in for Microsoft.AppCenter (with Analytics and Crashes): no telemetry service here, so
// starting and enabling do nothing and tracked errors are written to stderr.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose
    }

    public static class AppCenter
    {
        /// <summary>
        /// This value is only stored here; the SDK sets its own log verbosity from it.
        /// </summary>
        public static LogLevel LogLevel { get; set; }

        public static void Start(string appSecret, params Type[] services)
        {
        }

        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;

        /// <summary>
        /// Ignored here; the SDK attaches this id to later crash and event reports.
        /// </summary>
        public static void SetUserId(string userId)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            Console.Error.WriteLine($"TrackError: {exception}");
            foreach (var property in properties ?? new Dictionary<string, string>())
            {
                Console.Error.WriteLine($"  {property.Key}: {property.Value}");
            }
            foreach (var attachment in attachments ?? new ErrorAttachmentLog[0])
            {
                Console.Error.WriteLine($"  {attachment.FileName}:\n{attachment.Text}");
            }
        }
    }

    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) =>
            new ErrorAttachmentLog { Text = text, FileName = fileName };
    }
}
