/*
 * How SelectedModules applies: ignored, include list, or exclude list.
 */
namespace SYMENIA.BuildComponents.Project
{
    public enum IncludeExcludeModule
    {
        IncludeAll = 0,
        Include = 1,
        Exclude = 2
    }
}
