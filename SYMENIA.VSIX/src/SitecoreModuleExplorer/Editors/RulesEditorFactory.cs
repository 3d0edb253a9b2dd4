/*
 * Editor factory for rules panes; the .svsrules constant is the extension used in their document
 * names.
 */
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors;

[Guid("10BA7A63-0806-4c8b-A875-404ECBB4884B")]
public class RulesEditorFactory : EditorSupport.EditorFactoryBase<RulesEditorPane>
{
    public const string DOCUMENT_NAME_EXTENSION = ".svsrules";
}
