// Stand-in for the SOLIDWORKS command manager (SolidWorks.Interop.sldworks.ICommandManager,
// ICommandGroup, CommandTab, CommandTabBox): it keeps the command groups, items and tabs an add-in
// registers, for the stand-in SOLIDWORKS program to show as menus and a toolbar. A group titled
// "Parent\Child" is a sub-menu of the group titled "Parent".
using System.Collections.Generic;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    public interface ICommandManager
    {
        bool GetGroupDataFromRegistry(int userId, out object registryIds);
        CommandGroup CreateCommandGroup2(int userId, string title, string toolTip, string hint, int position, bool ignorePreviousVersion, ref int errors);
        bool RemoveCommandGroup(int userId);
        CommandTab GetCommandTab(int documentType, string title);
        CommandTab AddCommandTab(int documentType, string title);
        bool RemoveCommandTab(CommandTab tab);
    }

    public class CommandManager : ICommandManager
    {
        public readonly List<CommandGroup> Groups = new List<CommandGroup>();
        public readonly List<CommandTab> Tabs = new List<CommandTab>();
        /// <summary>The item ids of each group ever created, as SOLIDWORKS keeps them in the registry.</summary>
        private readonly Dictionary<int, int[]> registry = new Dictionary<int, int[]>();
        private int nextCommandId = 1;

        /// <summary>
        /// The ids live only in memory here and are lost when the program ends, unlike SOLIDWORKS,
        /// which keeps them in the registry across sessions.
        /// </summary>
        public bool GetGroupDataFromRegistry(int userId, out object registryIds)
        {
            int[] ids;
            bool found = registry.TryGetValue(userId, out ids);
            registryIds = ids;
            return found;
        }

        /// <summary>
        /// Hint, position and ignorePreviousVersion are ignored and errors is never set here,
        /// unlike SOLIDWORKS, which places the group and reports failures through errors.
        /// </summary>
        public CommandGroup CreateCommandGroup2(int userId, string title, string toolTip, string hint, int position, bool ignorePreviousVersion, ref int errors)
        {
            RemoveCommandGroup(userId);
            CommandGroup group = new CommandGroup(this, userId, title, toolTip);
            Groups.Add(group);
            return group;
        }

        public bool RemoveCommandGroup(int userId)
        {
            return Groups.RemoveAll(g => g.UserId == userId) > 0;
        }

        public CommandTab GetCommandTab(int documentType, string title)
        {
            return Tabs.FirstOrDefault(t => t.DocumentType == documentType && t.Title == title);
        }

        public CommandTab AddCommandTab(int documentType, string title)
        {
            CommandTab tab = new CommandTab { DocumentType = documentType, Title = title };
            Tabs.Add(tab);
            return tab;
        }

        public bool RemoveCommandTab(CommandTab tab)
        {
            return Tabs.Remove(tab);
        }

        internal int NewCommandId() { return nextCommandId++; }

        internal void Register(CommandGroup group)
        {
            registry[group.UserId] = group.Items.Where(i => i != null).Select(i => i.UserId).ToArray();
        }
    }

    public interface ICommandGroup
    {
        object MainIconList { get; set; }
        object IconList { get; set; }
        bool HasToolbar { get; set; }
        bool HasMenu { get; set; }
        int AddCommandItem2(string name, int position, string hintString, string toolTip, int imageListIndex, string callbackFunction, string enableMethod, int userId, int menuTBOption);
        bool AddSpacer2(int position, int menuTBOption);
        bool Activate();
        int get_CommandID(int index);
    }

    /// <summary>One command item; Callback and EnableMethod name the add-in's methods.</summary>
    public class CommandItem
    {
        public string Name, Hint, ToolTip, Callback, EnableMethod;
        public int ImageListIndex, UserId, CommandId, MenuTBOption;
    }

    public class CommandGroup : ICommandGroup
    {
        private readonly CommandManager manager;

        internal CommandGroup(CommandManager manager, int userId, string title, string toolTip)
        {
            this.manager = manager;
            UserId = userId;
            Title = title;
            ToolTip = toolTip;
        }

        public int UserId { get; }
        public string Title { get; }
        public string ToolTip { get; }
        public bool Active { get; private set; }
        /// <summary>The items in order; null stands for a spacer.</summary>
        public readonly List<CommandItem> Items = new List<CommandItem>();

        public object MainIconList { get; set; }
        public object IconList { get; set; }
        public bool HasToolbar { get; set; }
        public bool HasMenu { get; set; }

        /// <summary>
        /// Position is ignored and the item is always appended here, unlike SOLIDWORKS, which
        /// inserts it at the given position unless that is -1.
        /// </summary>
        public int AddCommandItem2(string name, int position, string hintString, string toolTip, int imageListIndex, string callbackFunction, string enableMethod, int userId, int menuTBOption)
        {
            Items.Add(new CommandItem
            {
                Name = name, Hint = hintString, ToolTip = toolTip, ImageListIndex = imageListIndex, Callback = callbackFunction,
                EnableMethod = enableMethod, UserId = userId, MenuTBOption = menuTBOption, CommandId = manager.NewCommandId()
            });
            return Items.Count - 1;
        }

        /// <summary>
        /// Position and menuTBOption are ignored: the spacer goes at the end of both menu and
        /// toolbar, unlike SOLIDWORKS, which places it by both.
        /// </summary>
        public bool AddSpacer2(int position, int menuTBOption)
        {
            Items.Add(null);
            return true;
        }

        public bool Activate()
        {
            Active = true;
            manager.Register(this);
            return true;
        }

        public int get_CommandID(int index)
        {
            return Items[index].CommandId;
        }
    }

    public class CommandTab
    {
        public int DocumentType;
        public string Title;
        public readonly List<CommandTabBox> Boxes = new List<CommandTabBox>();

        public CommandTabBox AddCommandTabBox()
        {
            CommandTabBox box = new CommandTabBox();
            Boxes.Add(box);
            return box;
        }
    }

    public class CommandTabBox
    {
        public readonly List<int> CommandIds = new List<int>();
        public readonly List<int> TextStyles = new List<int>();

        public bool AddCommands(int[] commandIds, int[] textStyles)
        {
            CommandIds.AddRange(commandIds);
            TextStyles.AddRange(textStyles);
            return true;
        }
    }
}
