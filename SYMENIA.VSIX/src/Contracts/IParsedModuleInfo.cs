/*
 * Read-only contract for a parsed module's namespace and its list of reference strings.
 */
using System.Collections.Generic;

namespace SYMENIA.VSIX.Contracts
{
    public interface IParsedModuleInfo
    {
        string ModuleNamespace { get; }
        IList<string> References { get; }
    }
}
