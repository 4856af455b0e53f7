// Stand-in for the document handlers of the CodeStack SwEx add-in framework, which is not served
// here: a handler per open document of the SOLIDWORKS stand-in, made when the document is opened
// (Init) and disposed when it is closed; DocumentHandler raises Activated, Save and Destroyed.
using System;
using System.Collections.Generic;
using CodeStack.SwEx.AddIn.Base;
using CodeStack.SwEx.AddIn.Enums;
using SolidWorks.Interop.sldworks;

namespace CodeStack.SwEx.AddIn.Base
{
    public interface IDocumentHandler : IDisposable
    {
        void Init(ISldWorks app, IModelDoc2 model);
    }

    public interface IDocumentsHandler<THandler> : IDisposable where THandler : IDocumentHandler
    {
        event Action<THandler> HandlerCreated;
    }
}

namespace CodeStack.SwEx.AddIn.Core
{
    public delegate void DocumentStateChangedDelegate(DocumentHandler docHandler);

    public delegate bool DocumentSaveDelegate(DocumentHandler docHandler, string fileName, SaveState_e state);

    public class DocumentHandler : IDocumentHandler
    {
        private SldWorks app;

        public IModelDoc2 Model { get; private set; }

        public event DocumentStateChangedDelegate Activated, Destroyed;
        public event DocumentSaveDelegate Save;

        public void Init(ISldWorks app, IModelDoc2 model)
        {
            this.app = (SldWorks)app;
            Model = model;
            this.app.ActiveDocChangeNotify += OnActiveDocChange;
            this.app.FileSaveNotify += OnFileSave;
        }

        private void OnActiveDocChange(ModelDoc2 doc)
        {
            if (doc == Model)
                Activated?.Invoke(this);
        }

        private bool OnFileSave(ModelDoc2 doc, string fileName)
        {
            return doc != Model || Save == null || Save(this, fileName, SaveState_e.PreSave);
        }

        internal void OnDestroy()
        {
            Destroyed?.Invoke(this);
        }

        public void Dispose()
        {
            app.ActiveDocChangeNotify -= OnActiveDocChange;
            app.FileSaveNotify -= OnFileSave;
        }
    }

    internal class DocumentsHandler<THandler> : IDocumentsHandler<THandler> where THandler : IDocumentHandler, new()
    {
        private readonly SldWorks app;
        private readonly Dictionary<ModelDoc2, THandler> handlers = new Dictionary<ModelDoc2, THandler>();

        public event Action<THandler> HandlerCreated;

        public DocumentsHandler(SldWorks app)
        {
            this.app = app;
            app.DocumentLoadNotify += OnLoad;
            app.DestroyNotify += OnDestroy;
        }

        private void OnLoad(ModelDoc2 doc)
        {
            THandler handler = new THandler();
            handler.Init(app, doc);
            handlers[doc] = handler;
            HandlerCreated?.Invoke(handler);
        }

        private void OnDestroy(ModelDoc2 doc)
        {
            THandler handler;
            if (!handlers.TryGetValue(doc, out handler))
                return;
            (handler as DocumentHandler)?.OnDestroy();
            handler.Dispose();
            handlers.Remove(doc);
        }

        public void Dispose()
        {
            app.DocumentLoadNotify -= OnLoad;
            app.DestroyNotify -= OnDestroy;
            foreach (THandler handler in handlers.Values)
                handler.Dispose();
            handlers.Clear();
        }
    }
}
