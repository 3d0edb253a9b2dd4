/*
 * Editor factory for include documents; the constant is the file extension those documents use.
 */
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX.SitecoreModuleExplorer.Editors
{
	[Guid("70BA49AC-6AA5-494B-B69E-E22FBD32C950")]
	public class IncludeEditorFactory : EditorSupport.EditorFactoryBase<IncludeEditorPane>
	{
		public const string DOCUMENT_NAME_EXTENSION = ".sicinclude";
	}
}
