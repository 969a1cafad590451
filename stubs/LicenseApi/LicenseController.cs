// Stand-in for the maker's licensing library and its licence server, which can't be had here.
// It always refuses: every state it answers is the trial state, every activation fails, and
// every licensed item is over its limit, so the program's trial limits stay in force.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace LicenseApi
{
    /// <summary>
    /// Licence state of the tool. The callers use several names for one state, so each group
    /// shares one value.
    /// </summary>
    public enum ToolVersion
    {
        Activate,
        FullVersion = Activate,
        Professional = Activate,
        ProFessional = Activate,
        Trial,
        TrialVersion = Trial,
        Demo,
        Expired
    }

    public enum ModuleStatus
    {
        ModuleNotAvailable,
        ModuleExpired,
        Expired = ModuleExpired
    }

    public enum ItemStatus
    {
        Valid,
        LimitExceeded
    }

    public enum PricingType
    {
        OneTime
    }

    /// <summary>
    /// One module asked for in a licence request file.
    /// </summary>
    public class SubscriptionRequestModel
    {
        public int ModuleIndex { get; set; }
        public string ModelName { get; set; }
        public PricingType pricingType { get; set; }
    }

    public class LicenseController
    {
        private const string RefusedMessage = "The license was refused: no license server is available to this copy of the software.";
        private readonly int _toolId;
        private readonly string _toolName;

        public LicenseController(int toolId, string toolName)
        {
            _toolId = toolId;
            _toolName = toolName;
        }

        /// <summary>
        /// Always the trial state, whatever is asked.
        /// </summary>
        public ToolVersion GetLicenceStatus(int itemLimit)
        {
            return ToolVersion.Trial;
        }

        public ModuleStatus GetModuleStatus(int moduleId, string moduleName)
        {
            return ModuleStatus.ModuleNotAvailable;
        }

        public bool ActivateLicenseByKey(string key, int moduleId, ref string errorMsg)
        {
            errorMsg = RefusedMessage;
            return false;
        }

        public bool ActivateLicense(string licenseFilePath, ref string errorMsg)
        {
            errorMsg = RefusedMessage;
            return false;
        }

        /// <summary>
        /// Every item is over the limit; the caller's message is left as it is.
        /// </summary>
        public ItemStatus GetItemStatusOnAddItem(int moduleId, string moduleName, string itemId, ref string message)
        {
            return ItemStatus.LimitExceeded;
        }

        /// <summary>
        /// Writes a request file naming the tool, this machine and each module asked for, and
        /// returns its path.
        /// </summary>
        public string GenerateCustomLicenceRequest(List<SubscriptionRequestModel> modules)
        {
            var text = new StringBuilder();
            text.AppendLine($"ToolId={_toolId}");
            text.AppendLine($"ToolName={_toolName}");
            text.AppendLine($"MachineName={Environment.MachineName}");
            foreach (SubscriptionRequestModel module in modules ?? new List<SubscriptionRequestModel>())
            {
                text.AppendLine($"Module={module.ModuleIndex};{module.ModelName};{module.pricingType}");
            }

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, $"{_toolName}_LicenseRequest_{DateTime.Now:yyyyMMdd_HHmmss}.req");
            File.WriteAllText(path, text.ToString());
            return path;
        }

        /// <summary>
        /// The capitals of a name, e.g. "NorbeFen" gives "NF"; a name without capitals is returned
        /// as it is.
        /// </summary>
        public string GetShotName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            string capitals = new string(name.Where(char.IsUpper).ToArray());
            return capitals.Length > 0 ? capitals : name;
        }
    }
}
