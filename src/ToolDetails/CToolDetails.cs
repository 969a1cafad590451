using System;

namespace PSTCompress.ToolDetails
{
    public class CToolDetails
    {
        /// <summary>
        /// Getter-only, so it cannot be reassigned, unlike the public static fields below, which
        /// any code can change at run time.
        /// </summary>
        public static string ToolTitle { get; } = "NorbeFen";
        public CToolDetails() { }

        /// <summary>
        /// ToolId and ToolName go to every LicenseController constructor; ModuleId goes to key
        /// activation and to the subscription request.
        /// </summary>
        public static int ToolId = 43;
        public static string ToolName = "NorbeFen";
        public static int ModuleId = 47;
        public static string ModuleName = "NorbeFen";

        public static string Copyright = "Copyright © 2026 Solrevo Private Limited.";

        public static string HomeLink = "https://videoconverter.example/products/video-converter";
        public static string SalesLink = "sales@videoconverter.example";
        public static string SupportLink = "support@videoconverter.example";
        public static string BuyNowLink = "https://videoconverter.example/products/video-converter/buy-online";
        public static string HomeMainLink = "https://videoconverter.example/products/video-converter";
        public static string ContactLink = "https://videoconverter.example/contactUs";
    }
}
