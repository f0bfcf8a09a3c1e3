// Stand-in for the configuration part of the SYRATO.ApplicationFoundation library (not to be
// had here): AppConfigInfo, IConfigFileIo and ConfigFileIo, which auto-registration finds.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SYRATO.ApplicationFoundation.Contracts.DataContracts;
using SYRATO.ApplicationFoundation.Contracts.OperationContracts;

namespace SYRATO.ApplicationFoundation.Contracts.DataContracts
{
    /// <summary>Which setting to read, and the assembly whose web application holds it.</summary>
    public class AppConfigInfo
    {
        public string AssemblyPath { get; set; }
        public string Key { get; set; }
    }
}

namespace SYRATO.ApplicationFoundation.Contracts.OperationContracts
{
    public interface IConfigFileIo
    {
        string GetWebAppSetting(AppConfigInfo appConfigInfo);
    }
}

namespace SYRATO.ApplicationFoundation.Components.ConfigFileIo_
{
    public class ConfigFileIo : IConfigFileIo
    {
        /// <summary>
        /// The value of Key in the appSettings of the Web.config of the web application whose bin
        /// folder holds AssemblyPath; null where there is none.
        /// </summary>
        public string GetWebAppSetting(AppConfigInfo appConfigInfo)
        {
            var webConfig = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(appConfigInfo.AssemblyPath)), "Web.config");
            return XDocument.Load(webConfig).Root.Elements("appSettings").Elements("add")
                .Where(setting => (string)setting.Attribute("key") == appConfigInfo.Key)
                .Select(setting => (string)setting.Attribute("value"))
                .FirstOrDefault();
        }
    }
}
