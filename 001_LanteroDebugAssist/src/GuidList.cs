/*
 * Holds the package and command-set identifiers as GUID strings, together with their parsed Guid
 * values, which are created when the type is first used.
 */
using System;

namespace Lantero.DebugAssist
{
    static class GuidList
    {
        public const string guidDebugAssistPkgString = "7a39f5aa-6a9d-4327-a5d1-12af1d789c5c";
        public const string guidDebugAssistCmdSetString = "cea42fe4-1865-4e34-86a7-c439217dd447";

        public static readonly Guid guidDebugAssistPkg = new Guid(guidDebugAssistPkgString);
        public static readonly Guid guidDebugAssistCmdSet = new Guid(guidDebugAssistCmdSetString);
    }
}
