/*
 * Names two kinds of serialized item package, zip-based and resource-based.
 */
namespace SYMENIA.BuildComponents.Models
{
    public enum SerializedItemPackageType
    {
        ZipItemPackage,
        ResourceItemPackage
    }
}
