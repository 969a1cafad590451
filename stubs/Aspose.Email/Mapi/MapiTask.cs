// Stand-in for the Aspose.Email PST library: the task view of a message.
using System;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// A task; missing dates are DateTime.MinValue.
    /// </summary>
    public class MapiTask : IMapiMessageItem
    {
        internal MapiTask(DateTime startDate, DateTime dueDate)
        {
            StartDate = startDate;
            DueDate = dueDate;
        }

        public DateTime StartDate { get; }

        public DateTime DueDate { get; }
    }
}
