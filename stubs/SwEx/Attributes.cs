// Stand-in for the attributes and enums of the CodeStack SwEx add-in framework, which is not
// served here: the members the add-in uses, read by the SwAddInEx stand-in.
using System;
using SolidWorks.Interop.swconst;

namespace CodeStack.SwEx.Common.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title) { Title = title; }
        public string Title { get; }
    }

    /// <summary>A bitmap property of a resource class.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public class IconAttribute : Attribute
    {
        public IconAttribute(Type resourceType, string iconName) { ResourceType = resourceType; IconName = iconName; }
        public Type ResourceType { get; }
        public string IconName { get; }
    }
}

namespace CodeStack.SwEx.AddIn.Attributes
{
    public class CommandIconAttribute : Common.Attributes.IconAttribute
    {
        public CommandIconAttribute(Type resourceType, string smallIconName, string largeIconName) : base(resourceType, smallIconName) { }
    }

    /// <summary>A command group's id, or its parent group's enum for a sub-menu.</summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class CommandGroupInfoAttribute : Attribute
    {
        public CommandGroupInfoAttribute(int userId) { UserId = userId; }
        public CommandGroupInfoAttribute(Type parentGroupType) { UserId = -1; ParentGroupType = parentGroupType; }
        public int UserId { get; }
        public Type ParentGroupType { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class CommandItemInfoAttribute : Attribute
    {
        public CommandItemInfoAttribute(bool hasMenu, bool hasToolbar, Enums.swWorkspaceTypes_e supportedWorkspaces,
            bool showInCommandTabBox, swCommandTabButtonTextDisplay_e commandTabBoxDisplayStyle)
        {
            HasMenu = hasMenu;
            HasToolbar = hasToolbar;
        }
        public bool HasMenu { get; }
        public bool HasToolbar { get; }
    }

    /// <summary>A separator before the item.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class CommandSpacerAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class AutoRegisterAttribute : Attribute
    {
        public AutoRegisterAttribute(string title, string description, bool loadAtStartup) { }
    }
}

namespace CodeStack.SwEx.AddIn.Enums
{
    public enum CommandItemEnableState_e
    {
        DeselectedDisabled = 0,
        DeselectedEnabled = 1
    }

    public enum SaveState_e
    {
        PreSave
    }

    [Flags]
    public enum swWorkspaceTypes_e
    {
        All = 15
    }
}
