/*
 * Imports fixture documents through TestHost and checks the text the host writes: footprints and
 * their pads, tracks and arcs on the mapped layers, arc direction, how dashed and rounded lines
 * are split into tracks and arcs, a saved layer mapping, and a full board with its library, rules,
 * nets, classes and log. Expected numbers are host coordinates where 1 mm is about 393701 units,
 * so 1.5 mm becomes 590551 and 0.15 mm becomes 59055.
 */
using System.IO;
using System.Text.RegularExpressions;
using PCB;
using SDKImporter.Zuken.CR5000;
using Xunit;

namespace SDKImporter.Tests
{
    public class PcbImportTests
    {
        [Fact]
        public void FootprintLibraryImportsIntoALibraryDocumentOnTheMappedLayers()
        {
            var folder = TestHost.NewFolder();
            var output = TestHost.Import(TestHost.Copy(folder, "lib.ftf", "lib.FTF"));
            var library = TestHost.Output(output, "lib", "lib.PcbLib");

            Assert.Contains("Footprint Pattern=\"FP_R\"", library);
            Assert.Contains("Footprint Pattern=\"FP_DIP\"", library);
            // 1.5 mm, 0.3 mm and 2.2 mm in host units of a ten-thousandth of a mil.
            Assert.Contains("Pad Name=\"1\" Layer=\"Top Layer\" XLocation=-590551 YLocation=0", library);
            Assert.Contains("Track X1=-866142 Y1=393701 X2=866142 Y2=393701 Width=59055 Layer=\"Top Overlay\"", library);
            // A hole of 354331 units is 0.9 mm, twice a 0.45 mm hole radius.
            Assert.Contains("Pad Name=\"4\" Layer=\"Multi-Layer\" XLocation=1500000 YLocation=500000 Rotation=0 HoleSize=354331", library);
            // The fixture's counter-clockwise arc is centred at (0, 2.5 mm) with radius 0.6 mm and
            // is written from 180 to 0 degrees.
            Assert.Contains("Arc XCenter=0 YCenter=984252 Radius=236220 StartAngle=180 EndAngle=0", library);
            Assert.Contains("lib.PcbLib", File.ReadAllText(Path.Combine(output, "host.PrjPcb")));
        }

        [Fact]
        public void ClockwiseArcIsTheOtherHalf()
        {
            var folder = TestHost.NewFolder();
            // Turned clockwise, the same arc is written with its angles swapped, 0 to 180,
            // covering the half of the circle the counter-clockwise one leaves out, since angles
            // here run counter-clockwise from start to end.
            var output = TestHost.Import(TestHost.Copy(folder, "lib.ftf", "lib.FTF", "(arc CCW", "(arc CW"));

            Assert.Contains("Arc XCenter=0 YCenter=984252 Radius=236220 StartAngle=0 EndAngle=180", TestHost.Output(output, "lib", "lib.PcbLib"));
        }

        [Fact]
        public void DashedLinesCarryDashesAndBlanksOverShortSegmentsCornersAndArcsAndSmallCornersRound()
        {
            var folder = TestHost.NewFolder();
            // The first edit turns the silk rectangle into a dashed line of 1 mm dashes and 1 mm
            // blanks and appends seven more lines after it, each traced from its own first point.
            var output = TestHost.Import(TestHost.Copy(folder, "lib.ftf", "lib.FTF", "(vertex (pt -2.2 1 (width 0.15)) (pt 2.2 1) (pt 2.2 -1) (pt -2.2 -1) (pt -2.2 1))",
                "(type DASH) (dashLine (dash 1) (blank 1)) (vertex (pt 0 0 (width 0.1)) (pt 1.5 0) (pt 1.5 3)))))"
                + " (line (geometry (line (type DASH) (dashLine (dash 1) (blank 1)) (vertex (pt 0 0 (width 0.1)) (pt 0.4 0) (pt 0.8 0) (pt 3 0)))))"
                + " (line (geometry (line (type DASH) (dashLine (dash 1) (blank 1)) (vertex (pt 0 0 (width 0.1)) (pt 1.5 0) (arc CCW (r 1) (begin (pt 1.5 0)) (center 1.5 1) (end (pt 2.5 1)))))))"
                + " (line (geometry (line (vertex (pt 0 0 (width 0.1)) (pt 2 0 (tarc YES (r 0.5))) (pt 2 2)))))"
                + " (line (geometry (line (type DASH) (dashLine (dash 2) (blank 1)) (vertex (pt 0 0 (width 0.1)) (pt 0.5 0) (arc CCW (r 0.5) (begin (pt 0.5 0)) (center 0.5 0.5) (end (pt 1 0.5))) (pt 1 3)))))"
                + " (line (geometry (line (type DASH) (dashLine (dash 1) (blank 1)) (vertex (pt 0 6 (width 0.1)) (pt 1.2 6 (width 0.3)) (pt 1.5 6) (pt 4 6)))))"
                + " (line (geometry (line (type DASH) (dashLine (dash 1) (blank 1)) (vertex (pt 0 9 (width 0.1)) (arc CCW (r 1) (begin (pt 1.5 9 (width 0.3))) (center 1.5 10) (end (pt 2.5 10)))))))"
                + " (line (geometry (line (type DASH) (dashLine (dash 1) (blank 1)) (vertex (pt 0 1 (width 0.1)) (arc CW (r 1) (begin (pt 0 1)) (center 0 0) (end (pt 1 0))))"));
            var library = TestHost.Output(output, "lib", "lib.PcbLib");

            // The 0.5 mm of blank left at the corner comes first, then a 1 mm dash.
            Assert.Contains("Track X1=590551 Y1=196850 X2=590551 Y2=590551", library);
            // A dash open over short segments or a short arc ends 1 or 2 mm from its start.
            Assert.Contains("Track X1=314961 Y1=0 X2=393701 Y2=0", library);
            // On the line through 0.4 and 0.8 mm, the first dash ends with 0.8 to 1 mm; a blank
            // then reaches 2 mm and the next dash runs 2 to 3 mm.
            Assert.Contains("Track X1=787402 Y1=0 X2=1181102 Y2=0", library);
            // With 2 mm dashes, 0.5 mm of straight plus the whole quarter arc of radius 0.5 mm,
            // about 0.785 mm, leaves about 0.715 mm, so the dash goes on up x 1 mm from y 0.5 to
            // about 1.215 mm (478190); after a 1 mm blank the next dash starts near 2.215 mm
            // (871890).
            Assert.Contains("Arc XCenter=196850 YCenter=196850 Radius=196850 StartAngle=270 EndAngle=0", library);
            Assert.Contains("Track X1=393701 Y1=196850 X2=393701 Y2=478190", library);
            Assert.Contains("Track X1=393701 Y1=871890 X2=393701 Y2=1181102", library);
            // An arc reached with 0.5 mm of blank owed skips it before its 1 mm dash.
            Assert.Matches("Radius=393701 StartAngle=298\\.64\\d* EndAngle=355\\.94", library);
            // The first 1 mm dash of the clockwise quarter runs from its begin at 90 degrees,
            // with the width of the point the arc begins at.
            Assert.Matches("Radius=393701 StartAngle=32\\.70\\d* EndAngle=90 LineWidth=39370 ", library);
            // A width set on a point or an arc's begin inside a blank is kept for the dash after
            // the blank.
            Assert.Contains("Track X1=787402 Y1=2362205 X2=1181102 Y2=2362205 Width=118110", library);
            // Same angles as above for the arc centred at y 10 mm, now with the 0.3 mm width of
            // its begin point.
            Assert.Matches("YCenter=3937008 Radius=393701 StartAngle=298\\.64\\d* EndAngle=355\\.94\\d* LineWidth=118110 ", library);
            // A 0.5 mm rounded corner bends outwards, its centre inside the corner.
            Assert.Contains("Arc XCenter=590551 YCenter=196850 Radius=196850 StartAngle=270 EndAngle=360", library);
        }

        [Fact]
        public void SavedLayerMapOverridesTheDefaultTarget()
        {
            var folder = TestHost.NewFolder();
            var options = new ImporterOptions();
            // Maps the fixture's SILK-A footprint layer to Mechanical 3 and saves it, so the
            // import, given no options here, must pick the mapping up from the saved preferences.
            options.FootprintLayerMap["Footprint:SILK-A"] = new V7_Layer(TV6_Layer.eMechanical3);
            options.SavePreferences();
            try
            {
                var output = TestHost.Import(TestHost.Copy(folder, "lib.ftf", "lib.FTF"));
                var library = TestHost.Output(output, "lib", "lib.PcbLib");

                Assert.Contains("Y2=393701 Width=59055 Layer=\"Mechanical 3\"", library);
                Assert.DoesNotContain("Top Overlay", library);
            }
            finally
            {
                // Writes null under the same key, so the mapping does not stay in the shared
                // preferences for other tests.
                new Preferences.PreferencesManager("", "Importer_Zuken").WriteString("FootprintLayerMap", "Footprint:SILK-A", null);
            }
        }

        [Fact]
        public void BoardImportsWithItsLibraryRulesNetsAndLog()
        {
            var folder = TestHost.NewFolder();
            TestHost.Copy(folder, "lib.ftf", "board.FTF");
            TestHost.Copy(folder, "rules.ruf", "board.RUF");
            // The library and rules copies are not passed to Import; they are expected to come
            // along with the board because they share its base name.
            var output = TestHost.Import(TestHost.Copy(folder, "board.pcf", "board.PCF"));
            var board = TestHost.Output(output, "board", "board.PcbDoc");

            Assert.Contains("Pattern=\"FP_DIP\" SourceFootprintLibrary=\"board.PcbLib\"", board);
            Assert.Contains("Text=\"U1\"", board);
            // U1 sits on side B turned by 90 degrees; the track from the arc ends on its pin 4.
            Assert.Contains("Pad Name=\"4\" Layer=\"Multi-Layer\" XLocation=11311024 YLocation=2437008", board);
            // The arc is centred at (16, 10) mm with radius 2 mm and runs from 180 to 0 degrees,
            // so it ends at (18, 10) mm, where the track starts; 98425 is the 0.25 mm width.
            Assert.Contains("Track X1=7086614 Y1=3937008 X2=11311024 Y2=2437008 Width=98425 Layer=\"Top Layer\" Net=\"VCC\"", board);
            Assert.Contains("Arc XCenter=6299213 YCenter=3937008 Radius=787402 StartAngle=180 EndAngle=0 LineWidth=98425 Layer=\"Top Layer\" Net=\"VCC\"", board);
            // The via stands at (20, 4) mm, 1.6 mm across with a 0.9 mm hole, spanning top to
            // bottom on N1.
            Assert.Contains("Via Layer=\"Multi-Layer\" Mode=ePadMode_Simple XLocation=7874016 YLocation=1574803 Size=629921 HoleSize=354331 LowLayer=\"Top Layer\" HighLayer=\"Bottom Layer\" Net=\"N1\"", board);
            Assert.Contains("Region GeometricPolygon=[(0,7086614) (15748031,7086614) (15748031,8661417) (0,8661417)] Layer=\"Top Layer\" Net=\"GND\"", board);
            Assert.Contains("Class MemberKind=eClassMember_Net Members=[\"VCC\" \"GND\"] SuperClass=False Name=\"NG_PWR\"", board);
            Assert.Contains("Scope1Expression=\"(OnTop AND (InNetClass('NG_PWR')))\" Scope2Expression=\"(OnTop AND (InNetClass('NG_SIG')))\"", board);
            // Each rule once, with its 0.2 mm clearance.
            Assert.Single(Regex.Matches(board, "Name=\"Clearance DRU_STD \\(Different Net\\) DEFAULT\""));
            Assert.Contains("Clearance[eTrackObjectClearance,eTrackObjectClearance]=78740", board);
            Assert.Contains("Footprint Pattern=\"FP_R\"", TestHost.Output(output, "board", "board.PcbLib"));

            var log = TestHost.Output(output, "board", "board.PrjPcb.LOG");
            Assert.Contains("Section : Import Document - ", log);
            Assert.DoesNotContain("Error:", log);
        }

        [Fact]
        public void BlindViaPlacedBeforeAThroughViaLeavesItsRoutingViaStyleRule()
        {
            var folder = TestHost.NewFolder();
            // The library gains a non-through via padstack PS_BV on SIGNAL-A only, and the board a
            // PS_BV via on N2 placed ahead of the PS_TH via at (20, 4).
            TestHost.Copy(folder, "lib.ftf", "board.FTF", "(padstack \"PS_TH\" (type PIN)", "(padstack \"PS_BV\" (type VIA) (throughMode NONTHROUGH)"
                + " (padSet (footLayer \"SIGNAL-A\") (connect (pad \"P_CIR\"))) (hole (footLayer \"HOLE\") (geometry (circle 0.45 (pt 0 0))))) (padstack \"PS_TH\" (type PIN)");
            var output = TestHost.Import(TestHost.Copy(folder, "board.pcf", "board.PCF", "(padstack (padstackGroup \"STD\" (padstack \"PS_TH\")) (pt 20 4)",
                "(padstack (padstackGroup \"STD\" (padstack \"PS_BV\")) (pt 5 5) (net \"N2\") (from 1) (to 2) (connect 1) (connect 2)) (padstack (padstackGroup \"STD\" (padstack \"PS_TH\")) (pt 20 4)"));

            // The routing via style rule is still named after the through padstack PS_TH, not
            // after the blind via placed first.
            Assert.Contains("Name=\"RoutingVias_PS_TH\"", TestHost.Output(output, "board", "board.PcbDoc"));
        }
    }
}
