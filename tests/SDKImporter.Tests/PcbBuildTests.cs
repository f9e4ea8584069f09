/*
 * Loads fixture documents into the importer's object model, without writing any output, and checks
 * what each kind builds: footprint libraries with footprints, pads and padstacks, rules documents
 * with clearances, rule stacks and net groups, and boards with layers, nets, components and free
 * primitives tied to the library and rules loaded beside them. TestHost.Status gives three counts
 * from the log report; the unknown-unit test reads the first as the error count, and the other
 * tests expect none of any kind unless their fixture is edited to fail.
 */
using System.Linq;
using CRLib.PCB;
using PCB;
using Xunit;

namespace SDKImporter.Tests
{
    public class PcbBuildTests
    {
        [Fact]
        public void FootprintLibraryBuildsAndItsLookupsFindFootprintsPadsAndPadstacks()
        {
            var folder = TestHost.NewFolder();
            ILogReport report;
            var project = TestHost.Load(out report, TestHost.Copy(folder, "lib.ftf", "lib.FTF"));
            var library = project.Documents.OfType<PCBFootprintLibrary>().Single();

            Assert.Equal(new[] { 0, 0, 0 }, TestHost.Status(report));
            Assert.Equal(CRUnit.MM, library.Unit);
            PCBFootprint dip;
            Assert.True(library.FindFootprintByName("FP_DIP", out dip));
            Assert.Equal(new[] { "1", "2", "3", "4" }, dip.Primitives.OfType<PCBFootprintPin>().Select(pin => pin.Name));
            Assert.Equal("IC", dip.TryGetPropertyValueS("compdrcgroup"));
            PCBFootprint r;
            Assert.True(library.FindFootprintByName("FP_R", out r));
            // A lookup that misses returns false rather than throwing.
            Assert.False(library.FindFootprintByName("FP_X", out r));

            PCBFootprintPadstack through;
            Assert.True(library.FindPadstackByName("PS_TH", out through));
            Assert.Equal(FootprintPadstackThroughMode.THROUGH, through.ThroughMode);
            // The hole's circle keeps the file's radius of 0.45 in the library's MM unit.
            Assert.Equal(0.45, ((Circle)through.Hole.Circle).R);
            Assert.Equal(2, through.PadSet.Count);
            PCBFootprintPad pad;
            Assert.True(library.FindPadByName("P_CIR", out pad));
            // Lookups hand back shared objects: the pad found by name is the very instance the
            // padstack's first pad set points to, and the pin's padstack below is the one found by
            // name.
            Assert.Same(pad, through.PadSet[0].Pad);

            var fpadstack = dip.Primitives.OfType<PCBFootprintPin>().First().Primitives.OfType<PCBFootprintFpadstack>().Single();
            Assert.Same(through, fpadstack.FootprintPadstack);
            Assert.Equal("System:FPADSTACK", fpadstack.Layer.FullName);
        }

        [Fact]
        public void RulesFileBuildsClearancesRuleStacksAndNetGroups()
        {
            var folder = TestHost.NewFolder();
            ILogReport report;
            var project = TestHost.Load(out report, TestHost.Copy(folder, "rules.ruf", "rules.RUF"));
            var rules = project.Documents.OfType<PCBDesignRulesDocument>().Single();

            Assert.Equal(new[] { 0, 0, 0 }, TestHost.Status(report));
            // A rules document is expected to report that it cannot be imported on its own.
            Assert.False(rules.CanImport());
            var unit = rules.DesignRuleUnits.FindByName("DRU_STD");
            Assert.Equal(new double?[] { 0.2, 0.25, 0.1, 0.3 }, unit.Items.Select(item => item.Value));
            Assert.Equal(RuleType.SAME_NET_CLEARANCE, unit.Items[2].Type);
            Assert.Equal(new[] { RuleElement.WIRE }, unit.Items[3].Elements.ToArray());
            Assert.Equal(new[] { "PS_TH" }, unit.Items[3].Padstacks.ToArray());

            var stack = rules.DesignRuleStacks.FindByName("DRS_PWR");
            // Each layer of a stack points at its own rule unit object: layer 1 of DRS_PWR uses
            // DRU_PWR.
            Assert.Equal(new int?[] { 1, 2 }, stack.Layers.Select(layer => layer.LayerNumber));
            Assert.Same(rules.DesignRuleUnits.FindByName("DRU_PWR"), stack.Layers[0].DesignRuleUnit);
            Assert.Same(rules.DesignRuleStacks.FindByName("DRS_STD"), rules.DefaultDesignRuleStack);

            var power = rules.NetGroups.FindByName("NG_PWR");
            Assert.Equal(new[] { "VCC", "GND" }, power.List.ToArray());
            Assert.Same(stack, power.DesignRuleStack);
            var pair = rules.NetGroupGroups.FindByName("NGG_PWR_SIG");
            Assert.Same(power, pair.NetGroup1);
            Assert.Same(rules.NetGroups.FindByName("NG_SIG"), pair.NetGroup2);
            // A null name finds nothing rather than throwing.
            Assert.Null(rules.NetGroups.FindByName(null));
        }

        [Fact]
        public void RuleElementsAndPlacementLayersThatAreNotKeywordsAreRejected()
        {
            var folder = TestHost.NewFolder();
            ILogReport report;
            // Two edits: an element list naming ROUTE instead of VIA, and a placementLayer of TOP
            // instead of BOTH.
            var project = TestHost.Load(out report, TestHost.Copy(folder, "rules.ruf", "rules.RUF",
                "(clearance 0.25 (element WIRE VIA))", "(clearance 0.25 (element WIRE ROUTE))",
                "(placementLayer BOTH)", "(placementLayer TOP)"));
            var rules = project.Documents.OfType<PCBDesignRulesDocument>().Single();

            // The 0.25 item with the bad element is dropped while the others keep their order, and
            // the component DRC group clearance goes too; each rejection counts as a warning, 0
            // errors and 2 warnings, so the rest of the document still loads.
            Assert.Equal(new double?[] { 0.2, 0.1, 0.3 }, rules.DesignRuleUnits.FindByName("DRU_STD").Items.Select(item => item.Value));
            Assert.Empty(rules.CompDRCGroupClearanceRules);
            Assert.Equal(new[] { 0, 2, 0 }, TestHost.Status(report));
        }

        [Fact]
        public void BoardBuildsLayersNetsComponentsAndPrimitivesLinkedToItsLibraryAndRules()
        {
            var folder = TestHost.NewFolder();
            ILogReport report;
            // The rules copy has a different base name from the board, yet the board takes it as
            // its design rules; it is loaded in the same call.
            var project = TestHost.Load(out report,
                TestHost.Copy(folder, "board.pcf", "board.PCF"),
                TestHost.Copy(folder, "lib.ftf", "board.FTF"),
                TestHost.Copy(folder, "rules.ruf", "other.RUF"));
            var board = project.Documents.OfType<PCBBoard>().Single();
            var library = project.Documents.OfType<PCBFootprintLibrary>().Single();

            Assert.Equal(new[] { 0, 0, 0 }, TestHost.Status(report));
            Assert.Same(project.Documents.OfType<PCBDesignRulesDocument>().Single(), board.DesignRules);
            Assert.Equal(2, board.Layers.GetCount(LayerClass.Conductive));
            Assert.NotNull(board.Layers.GetByName(LayerClass.Conductive, "2"));
            var sub = (PCBNonConductiveLayer)board.Layers.First(layer => layer.Name == "SUB");
            Assert.Same(board.Layers.GetByName(LayerClass.Conductive, "1"), sub.ReferredConductiveLayers.Single());
            Assert.Equal(new[] { "VCC", "GND", "N1", "N2" }, board.Nets.Keys);

            var components = board.Container.Primitives.OfType<PCBComponent>().ToList();
            PCBFootprint dip;
            library.FindFootprintByName("FP_DIP", out dip);
            var u1 = components.Single(component => component.Reference == "U1");
            Assert.Same(dip, u1.FootprintReference);
            // U1 sits on side B turned by 90 degrees; its reference text is held in the absolute
            // coordinate container, apart from the footprint's own primitives.
            Assert.Equal("B", u1.PlacementSide);
            Assert.Equal(90, u1.Angle);
            Assert.Equal("U1", ((PCBSymbolText)u1.AbsoluteCoordinateContainer.Primitives.Single()).Text.String);
            var pin = u1.Primitives.OfType<PCBBoardPin>().First();
            Assert.Same(u1, pin.Component);
            Assert.Equal("N1", pin.Net.Name);
            Assert.Equal("PS_TH", pin.Primitives.OfType<PCBBoardPadstack>().Single().FootprintPadstack.Name);

            // Primitives owned by no component: three lines, one with an arc among its vertices, a
            // via with no pin running to layer 2, a GND surface and one text.
            var free = board.Container.Primitives;
            Assert.Equal(3, free.OfType<PCBLine>().Count());
            Assert.Contains(free.OfType<PCBLine>(), line => line.Line.Vertices.OfType<Arc>().Any());
            var via = free.OfType<PCBBoardPadstack>().Single();
            Assert.Null(via.Pin);
            Assert.Equal("2", via.FromTo.ToLayer.Name);
            Assert.Equal("GND", free.OfType<PCBSurface>().First().Net.Name);
            Assert.Equal("TEST BOARD", free.OfType<PCBText>().Single().Text.String);
            // Only PS_TH is reported as used, although the library also defines PS_SMD.
            Assert.Equal(new[] { library.Padstacks.GetByName("PS_TH") }, board.GetUsedFootprintPadstacks());
        }

        [Fact]
        public void DocumentWithUnknownUnitFailsWithAnError()
        {
            var folder = TestHost.NewFolder();
            ILogReport report;
            // The unit is changed to one the loader does not know, and the document fails with
            // exactly one error.
            TestHost.Load(out report, TestHost.Copy(folder, "lib.ftf", "lib.FTF", "(unit MM)", "(unit FURLONG)"));

            Assert.Equal(1, TestHost.Status(report)[0]);
        }
    }
}
