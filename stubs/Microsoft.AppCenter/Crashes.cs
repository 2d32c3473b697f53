// Stands in for Microsoft.AppCenter.Crashes: an unhandled exception is recorded here as a report with the attachments GetErrorAttachments gives for it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public delegate IEnumerable<ErrorAttachmentLog> GetErrorAttachmentsCallback(ErrorReport report);

    public static class Crashes
    {
        public static GetErrorAttachmentsCallback GetErrorAttachments { get; set; }

        public static List<(ErrorReport Report, List<ErrorAttachmentLog> Attachments)> Reports { get; } = new List<(ErrorReport, List<ErrorAttachmentLog>)>();

        internal static void Record(Exception exception)
        {
            var report = new ErrorReport(exception);
            // The callback runs at crash time here; the real Crashes service calls it when it
            // sends the stored report on a later launch.
            var attachments = GetErrorAttachments?.Invoke(report)?.ToList() ?? new List<ErrorAttachmentLog>();
            lock (Reports) Reports.Add((report, attachments));
        }
    }

    public class ErrorReport
    {
        public ErrorReport(Exception exception) => Exception = exception;

        public Exception Exception { get; }
    }

    public class ErrorAttachmentLog
    {
        public string FileName { get; private set; }
        public string Text { get; private set; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog { Text = text, FileName = fileName };
    }
}
