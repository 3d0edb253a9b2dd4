/*
 * Holds the integer command ids and the two command-set GUIDs that identify this package's menu
 * commands. The ids are compile-time constants, so their values are copied into any code that uses
 * them when that code is compiled. Guid cannot be a const, so the GUIDs are static readonly fields
 * built once, when the class is first used.
 */
using System;

namespace SYMENIA.VSIX
{
    /// <summary>
    /// Helper class that exposes all GUIDs used across VS Package.
    /// </summary>
    internal static class VSIXPackageIds
    {
        /// <summary>
        /// The ids are not kept in ascending order (0x0115 is declared after 0x0117), and some
        /// values in the range are unused, so a new id must be checked against every value here,
        /// not only the last one.
        /// </summary>
        public const int ShortcutMenuCommandId = 0x0100;
        public const int ModuleExplorerMenu = 0x0101;
        public const int ModuleExplorerGroup = 0x0102;
        public const int cmdidNewEnvironment = 0x0103;
        public const int cmdidRemoveEnvironment = 0x0104;
        public const int cmdidOpenFolder = 0x0105;
        public const int cmdidViewCode = 0x0106;
        public const int cmdidRefreshLogin = 0x0109;
        public const int cmdidNewModule = 0x010A;
        public const int cmdidRemoveModule = 0x010B;
        public const int cmdidAddInclude = 0x010C;
        public const int cmdidRemoveInclude = 0x010D;
        public const int cmdidAddRule = 0x010E;
        public const int cmdidRemoveRule = 0x010F;
        public const int cmdidPushItemsWindowCommand = 0x0113;
        public const int cmdidPushItemsForModuleWindowCommand = 0x0114;
        public const int cmdidPullItemsWindowCommand = 0x0116;
        public const int cmdidPullItemsForModuleWindowCommand = 0x0117;
        public const int cmdidPublishEnvironment = 0x0115;
        public const int cmdidAddRole = 0x0118;
        public const int cmdidRemoveRole = 0x0119;
        public const int cmdidConnectEnvironment = 0x011A;
        public const int cmdidAddUser = 0x0120;
        public const int cmdidRemoveUser = 0x0121;
        public const int cmdidEditModuleJsonFile = 0x0200;

        /// <summary>
        /// Changing either string changes the identity of the whole command set, not just one
        /// command.
        /// </summary>
        public static readonly Guid guidSitecoreModuleExplorerShortcutMenuCmdSet = new Guid("{B4E3C8DF-D24D-4DA7-A874-BEE136C4C1D8}");
        public static readonly Guid guidSYMENIASolutionFileCommandMenu = new Guid("{C6DBC7CE-37BA-4BDF-A4ED-6AF2054512EB}");
    }
}
