/*
 * Defines the Hawkeye General options page. GeneralOptions shows the properties of the General
 * model through the toolkit's BaseOptionPage, and BaseOptionModel loads and saves their values.
 * Category, DisplayName and Description set the grouping and text in the options property grid.
 * The initializers are the values in effect until the user saves others.
 */
using Community.VisualStudio.Toolkit;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Microsoft.Hawkeye_VS_Addin
{
    class OptionsProvider
    {
        /// <summary>
        /// The package registers this page with ProvideOptionPage; Visual Studio works with option
        /// pages through COM, so the type is marked COM-visible.
        /// </summary>
        [ComVisible(true)]
        public class GeneralOptions : BaseOptionPage<General> { }
    }

    public class General : BaseOptionModel<General>
    {
        [Category("Options")]
        [DisplayName("Initial Results")]
        [Description("How many results we search for initially")]
        public int OptionInitialResults { get; set; } = 63;

        /// <summary>
        /// A delay in milliseconds, so the default of 200 waits a fifth of a second.
        /// </summary>
        [Category("Options")]
        [DisplayName("Trigger Search Duration")]
        [Description("How long we wait in milliseconds before we trigger the search itself")]
        public int OptionTriggerDuration { get; set; } = 200;

        /// <summary>
        /// Each shortcut flag in this category starts out enabled.
        /// </summary>
        [Category("Shortcuts")]
        [DisplayName("Focus On Hawkeye")]
        [Description("Set focus to Hawkeye Add-in")]
        public bool OptionFocusOnHawkeye { get; set; } = true;

        [Category("Shortcuts")]
        [DisplayName("Search For Files")]
        [Description("Open search for files window")]
        public bool OptionSearchForFiles { get; set; } = true;

        [Category("Shortcuts")]
        [DisplayName("Go To Linked File")]
        [Description("Go to the linked file, for instance the corresponding .cpp to a .h file")]
        public bool OptionGoToLinkedFile { get; set; } = true;

        [Category("Shortcuts")]
        [DisplayName("Search In External")]
        [Description("Search inside external Hawkeye application")]
        public bool OptionSearchInExternal { get; set; } = true;

        [Category("Shortcuts")]
        [DisplayName("Find Text In Tab")]
        [Description("Find selected text inside tab")]
        public bool OptionFindTextInTab { get; set; } = true;

        [Category("Shortcuts")]
        [DisplayName("Find Text In New Tab")]
        [Description("Find selected text inside new tab")]
        public bool OptionFindTextInNewTab { get; set; } = true;
    }
}
