/*
 * Distinguishes two kinds of item package: zip packages and resource packages.
 */
namespace SYMENIA.VSIX.Models
{
    public enum SerializedItemPackageType
    {
        ZipItemPackage,

        ResourceItemPackage
    }
}
