// Stand-in for the Aspose.Email PST library: the appointment view of a message.
using System;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// An appointment; missing dates are DateTime.MinValue.
    /// </summary>
    public class MapiCalendar : IMapiMessageItem
    {
        internal MapiCalendar(DateTime startDate, DateTime endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime StartDate { get; }

        public DateTime EndDate { get; }
    }
}
