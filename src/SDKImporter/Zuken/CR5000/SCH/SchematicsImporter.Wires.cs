namespace SDKImporter.Zuken.CR5000.SCH
{
    using System.Collections.Generic;
    using System.Linq;

    using CRLib.SCH;

    using DXP;

    using global::PCB;

    using global::SCH;

    /// <summary>
    ///     Wires and buses of the schematics importer.
    /// </summary>
    internal partial class SchematicsImporter
    {
        /// <summary>
        ///     Creates one wire, or one bus, per path of the net figure.
        /// </summary>
        /// <param name="figure">
        ///     The net figure; geometries other than paths are skipped.
        /// </param>
        /// <param name="wires">
        ///     The list the created wires are added to.
        /// </param>
        /// <param name="isBus">
        ///     True to create buses instead of wires.
        /// </param>
        private void CreateWires(SCHFigure figure, List<ISch_Wire> wires, bool isBus)
        {
            foreach (PathGeometry path in figure.Geometries.OfType<PathGeometry>())
            {
                PtList points = this.OptimizeNetPoints(path.PointList);
                ISch_Wire wire = (ISch_Wire)this.CreateSCHObject(isBus ? TObjectId.eBus : TObjectId.eWire);
                wire.SetState_VerticesCount(points.Count);

                for (int i = 0; i < points.Count; i++)
                {
                    Point point = new Point();
                    point.X = this.AltiumCoord(points[i].X);
                    point.Y = this.AltiumCoord(points[i].Y);
                    // Vertex indices are 1-based.
                    wire.SetState_Vertex(i + 1, point);
                }

                if (figure.FigureGroup.Color.HasValue)
                {
                    wire.SetState_Color(figure.FigureGroup.Color.Value);
                }

                wire.SetState_LineWidth(TSize.eSmall);
                wires.Add(wire);
            }
        }
    }
}
