// Stand-in for the SOLIDWORKS application (SolidWorks.Interop.sldworks.ISldWorks). SOLIDWORKS is a
// CAD system that can't be had here; this plain stand-in opens, saves and closes the stand-in's
// assembly documents, raising the events the add-in framework stand-in listens to, and calls an
// add-in's commands as SOLIDWORKS does: by callback name, on the object given to
// SetAddinCallbackInfo.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SolidWorks.Interop.sldworks
{
    public interface ISldWorks
    {
        object ActiveDoc { get; }
        bool SetAddinCallbackInfo(int moduleHandle, object addinCallbacks, int cookie);
        ICommandManager GetCommandManager(int cookie);
    }

    public class SldWorks : ISldWorks
    {
        private readonly List<SldAssembly> documents = new List<SldAssembly>();
        private object callbacks;

        public readonly CommandManager CommandManager = new CommandManager();

        public event Action<ModelDoc2> DocumentLoadNotify, ActiveDocChangeNotify, DestroyNotify;

        /// <summary>Raised before a document is saved; a handler that returns false cancels the save.</summary>
        public event Func<ModelDoc2, string, bool> FileSaveNotify;

        public object ActiveDoc { get { return documents.LastOrDefault(); } }

        public bool SetAddinCallbackInfo(int moduleHandle, object addinCallbacks, int cookie)
        {
            callbacks = addinCallbacks;
            return true;
        }

        public ICommandManager GetCommandManager(int cookie)
        {
            return CommandManager;
        }

        /// <summary>Opens an assembly file and makes it the active document.</summary>
        public SldAssembly OpenDoc(string path)
        {
            SldAssembly doc = new SldAssembly(path);
            documents.Add(doc);
            DocumentLoadNotify?.Invoke(doc);
            ActiveDocChangeNotify?.Invoke(doc);
            return doc;
        }

        /// <summary>Saves the active document unless a FileSaveNotify handler cancels it.</summary>
        public bool SaveDoc()
        {
            SldAssembly doc = (SldAssembly)ActiveDoc;
            if (FileSaveNotify != null && FileSaveNotify.GetInvocationList().Any(h => !((Func<ModelDoc2, string, bool>)h)(doc, doc.GetPathName())))
                return false;
            doc.Save();
            return true;
        }

        /// <summary>Closes the active document; the one opened before it becomes active.</summary>
        public void CloseDoc()
        {
            SldAssembly doc = (SldAssembly)ActiveDoc;
            DestroyNotify?.Invoke(doc);
            documents.Remove(doc);
            if (ActiveDoc != null)
                ActiveDocChangeNotify?.Invoke((ModelDoc2)ActiveDoc);
        }

        /// <summary>
        /// Calls a command callback, "Name" or "Name(argument)", on the add-in's callback object and
        /// returns what it returns.
        /// </summary>
        public object Invoke(string callback)
        {
            int bracket = callback.IndexOf('(');
            string name = bracket < 0 ? callback : callback.Substring(0, bracket);
            object[] arguments = bracket < 0 ? new object[0] : new object[] { callback.Substring(bracket + 1).TrimEnd(')') };
            MethodInfo method = callbacks.GetType().GetMethods().FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arguments.Length);
            if (method == null)
                throw new MissingMethodException(callbacks.GetType().Name, callback);
            try
            {
                return method.Invoke(callbacks, arguments);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }
    }
}
