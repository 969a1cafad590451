// Stand-in for the Aspose.Email PST library: the kinds of Outlook item a message can be.
namespace Aspose.Email.Mapi
{
    /// <summary>
    /// Kind of item, taken from the message class (e.g. "IPM.Appointment" is Calendar).
    /// </summary>
    public enum MapiItemType
    {
        Message,
        Contact,
        Calendar,
        Task,
        Note,
        Journal,
    }
}
