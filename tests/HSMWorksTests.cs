/*
 * Checks the add-in's toolpath calls against an assembly file that holds one coordinate system,
 * "job-wcs". xUnit builds a new instance for each test, so each test gets a fresh document. The
 * constructor also zeroes the static trial counter, which all tests share. SetToolpath writes move
 * code to a temporary file and hands it to HSMWorks.SetToolpath. It returns the status and the
 * object id that the call wrote. The tests expect status 0 on success, uint.MaxValue for a file
 * without a move, and 1 once the trial count is used up.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using Tornevan.AddIn;
using Xunit;

namespace Tornevan.Tests
{
    public class HSMWorksTests
    {
        private readonly SldAssembly doc;
        private readonly HSMWorks hsm = new HSMWorks();

        public HSMWorksTests()
        {
            doc = new SldAssembly(Data.Temp("part.sldasm", "CoordSys job-wcs"));
            // The counter is static and outlives the test instance; without this reset, paths made
            // by earlier tests would count toward the trial limit.
            HSMWorks.generated_path_count = 0;
        }

        /// <summary>
        /// HSMWorks.SetToolpath writes the id through a pointer, and an out parameter's address
        /// can't be taken without fixing it, so a local receives the id and is then copied out.
        /// </summary>
        private unsafe uint SetToolpath(string moveCode, out uint objectId)
        {
            uint id = 0;
            uint status = hsm.SetToolpath(doc, Data.Temp("path.txt", moveCode), false, &id);
            objectId = id;
            return status;
        }

        [Fact]
        public void ToolpathIsMadeFromAMoveCodeFile()
        {
            uint id;
            Assert.Equal(0u, SetToolpath("T1\nE99\tX0\tY0\tZ10\nE01\tX10\tY0\tZ0\tF+100", out id));
            Assert.NotEqual(0u, id);
            // The object takes its name from the file, path.txt, and is placed under Job1.
            Assert.Equal("Job1/path", hsm.GetObjectPath(doc, (int)id));
            Assert.Equal(1u, HSMWorks.generated_path_count);
        }

        [Fact]
        public void FileWithoutAMoveIsRefused()
        {
            uint id;
            // Tool and spindle lines alone don't count as a move, so the call fails, the id is
            // left at 0 and Job1 gains no child.
            Assert.Equal(uint.MaxValue, SetToolpath("T1\nS1000", out id));
            Assert.Equal(0u, id);
            Assert.Empty(hsm.GetJobChildObjectIds(doc, "Job1", true));
        }

        [Fact]
        public void UnlicensedRunStopsAtTheTrialCount()
        {
            uint id;
            // Every call up to TrialPathCount succeeds, and the next call returns 1 with no object
            // made. The job then holds exactly TrialPathCount paths.
            for (uint i = 0; i < HSMWorks.TrialPathCount; i++)
                Assert.Equal(0u, SetToolpath("E00\tX1\tY1\tZ1", out id));

            Assert.Equal(1u, SetToolpath("E00\tX1\tY1\tZ1", out id));
            Assert.Equal(0u, id);
            Assert.Equal((int)HSMWorks.TrialPathCount, hsm.GetJobChildObjectIds(doc, "Job1", true).Count);
        }

        [Fact]
        public void DocumentCallsGiveBackTheReferenceTheyTake()
        {
            // GetIUnknownForObject takes one reference. If Release brings the count back to 0,
            // none of the three calls kept a reference of its own.
            IntPtr unknown = Marshal.GetIUnknownForObject(doc);
            hsm.UpdateOperationManager(doc);
            hsm.RegenerateAll(doc, true);
            hsm.CheckToolPath(doc);

            Assert.Equal(0, Marshal.Release(unknown));
        }

        [Fact]
        public void SelectItemIsTrueOnlyForAKnownId()
        {
            Assert.True(hsm.SelectItem(doc, hsm.GetObjectId(doc, "Job1")));
            // 99 is taken to be an id the document doesn't use.
            Assert.False(hsm.SelectItem(doc, 99));
        }
    }
}
