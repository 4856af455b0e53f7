// Stand-in for the CodeStack SwEx add-in framework (SwAddInEx), which is not served here. It
// connects an add-in to the SOLIDWORKS stand-in, builds command groups from an enum's attributes
// through the command manager (a group with a parent enum is a sub-menu, titled "Parent\Child"),
// routes the host's click and enable callbacks back to the add-in, and keeps document handlers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using CodeStack.SwEx.AddIn.Attributes;
using CodeStack.SwEx.AddIn.Base;
using CodeStack.SwEx.AddIn.Core;
using CodeStack.SwEx.AddIn.Enums;
using CodeStack.SwEx.Common.Attributes;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace CodeStack.SwEx.AddIn
{
    public delegate void EnableMethodDelegate<TCmdEnum>(TCmdEnum cmd, ref CommandItemEnableState_e state);

    public abstract class SwAddInEx
    {
        private readonly List<Action> clicks = new List<Action>();
        private readonly List<Func<int>> enables = new List<Func<int>>();
        private readonly List<int> groupIds = new List<int>();
        private readonly List<IDisposable> documentsHandlers = new List<IDisposable>();
        private readonly List<string> iconFiles = new List<string>();

        public ISldWorks App { get; private set; }
        public int AddInCookie { get; private set; }

        public abstract bool OnConnect();

        public virtual bool OnDisconnect() { return true; }

        /// <summary>Called by the host when it loads the add-in.</summary>
        public bool ConnectToSW(object ThisSW, int cookie)
        {
            App = (ISldWorks)ThisSW;
            AddInCookie = cookie;
            App.SetAddinCallbackInfo(0, this, cookie);
            return OnConnect();
        }

        /// <summary>Called by the host when it unloads the add-in.</summary>
        public bool DisconnectFromSW()
        {
            documentsHandlers.ForEach(h => h.Dispose());
            ICommandManager commandManager = App.GetCommandManager(AddInCookie);
            groupIds.ForEach(id => commandManager.RemoveCommandGroup(id));
            iconFiles.ForEach(File.Delete);
            return OnDisconnect();
        }

        protected void AddCommandGroup<TCmdEnum>(Action<TCmdEnum> callback, EnableMethodDelegate<TCmdEnum> enable = null)
            where TCmdEnum : struct
        {
            Type type = typeof(TCmdEnum);
            CommandGroupInfoAttribute info = type.GetCustomAttribute<CommandGroupInfoAttribute>();
            int groupId = info.ParentGroupType == null ? info.UserId : groupIds.Max() + 1;
            string title = info.ParentGroupType == null ? Title(type) : Title(info.ParentGroupType) + "\\" + Title(type);
            int errors = 0;
            ICommandGroup group = App.GetCommandManager(AddInCookie).CreateCommandGroup2(groupId, title, Description(type), "", -1, true, ref errors);
            groupIds.Add(groupId);

            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            // This stub draws a single strip of 16-pixel icons, while SwEx builds strips in
            // several sizes for the command manager.
            group.IconList = new[] { IconStrip(fields.Select(f => f.GetCustomAttribute<IconAttribute>())) };
            group.MainIconList = new[] { IconStrip(new[] { type.GetCustomAttribute<IconAttribute>() }) };
            for (int i = 0; i < fields.Length; i++)
            {
                TCmdEnum cmd = (TCmdEnum)fields[i].GetValue(null);
                CommandItemInfoAttribute item = fields[i].GetCustomAttribute<CommandItemInfoAttribute>();
                int options = (item.HasMenu ? (int)swCommandItemType_e.swMenuItem : 0) | (item.HasToolbar ? (int)swCommandItemType_e.swToolbarItem : 0);
                if (fields[i].GetCustomAttribute<CommandSpacerAttribute>() != null)
                    group.AddSpacer2(-1, options);

                int id = clicks.Count;
                clicks.Add(() => callback(cmd));
                enables.Add(() =>
                {
                    CommandItemEnableState_e state = CommandItemEnableState_e.DeselectedEnabled;
                    enable?.Invoke(cmd, ref state);
                    return (int)state;
                });
                group.AddCommandItem2(Title(fields[i]), -1, Description(fields[i]), Title(fields[i]), i,
                    "OnCommandItemClick(" + id + ")", "OnCommandItemEnable(" + id + ")", Convert.ToInt32(cmd), options);
            }
            group.HasMenu = true;
            group.HasToolbar = true;
            group.Activate();
        }

        /// <summary>The click callback the command groups register.</summary>
        public void OnCommandItemClick(string id)
        {
            clicks[int.Parse(id)]();
        }

        /// <summary>The enable callback the command groups register: 1 enabled, 0 disabled.</summary>
        public int OnCommandItemEnable(string id)
        {
            return enables[int.Parse(id)]();
        }

        protected IDocumentsHandler<THandler> CreateDocumentsHandler<THandler>() where THandler : IDocumentHandler, new()
        {
            DocumentsHandler<THandler> handler = new DocumentsHandler<THandler>((SldWorks)App);
            documentsHandlers.Add(handler);
            return handler;
        }

        protected IDocumentsHandler<DocumentHandler> CreateDocumentsHandler()
        {
            return CreateDocumentsHandler<DocumentHandler>();
        }

        private static string Title(MemberInfo member)
        {
            TitleAttribute title = member.GetCustomAttribute<TitleAttribute>();
            return title == null ? member.Name : title.Title;
        }

        private static string Description(MemberInfo member)
        {
            DescriptionAttribute description = member.GetCustomAttribute<DescriptionAttribute>();
            return description == null ? "" : description.Description;
        }

        /// <summary>Writes the icons, side by side at 16 by 16 pixels, to a temporary PNG file.</summary>
        private string IconStrip(IEnumerable<IconAttribute> icons)
        {
            IconAttribute[] list = icons.ToArray();
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (Bitmap strip = new Bitmap(16 * Math.Max(list.Length, 1), 16))
            {
                using (Graphics graphics = Graphics.FromImage(strip))
                    for (int i = 0; i < list.Length; i++)
                        if (list[i] != null)
                            graphics.DrawImage((Image)list[i].ResourceType.GetProperty(list[i].IconName,
                                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null), i * 16, 0, 16, 16);
                strip.Save(path, ImageFormat.Png);
            }
            iconFiles.Add(path);
            return path;
        }
    }
}
