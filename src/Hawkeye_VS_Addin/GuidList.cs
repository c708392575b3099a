using System;

namespace Microsoft.Hawkeye_VS_Addin
{
    static class GuidList
    {
        public const string guidHawkeye_VS_AddinPkgString = "1334eb0a-8264-4373-8ecd-6ceb9d5c4f26";
        public const string guidHawkeye_VS_AddinCmdSetString = "3fa33f8e-0a91-4c7b-9a0c-45b55b733205";
        public const string guidToolWindowPersistanceString = "53e49da1-b00c-4989-89f7-970e54d34374";
        // The code window's context menu commands (shortcutsType), whose ids meet cmdidHawkeye's in the command set above.
        public const string guidHawkeye_VS_AddinEditorCmdSetString = "2dc70ada-5257-4dd4-a292-e330cc2f00e5";

        /// <summary>
        /// Parsed once here because attributes need the constant strings while CommandID needs a
        /// Guid.
        /// </summary>
        public static readonly Guid guidHawkeye_VS_AddinCmdSet = new Guid(guidHawkeye_VS_AddinCmdSetString);
        public static readonly Guid guidHawkeye_VS_AddinEditorCmdSet = new Guid(guidHawkeye_VS_AddinEditorCmdSetString);
    };
}
