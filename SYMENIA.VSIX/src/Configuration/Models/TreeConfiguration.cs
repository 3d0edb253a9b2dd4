/*
 * Enums for push permissions and tree scoping options. Each member's Description attribute carries
 * the display text a UI can show in place of the member name.
 */
using System;
using System.ComponentModel;

namespace SYMENIA.VSIX.Configuration.Models
{
    /// <summary>
    /// Members narrow in order: all three operations, then create and update, then create only.
    /// </summary>
    public enum AllowedPushOperations
    {
        [Description("Create, Update and Delete")]
        createUpdateAndDelete,

        [Description("Create and Update")]
        createAndUpdate,

        [Description("Create Only")]
        createOnly
    }

    public enum TreeScope
    {
        [Description("Item and Descendants")]
        itemAndDescendants,

        [Description("Item and Children")]
        itemAndChildren,

        [Description("Single Item")]
        singleItem,

        [Description("Descendants Only")]
        descendantsOnly,
    }

    /// <summary>
    /// The member order differs from TreeScope, so the numeric values do not line up. For example,
    /// singleItem is 2 in TreeScope but 1 here, and ignored takes 0. Convert between the two enums
    /// by name, not by casting.
    /// </summary>
    public enum TreeRuleScope
    {
        [Description("Ignored")]
        ignored,

        [Description("Single Item")]
        singleItem,

        [Description("Item and Children")]
        itemAndChildren,
        
        [Description("Item and Descendants")]
        itemAndDescendants
    }
}
