/*
 * Loads and imports a schematic fixture in an EDIF-style format, checking both the object model
 * and the sheets and symbol library written from it. The model test follows libraries, cells,
 * views, pages, instances, nets and ports; the import tests edit the fixture to add figures, text,
 * power symbols, sheet symbols, sub-sheets and a bus. In the written sheets 2540 fixture units
 * become 1000000 host units, as the added path point at -10160 lands at -4000000.
 */
using System.IO;
using System.Linq;
using CRLib.SCH;
using PCB;
using Xunit;

namespace SDKImporter.Tests
{
    public class SchematicsTests
    {
        [Fact]
        public void SchematicBuildsPagesInstancesNetsAndPorts()
        {
            var folder = TestHost.NewFolder();
            ILogReport report;
            var project = TestHost.Load(out report, TestHost.Copy(folder, "design.eds", "design.EDS"));
            var document = project.Documents.OfType<SCHDocument>().Single();

            Assert.Equal(new[] { 0, 0, 0 }, TestHost.Status(report));
            var cells = document.Libraries.Values.Single().Cells;
            // The design root is the TOP cell object itself, taken from the single library's
            // cells.
            Assert.Same(cells["TOP"], document.DesignRoot);
            var symbol = cells["RES"].View.Symbol;
            Assert.Equal(2, symbol.PortImplementations.Count);

            var page = cells["TOP"].View.Pages.Single();
            Assert.Equal(new[] { "U1", "U2", "GND" }, page.Instances.Select(instance => instance.Rename));
            Assert.Equal("R10", page.Instances[0].ComponentName);
            // An instance's view is the same object as the cell's view.
            Assert.Same(cells["RES"].View, page.Instances[1].View);
            Assert.Equal(SchOrientation.R0, page.Instances[1].Transform.Orientation);

            var net = page.Nets.Single();
            Assert.Equal("SIG", net.Rename);
            // Each joined pair gives the port first, then the instance, so the net links pin P2 of
            // U1 to pin P1 of U2.
            Assert.Equal(new[] { "P2 U1", "P1 U2" }, net.Joined.Select(pair => pair.PortRef + " " + pair.InstanceRef));
            Assert.Equal(3, ((PathGeometry)net.Figure.Geometries.Single()).PointList.Count);
            Assert.Equal(200, net.Figure.FigureGroup.PathWidth);

            var port = page.PortImplementations.Single();
            Assert.Equal("IN", port.Name);
            // The page holds the port implementation, while the direction is read from the port
            // declared on TOP's view.
            Assert.Equal(SchPortDirection.INPUT, cells["TOP"].View.Ports.Values.Single().Direction);
        }

        [Fact]
        public void SchematicImportsSheetsWithPartsPowerPortWiresAndALibrary()
        {
            var folder = TestHost.NewFolder();
            // The edit appends to the symbol's figure a path from -10160 to -5080 along y 0 and an
            // open arc, and adds a comment text T turned by R90.
            var output = TestHost.Import(TestHost.Copy(folder, "design.eds", "design.EDS",
                "(pt -5080 2540) (pt -5080 -2540))))", "(pt -5080 2540) (pt -5080 -2540))) (path (pointList (pt -10160 0) (pt -5080 0)))"
                    + " (openShape (curve (arc (pt -2540 0) (pt 2540 0) (pt 0 -2540)))))"
                    + " (commentGraphics (annotate (stringDisplay \"T\" (display TEXT (orientation R90) (origin (pt 0 5080))))))"));
            var sheet = TestHost.Output(output, "design", "TOP_page_PAGE1.SchDoc");

            // Two parts of the one symbol are placed, and the library below holds that symbol
            // once.
            Assert.Equal(2, sheet.Split('\n').Count(line => line.StartsWith("  Component ")));
            Assert.Contains("Parameter Name=\"Designator\" Text=\"R2\"", sheet);
            // The wire of the net runs from pin 2 of R1 to pin 1 of R2, and the net label names it.
            Assert.Contains("Location=(14000000,20000000) Orientation=e0Degrees Designator=\"2\"", sheet);
            // Pin 2 of R1 points at 0 degrees and pin 1 of R2 at 180, and the wire joins their two
            // locations along y 20000000.
            Assert.Contains("Location=(26000000,20000000) Orientation=e180Degrees Designator=\"1\"", sheet);
            Assert.Contains("Wire Vertices=[(14000000,20000000) (26000000,20000000)]", sheet);
            Assert.Contains("NetLabel Text=\"SIG\"", sheet);
            // The symbol's turned text stays turned on the second part too.
            Assert.Contains("Label Text=\"T\" OwnerPartId=1 Location=(28000000,20000000) Color=1000 FontId=1 Orientation=e90Degrees", sheet);
            Assert.Contains("PowerObject Style=ePowerGndPower ShowNetName=True OwnerPartId=1 Text=\"GND\"", sheet);

            var library = TestHost.Output(output, "design", "design.SchLib");
            Assert.Single(library.Split('\n'), line => line.StartsWith("  Component "));
            Assert.Contains("DesignItemId=\"R10\"", library);
            // All shapes of the symbol's figure are drawn; the arc's first two points share a Y.
            Assert.Contains("Line Location=(-2000000,1000000) Corner=(-2000000,-1000000)", library);
            // The path added by the edit, -10160 to -5080 at y 0, gives this line.
            Assert.Contains("Line Location=(-4000000,0) Corner=(-2000000,0)", library);
            Assert.Contains("Arc Location=(0,0) Radius=1000000 StartAngle=270 EndAngle=180", library);
            var project = File.ReadAllText(Path.Combine(output, "host.PrjPcb"));
            Assert.Contains("TOP_page_PAGE1.SchDoc", project);
            Assert.Contains("design.SchLib", project);
        }

        [Fact]
        public void PowerSymbolsPointLikeTheirGraphicAndALabelPastAWireEndLandsOnIt()
        {
            var folder = TestHost.NewFolder();
            // The edit adds VCC, BLK and SUB cells ahead of TOP, places instances of them and a
            // RES named VCC under MX on the TOP page, and moves the origin at (50800, 52070) to
            // (71120, 52070).
            var output = TestHost.Import(TestHost.Copy(folder, "design.eds", "design.EDS",
                "    (cell TOP", "(cell VCC (view SYM (interface (port (rename P1 \"1\")) (symbol (figure GRAPHIC (circle (pt -1270 0) (pt 1270 0)) (dot (pt 0 0)))"
                    + " (portImplementation P1 (connectLocation (figure WIRE (dot (pt 0 0)))))))))"
                    + " (cell BLK (view SCH (interface (port (rename A \"A\")) (symbol (pageSize (rectangle (pt 0 0) (pt 20320 20320)))"
                    + " (figure GRAPHIC (path (pointList (pt 0 0) (pt 20320 0)))) (portImplementation X (connectLocation (figure WIRE (dot (pt 0 10160)))))))"
                    + " (contents (page P1 (pageSize (rectangle (pt 0 0) (pt 254000 177800))) (instance (rename G2 \"GND\") (viewRef SYM (cellRef GND (libraryRef LIB))) (transform (orientation R0) (origin (pt 10160 10160))))))))"
                    + " (cell SUB (view SCH (interface (port (rename A \"A\"))) (contents (page P1 (pageSize (rectangle (pt 0 0) (pt 254000 177800)))"
                    + " (instance (rename G3 \"GND\") (viewRef SYM (cellRef GND (libraryRef LIB))) (transform (orientation R0) (origin (pt 10160 10160))))"
                    + " (portImplementation A (connectLocation (figure WIRE (dot (pt 20320 20320)))) (instance (rename V3 \"A\") (viewRef SYM (cellRef VCC (libraryRef LIB))) (transform (orientation R0) (origin (pt 20320 20320)))))"
                    + " (portImplementation B (connectLocation (figure WIRE (dot (pt 40640 20320)))) (instance (rename O1 \"OUT\") (viewRef SYM (cellRef RES (libraryRef LIB))) (transform (orientation R0) (origin (pt 50800 20320))) (property componentType (string \"256\"))))"
                    + " (portImplementation C (connectLocation (figure WIRE (dot (pt 60960 20320)))) (instance (rename X1 \"X\") (viewRef SYM (cellRef NONE (libraryRef LIB))) (transform (orientation R0) (origin (pt 60960 20320)))))))))"
                    + " (cell TOP",
                "            (net (rename N1", "(instance (rename V1 \"V1\") (viewRef SYM (cellRef VCC (libraryRef LIB))) (transform (orientation R0) (origin (pt 101600 101600))))"
                    + " (instance (rename V2 \"V2\") (viewRef SYM (cellRef RES (libraryRef LIB))) (transform (orientation MX) (origin (pt 127000 101600))) (property comp (string \"VCC\")))"
                    + " (instance (rename B1 \"B1\") (viewRef SCH (cellRef BLK (libraryRef LIB))) (transform (orientation R0) (origin (pt 127000 127000))) (portInstance X))"
                    + " (instance (rename S1 \"S1\") (viewRef SCH (cellRef SUB (libraryRef LIB))) (transform (orientation R0) (origin (pt 152400 127000))) (portInstance A)) (net (rename N1",
                "(origin (pt 50800 52070))", "(origin (pt 71120 52070))"));
            var sheet = TestHost.Output(output, "design", "TOP_page_PAGE1.SchDoc");

            // The symbol centred on its pin sits at its origin; the RES placed as VCC under MX
            // keeps pointing right (no Orientation, that is e0Degrees) like the RES parts.
            Assert.Contains("Text=\"V1\" Color=1800 Location=(40000000,40000000) UniqueId=", sheet);
            Assert.Contains("Text=\"VCC\" Color=1800 Location=(46000000,40000000) UniqueId=", sheet);
            Assert.Contains("NetLabel Text=\"SIG\" Justification=eJustify_BottomCenter Location=(26000000,20000000)", sheet);
            // A dot in a figure, a sheet symbol pin with no port, an instance of a view without a
            // symbol and a port implementation's instance that cannot be built are passed over; on
            // a page without nets the power symbol and the port of port implementations are placed.
            Assert.Contains("SheetEntry OwnerPartId=1 Side=eLeftSide DistanceFromTop=4000000", sheet);
            var sub = TestHost.Output(output, "design", "SUB_page_P1.SchDoc");
            // In SUB, the VCC symbol placed as A at (20320, 20320) gives 8000000, and the instance
            // renamed OUT at port implementation B comes out as a port.
            Assert.Contains("Text=\"A\" Color=1800 Location=(8000000,8000000)", sub);
            Assert.Contains("Port OwnerPartId=1 Text=\"OUT\"", sub);
        }

        [Fact]
        public void NetWithAnArrayBecomesABus()
        {
            var folder = TestHost.NewFolder();
            // Wrapping N1's rename in an array, closed after the origin with a trailing 4, makes
            // the net a bus drawn on the same vertices as the wire in the import test above.
            var output = TestHost.Import(TestHost.Copy(folder, "design.eds", "design.EDS",
                "(net (rename N1 ", "(net (array (rename N1 ",
                "(origin (pt 50800 52070)))))", "(origin (pt 50800 52070))))) 4)"));

            Assert.Contains("Bus Vertices=[(14000000,20000000) (26000000,20000000)]", TestHost.Output(output, "design", "TOP_page_PAGE1.SchDoc"));
        }
    }
}
