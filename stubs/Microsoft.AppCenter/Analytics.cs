// Stands in for Microsoft.AppCenter.Analytics: each event tracked is recorded here, with its properties.
using System.Collections.Generic;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static List<(string Name, IDictionary<string, string> Properties)> Events { get; } = new List<(string, IDictionary<string, string>)>();

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Events) Events.Add((name, properties));
        }
    }
}
