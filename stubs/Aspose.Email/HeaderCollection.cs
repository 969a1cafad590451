// Stand-in for the Aspose.Email PST library: the read-only header lookup of a stored message.
using System;
using System.Collections.Generic;

namespace Aspose.Email
{
    /// <summary>
    /// Named header values of a message, looked up case-insensitively.
    /// </summary>
    public class HeaderCollection
    {
        private readonly Dictionary<string, string> _values =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal HeaderCollection(Dictionary<string, string> source)
        {
            if (source == null)
            {
                return;
            }

            // Assigning one by one lets names that differ only in case overwrite each other
            // instead of throwing.
            foreach (KeyValuePair<string, string> pair in source)
            {
                _values[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// The value of the named header, or null when the message has no such header.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (name == null)
                {
                    return null;
                }

                string value;
                return _values.TryGetValue(name, out value) ? value : null;
            }
        }
    }
}
