/*
 * Defines the add-in's top-level command group, titled Tornevan with its own icon, holding three
 * buttons: Setting, Import and Path Editor.
 */
using CodeStack.SwEx.AddIn.Attributes;
using CodeStack.SwEx.AddIn.Enums;
using CodeStack.SwEx.Common.Attributes;
using SolidWorks.Interop.swconst;
using System.ComponentModel;

namespace Tornevan.AddIn.SW
{
    [Title("Tornevan")]
    [Description("Tornevan Add-in")]
    [Icon(typeof(Properties.Resources), nameof(Properties.Resources.Tornevan_ikona))]
    [CommandGroupInfo(0)]
    public enum Commands_e
    {
        [Title("Setting")]
        [Description("Set some parameters")]
        [CommandIcon(typeof(Properties.Resources), nameof(Properties.Resources.Tornevan_ikona), nameof(Properties.Resources.Tornevan_ikona))]
        [CommandItemInfo(true, true, swWorkspaceTypes_e.All, true, swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow)]
        Command1,
        [Title("Import")]
        [Description("Import ToolPath")]
        [CommandIcon(typeof(Properties.Resources), nameof(Properties.Resources.import), nameof(Properties.Resources.import))]
        [CommandItemInfo(true, true, swWorkspaceTypes_e.All, true, swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow)]
        Command2,
        /// <summary>
        /// Inserts a separator, so Path Editor sits apart from Setting and Import.
        /// </summary>
        [CommandSpacer]
        [Title("Path Editor")]
        [Description("Open the path editor")]
        [CommandIcon(typeof(Properties.Resources), nameof(Properties.Resources.editor), nameof(Properties.Resources.editor))]
        [CommandItemInfo(true, true, swWorkspaceTypes_e.All, true, swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow)]
        Command3
    }
}
