/*
 * Converts three kinds of line-based machining programs into one tab-separated output format made
 * of E-prefixed move lines plus tool (T) and spindle (S) lines, reading the input file and writing
 * the converted file line by line. Each converter splits every line on spaces and tabs, picks a
 * branch mostly from token 1, and keeps the last X, Y, Z and feed as modal values, so a line that
 * sets only some axes still writes all three. iTNCConverter and FanucConverter reset the three
 * mode fields from swAddin.axis_type when they start and read them while converting;
 * Hypermill18Converter uses only its own local flags. Every converter writes swAddin's start
 * coordinates back in its finally block and returns false when an exception escapes the reading
 * loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Tornevan.AddIn.SW
{    
    /// <summary>
    /// The three mode flags are the only shared state. Because they are instance fields, the values
    /// left by one call stay until the next iTNCConverter or FanucConverter call overwrites them at
    /// its start.
    /// </summary>
    class Translator
    {
        /// <summary>
        /// Set when axis_type is "3D". It selects the E00, E01 and E99 prefixes, and it makes M128
        /// or G43.5 stop the conversion with a message.
        /// </summary>
        bool is3DMode = false;
        /// <summary>
        /// Set when axis_type is "5D". It selects the E98, E50 and E51 prefixes with a U V W
        /// direction, and it makes arc input stop the conversion with a message. If axis_type is
        /// neither value, both flags stay false and linear moves are written with no E prefix.
        /// </summary>
        bool is5DMode = false;
        /// <summary>
        /// Turned on by M128 or by a G43.5 line, and turned off by M129. In FanucConverter it
        /// switches 5D moves from the fixed U+0 V+0 W+1 direction to the U/V/W taken from the
        /// input's I/J/K words.
        /// </summary>
        bool isIn5DMode = false;

        /// <summary>
        /// Rotates the point (start_x, start_y) about the center (cx, cy) by angle radians, turning
        /// from the first axis toward the second, and returns a two-element list [x, y]. Example:
        /// center (0,0), point (1,0) and angle π/2 give about (6.1e-17, 1), so tiny nonzero
        /// residues can appear in written coordinates. Callers pass pairs in (Y,Z) or (Z,X) order
        /// to rotate in the other planes.
        /// </summary>
        public List<double> rotate_point(double cx, double cy, double angle, double start_x, double start_y)
        {
            double s = Math.Sin(angle);
            double c = Math.Cos(angle);

            // Shifting the point so the center becomes the origin lets the plain rotation matrix
            // turn it about the center rather than about (0,0).
            start_x -= cx;
            start_y -= cy;

            // Standard 2D rotation: x' = x·cos − y·sin and y' = x·sin + y·cos.
            double xnew = start_x * c - start_y * s;
            double ynew = start_x * s + start_y * c;

            List<double> coords = new List<double>();
            // Adding the center back returns the rotated point to the caller's coordinates.
            coords.Add(xnew + cx);
            coords.Add(ynew + cy);

            return coords;
        }  

        /// <summary>
        /// Converts a block-numbered program whose token 1 is the command word (L, CC, C/CP, LN,
        /// TOOL, FN0:, M128, M129). It returns false if an exception is thrown or if no motion line
        /// (L, arc or LN) was written; T, S and start lines alone don't count. A second TOOL CALL,
        /// an arc in 5D mode or M128 in 3D mode shows a message and stops reading, and the output
        /// keeps what was written up to that point.
        /// </summary>
        public bool iTNCConverter(SwAddin swAddin, string fileName, string fileName_converted)
        {           
            // Resetting all three flags first keeps a previous call's M128 state or axis choice
            // out of this conversion.
            isIn5DMode = is5DMode = is3DMode = false;
            if (swAddin.axis_type == "3D")
                is3DMode = true;
            else if (swAddin.axis_type == "5D")
                is5DMode = true;
    

            // Kept so the finally block can write the start coordinates back into swAddin on every
            // exit path.
            double _start_X = swAddin._start_X;
            double _start_Y = swAddin._start_Y;
            double _start_Z = swAddin._start_Z;
            double x = swAddin._start_X;
            double y = swAddin._start_Y;
            double z = swAddin._start_Z;
            // The modal position starts at swAddin's start point. ToString uses the current
            // culture, so the comma-to-dot replace turns a value such as 12,5 into X12.5 under a
            // decimal-comma culture.
            string sX = "X" + x.ToString().Replace(",", ".");
            string sY = "Y" + y.ToString().Replace(",", ".");
            string sZ = "Z" + z.ToString().Replace(",", ".");
            // The feed stays F+0 until a move carries a feed token or an FN0 parameter. After
            // that, the last feed is reused until another one replaces it.
            string sF = "F+0";
            char[] delim = { ' ', '\t' };
            // These exact tokens cause the whole line to be skipped. A token containing A+, A-, C+
            // or C- does the same, so a line such as "5 L A+90 FMAX" produces no output.
            List<string> commands = new List<string> { "BEGIN", ";", "*", "BLK", "FN0:", "CYCL", "M91", "M92"  };
            // params_numbers and params_values are parallel lists built from FN0: lines. "5 FN0:
            // Q1=500" stores "FQ1" at the same index as "500", so a later move ending in the token
            // FQ1 gets feed F+500.
            List<string> params_numbers = new List<string>();
            List<string> params_values = new List<string>();
            // code_lines counts written motion lines and decides the return value. tool_check
            // counts TOOL CALL lines so that a second one can stop the conversion.
            int code_lines = 0, tool_check = 0;
            string line2;

            try
            {
                using StreamWriter sw2 = new StreamWriter(fileName_converted);
                using StreamReader sr2 = new StreamReader(fileName);

                // Every branch that ends in continue must read the next line itself first, or the
                // loop would process the same line again. Branches that fall through rely on the
                // read at the bottom of the loop.
                line2 = sr2.ReadLine();            
                while (line2 != null)
                {
                    // Token 0 is taken as the block number and token 1 as the command word. Two
                    // adjacent separators produce an empty token and shift these indices. A line
                    // with a single token makes units2[1] throw, which the catch turns into a
                    // false result.
                    string[] units2 = line2.Split(delim);
                    bool new_blk = false;
                    foreach (string str in units2)
                    {
                        // The command list is an exact token match, but the A+/A-/C+/C- checks are
                        // substring tests on every token, so a token such as IC+5 also causes the
                        // line to be skipped.
                        if (commands.Contains(str) ||
                            str.Contains("A+") ||
                            str.Contains("A-") ||
                            str.Contains("C+") ||
                            str.Contains("C-"))
                        {
                            new_blk = true;
                            // The next line is read here because the continue below bypasses the
                            // read at the bottom of the loop.
                            line2 = sr2.ReadLine();
                            break;
                        }
                    }
                    if (new_blk)
                    {                        
                        // FN0: lines produce no output, but their parameter is recorded first. The
                        // assignment must be token 2 in name=value form with no spaces; otherwise
                        // word[1] throws and the method returns false.
                        if (units2[1].Equals("FN0:"))
                        {
                            char[] delimiter = { '=' };
                            string[] word = units2[2].Split(delimiter);
                            params_numbers.Add("F" + word[0]);
                            params_values.Add(word[1]);
                        }
                        continue;
                    }
                    // A line such as "3 TOOL CALL 5 Z S3000" writes T5, then token 5 (S3000) on
                    // its own line, then a start line at the current position. That start line is
                    // prefixed E99 in 3D mode, or E98 plus U+0 V+0 W+1 in 5D mode. Other TOOL
                    // lines write nothing but still advance the reader.
                    if (units2[1].Equals("TOOL"))
                    {
                        if (units2[2].Equals("CALL"))
                        {
                            tool_check++;
                            // Only one tool is supported. The second call shows an error, and
                            // break leaves the reading loop, keeping everything written so far.
                            if (tool_check > 1)
                            {
                                MessageBox.Show("Found more than 1 tool number", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            }
                            sw2.WriteLine("T" + units2[3]);
                            sw2.WriteLine(units2[5]);                         
                            // Unless an earlier move changed them, sX/sY/sZ still hold swAddin's
                            // start point here.
                            string commandSave = sX + "\t" + sY + "\t" + sZ;
                            if (is3DMode)
                                commandSave = "E99\t" + commandSave;
                            else if (is5DMode)
                                commandSave = "E98\t" + commandSave + "\tU+0\tV+0\tW+1";                          
                            sw2.WriteLine(commandSave);                            
                        }
                        line2 = sr2.ReadLine();
                        continue;
                    }
                    // Axis words are read in X, Y, Z order: X may be followed by Y and then Z, or
                    // directly by Z; Y may be followed by Z; Z may stand alone. Axes missing from
                    // the line keep their previous strings, so "L Z+5 FMAX" after X+10 Y+20 writes
                    // X+10, Y+20, Z+5.
                    if (units2[1].Equals("L"))
                    {
                        int n = units2.Length;
                        bool canContinue = false;
                        if (units2[2].Contains("X"))
                        {
                            sX = units2[2];                           
                            if (n > 3)
                                if (units2[3].Contains("Y"))
                                {
                                    sY = units2[3];
                                    if (n > 4 && units2[4].Contains("Z"))
                                        sZ = units2[4];
                                }
                                else if (units2[3].Contains("Z"))
                                    sZ = units2[3];
                            canContinue = true;
                        }
                        else if (units2[2].Contains("Y"))
                        {
                            sY = units2[2];
                            if (n > 3 && units2[3].Contains("Z"))
                                sZ = units2[3];
                            canContinue = true;
                        }
                        else if (units2[2].Contains("Z"))
                        {
                            sZ = units2[2];
                            canContinue = true;
                        }

                        // A line whose token 2 holds no X, Y or Z, such as "L M3" or "L R0 FMAX",
                        // writes nothing and is not counted.
                        if (!canContinue)
                        {
                            line2 = sr2.ReadLine();
                            continue;
                        }

                        // A move whose last token is FMAX is written without a feed. It gets E00
                        // in 3D mode, E50 with the fixed U+0 V+0 W+1 in 5D mode before M128, and
                        // no E prefix in the remaining cases.
                        if (units2[units2.Length - 1].Equals("FMAX") || units2[units2.Length - 1].Equals("F MAX"))
                        {
                            string commandSave = sX + "\t" + sY + "\t" + sZ;
                            if (is3DMode)
                                commandSave = "E00\t" + commandSave;
                            else if (is5DMode && !isIn5DMode)
                                commandSave = "E50\t" + commandSave + "\tU+0\tV+0\tW+1";                         
                            sw2.WriteLine(commandSave);
                        }
                        else
                        {
                            // The last token sets the feed either through the FN0 table (FQ1
                            // becomes F+500 in the example above) or as a literal word (F500
                            // becomes F+500). Any other last token, such as M3, leaves the
                            // previous feed in place.
                            string param = units2[units2.Length - 1];
                            int paramIndex = params_numbers.IndexOf(param);
                            if (paramIndex > -1)
                                sF = "F+" + params_values[paramIndex];
                            else if (param.Contains("F")) 
                                sF = param.Replace("F", "F+");

                            // The feed is the last field. In 5D mode before M128, the fixed U+0
                            // V+0 W+1 direction is inserted between Z and the feed.
                            string commandSave = sX + "\t" + sY + "\t" + sZ + "\t" + sF;
                            if (is3DMode)
                                commandSave = "E01\t" + commandSave;
                            else if (is5DMode && !isIn5DMode)
                                commandSave = "E51\t" + sX + "\t" + sY + "\t" + sZ + "\tU+0\tV+0\tW+1" + "\t" + sF;                                                 
                            sw2.WriteLine(commandSave);
                        }
                        code_lines++;                        
                        line2 = sr2.ReadLine();
                        continue;
                    }
                    // A CC line gives the circle center and must be followed directly by the C or
                    // CP line that describes the arc. Arcs are not converted in 5D mode; there the
                    // message and break end the conversion.
                    if (units2[1].Equals("CC"))
                    {
                        if (is5DMode)
                        {
                            MessageBox.Show("Arc in 5D continuous milling", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                        // The current position, taken before the CC tokens overwrite sX/sY/sZ, is
                        // the arc's start point. The axis letter is stripped, and the invariant
                        // culture parses strings such as +10.5 or -3.
                        double xStart = Convert.ToDouble(sX.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                        double yStart = Convert.ToDouble(sY.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                        double zStart = Convert.ToDouble(sZ.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);

                        // The center is parsed with the same X/Y/Z ordering rules as L and stored
                        // in sX/sY/sZ. After the CC line, the modal strings therefore hold the
                        // center until the arc code replaces them.
                        int n = units2.Length;
                        if (units2[2].Contains("X"))
                        {
                            sX = units2[2];
                            if (n > 3)
                                if (units2[3].Contains("Y"))
                                {
                                    sY = units2[3];
                                    if (n > 4 && units2[4].Contains("Z"))
                                        sZ = units2[4];
                                }
                                else if (units2[3].Contains("Z"))
                                    sZ = units2[3];
                        }
                        else if (units2[2].Contains("Y"))
                        {
                            sY = units2[2];
                            if (n > 3 && units2[3].Contains("Z"))
                                sZ = units2[3];
                        }
                        else if (units2[2].Contains("Z"))
                            sZ = units2[2];

                        // The arc line is read here directly rather than through the loop. If the
                        // file ends after CC, line3 is null, Split throws, and the method returns
                        // false.
                        string line3 = sr2.ReadLine();
                        string[] units3 = line3.Split(delim);
                        string command = "";
                        // Only C and CP arc lines are converted. For any other word the CC block
                        // writes nothing, and because line3 has already been read, the loop does
                        // not examine that line.
                        if (units3[1].Equals("CP") || units3[1].Equals("C"))
                        {
                            // The arc's feed comes from the arc line's last token, using the same
                            // FN0-or-literal rule as L.
                            string param = units3[units3.Length - 1];
                            int n3 = params_numbers.IndexOf(param);
                            if (n3 > -1)
                                sF = "F+" + params_values[n3];
                            else if (param.Contains("F"))
                                sF = param.Replace("F", "F+");


                            // These now hold the CC center, which becomes I, J and K in every arc
                            // line written below.
                            x = Convert.ToDouble(sX.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            y = Convert.ToDouble(sY.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            z = Convert.ToDouble(sZ.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);

                            double xCenter = x;
                            double yCenter = y;
                            double zCenter = z;

                            // Token 2 of the arc line decides the form. An IPA incremental angle
                            // such as IPA+360 or IPA-90.5 leads to the segmented code further
                            // down; anything else is handled as an end-point arc.
                            System.Text.RegularExpressions.Regex myRegex = new System.Text.RegularExpressions.Regex(@"^IPA[\-+0-9]*(?:\.[0-9]*)?$");
                            if (!myRegex.IsMatch(units3[2])) {

                                // In the end-point form, only a line with an X token followed by a
                                // Y token is converted. E31 is written unless the last token is
                                // exactly DR-, which gives E21; Z is the center's Z, and I/J/K are
                                // the center coordinates.
                                if (units3[2].Contains("X") && units3[3].Contains("Y"))
                                {
                                    command = "E31\t";
                                    if (units3[units3.Length - 1] == "DR-")
                                        command = "E21\t";

                                    command = command + units3[2] + "\t" + units3[3] + "\t" + "Z" + zCenter.ToString().Replace(",", ".") + "\t";                                                                        
                                    command = command + "I" + xCenter.ToString().Replace(",", ".") + "\t" + "J" + yCenter.ToString().Replace(",", ".") + "\t" + "K" + zCenter.ToString().Replace(",", ".") + "\t" + sF;

                                    // The modal position takes the arc's end X and Y, and the Z
                                    // held before the CC line.
                                    x = Convert.ToDouble(units3[2].Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                    y = Convert.ToDouble(units3[3].Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                    z = zStart;
                                    
                                    sX = units3[2];
                                    sY = units3[3];
                                    sZ = "Z" + z.ToString().Replace(",", ".");

                                    xStart = Convert.ToDouble(sX.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                    yStart = Convert.ToDouble(sY.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                    zStart = Convert.ToDouble(sZ.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                }

                                // One line is written and counted for the arc, and the next input
                                // line is read before continue.
                                sw2.WriteLine(command);
                                code_lines++;                               
                                line2 = sr2.ReadLine();
                                continue;
                            }
                                                        
                            // The IPA angle is in degrees and is cut into pieces of at most 180
                            // degrees. For IPA+450, val is 2.5 and partCount is 3, so the loop
                            // produces steps of 180, 180 and 90. An angle of 0 gives no pieces and
                            // writes nothing.
                            double angle = Convert.ToDouble(units3[2].Replace("IPA", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            double val = angle / 180;                            
                            int partCount = (int)Math.Ceiling(Math.Abs(val));
                            // start_Z accumulates the helical Z across the pieces, starting at the
                            // center's Z.
                            double start_Z = zCenter;

                            // An IZ token after the angle gives the total Z change, shared among
                            // the pieces in proportion to their angle. For example, IPA+450 IZ-9
                            // adds -3.6, -3.6 and -1.8.
                            myRegex = new System.Text.RegularExpressions.Regex(@"^IZ[\-+0-9]*(?:\.[0-9]*)?$");
                            double dZ_total = 0;
                            bool hasDZ_total = false;
                            if (myRegex.IsMatch(units3[3]))
                            {
                                hasDZ_total = true;
                                dZ_total = Convert.ToDouble(units3[3].Replace("IZ", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }

                            // Each pass writes one arc line and moves the start point to that
                            // line's end, so the next piece rotates on from there.
                            for (int i = 0; i < partCount; i++)
                            {
                                // dA is 180 for full pieces and the remainder for the last one.
                                // For IPA-270 the pieces are -180 and -90.
                                double dA = 180;
                                if (Math.Abs(angle) - 180 * i < 180)
                                    dA = Math.Abs(angle) - 180 * i;
                                if (angle < 0)
                                    dA = -dA;

                                // The plane is chosen from the CC line's first two axis tokens
                                // (X/Y, Y/Z or X/Z). The CC line therefore needs at least two axis
                                // tokens; otherwise units2[3] throws and the method returns false.
                                if (units2[2].Contains("X") && units2[3].Contains("Y"))
                                {
                                    // The start point is turned about the center by dA converted
                                    // to radians. A positive IPA writes E31 and a negative one
                                    // E21.
                                    List<double> point = rotate_point(xCenter, yCenter, dA * Math.PI / 180, xStart, yStart);                                  
                                    if (angle > 0)
                                        command = "E31\t";
                                    else
                                        command = "E21\t";

                                    // When token 3 is an absolute Z word, each piece gets its
                                    // share of (that Z − center Z) in proportion to its angle. For
                                    // example, Z-5 from a center Z of 0 over IPA+360 gives two
                                    // steps of -2.5, ending at -5.
                                    myRegex = new System.Text.RegularExpressions.Regex(@"^Z[\-+0-9]*(?:\.[0-9]*)?$");
                                    if (myRegex.IsMatch(units3[3]))
                                    {                                        
                                        zStart = Convert.ToDouble(units3[3].Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                        double dZ = (zStart - zCenter) * 180 / Math.Abs(angle);
                                        if (Math.Abs(angle) - 180 * i < 180)
                                            dZ = (zStart - zCenter) * (Math.Abs(angle) - 180 * i) / Math.Abs(angle);
                                        start_Z += dZ;
                                        
                                        z = (z + start_Z) / 2;
                                        sZ = "Z" + z.ToString().Replace(",", ".");
                                    }
                                    else if (hasDZ_total)
                                    {
                                        // With an IZ total, each piece adds its proportional
                                        // share, and zStart follows so the next piece continues
                                        // from the new height.
                                        start_Z += dA * dZ_total / angle;
                                        zStart = start_Z;
                                    }

                                    // The written Z is the accumulated start_Z, while I/J/K stay
                                    // at the CC center for every piece.
                                    command = command + "X" + point[0].ToString().Replace(",", ".") + "\t" + "Y" + point[1].ToString().Replace(",", ".") + "\t" + "Z" + start_Z.ToString().Replace(",", ".") + "\t";
                                    command = command + "I" + xCenter.ToString().Replace(",", ".") + "\t" + "J" + yCenter.ToString().Replace(",", ".") + "\t" + "K" + zCenter.ToString().Replace(",", ".") + "\t" + sF;

                                    // The end point becomes both the modal position and the start
                                    // of the next piece.
                                    x = point[0];
                                    y = point[1];
                                    z = zStart;

                                    sX = "X" + x.ToString().Replace(",", ".");
                                    sY = "Y" + y.ToString().Replace(",", ".");
                                    sZ = "Z" + z.ToString().Replace(",", ".");
                             
                                    xStart = x;
                                    yStart = y;
                                    zStart = z;                                    
                                }
                                else if (units2[2].Contains("Y") && units2[3].Contains("Z"))
                                {
                                    // In the YZ plane the (Y, Z) pair is rotated and X stays at
                                    // its start value; the codes are E33 for positive and E23 for
                                    // negative angles. No helical Z share is applied in this
                                    // plane.
                                    List<double> point = rotate_point(yCenter, zCenter, dA * Math.PI / 180, yStart, zStart);
                                    
                                    if (angle > 0)
                                        command = "E33\t";
                                    else
                                        command = "E23\t";

                                    command = command + "X" + xStart.ToString().Replace(",", ".") + "\t" + "Y" + point[0].ToString().Replace(",", ".") + "\t" + "Z" + point[1].ToString().Replace(",", ".") + "\t";
                                    command = command + "I" + xCenter.ToString().Replace(",", ".") + "\t" + "J" + yCenter.ToString().Replace(",", ".") + "\t" + "K" + zCenter.ToString().Replace(",", ".") + "\t" + sF;

                                    x = xStart;
                                    y = point[0];
                                    z = point[1];

                                    sX = "X" + x.ToString().Replace(",", ".");
                                    sY = "Y" + y.ToString().Replace(",", ".");
                                    sZ = "Z" + z.ToString().Replace(",", ".");

                                    xStart = x;
                                    yStart = y;
                                    zStart = z;
                                }
                                else if (units2[2].Contains("X") && units2[3].Contains("Z"))
                                {
                                    // In the XZ plane the pair is passed as (Z, X), so point[0] is
                                    // the new Z, point[1] is the new X, and a positive angle turns
                                    // from Z toward X. The codes are E32 and E22.
                                    List<double> point = rotate_point(zCenter, xCenter, dA * Math.PI / 180, zStart, xStart);
                                    
                                    if (angle > 0)
                                        command = "E32\t";
                                    else
                                        command = "E22\t";

                                    command = command + "X" + point[1].ToString().Replace(",", ".") + "\t" + "Y" + yStart.ToString().Replace(",", ".") + "\t" + "Z" + point[0].ToString().Replace(",", ".") + "\t";
                                    command = command + "I" + xCenter.ToString().Replace(",", ".") + "\t" + "J" + yCenter.ToString().Replace(",", ".") + "\t" + "K" + zCenter.ToString().Replace(",", ".") + "\t" + sF;

                                    x = point[1];
                                    y = yStart;
                                    z = point[0];
                                    sX = "X" + x.ToString().Replace(",", ".");
                                    sY = "Y" + y.ToString().Replace(",", ".");
                                    sZ = "Z" + z.ToString().Replace(",", ".");

                                    xStart = x;
                                    yStart = y;
                                    zStart = z;                                    
                                }

                                // Each piece is written and counted separately. After the last
                                // piece, control leaves the CC block without continue, passes the
                                // remaining checks (none of which match CC) and reaches the read
                                // at the bottom of the loop.
                                sw2.WriteLine(command);
                                code_lines++;
                            }
                        }
                    }
                    // M128 turns on the 5D flag for later moves. In 3D mode it shows a message
                    // instead, and break ends the conversion.
                    if (units2[1].Equals("M128"))
                    {
                        if (is3DMode)
                        {
                            MessageBox.Show("5D continuous milling in 3D import", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                        isIn5DMode = true;
                        line2 = sr2.ReadLine();
                        continue;
                    }

                    // M129 clears the 5D flag; neither M128 nor M129 writes an output line.
                    if (units2[1].Equals("M129"))
                    {
                        isIn5DMode = false;
                        line2 = sr2.ReadLine();
                        continue;
                    }

                    // LN tokens are read by position: tokens 2–4 are X, Y, Z and tokens 5–7 are
                    // TX, TY, TZ, renamed U, V, W. "LN X+1 Y+2 Z+3 TX+0 TY+0 TZ+1 F500" becomes
                    // E51 X+1 Y+2 Z+3 U+0 V+0 W+1 F+500, tab-separated. A last token of FMAX gives
                    // E50 with no feed, and the mode flags are not consulted here.
                    if (units2[1].Equals("LN"))
                    {
                        sX = units2[2];
                        sY = units2[3];
                        sZ = units2[4];

                        string commandSave = sX + "\t" + sY + "\t" + sZ + "\t" + units2[5].Replace("TX", "U") + "\t" + units2[6].Replace("TY", "V") +"\t" + units2[7].Replace("TZ","W");
                        if (units2[units2.Length - 1].Equals("FMAX"))
                            commandSave = "E50\t" + commandSave;
                        else
                        {
                            string param = units2[units2.Length - 1];
                            int n = params_numbers.IndexOf(param);
                            if (n > -1)
                                sF = "F+" + params_values[n];
                            else if (param.Contains("F"))
                                sF = param.Replace("F", "F+");
                            commandSave = "E51\t" + commandSave + "\t" + sF;
                        }                       
                        sw2.WriteLine(commandSave);
                        code_lines++;                        
                    }

                    // Shared read for lines that matched no branch and for branches that fall
                    // through, such as CC and LN.
                    line2 = sr2.ReadLine();
                }               
                sr2.Close();
                sw2.Close();
                // Waits for a line from standard input before leaving the try block.
                System.Console.ReadLine();                              
            }
            catch (Exception ex)
            {             
                // Errors are only written to the console, not shown in a message box, and the
                // method reports failure with false.
                Console.WriteLine("Exception: " + ex.Message);
                return false;
            }
            finally
            {
                // Runs after success, after the false return above and after a break, putting
                // swAddin's start coordinates back to the values read on entry.
                swAddin._start_X = _start_X;
                swAddin._start_Y = _start_Y;
                swAddin._start_Z = _start_Z;
                Console.WriteLine("Executing finally block.");
            }

            // A run that wrote only T, S or start lines, or stopped before any move, counts as
            // failed.
            if (code_lines == 0)
                return false;
            return true;
        }
       
        /// <summary>
        /// Converts a hyperMILL-style program. Token 1 holds the command word, and each coordinate
        /// is written as letter[/value]. It returns false if anything throws; the exception is
        /// written to the console.
        /// </summary>
        public bool Hypermill18Converter(SwAddin swAddin, string fileName, string fileName_converted)
        {
            // Kept so the finally block can restore swAddin's start coordinates whichever way the
            // method exits.
            double _start_X = swAddin._start_X;
            double _start_Y = swAddin._start_Y;
            double _start_Z = swAddin._start_Z;
            double x = swAddin._start_X;
            double y = swAddin._start_Y;
            double z = swAddin._start_Z;
            string sX = "X" + swAddin._start_X.ToString().Replace(",", ".");
            string sY = "Y" + swAddin._start_Y.ToString().Replace(",", ".");
            string sZ = "Z" + swAddin._start_Z.ToString().Replace(",", ".");
            // The tool direction starts as u=0, v=0, w=1. Like x, y and z, each component keeps
            // its last value until a later token replaces it.
            double u = 0;
            double v = 0;
            double w = 1;
            string U = "U" + u.ToString().Replace(",", ".");
            string V = "V" + v.ToString().Replace(",", ".");
            string W = "W" + w.ToString().Replace(",", ".");
            // The feed is set only by FX(, FZ( or F( lines and is then reused by every later
            // linear and arc move.
            string sF = "F+0";
            char[] delim = { ' ', '\t' };

            // isFirst5Dmove turns on at the first tr(5X) line and stays on. isPrgStart lets only
            // the first S( line through. isFirst5Dangles and isFirstModelInfo make the first rapid
            // in each mode come out as E98 or E99 instead of E50 or E00.
            bool isFirst5Dmove = false;
            bool isPrgStart = false;
            bool isFirst5Dangles = false;
            bool isFirstModelInfo = false;

            try
            {
                string line;
                using StreamWriter sw = new StreamWriter(fileName_converted);
                using StreamReader sr = new StreamReader(fileName);
                line = sr.ReadLine();
                while (line != null)
                {
                    // Token 1 selects the branch, and a line with fewer than two tokens throws and
                    // ends the conversion with false.
                    string[] units = line.Split(delim);
                    // A TOOL_ID line writes T followed by token 2 without its closing parenthesis,
                    // so a token 12) gives T12. Every TOOL_ID line is written, because there is no
                    // single-tool check here.
                    if (units[1].Contains("TOOL_ID"))
                    {
                        string commandSave = "T" + units[2].Replace(")", "");
                        sw.WriteLine(commandSave);
                        line = sr.ReadLine();
                        continue;
                    }
                    // The first spindle word, such as S(3000), is written as S3000. Later ones are
                    // passed over without output.
                    if (units[1].Contains("S("))
                    {
                        if (!isPrgStart)
                        {
                            isPrgStart = true;
                            string commandSave = units[1].Replace("(", "").Replace(")", "");
                            sw.WriteLine(commandSave);
                        }
                        line = sr.ReadLine();
                        continue;
                    }
                    // A feed word such as FX(1200), FZ(1200) or F(1200) becomes F+1200 once the
                    // letters F, X, Z and the parentheses are stripped.
                    if (units[1].Contains("FX(") || units[1].Contains("FZ(") || units[1].Contains("F("))
                    {                       
                        sF = "F+" + units[1].Replace("F", "").Replace("X", "").Replace("Z","").Replace(")", "").Replace("(", "");
                        line = sr.ReadLine();
                        continue;
                    }                        
                    // For an oM[ line, the leading token is removed and the rest is split again.
                    // Each token of the form x[/12.5] sets that axis, and axes not on the line
                    // keep their previous values.
                    if (units[1].Contains("oM["))
                    {
                        string[] units2 = line.Replace(units[0], "").Split(delim);
                        foreach (string str in units2)
                        {
                            if (str.Contains("x[/"))
                                x = Convert.ToDouble(str.Replace("x[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("y[/"))
                                y = Convert.ToDouble(str.Replace("y[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("z[/"))
                                z = Convert.ToDouble(str.Replace("z[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("u[/"))
                                u = Convert.ToDouble(str.Replace("u[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("v[/"))
                                v = Convert.ToDouble(str.Replace("v[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("w[/"))
                                w = Convert.ToDouble(str.Replace("w[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                        }
                        sX = "X" + x.ToString().Replace(",", ".");
                        sY = "Y" + y.ToString().Replace(",", ".");
                        sZ = "Z" + z.ToString().Replace(",", ".");

                        U = "U" + u.ToString().Replace(",", ".");
                        V = "V" + v.ToString().Replace(",", ".");
                        W = "W" + w.ToString().Replace(",", ".");

                        string commandSave = "";
                        // After tr(5X) a rapid is written with U V W, the first as E98 and later
                        // ones as E50. Before tr(5X) the first rapid is E99, later ones are E00,
                        // and they carry X Y Z only.
                        if (isFirst5Dmove)
                        {
                            commandSave = "E50\t";                            
                            if (!isFirst5Dangles)
                            {
                                isFirst5Dangles = true;
                                commandSave = "E98\t";
                            }
                            commandSave = commandSave + sX + "\t" + sY + "\t" + sZ + "\t" + U + "\t" + V + "\t" + W;
                        }
                        else
                        {
                            commandSave = "E00\t";                           
                            if (!isFirstModelInfo)
                            {
                                isFirstModelInfo = true;
                                commandSave = "E99\t";
                            }
                            commandSave = commandSave + sX + "\t" + sY + "\t" + sZ;
                        }

                        sw.WriteLine(commandSave);
                        line = sr.ReadLine();
                        continue;
                    }
                    // An oL[ line is parsed the same way. It is written as E51 with U V W and feed
                    // after tr(5X), or as E01 with feed before it.
                    if (units[1].Contains("oL["))
                    {
                       
                        string[] units2 = line.Replace(units[0], "").Split(delim);
                        foreach (string str in units2)
                        {
                            if (str.Contains("x[/"))
                                x = Convert.ToDouble(str.Replace("x[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("y[/"))
                                y = Convert.ToDouble(str.Replace("y[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("z[/"))
                                z = Convert.ToDouble(str.Replace("z[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("u[/"))
                                u = Convert.ToDouble(str.Replace("u[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("v[/"))
                                v = Convert.ToDouble(str.Replace("v[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            else if (str.Contains("w[/"))
                                w = Convert.ToDouble(str.Replace("w[/", "").Replace("]", "").Replace(",", "."), CultureInfo.InvariantCulture);
                        }
                        sX = "X" + x.ToString().Replace(",", ".");
                        sY = "Y" + y.ToString().Replace(",", ".");
                        sZ = "Z" + z.ToString().Replace(",", ".");

                        U = "U" + u.ToString().Replace(",", ".");
                        V = "V" + v.ToString().Replace(",", ".");
                        W = "W" + w.ToString().Replace(",", ".");
                                           
                        string commandSave = "";                        
                        if (isFirst5Dmove)
                            commandSave = "E51\t" + sX + "\t" + sY + "\t" + sZ + "\t" + U + "\t" + V + "\t" + W + "\t" + sF;                        
                        else
                            commandSave = "E01\t" + sX + "\t" + sY + "\t" + sZ + "\t" + sF;

                        sw.WriteLine(commandSave);
                        line = sr.ReadLine();
                        continue;
                    }
                    // An oA[ line carries two values per axis, as x[/first/second]: the first
                    // becomes the new position and the second is written as I, J or K. An axis
                    // that is missing or has one value keeps its position, and its I/J/K then
                    // equals the position before the arc.
                    if (units[1].Contains("oA["))
                    {
                        bool isCounterClockwise = false;                        
                        string[] units2 = line.Replace(units[0], "").Split(delim);
                        double xStart = x;
                        double yStart = y;
                        double zStart = z;
                        foreach (string str in units2)
                        {                            
                            char[] delimiter = { '/' };
                            if (str.Contains("x[/"))
                            {
                                string[] word = str.Replace("x[/", "").Replace("]", "").Split(delimiter);
                                if (word.Length == 2)
                                {
                                    x = Convert.ToDouble(word[0].Replace(",", "."), CultureInfo.InvariantCulture);
                                    xStart = Convert.ToDouble(word[1].Replace(",", "."), CultureInfo.InvariantCulture);
                                }
                                else
                                  Console.WriteLine("");
                            }
                            else if (str.Contains("y[/"))
                            {
                                string[] word = str.Replace("y[/", "").Replace("]", "").Split(delimiter);
                                if (word.Length == 2)
                                {
                                    y = Convert.ToDouble(word[0].Replace(",", "."), CultureInfo.InvariantCulture);
                                    yStart = Convert.ToDouble(word[1].Replace(",", "."), CultureInfo.InvariantCulture);
                                }
                                else
                                    Console.WriteLine("");
                            }
                            else if (str.Contains("z[/"))
                            {
                                string[] word = str.Replace("z[/", "").Replace("]", "").Split(delimiter);
                                if (word.Length == 2)
                                {
                                    z = Convert.ToDouble(word[0].Replace(",", "."), CultureInfo.InvariantCulture);
                                    zStart = Convert.ToDouble(word[1].Replace(",", "."), CultureInfo.InvariantCulture);
                                }
                                else
                                    Console.WriteLine("");
                            }                            
                            else if (str.Contains("o["))
                            {
                                // A token containing o[ sets the direction: one containing +
                                // writes E31, any other E21. The tr(5X) state does not change the
                                // arc codes.
                                if (str.Contains("+"))
                                    isCounterClockwise = true;
                                else
                                    isCounterClockwise = false;
                            }                            
                        }
                        sX = "X" + x.ToString().Replace(",", ".");
                        sY = "Y" + y.ToString().Replace(",", ".");
                        sZ = "Z" + z.ToString().Replace(",", ".");                                            

                        string commandSave = "E21\t";
                        if (isCounterClockwise)
                            commandSave = "E31\t";
                        commandSave = commandSave + sX + "\t" + sY + "\t" + sZ + "\t";
                        commandSave = commandSave + "I" + xStart.ToString().Replace(",", ".") + "\t" + "J" + yStart.ToString().Replace(",", ".") + "\t" + "K" + zStart.ToString().Replace(",", ".") + "\t" + sF;

                        sw.WriteLine(commandSave);
                        line = sr.ReadLine();
                        continue;
                    }
                    // tr(5X) switches all later rapids and linear moves to the forms with U V W;
                    // no line switches back.
                    if (units[1].Contains("tr(5X)"))
                    {
                        isFirst5Dmove = true;
                        line = sr.ReadLine();
                        continue;
                    }
                    line = sr.ReadLine();
                }              
                sr.Close();
                sw.Close();
                System.Console.ReadLine();                
            }
            catch (Exception e)
            {               
                Console.WriteLine("Exception: " + e.Message);
                return false;
            }
            finally
            {
                swAddin._start_X = _start_X;
                swAddin._start_Y = _start_Y;
                swAddin._start_Z = _start_Z;
                Console.WriteLine("Executing finally block.");
            }
            // Returns true whenever no exception escaped, even when nothing was written.
            return true;
        }

        /// <summary>
        /// Converts a block-numbered program of G words into the output format. It tracks the
        /// active plane (G17/G18/G19) and the last motion word, so a line carrying only coordinates
        /// continues the previous motion. It returns false only when an exception escapes; a second
        /// tool change, G43.5 in 3D mode or an arc in 5D mode shows a message and stops reading but
        /// still returns true.
        /// </summary>
        public bool FanucConverter(SwAddin swAddin, string fileName, string fileName_converted)
        {
            // Resetting the flags keeps the previous call's axis choice and G43.5 state out of
            // this run.
            isIn5DMode = is5DMode = is3DMode = false;
            if (swAddin.axis_type == "3D")
                is3DMode = true;
            else if (swAddin.axis_type == "5D")            
                is5DMode = true;

            
            double _start_X = swAddin._start_X;
            double _start_Y = swAddin._start_Y;
            double _start_Z = swAddin._start_Z;
            double x = swAddin._start_X;
            double y = swAddin._start_Y;
            double z = swAddin._start_Z;
            string sX = "X" + swAddin._start_X.ToString().Replace(",", ".");
            string sY = "Y" + swAddin._start_Y.ToString().Replace(",", ".");
            string sZ = "Z" + swAddin._start_Z.ToString().Replace(",", ".");
            // I/J/K start as 0, 0, 1. Outside arcs they carry the tool direction for 5D lines,
            // where they are written as U, V, W.
            double I = 0, J = 0, K = 1;
            string sI = "I" + I.ToString().Replace(",", ".");
            string sJ = "J" + J.ToString().Replace(",", ".");
            string sK = "K" + K.ToString().Replace(",", ".");
            string sF = "F+0";
            char[] delim = { ' ', '\t' };

            // mainPlane selects the arc code family. lastG remembers G00, G01, G02 or G03 for
            // coordinate-only lines, and toolCount allows one tool change.
            string mainPlane = "XY";
            string lastG = "";
            int toolCount = 0;

            try
            {
                using StreamWriter sw = new StreamWriter(fileName_converted);
                using StreamReader sr = new StreamReader(fileName);               
                // The whole file is read at once and split on \n after removing \r, so both
                // line-ending styles give the same lines. Lines with fewer than two tokens,
                // including blank ones, are skipped.
                string prog = sr.ReadToEnd();
                foreach (string line in prog.Replace("\r", "").Split('\n'))
                {
                    string[] units = line.Split(delim);
                    if (units.Length < 2)
                        continue;

                    // newG is true when token 1 is already a coordinate word, as in "N20 X5 Y3".
                    // Such a line is then handled by the branch that matches lastG.
                    bool newG = false;
                    if (units[1].Contains("X") || units[1].Contains("Y") || units[1].Contains("Z"))
                        newG = true;

                    // Only token 1 is checked, so a plane word further along the line is not seen.
                    if (units[1].Contains("G17"))
                        mainPlane = "XY";
                    else if (units[1].Contains("G18"))
                        mainPlane = "XZ";
                    else if (units[1].Contains("G19"))
                        mainPlane = "YZ";

                    // Any line whose token 1 contains T is consumed here. Only "T<digits>"
                    // followed by M06 or M6 in token 2 writes anything; "N5 T3 M06" writes T3. A
                    // second such change shows an error, and break ends the loop.
                    if (units[1].Contains("T"))
                    {
                        if (units.Length > 2)
                            if (units[2].Contains("M06") || units[2].Contains("M6"))
                            {
                                System.Text.RegularExpressions.Regex myRegex = new System.Text.RegularExpressions.Regex(@"^[0-9]*$");
                                if (myRegex.IsMatch(units[1].Replace("T", "")))
                                {                                    
                                    toolCount++;
                                    if (toolCount > 1)
                                    {
                                        MessageBox.Show("Found more than 1 tool number", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        break;
                                    }

                                    string commandSave = units[1];
                                    sw.WriteLine(commandSave);                                    
                                }
                            }
                        continue;
                    }
                    // A spindle word made of S and digits, such as S12000, is written, followed by
                    // a start line at the current position. That line is E99 in 3D mode, or E98
                    // with U+0 V+0 W+1 in 5D mode.
                    if (units[1].Contains("S"))
                    {
                        System.Text.RegularExpressions.Regex myRegex = new System.Text.RegularExpressions.Regex(@"^[0-9]*$");
                        if (myRegex.IsMatch(units[1].Replace("S", "")))
                        {
                            string commandSave = units[1];
                            sw.WriteLine(commandSave);                            
                            if(is3DMode)
                                sw.WriteLine("E99\t" + sX + "\t" + sY + "\t" + sZ);
                            else if(is5DMode)
                                sw.WriteLine("E98\t" + sX + "\t" + sY + "\t" + sZ + "\t" + "U+0" + "\t" + "V+0" + "\t" + "W+1");
                        }
                        continue;
                    }
                    // G43.5 is checked anywhere in the line and before the G00/G43 test, so G43.5
                    // lines never reach the rapid branch. In 3D mode the conversion stops with a
                    // message. Otherwise the 5D flag is set, and an E50 line is written from the
                    // line's X Y Z and its I J K renamed U V W.
                    if (line.Contains("G43.5"))
                    {
                        if(is3DMode)
                        {
                            MessageBox.Show("5D continuous milling in 3D import", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                        isIn5DMode = true;
                        foreach (string str in units)
                        {
                            if (str.Contains("X"))
                            {
                                sX = str;
                                x = Convert.ToDouble(sX.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("Y"))
                            {
                                sY = str;
                                y = Convert.ToDouble(sY.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("Z"))
                            {
                                sZ = str;
                                z = Convert.ToDouble(sZ.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("I"))
                                sI = str.Replace("I", "U");
                            else if (str.Contains("J"))
                                sJ = str.Replace("J", "V");
                            else if (str.Contains("K"))
                                sK = str.Replace("K", "W");
                        }
                        // Renaming again covers direction words that were not on this line: the
                        // initial I0 J0 K1 become U0 V0 W1, and values already renamed are
                        // unchanged.
                        sI = sI.Replace("I", "U");
                        sJ = sJ.Replace("J", "V");
                        sK = sK.Replace("K", "W");
                        sw.WriteLine("E50\t" + sX + "\t" + sY + "\t" + sZ + "\t" + sI + "\t" + sJ +"\t" + sK);                        
                        continue;
                    }

                    // Rapid branch: G00, plain G43, or a coordinate-only line after G00. A line
                    // with no X, Y or Z word writes nothing and leaves lastG unchanged.
                    if ((line.Contains("G00") || line.Contains("G43")) || (newG && lastG == "G00"))
                    {
                        
                        bool canContinue = false;
                        foreach (string str in units)
                        {
                            if (str.Contains("X"))
                            {
                                sX = str;
                                x = Convert.ToDouble(sX.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                canContinue = true;
                            }
                            else if (str.Contains("Y"))
                            {
                                sY = str;
                                y = Convert.ToDouble(sY.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                canContinue = true;
                            }
                            else if (str.Contains("Z"))
                            {
                                sZ = str;
                                z = Convert.ToDouble(sZ.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                canContinue = true;
                            }
                            else if (str.Contains("I"))
                                sI = str.Replace("I", "U");
                            else if (str.Contains("J"))
                                sJ = str.Replace("J", "V");
                            else if (str.Contains("K"))
                                sK = str.Replace("K", "W");                            
                        }
                        if (!canContinue)
                            continue;
                        // In 3D mode the prefix is E00. In 5D mode it is E50, followed by the
                        // line's U V W while the 5D flag is set, or by the fixed U+0 V+0 W+1
                        // before that. With neither mode the line has no prefix.
                        string commandSave = sX + "\t" + sY + "\t" + sZ;
                        if (is3DMode)
                            commandSave = "E00\t" + commandSave;
                        else if (is5DMode)
                        {
                            sI = sI.Replace("I", "U");
                            sJ = sJ.Replace("J", "V");
                            sK = sK.Replace("K", "W");
                            commandSave = "E50\t" + commandSave + "\t";
                            if(isIn5DMode)                                                               
                                commandSave = commandSave + sI + "\t" + sJ + "\t" + sK;
                            else
                                commandSave = commandSave  + "U+0" + "\t" + "V+0" + "\t" + "W+1";
                        }
                        sw.WriteLine(commandSave);
                        lastG = "G00";
                        continue;
                    }
                    // Feed branch: G01, or a coordinate-only line after G01. Unlike the rapid
                    // branch, it writes even when the line has no coordinate, repeating the last
                    // position. An F word such as F800 sets the feed to F+800 for this and later
                    // moves.
                    if (line.Contains("G01") || (newG && lastG == "G01"))
                    {
                        lastG = "G01";
                        foreach (string str in units)
                        {                           
                            if (str.Contains("X"))
                            {
                                sX = str;                               
                                x = Convert.ToDouble(sX.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("Y"))
                            {
                                sY = str;                               
                                y = Convert.ToDouble(sY.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("Z"))
                            {
                                sZ = str;                               
                                z = Convert.ToDouble(sZ.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("I"))
                                sI = str.Replace("I", "U");
                            else if (str.Contains("J"))
                                sJ = str.Replace("J", "V");
                            else if (str.Contains("K"))
                                sK = str.Replace("K", "W");
                            else if (str.Contains("F"))
                                sF = "F+" + str.Replace("F", "");
                        }
                        string commandSave = sX + "\t" + sY + "\t" + sZ;
                        if (is3DMode)
                            commandSave = "E01\t" + commandSave;
                        else if (is5DMode)
                        {                           
                            commandSave = "E51\t" + commandSave + "\t";
                            if (isIn5DMode)
                                commandSave = commandSave + sI + "\t" + sJ + "\t" + sK;
                            else
                                commandSave = commandSave + "U+0" + "\t" + "V+0" + "\t" + "W+1";
                            
                        }
                        // The feed is always the last field of a feed line.
                        commandSave = commandSave + "\t" + sF;
                        sw.WriteLine(commandSave);
                        continue;
                    }
                    // Arc branch for G02/G03, or for a coordinate-only line after either of them.
                    // It is reached only when no earlier branch took the line.
                    if (line.Contains("G02") || (newG && lastG == "G02") || line.Contains("G03") || (newG && lastG == "G03"))
                    {
                        if (is5DMode)
                        {
                            MessageBox.Show("Arc in 5D continuous milling", "Tornevan", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                        // If a line contains both G03 and G02, G02 wins because it is checked
                        // last. A coordinate-only line keeps lastG.
                        if (line.Contains("G03"))
                            lastG = "G03";
                        if (line.Contains("G02"))
                            lastG = "G02";

                        
                        // I, J and K start at the arc's start point, and the line's incremental
                        // I/J/K offsets are added to it. From X10 Y0, "I5 J0" gives I15 J0, so the
                        // written center is absolute. An offset missing from the line leaves that
                        // component at the start coordinate.
                        I = x;
                        J = y;
                        K = z;
                        sI = "I" + I.ToString().Replace(",", ".");
                        sJ = "J" + J.ToString().Replace(",", ".");
                        sK = "K" + K.ToString().Replace(",", ".");
                        foreach (string str in units)
                        {                            
                            if (str.Contains("X"))
                            {
                                sX = str;                                
                                x = Convert.ToDouble(sX.Replace("X", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("Y"))
                            {
                                sY = str;                                
                                y = Convert.ToDouble(sY.Replace("Y", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("Z"))
                            {
                                sZ = str;                                
                                z = Convert.ToDouble(sZ.Replace("Z", "").Replace(",", "."), CultureInfo.InvariantCulture);
                            }
                            else if (str.Contains("I"))
                            {
                                sI = str;
                                I += Convert.ToDouble(sI.Replace("I", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                sI = "I" + I.ToString().Replace(",", ".");
                            }
                            else if (str.Contains("J"))
                            {
                                sJ = str;
                                J += Convert.ToDouble(sJ.Replace("J", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                sJ = "J" + J.ToString().Replace(",", ".");
                            }
                            else if (str.Contains("K"))
                            {
                                sK = str;
                                K += Convert.ToDouble(sK.Replace("K", "").Replace(",", "."), CultureInfo.InvariantCulture);
                                sK = "K" + K.ToString().Replace(",", ".");
                            }
                            else if (str.Contains("F"))
                                sF = "F+" + str.Replace("F", "");
                        }
                        // G03 writes E31, E32 or E33 for the XY, XZ or YZ plane, and G02 writes
                        // E21, E22 or E23.
                        string commandSave = "E31\t";
                        if (mainPlane == "XZ")
                            commandSave = "E32\t";
                        else if (mainPlane == "YZ")
                            commandSave = "E33\t";
                        if (lastG == "G02")
                        {
                            commandSave = "E21\t";
                            if (mainPlane == "XZ")
                                commandSave = "E22\t";
                            else if (mainPlane == "YZ")
                                commandSave = "E23\t";
                        }
                        commandSave = commandSave + sX + "\t" + sY + "\t" + sZ + "\t" + sI + "\t" + sJ + "\t" + sK + "\t" + sF;
                        sw.WriteLine(commandSave);
                        continue;
                    }
                }
                sr.Close();
                sw.Close();
                System.Console.ReadLine();                
            }
            catch (Exception e)
            {                
                Console.WriteLine("Exception: " + e.Message);
                return false;
            }
            finally
            {
                // Restores swAddin's start coordinates on every exit, including the false return
                // and break paths.
                swAddin._start_X = _start_X;
                swAddin._start_Y = _start_Y;
                swAddin._start_Z = _start_Z;
                Console.WriteLine("Executing finally block.");
            }
            // A break from a message-box case also reaches this point, so the partial output still
            // returns true.
            return true;
        }
        
    }
}
