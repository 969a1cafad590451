// Stand-in for the Aspose.Email PST library: the journal view of a message.
using System;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// A journal entry; StartTime is the message's StartDate, or DateTime.MinValue.
    /// </summary>
    public class MapiJournal : IMapiMessageItem
    {
        internal MapiJournal(DateTime startTime)
        {
            StartTime = startTime;
        }

        public DateTime StartTime { get; }
    }
}
