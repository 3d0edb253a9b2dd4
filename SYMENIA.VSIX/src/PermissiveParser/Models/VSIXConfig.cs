using System;
using Newtonsoft.Json.Linq;
using SYMENIA.PermissiveParser.Models;

namespace SYMENIA.VSIX.PermissiveParser.Models
{
    /// <summary>
    /// A module file as the parser reads it, plus the whole JSON object so the editors can write back
    /// what the parser does not know. ModuleUpdated is raised after each parse.
    /// </summary>
    public class VSIXModuleConfig : ModuleConfig
    {
        public JObject FullyParsedObject { get; private set; }

        public event EventHandler ModuleUpdated;

        public override void ParseJSON(string fileContents)
        {
            base.ParseJSON(fileContents);
            FullyParsedObject = VSIXRootConfig.TryParse(fileContents);
            ModuleUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// sitecore.json as the parser reads it, plus the whole JSON object. ResourceUpdated is raised after
    /// each parse.
    /// </summary>
    public class VSIXRootConfig : RootConfig
    {
        public JObject FullyParsedObject { get; private set; }

        public event EventHandler ResourceUpdated;

        public override void ParseJSON(string fileContents)
        {
            base.ParseJSON(fileContents);
            FullyParsedObject = TryParse(fileContents);
            ResourceUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Null when the text is not a JSON object, like the permissive parser that keeps what it could read.
        /// </summary>
        internal static JObject TryParse(string contents)
        {
            try
            {
                return JObject.Parse(contents);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
