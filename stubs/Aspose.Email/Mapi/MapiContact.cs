// Stand-in for the Aspose.Email PST library: the contact view of a message and its property sets.
using System;
using Aspose.Email.Storage.Pst;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// A contact; fields missing from the store are null, and a missing birthday is DateTime.MinValue.
    /// </summary>
    public class MapiContact : IMapiMessageItem
    {
        /// <summary>
        /// This stub fills only Email1, the mobile number, job title, company and birthday; the
        /// library's property sets hold more fields, such as Email2 and other telephone numbers.
        /// </summary>
        internal MapiContact(MessageData data)
        {
            ElectronicAddresses = new MapiContactElectronicAddressPropertySet { Email1 = new MapiContactElectronicAddress { EmailAddress = data.Email1Address } };
            Telephones = new MapiContactTelephonePropertySet { MobileTelephoneNumber = data.MobileTelephoneNumber };
            ProfessionalInfo = new MapiContactProfessionalPropertySet { Title = data.JobTitle, CompanyName = data.CompanyName };
            Events = new MapiContactEventPropertySet { Birthday = data.Birthday ?? DateTime.MinValue };
        }

        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; }

        public MapiContactTelephonePropertySet Telephones { get; }

        public MapiContactProfessionalPropertySet ProfessionalInfo { get; }

        public MapiContactEventPropertySet Events { get; }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; internal set; }
    }

    public class MapiContactElectronicAddress
    {
        public string EmailAddress { get; internal set; }
    }

    public class MapiContactTelephonePropertySet
    {
        public string MobileTelephoneNumber { get; internal set; }
    }

    public class MapiContactProfessionalPropertySet
    {
        public string Title { get; internal set; }

        public string CompanyName { get; internal set; }
    }

    public class MapiContactEventPropertySet
    {
        public DateTime Birthday { get; internal set; }
    }
}
