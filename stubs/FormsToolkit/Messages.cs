// Stands in for FormsToolkit's dialog payloads: the app shows each one and calls OnCompleted with the answer.
using System;

namespace FormsToolkit
{
    public class MessagingServiceAlert
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Cancel { get; set; }
        public Action OnCompleted { get; set; }
    }

    public class MessagingServiceQuestion
    {
        public string Title { get; set; }
        public string Question { get; set; }
        public string Positive { get; set; }
        public string Negative { get; set; }
        public Action<bool> OnCompleted { get; set; }
    }

    public class MessagingServiceChoice
    {
        public string Title { get; set; }
        public string Cancel { get; set; }
        public string[] Items { get; set; }
        public Action<string> OnCompleted { get; set; }
    }
}
