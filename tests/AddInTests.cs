using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using Tornevan.AddIn.SW;
using Xunit;

namespace Tornevan.Tests
{
    public class AddInTests
    {
        /// <summary>The colour of the view's pixel at (x, y) mm, as R, G, B.</summary>
        private static byte[] Pixel(byte[] view, double x, double y)
        {
            // Rows come bottom first and one pixel is one millimetre. For example, (200, 99.5)
            // gives row (int)149.5 = 149 and column 250, so i = 149·1600 + 250·4 = 240400. The
            // alpha byte at i + 3 is not read.
            int i = (int)((y + 50) / 400 * 400) * 400 * 4 + (int)((x + 50) / 400 * 400) * 4;
            return new[] { view[i], view[i + 1], view[i + 2] };
        }

        [Fact]
        public void ShownPathIsDrawnInItsColourAndNothingWhileHidden()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                OpenGlDocumentHandler.isActivePathEditor = false;
                // The path runs from (100, 100) to (300, 100) mm, so (200, 99.5) lies on its
                // second segment.
                OpenGlDocumentHandler.ReadToolPath(7, Data.Temp("feed.txt", "E00\tX100\tY100\tZ0\nE01\tX300\tY100\tZ0\tF+100"));
                OpenGlDocumentHandler.active_objectIds = new List<int> { 7 };
                ModelView view = (ModelView)session.Doc.ActiveView;

                OpenGlDocumentHandler.isPathShow = true;
                byte[] shown = view.Render(400, 400);
                OpenGlDocumentHandler.isPathShow = false;
                byte[] hidden = view.Render(400, 400);

                byte[] feed = Pixel(shown, 200, 99.5);
                Assert.True(feed[2] > 200 && feed[0] < 60, string.Join(",", feed));
                // A pixel 6 mm above must match the path pixel, so the line must be drawn wide
                // around y = 100.
                Assert.Equal(feed, Pixel(shown, 200, 105.5));
                // With drawing off, the path pixel equals the shown view's background at (200,
                // 200). The whole buffer holds only the grey clear value and opaque alpha, which
                // is at most two distinct bytes.
                Assert.Equal(Pixel(shown, 200, 200), Pixel(hidden, 200, 99.5));
                Assert.True(hidden.Distinct().Count() <= 2);
            });
        }

        [Theory]
        [InlineData("E21\tX200\tY100\tZ0\tI200\tJ200\tK0\tF+100")]
        [InlineData("E31\tX100\tY200\tZ0\tI200\tJ200\tK0\tF+100")]
        public void ArcIsDrawnTheWholeWayRoundInItsDirection(string arc)
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                OpenGlDocumentHandler.isActivePathEditor = false;
                OpenGlDocumentHandler.ReadToolPath(8, Data.Temp("arc.txt", "E00\tX100\tY200\tZ0\n" + arc));
                OpenGlDocumentHandler.active_objectIds = new List<int> { 8 };
                OpenGlDocumentHandler.isPathShow = true;
                byte[] shown = ((ModelView)session.Doc.ActiveView).Render(400, 400);
                OpenGlDocumentHandler.isPathShow = false;

                // Both arcs start at (100, 200) on a circle with centre (200, 200) and radius 100.
                // The E21 arc ends at (200, 100), and (300, 200) lies only on the 270° way there
                // through (200, 300), which is clockwise with y up. The E31 arc ends where it
                // starts, so its whole circle passes (300, 200).
                byte[] farSide = Pixel(shown, 300, 200);
                Assert.True(farSide[2] > 200 && farSide[0] < 60, string.Join(",", farSide));
            });
        }

        [Fact]
        public void HsmOperationsOfTheAddInAreKeptInTheDocument()
        {
            string output = Path.GetDirectoryName(Data.Temp("output.txt", ""));
            string workingDirectory = Environment.CurrentDirectory;
            Ui.Run(() =>
            {
                Session session = new Session();
                SwAssemblyDocument assembly = SwAddin.Application.GetCurrentAssemblyDocument();
                session.AddIn.SetJobName();
                session.AddIn.SetJobWCS();
                session.AddIn.CreateManualNCStop();
                assembly.CreateHSMObject("drill", "drill 3", 1);
                assembly.CreateHSMObject("drill", "drill 4", 1);
                assembly.CreateHSMObject("drill", "drill 5", 1);
                session.AddIn.SetOperationBottomOffset();
                session.AddIn.SetOperationTopOffset();
                // The last assertion reads output.txt from the temp folder, so
                // SetOperationParameters runs with that folder as the current directory, which is
                // set back straight after.
                Environment.CurrentDirectory = output;
                session.AddIn.SetOperationParameters();
                Environment.CurrentDirectory = workingDirectory;
                session.AddIn.GetJobChildIds();

                Assert.Equal(new[] { "Tactic1" }, assembly.GetHSMJobNames());
                Assert.True(assembly.SelectHSMJob("Tactic1"));
                Assert.False(assembly.SelectHSMJob("Job1"));
                Assert.Equal(new[] { "job-wcs" }, assembly.GetHSMParameters(1, new[] { "wcs" }));
                Assert.Equal("Tactic1/Manual NC1*", assembly.GetObjectPath(2));
                Assert.Equal(new[] { "bottomOffset", "'to chamfer diameter'", "0in", "" }, assembly.GetHSMParameters(3, new[] { "bottom", "bottomMode", "bottomOffset", "bottomRef" }));
                Assert.Equal(new[] { "topOffset", "'from surface top'", "-0.001in", "" }, assembly.GetHSMParameters(5, new[] { "top", "topMode", "topOffset", "topRef" }));
                Assert.Equal(new uint[] { 2, 3, 4, 5, 6 }, assembly.GetJobChildObjectIds("Tactic1"));
                Assert.Equal(new[] { "'to chamfer diameter'" }, assembly.GetHSMParameters(6, new[] { "bottomMode" }));
            });
            Assert.Equal("*****Hsm API function times*****", File.ReadLines(Path.Combine(output, "output.txt")).First());
        }

        [Fact]
        public void ToolIsImportedFromALibraryFolder()
        {
            string library = Data.Temp("tools.txt", "T5 flat end mill 10 mm\nT6 drill 6 mm\n");
            Ui.Run(() =>
            {
                new Session();
                SwAssemblyDocument assembly = SwAddin.Application.GetCurrentAssemblyDocument();
                // Only T6 is named, so the library's T5 line is left out and the count is 1.
                assembly.ImportHSMTool(Path.GetDirectoryName(library), "tools.txt", "T6");

                Assert.True(assembly.HasHSMTool("T6"));
                Assert.False(assembly.HasHSMTool("T5"));
                Assert.Equal(1u, assembly.GetHSMToolCount());
                Assert.Equal("T6", assembly.GetHSMToolId(0));
                Exception missing = Assert.Throws<Exception>(() => assembly.ImportHSMTool("no such folder", "tools.txt", "T6"));
                Assert.StartsWith("Tool Library directory not found", missing.Message);
            });
        }

        [Fact]
        public void RebuildReadsTheFeaturesTheJobWcsIsFoundBy()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                File.AppendAllText(session.Doc.GetPathName(), "CoordSys new-wcs\n");
                SwAssemblyDocument assembly = SwAddin.Application.GetCurrentAssemblyDocument();
                assembly.Rebuild();
                // The name is given in capitals, yet the stored wcs is the feature's own spelling,
                // so the match ignores case.
                assembly.SetJobWCS("NEW-WCS", 1);

                Assert.Equal(new[] { "new-wcs" }, assembly.GetHSMParameters(1, new[] { "wcs" }));
            });
        }

        [Fact]
        public void RemoveCommandMgrGoesThroughWithoutAddCommandMgr()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                // The group a run that called AddCommandMgr left in the command manager.
                int errors = 0;
                session.App.CommandManager.CreateCommandGroup2(SwAddin.mainCmdGroupID, "Tornevan", "", "", -1, true, ref errors);
                session.AddIn.RemoveCommandMgr();

                Assert.DoesNotContain(session.App.CommandManager.Groups, g => g.UserId == SwAddin.mainCmdGroupID);
            });
        }

        [Fact]
        public void OlderMenusSettingItemOpensTheSettingDialog()
        {
            Ui.Run(() =>
            {
                Session session = new Session();
                session.AddIn.AddCommandMgr();
                CommandGroup group = session.App.CommandManager.Groups.Single(g => g.UserId == SwAddin.mainCmdGroupID);

                // Invoke splits the first item's callback string into a method name and an
                // argument and calls it on the add-in. The only dialog answered must be "Setting",
                // and it is closed with Cancel.
                Assert.Equal(new[] { "Setting" }, Ui.Answering(() => session.App.Invoke(group.Items[0].Callback), Ui.Click("Cancel")));
            });
        }

        [Theory]
        [InlineData(new[] { 2, 0, 1 }, new[] { 0, 1, 2 }, true)]
        [InlineData(new[] { 0, 1 }, new[] { 0, 1, 2 }, false)]
        [InlineData(new[] { 0, 0, 1 }, new[] { 0, 1, 1 }, false)]
        public void CompareIDsIgnoresOrderOnly(int[] stored, int[] addin, bool same)
        {
            // {2,0,1} and {0,1,2} hold the same values in another order, so they match. {0,1} is
            // shorter than {0,1,2}, so it does not match. {0,0,1} and {0,1,1} have equal length
            // and the same distinct values but different counts, so they do not match.
            Assert.Equal(same, new SwAddin().CompareIDs(stored, addin));
        }
    }
}
