/*
 * Hosts a SOLIDWORKS add-in. It checks a license when it connects, registers two command groups
 * through the SwEx framework, and sends their clicks to settings, tool path import, a path editor
 * and display toggles. An imported .h, .pof or .nc file is first converted by a Translator into a
 * "_converted.txt" file, then handed to SwAssemblyDocument.CreateToolPath. The resulting object id
 * is added to the Setting window and loaded by OpenGlDocumentHandler. Display and editor state
 * lives in static fields of OpenGlDocumentHandler: the command handlers flip them and OnDestroyed
 * resets them when a document closes. OnDisconnect removes the command group and releases the COM
 * references before forcing garbage collection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorksTools.File;
using CodeStack.SwEx.AddIn;
using CodeStack.SwEx.AddIn.Base;
using CodeStack.SwEx.AddIn.Core;
using CodeStack.SwEx.AddIn.Attributes;
using Tornevan.AddIn.Base.DataTypes;
using System.Windows.Media.Media3D;
namespace Tornevan.AddIn.SW
{
    /// <summary>
    /// Summary description for SwAddin.
    /// </summary>
    [Guid("4E0A1B10-EA29-449B-8F64-1CA44D759969"), ComVisible(true)]
    [AutoRegister("Tornevan Add-in", "Tornevan Add-in", true)]
    public class SwAddin : SwAddInEx
    {
        #region Local Variables

        /// <summary>
        /// Created only when AddCommandMgr first needs it and disposed in RemoveCommandMgr; it
        /// writes embedded bitmaps out as files whose paths become the command group icons.
        /// </summary>
        private BitmapHandler iBmp;

        /// <summary>
        /// Static and assigned in OnConnect; OnDisconnect calls its Disconnect, which releases the
        /// application it wraps, so it is only usable between those two calls.
        /// </summary>
        public static SwApplication Application { get; private set; }

        /// <summary>
        /// Raw application pointer taken from the SwEx base in OnConnect and released with
        /// Marshal.ReleaseComObject in OnDisconnect.
        /// </summary>
        public ISldWorks iSwApp = null;
        private ICommandManager iCmdMgr = null;

        /// <summary>
        /// Copied from AddInCookie and passed to SetAddinCallbackInfo, so SOLIDWORKS can match
        /// callbacks to this instance.
        /// </summary>
        int addinID = 0;

        /// <summary>
        /// Path arrays assigned to the command group in AddCommandMgr, which fills the first three
        /// entries of icons from the embedded resource.
        /// </summary>
        string[] mainIcons = new string[6];
        string[] icons = new string[6];

        // The command group is the set of related commands that will appear on the 
        // SOLIDWORKS Command Manager and, optionally, on a toolbar 
        // and menu. Create at least one command group for each add-in.
        public const int mainCmdGroupID = 8;

        // The command group can contain one or more command items. 
        // Each command item consists of an icon, a text label 
        // that is displayed on the Command Manager, and a callback function. 
        // The text label and callback function, along with a hint, 
        // also appear on a toolbar and menu.
        // Command items use zero-based numbering.
        public const int mainItemID1 = 0;   //"setting"
        public const int mainItemID2 = 1;   //"import tool path"
        public const int mainItemID3 = 2;   //"show toolpath"
        /// <summary>
        /// Of these item ids, AddCommandMgr uses only mainItemID1 to mainItemID3, both for the
        /// registry comparison and for the command items it adds.
        /// </summary>
        public const int mainItemID4 = 3;
        public const int mainItemID5 = 4;
        public const int mainItemID6 = 5;
        public const int mainItemID7 = 6;
        public const int mainItemID8 = 7;
        public const int mainItemID9 = 8;
        
        /// <summary>
        /// Start point of the path in the default state; OpenSetting overwrites all three from the
        /// Setting text boxes when the dialog returns OK.
        /// </summary>
        public double _start_X = 27;
        public double _start_Y = 27;
        public double _start_Z = 279;

        /// <summary>
        /// Holds a TranslatorType value cast to int. ImportToolPath uses it only to pick the file
        /// filter, and -1 falls through to the .txt filter.
        /// </summary>
        public int translator_type = -1; //default = selecting from file type
        /// <summary>
        /// Set by OpenSetting to the selected axis, or to "3D" when none was chosen.
        /// </summary>
        public string axis_type = "";
        
        /// <summary>
        /// Decided in OnConnect and passed down through CreateToolPath to HSMWorks.SetToolpath,
        /// which receives it with every tool path.
        /// </summary>
        private bool isLicensed = false;
        private Licensing licensingWin = new Licensing();
        /// <summary>
        /// Shared instance used by OpenSetting, ImportToolPath and OnSubCommandEnable; OnActivated
        /// replaces it whenever a document is activated.
        /// </summary>
        private Setting settingWin = new Setting();
        private Translator translator = new Translator();

        #endregion

        #region SolidWorks Built Functions
        public SwAddin()
        {        
        }

        // Called when the COM object is created.
        public override bool OnConnect()
        {
            // A failed stored license check shows the licensing dialog, and only an OK result
            // marks the add-in licensed. Connection continues either way; the flag only travels on
            // to tool path creation.
            if (!licensingWin.checkLicense())
            {
                if (licensingWin.ShowDialog() == DialogResult.OK)
                    isLicensed = true;
                else
                    isLicensed = false;
            }
            else
                isLicensed = true;

            iSwApp = this.App;

            // Built before the handlers and commands are registered, because every job and import
            // method reaches the active document through this wrapper.
            Application = new SwApplication(iSwApp);

            // OpenGlDocumentHandler is registered as a per-document handler type. A separate
            // generic handler is created so that its HandlerCreated event can attach activation,
            // save and destroy callbacks to each document.
            CreateDocumentsHandler<OpenGlDocumentHandler>();
            m_GenericDocsHandler = CreateDocumentsHandler();
            m_GenericDocsHandler.HandlerCreated += OnHandlerCreated;

            addinID = AddInCookie;

            // Registering this instance lets SOLIDWORKS resolve callback names such as
            // "OpenSetting" or "ImportToolPath", given as strings in AddCommandMgr, to methods of
            // this class.
            iSwApp.SetAddinCallbackInfo(0, this, addinID);

            // Kept for AddCommandMgr and RemoveCommandMgr and released in OnDisconnect.
            iCmdMgr = iSwApp.GetCommandManager(AddInCookie);
            // Each enum describes one group of buttons. Clicks go to the matching Click method,
            // and SwEx asks the matching Enable method for each button's state.
            AddCommandGroup<Commands_e>(OnCommandClick, OnCommandEnable);
            AddCommandGroup<SubCommands_e>(OnSubCommandClick, OnSubCommandEnable);

            return true;
        }
        #region Document Event Methods
        IDocumentsHandler<CodeStack.SwEx.AddIn.Core.DocumentHandler> m_GenericDocsHandler;
            
            /// <summary>
            /// Runs once per document handler; the three subscriptions are undone in OnDestroyed
            /// when that document closes.
            /// </summary>
            private void OnHandlerCreated(DocumentHandler handler)
        {
            handler.Activated += OnActivated;
            handler.Save += OnSave;
            handler.Destroyed += OnDestroyed;
        }
        private void OnActivated(DocumentHandler docHandler)
        {
            // A fresh Setting replaces the previous one, so later OpenSetting, import and enable
            // checks work on the new window rather than the one filled for the earlier document.
            settingWin = new Setting();
        }

        private void OnDestroyed(DocumentHandler handler)
        {
            // The OpenGlDocumentHandler flags are static and shared by all documents, so closing
            // any document resets them: path hidden, normals shown, editor off, no active line
            // (-1), precision 0.005, and the editor, id and group collections emptied.
            OpenGlDocumentHandler.isPathShow = false;
            OpenGlDocumentHandler.isNormalShow = true;
            OpenGlDocumentHandler.isActivePathEditor = false;
            OpenGlDocumentHandler.active_line_num = -1;
            OpenGlDocumentHandler.precision = 0.005f;
            OpenGlDocumentHandler.path_editor.Clear();
            OpenGlDocumentHandler.active_objectIds.Clear();
            OpenGlDocumentHandler.path_group.Clear();
            // Unsubscribing stops the closed document's handler from raising these callbacks
            // again.
            handler.Activated -= OnActivated;
            handler.Save -= OnSave;
            handler.Destroyed -= OnDestroyed;
        }

        private bool OnSave(DocumentHandler docHandler, string fileName, 
            CodeStack.SwEx.AddIn.Enums.SaveState_e state)
        {
            return true; //false to cancel document saving
        }
        #endregion

        #region Command Event Methods
        private void OnCommandClick(Commands_e cmd)
        {
            switch (cmd)
            {
                case Commands_e.Command1:                    
                    OpenSetting();
                    break;
                case Commands_e.Command2:
                    ImportToolPath();
                    // Clearing the flag after import means the new path stays hidden until the
                    // user toggles ShowToolPath, which flips it back to true.
                    OpenGlDocumentHandler.isPathShow = false;
                    break;
                case Commands_e.Command3:
                    OpenPathEditor();
                    break;
            }
        }

        private void OpenPathEditor()
        {
            // Marks the editor active and hides the regular path display before the editor opens;
            // Show is non-modal, so this method returns while the editor stays open.
            OpenGlDocumentHandler.isActivePathEditor = true;
            OpenGlDocumentHandler.isPathShow = false;
            PathEditor editor = new PathEditor(this);
            editor.Show();
        }

        /// <summary>
        /// The state argument is never changed here, so the enable state of the main commands is
        /// not altered at run time.
        /// </summary>
        private void OnCommandEnable(Commands_e cmd,
            ref CodeStack.SwEx.AddIn.Enums.CommandItemEnableState_e state)
        {
            //enable/disable commands at run-ime            
            if (cmd == Commands_e.Command1)
            {
            }            
        }

        private void OnSubCommandClick(SubCommands_e cmd)
        {
            switch (cmd)
            {
                case SubCommands_e.SubCommand1:
                    ShowToolPath();
                    break;
                case SubCommands_e.SubCommand2:
                    ShowNormalVector();
                    break;
            }
        }
        private void OnSubCommandEnable(SubCommands_e cmd,
            ref CodeStack.SwEx.AddIn.Enums.CommandItemEnableState_e state)
        {
            // SubCommand2 toggles normal vectors and is disabled unless the current Setting window
            // has "5D" selected. Because OnActivated replaces settingWin, a newly activated
            // document starts from the new window's selection.
            if (cmd == SubCommands_e.SubCommand2)
            {
                if (settingWin.selectedAxis != "5D")
                    state = CodeStack.SwEx.AddIn.Enums.CommandItemEnableState_e.DeselectedDisabled;
            }
        }
        #endregion

        // Called when the COM object disconnected from
        // SOLIDWORKS when SOLIDWORKS closes or when the COM Addin
        // is unchecked from the SOLIDWORKS Add-ins on the Tools menu
        // and OnConnect cannot be called after a disconnect to perform costly operations again
        public override bool OnDisconnect()
        {
            // The command group is removed while iCmdMgr is still valid. The application wrapper
            // is then disconnected, and the manager and application pointers are released last.
            RemoveCommandMgr();

            Application.Disconnect();

            //release COM objects
            Marshal.ReleaseComObject(iCmdMgr);
            iCmdMgr = null;
            Marshal.ReleaseComObject(iSwApp);
            iSwApp = null;
            //The addin _must_ call GC.Collect() here in order to retrieve all managed code pointers 
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The second collect-and-wait pass frees objects that only became unreachable after
            // the finalizers of the first pass ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            return true;
        }
        #endregion
        // Add Command Manage Function
        #region UI Methods

        // Add the pulic functions to RemoveCommandMgr function
        public void AddCommandMgr()
        {
            // Creates the bitmap handler on first use only, so calling this method again reuses
            // the existing one.
            if (iBmp == null) iBmp = new BitmapHandler();

            ICommandGroup cmdGroup;
            Assembly thisAssembly;

            int cmdIndex0, cmdIndex1, cmdIndex2;
            string Title = "Tornevan";
            string ToolTip = "Tornevan Addin";

            // The documents that the menu and toolbar will be added to
            int[] docTypes = new int[]{(int)swDocumentTypes_e.swDocPART,                                    
                                     (int)swDocumentTypes_e.swDocASSEMBLY};

            thisAssembly = System.Reflection.Assembly.GetAssembly(this.GetType());


            int cmdGroupErr = 0;
            bool ignorePreviousVersion = false;
            object tabObj;
            // Reads the item ids stored for this group in an earlier session. If they differ from
            // the current three, for example stored {0,1} against {0,1,2}, CompareIDs returns
            // false and ignorePreviousVersion makes CreateCommandGroup2 discard the stored layout.
            bool res = iCmdMgr.GetGroupDataFromRegistry(mainCmdGroupID, out tabObj);
            int[] registryIDs = new int[3] {mainItemID1, mainItemID2, mainItemID3 };

            if(res)
            {
                if (!CompareIDs((int[])tabObj, registryIDs))
                    ignorePreviousVersion = true;
            }

            cmdGroup = iCmdMgr.CreateCommandGroup2(mainCmdGroupID, Title, ToolTip, "", -1, ignorePreviousVersion, ref cmdGroupErr);

            //Retrieve Icon Image Files from DLL to External Address
            icons[0] = iBmp.CreateFileFromResourceBitmap("Tornevan.AddIn.SW.tornevan.png", thisAssembly);
            icons[1] = iBmp.CreateFileFromResourceBitmap("Tornevan.AddIn.SW.tornevan.png", thisAssembly);
            icons[2] = iBmp.CreateFileFromResourceBitmap("Tornevan.AddIn.SW.tornevan.png", thisAssembly);
            // The group takes its large and small icon images from these two path arrays.
            cmdGroup.MainIconList = mainIcons;
            cmdGroup.IconList = icons;

            //find API documentation at http://help.solidworks.com          
            int menuToolbarOption = (int)swCommandItemType_e.swMenuItem | (int)swCommandItemType_e.swToolbarItem;

            // Each item is added with its own mainItemID as user id. The callback is the method
            // name as a string, resolved through SetAddinCallbackInfo, and the empty enable name
            // leaves enable state to SOLIDWORKS.
            cmdIndex0 = cmdGroup.AddCommandItem2("Setting", -1, "Set the start point of path", "Setting", mainItemID1, "OpenSetting", "", mainItemID1, menuToolbarOption);
            cmdIndex1 = cmdGroup.AddCommandItem2("Import", -1, "Import text file to generate the toolpath", "Import", mainItemID2, "ImportToolPath", "", mainItemID2, menuToolbarOption);
            cmdIndex2 = cmdGroup.AddCommandItem2("Show Paths", -1, "Show the toolpath", "Show", mainItemID2, "ShowToolPath", "", mainItemID3, menuToolbarOption);


            cmdGroup.HasToolbar = true;
            cmdGroup.HasMenu = true;
            // get_CommandID is read further down, only after Activate.
            cmdGroup.Activate();


            foreach (int type in docTypes)
            {
                CommandTab cmdTab;

                cmdTab = iCmdMgr.GetCommandTab(type, Title);

                // Uses non-short-circuit & and |, so both sides are always evaluated. With res
                // true and ignorePreviousVersion false an existing tab is kept; with no registry
                // data, or with the data ignored, an existing tab is removed and rebuilt below.
                if (cmdTab != null & (!res | ignorePreviousVersion))// if tabs exist, but we have ignored the registry info (or changed command group ID), re-create the tabs. Otherwise the ribbon will be messed up.
                {
                    iCmdMgr.RemoveCommandTab(cmdTab);
                    cmdTab = null;
                }

                //if cmdTab is null, must be first load (possibly after reset options), add the tabs
                if (cmdTab == null)
                {
                    cmdTab = iCmdMgr.AddCommandTab(type, Title);

                    CommandTabBox cmdBox = cmdTab.AddCommandTabBox();

                    // Three slots, one for each command item added above, in the same order as
                    // cmdIndex0 to cmdIndex2.
                    int[] cmdIDs = new int[3];
                    int[] TextDisplayStyles = new int[3];

                    cmdIDs[0] = cmdGroup.get_CommandID(cmdIndex0);
                    TextDisplayStyles[0] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;

                    cmdIDs[1] = cmdGroup.get_CommandID(cmdIndex1);
                    TextDisplayStyles[1] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;

                    cmdIDs[2] = cmdGroup.get_CommandID(cmdIndex2);
                    TextDisplayStyles[2] = (int)swCommandTabButtonTextDisplay_e.swCommandTabButton_TextBelow;

                    cmdBox.AddCommands(cmdIDs, TextDisplayStyles);
                }

            }
            thisAssembly = null;
        }


        // Add the public functions to AddCommandMgr function
        public void RemoveCommandMgr()
        {
            // The null-conditional skips disposal when AddCommandMgr never created the handler.
            iBmp?.Dispose();

            iCmdMgr.RemoveCommandGroup(mainCmdGroupID);
        }
        // Compare the functions numbers in the AddInCommandMgr function and RemovedFunction
        public bool CompareIDs(int[] storedIDs, int[] addinIDs)
        {
            // Copies both arrays into lists, so sorting leaves the caller's arrays untouched. The
            // comparison is therefore order-insensitive: {2,0,1} and {0,1,2} both sort to {0,1,2}
            // and return true, while any difference in count returns false at once.
            List<int> storedList = new List<int>(storedIDs);
            List<int> addinList = new List<int>(addinIDs);

            addinList.Sort();
            storedList.Sort();

            if (!addinList.Count.Equals(storedList.Count))
            {

                return false;
            }
            else
            {

                for (int i = 0; i < addinList.Count; i++)
                {

                    if (!addinList[i].Equals(storedList[i]))
                    {

                        return false;
                    }
                }

                return true;
            }
        }
        #endregion
        #region Jobs        
        #region Tool Orientation
        public void SetOperationToolOrientationWCS()
        {
            //doesn't do anything
        }

        public void SetOperationToolOrientationOriginAndPlane()
        {
            //doesn't do anything
        }
        #endregion
        #region Bottom and Top Offset
        public void SetOperationBottomOffset()
        {
            // GetCurrentAssemblyDocument throws when the active document is not an assembly, so
            // these job methods require an open assembly.
            SwAssemblyDocument assemblyDoc = Application.GetCurrentAssemblyDocument();

            // For drill
            assemblyDoc.SetHSMParameter(3, "bottom", "bottomOffset");
            // Parameters are sent one by one to a fixed object id, 3 here and 5 in
            // SetOperationTopOffset, not looked up.
            assemblyDoc.SetHSMParameter(3, "bottomMode", "'to chamfer diameter'");
            assemblyDoc.SetHSMParameter(3, "bottomOffset", "0in");
            assemblyDoc.SetHSMParameter(3, "bottomRef", "");
        }

        public void SetOperationTopOffset()
        {
            // For drill
            Application.GetCurrentAssemblyDocument().SetHSMParameter(5, "top", "topOffset");
            // Each line builds a new wrapper for the active document, so all four calls go to
            // whichever assembly is active at that moment.
            Application.GetCurrentAssemblyDocument().SetHSMParameter(5, "topMode", "'from surface top'");
            Application.GetCurrentAssemblyDocument().SetHSMParameter(5, "topOffset", "-0.001in");
            Application.GetCurrentAssemblyDocument().SetHSMParameter(5, "topRef", "");
        }
        #endregion
        #region Origin
        public void SetJobWCS()
        {
            // Looks up a coordinate system feature named "job-wcs" and assigns it to job 1.
            Application.GetCurrentAssemblyDocument().SetJobWCS("job-wcs", 1);
        }
        #endregion

        public void ShowToolPath()
        {
            // Toggles, so two clicks of SubCommand1 return the display to its previous state.
            OpenGlDocumentHandler.isPathShow = !OpenGlDocumentHandler.isPathShow;
        }

        public void ShowNormalVector()
        {
            OpenGlDocumentHandler.isNormalShow = !OpenGlDocumentHandler.isNormalShow;
        }

        public void ImportToolPath()
        {
            OpenFileDialog file = new OpenFileDialog();
            file.Title = "Browse ToolPath Files";
            // The filter only limits what the dialog offers. The converter used below is chosen
            // from the actual extension of the file that was picked.
            if (translator_type == (int)TranslatorType.iTNC)
                file.Filter = "path files (*.h)|*.h";
            else if (translator_type == (int)TranslatorType.Hypermill18)
                file.Filter = "path files (*.pof)|*.pof";
            else if (translator_type == (int)TranslatorType.FANUC)
                file.Filter = "path files (*.nc)|*.nc";
            else
                file.Filter = "path files (*.txt)|*.txt";

            file.CheckFileExists = true;
            file.CheckPathExists = true;

            if(file.ShowDialog() == DialogResult.OK)
            {
                string currentPath = file.FileName;
                string extension = Path.GetExtension(currentPath);
                string convertedPath = currentPath;

                // object id and path status
                Dictionary<string, int> result = new Dictionary<string, int>();
                
                if (extension.Equals(".h"))
                {
                    // For example C:\p\part.h becomes C:\p\part_converted.txt, and the translator
                    // writes the converted path there.
                    convertedPath = Path.ChangeExtension(currentPath, null) + "_converted.txt";
                    // CreateToolPath runs only when the converter returns true. Otherwise result
                    // stays empty and the early return below ends the import.
                    if (translator.iTNCConverter(this, currentPath, convertedPath))
                        result = Application.GetCurrentAssemblyDocument().CreateToolPath(convertedPath, isLicensed);                    
                }
                else if (extension.Equals(".pof"))
                {
                    convertedPath = Path.ChangeExtension(currentPath, null) + "_converted.txt";
                    if (translator.Hypermill18Converter(this, currentPath, convertedPath))
                        result = Application.GetCurrentAssemblyDocument().CreateToolPath(convertedPath,isLicensed);                               
                }
                else if (extension.Equals(".nc"))
                {
                    convertedPath = Path.ChangeExtension(currentPath, null) + "_converted.txt";
                    if (translator.FanucConverter(this, currentPath, convertedPath))
                        result = Application.GetCurrentAssemblyDocument().CreateToolPath(convertedPath, isLicensed);
                }
                else
                {
                    // Any other extension is passed unchanged, and convertedPath keeps the
                    // original path for the list entry and for ReadToolPath.
                    result = Application.GetCurrentAssemblyDocument().CreateToolPath(currentPath, isLicensed);
                }

                // the conversion failed, no toolpath was created
                if (result.Count == 0)
                    return;

                // CreateToolPath casts a failed uint.MaxValue status to -1. Status 1, shown there
                // as the trial limit, is not -1, so that path is still listed.
                if (result["status"] != -1) // if the toolpath is successfully created
                {
                    // Get Toolpath path
                    string objectPath = Application.GetCurrentAssemblyDocument().GetObjectPath(result["objectId"]);
                    // add the toolpath to settingWin
                    settingWin.AddListViewItem(objectPath, Convert.ToString(result["objectId"]), convertedPath);                    
                }
  
                // Runs for every non-empty result, including status -1, with whatever object id
                // CreateToolPath returned.
                OpenGlDocumentHandler.ReadToolPath(result["objectId"], convertedPath);
            }
        }

        public void OpenSetting()
        {
            // DeleteInactivePaths is called on the list before the dialog is shown.
            settingWin.DeleteInactivePaths();

            if (settingWin.ShowDialog() == DialogResult.OK)
            {
                // Set the start point of path
                _start_X = Convert.ToDouble(settingWin.tbStartX.Text);
                _start_Y = Convert.ToDouble(settingWin.tbStartY.Text);
                _start_Z = Convert.ToDouble(settingWin.tbStartZ.Text);

                // set the translator type
                if (settingWin.selectedTranslator == "iTNC(*.h)")
                    translator_type = (int)TranslatorType.iTNC;
                else if (settingWin.selectedTranslator == "Hypermill18(*.pof)")
                    translator_type = (int)TranslatorType.Hypermill18;
                else if (settingWin.selectedTranslator == "Fanuc(*.nc)")
                    translator_type = (int)TranslatorType.FANUC;
                else
                    translator_type = -1;

                // set the axis type
                if (settingWin.selectedAxis == "")
                {
                    MessageBox.Show("You didn't set the axis type. The default 3D axis type will be used", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    axis_type = "3D";
                }                    
                else
                    axis_type = settingWin.selectedAxis;

                // get object IDs from selected items in lvPathToShow
                ListView.CheckedListViewItemCollection cItemCol = settingWin.lvPathsToShow.CheckedItems;
                List<Int32> objectIds = new List<Int32>();
                foreach (ListViewItem item in cItemCol)
                {                    
                    // Reads the object id from the third column (index 2) of each checked row;
                    // Int32.Parse throws if that text is not an integer.
                    objectIds.Add(Int32.Parse(item.SubItems[2].Text));
                }

                // Replaces the static list, so only the paths checked in this dialog stay active.
                OpenGlDocumentHandler.active_objectIds = objectIds;
                // Commas become dots before invariant parsing, so "0,01" and "0.01" both give
                // 0.01.
                OpenGlDocumentHandler.precision = Convert.ToDouble(settingWin.tbPrecision.Text.Replace(",", "."), CultureInfo.InvariantCulture);
            }
         
        }        
        #endregion
        public void SetJobName()
        {
            // Renames job 1 to "Tactic1" in the active assembly.
            Application.GetCurrentAssemblyDocument().SetJobName("Tactic1", 1);
        }



        public void CreateManualNCStop()
        {
            // Creates a "manual" strategy object described as "Manual NC1*" under job 1.
            Application.GetCurrentAssemblyDocument().CreateHSMObject("manual", "Manual NC1*", 1);
        }

        public void SetOperationParameters()
        {
            // Times one CreateHSMObject call, then 100 rounds of the four parameters. The per-call
            // average divides the total by 100 × 4 = 400.
            Stopwatch watcher = new Stopwatch();
            SwAssemblyDocument assemblyDoc = Application.GetCurrentAssemblyDocument();

            watcher.Start();
            // Create an Object
            uint objectId = assemblyDoc.CreateHSMObject("drill", "drill", 1);

            watcher.Stop();
            double createObjectTime = watcher.Elapsed.TotalMilliseconds;

            // Set the bottom Offset
			assemblyDoc.SetHSMParameter(objectId, "bottomOffset", "0in");
            Dictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"bottom", "bottomOffset" },
                {"bottomMode", "'to chamfer diameter'" },
                {"bottomOffset", "0in" },
                {"bottomRef", "" }
            };

            int loopTimes = 100;
            watcher.Restart();
            // Function times
            for (int i = 0; i < loopTimes;++i)
                foreach (var parameter in parameters)
                    assemblyDoc.SetHSMParameter(objectId, parameter.Key, parameter.Value);

            watcher.Stop();
            double setParameterTime = watcher.Elapsed.TotalMilliseconds / (loopTimes * parameters.Count);

            // Appends (the true argument) to output.txt in the process's current directory, so
            // repeated runs add new blocks instead of overwriting.
            string filePath = Environment.CurrentDirectory + @"\output.txt";
            using(StreamWriter writer = new StreamWriter(filePath, true))
            {
                writer.WriteLine("*****Hsm API function times*****");
                writer.WriteLine(string.Format("Create Operation time:{0} ms", createObjectTime));
                writer.WriteLine(string.Format("Set parameter time (avg)={0} ms", setParameterTime));
            }
        }

        public void GetJobChildIds()
        {
            // The returned id list is not kept.
            Application.GetCurrentAssemblyDocument().GetJobChildObjectIds("AutoHSM");
        }
    }

}
