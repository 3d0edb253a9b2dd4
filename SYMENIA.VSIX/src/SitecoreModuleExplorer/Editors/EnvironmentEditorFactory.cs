/*
 * Editor factory registered under a fixed COM GUID; all of its behavior comes from the generic
 * base class for EnvironmentEditorPane.
 */
using System.Runtime.InteropServices;
using SYMENIA.VSIX.EditorSupport;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
    [Guid("51A12880-0B4E-4AE7-BA39-1285544C3106")]
    public class EnvironmentEditorFactory : EditorFactoryBase<EnvironmentEditorPane>
    {
    }
}
