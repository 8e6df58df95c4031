// Stand-in for the NI-VISA .NET driver (NationalInstruments.VisaNS): the local resource manager
// lists the instruments the driver sees; on this machine there is no VISA driver and no
// instrument, so the list is empty and no session can be opened.
using System;
using System.Collections.Generic;

namespace NationalInstruments.VisaNS
{
    public enum VisaStatusCode
    {
        Success = 0
    }

    /// <summary>
    /// A session to one instrument resource.
    /// </summary>
    public class Session : IDisposable
    {
        public VisaStatusCode LastStatus { get; protected set; }

        public void Dispose()
        {
        }
    }

    public class MessageBasedSession : Session
    {
    }

    public class ResourceManager
    {
        private static readonly ResourceManager local = new ResourceManager();

        /// <summary>
        /// Resource names of the instruments attached to this machine (none here).
        /// </summary>
        private readonly List<string> resources = new List<string>();

        public static ResourceManager GetLocalManager()
        {
            return local;
        }

        /// <summary>
        /// Resource names matching the VISA expression; "?*" matches every name.
        /// </summary>
        public string[] FindResources(string expression)
        {
            List<string> found = new List<string>();
            foreach (string resource in resources)
            {
                if (expression == "?*" || string.Equals(resource, expression, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(resource);
                }
            }
            return found.ToArray();
        }

        public Session Open(string resourceName)
        {
            if (!resources.Contains(resourceName))
            {
                throw new ArgumentException("VISA resource not found: " + resourceName, nameof(resourceName));
            }
            return new MessageBasedSession();
        }
    }
}
