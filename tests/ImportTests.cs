/*
 * Imports Heidenhain (.h), Hypermill (.pof) and Fanuc (.nc) sample programs through the Import
 * command and checks the move code written beside each program as "<name>_converted.txt". The
 * Import helper builds one session per call. It sets axis_type before clicking, opens the program
 * in the file dialog and answers the later dialogs with OK. The helper returns the dialogs' texts
 * and the converted lines. Other tests read move code back through ReadToolPath and check the
 * curves, points and normals it yields.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Media3D;
using Tornevan.AddIn.SW;
using Xunit;

namespace Tornevan.Tests
{
    public class ImportTests
    {
        /// <summary>
        /// These are the last converted lines of the .h and .nc samples, each ending in an arc.
        /// They are reused as the line expected when conversion stops right after the sample.
        /// </summary>
        private const string iTNCArc = "E31\tX+100\tY+300\tZ-1\tI100\tJ200\tK-1\tF+200";
        private const string FanucArc = "E21\tX300\tY200\tZ-1\tI300\tJ100\tK-1\tF+200";

        /// <summary>Imports the program through the Import command, answering its dialogs with OK.</summary>
        private static List<string> Import(string program, string axis, out string[] converted)
        {
            List<string> dialogs = null;
            Ui.Run(() =>
            {
                Session session = new Session();
                session.AddIn.axis_type = axis;
                dialogs = session.Click(new[] { "Tornevan", "Import" }, Ui.OpenFile(program), Ui.Click("OK"), Ui.Click("OK"));
            });
            // ChangeExtension with null drops only the extension, so "dir/sample.h" gives
            // "dir/sample_converted.txt".
            converted = File.ReadAllLines(Path.ChangeExtension(program, null) + "_converted.txt");
            return dialogs;
        }

        [Theory]
        [InlineData("sample.h", "3D", "T1|S1000|E99\tX27\tY27\tZ279|E00\tX+100\tY+100\tZ+5|E01\tX+100\tY+100\tZ-1\tF+200|" + iTNCArc)]
        [InlineData("sample.pof", "3D", "T1|S1000|E99\tX100\tY200\tZ5|E01\tX300\tY200\tZ5\tF+500|E31\tX300\tY300\tZ5\tI250\tJ250\tK5\tF+500|" +
            "E98\tX300\tY300\tZ50\tU0\tV0.6\tW0.8|E51\tX200\tY300\tZ50\tU0\tV0.6\tW0.8\tF+500")]
        [InlineData("sample.nc", "3D", "T1|S1000|E99\tX27\tY27\tZ279|E00\tX100\tY100\tZ5|E01\tX100\tY100\tZ-1\tF+200|E01\tX200\tY100\tZ-1\tF+200|" + FanucArc)]
        public void ProgramIsConvertedToMoveCodeAndMadeAToolpath(string sample, string axis, string moveCode)
        {
            string[] converted;
            List<string> dialogs = Import(Data.Copy(sample), axis, out converted);

            // Expected lines are joined with '|' in the attribute, while the fields inside each
            // line are tab-separated.
            Assert.Equal(moveCode.Split('|'), converted);
            Assert.Equal(new[] { "Browse ToolPath Files", "Succeeded to generated the toolpath" }, dialogs);
        }

        [Theory]
        [InlineData("sample.h", "3D", "7 TOOL CALL 2 Z S2000|8 L X+1 FMAX", "Found more than 1 tool number", iTNCArc)]
        [InlineData("sample.h", "5D", "", "Arc in 5D continuous milling", "E51\tX+100\tY+100\tZ-1\tU+0\tV+0\tW+1\tF+200")]
        [InlineData("sample.h", "3D", "7 M128|8 L X+1 FMAX", "5D continuous milling in 3D import", iTNCArc)]
        [InlineData("sample.nc", "3D", "N7 T2 M06|N8 G00 X1", "Found more than 1 tool number", FanucArc)]
        [InlineData("sample.nc", "5D", "", "Arc in 5D continuous milling", "E51\tX200\tY100\tZ-1\tU+0\tV+0\tW+1\tF+200")]
        [InlineData("sample.nc", "3D", "N7 G43.5 X1 Y1 Z50 I0 J0 K1", "5D continuous milling in 3D import", FanucArc)]
        public void ConversionStopsWithAMessage(string sample, string axis, string extraLines, string message, string lastLine)
        {
            string[] converted;
            // The lines appended after the sample stop conversion with a message, so the file ends
            // with the sample's last line. In 5D the sample's own arc stops it, so the file ends
            // with the move before the arc, written with a U V W normal.
            List<string> dialogs = Import(Data.Copy(sample, extraLines.Split('|')), axis, out converted);

            Assert.Equal(message, dialogs[1]);
            Assert.Equal(lastLine, converted.Last());
        }

        [Fact]
        public void ProgramThatFailsToConvertMakesNoToolpath()
        {
            string[] converted;
            // The appended line can't be parsed, so only the file browser appears and no success
            // message follows.
            List<string> dialogs = Import(Data.Copy("sample.pof", "", "N10 oL[ x[/250]"), "3D", out converted);

            Assert.Equal(new[] { "Browse ToolPath Files" }, dialogs);
        }

        [Fact]
        public void ProgramInAFolderNamedLikeItsExtensionImportsAgain()
        {
            string copy = Data.Copy("sample.nc");
            // The folder's "job.nc" name must not be taken for the program's extension. The second
            // import also finds the converted file left by the first and must still succeed.
            string folder = Path.Combine(Path.GetDirectoryName(copy), "job.nc");
            Directory.CreateDirectory(folder);
            string program = Path.Combine(folder, "sample.nc");
            File.Move(copy, program);
            string[] converted;

            Assert.Equal("Succeeded to generated the toolpath", Import(program, "3D", out converted).Last());
            Assert.Equal("Succeeded to generated the toolpath", Import(program, "3D", out converted).Last());
        }

        [Fact]
        public void HelixWithANegativeAngleEndsAtItsZ()
        {
            string[] converted;
            // The helix starts at X10 Z0 around centre X0 Y0 and turns a full -360 degrees while
            // descending to Z-10. The lines after the first four are two half turns, ending at Z-5
            // and then Z-10, the fourth tab field.
            Import(Data.Temp("helix.h", "1 TOOL CALL 1 Z S1000\n2 L X+10 Y+0 Z+0 F100\n3 CC X+0 Y+0\n4 CP IPA-360 Z-10 DR- F100\n"), "3D", out converted);

            Assert.Equal(new[] { "Z-5", "Z-10" }, converted.Skip(4).Select(l => l.Split('\t')[3]));
        }

        [Fact]
        public void DotCultureReadsTheDecimalsOfProgramsAndSetting()
        {
            string program = Data.Temp("arc.h", "1 TOOL CALL 1 Z S1000\n2 L X+10 Y+0 Z-1.5 F100\n3 CC X+0 Y+0\n4 C X+0 Y+10 DR+\n");
            string converted = Path.ChangeExtension(program, null) + "_converted.txt";
            Ui.Run(() =>
            {
                CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                // The culture is set on the shared UI thread, so it is restored in finally;
                // otherwise later tests would run under en-US.
                Thread.CurrentThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                try
                {
                    Session session = new Session();
                    session.AddIn.axis_type = "3D";
                    session.Click(new[] { "Tornevan", "Import" }, Ui.OpenFile(program), Ui.Click("OK"));
                    session.Click(new[] { "Tornevan", "Setting" }, Ui.Click("OK"), Ui.Click("OK"));

                    // Under a dot culture, "-1.5" keeps its decimals. The arc from X10 Y0 to X0
                    // Y10 about X0 Y0 becomes E31 with K equal to Z.
                    Assert.Equal("E31\tX+0\tY+10\tZ-1.5\tI0\tJ0\tK-1.5\tF+100", File.ReadLines(converted).Last());
                    // ReadToolPath divides coordinates by 1000, so Z -1.5 becomes -0.0015.
                    Assert.Equal(-0.0015, OpenGlDocumentHandler.ReadToolPath(converted).Last().last.Z, 9);
                    // OK on the Setting dialog with nothing typed leaves the default precision of
                    // 0.005.
                    Assert.Equal(0.005, OpenGlDocumentHandler.precision);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            });
        }

        [Fact]
        public void MoveCodeIsReadIntoLinesArcsAndNormals()
        {
            List<Curve> curves = OpenGlDocumentHandler.ReadToolPath(Data.Copy("sample.txt"));

            // Curves carry the line number of the move they came from in the file.
            Assert.Equal(new[] { 3, 4, 5, 6, 7 }, curves.Select(c => c.line_num));
            Assert.Equal(new[] { "Linear", "Linear", "Linear", "Arc", "Linear" }, curves.Select(c => c.type));
            // The alpha byte is masked off so only the RGB values are compared.
            Assert.Equal(System.Drawing.Color.Yellow.ToArgb() & 0xFFFFFF, curves[1].color.ToArgb() & 0xFFFFFF);
            Assert.Equal(System.Drawing.Color.Blue.ToArgb() & 0xFFFFFF, curves[2].color.ToArgb() & 0xFFFFFF);
            // The point 0.1, 0.1, 0.005 comes from a move at 100, 100, 5 divided by 1000. The
            // normal below is a unit vector and is not scaled.
            Assert.Equal(new Point3D(0.1, 0.1, 0.005), curves[2].first);
            Assert.Equal("E31", curves[3].plane);
            Assert.Equal(new Point3D(0.2, 0.2, 0.005), curves[3].center);
            Assert.Equal(new Point3D(0, 0.6, 0.8), curves[4].normal);
        }
    }
}
