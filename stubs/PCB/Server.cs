// Stand-in for the host program: the PCB server, its iterators and its geometric polygons.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DXP;

namespace PCB
{
    /// <summary>
    /// The PCB server: it creates PCB objects and finds the boards and libraries of the client's
    /// open documents.
    /// </summary>
    internal class PcbServerObject : IPCB_ServerInterface
    {
        /// <summary>
        /// Imitates the PCB server, its board and group iterator, and its contour and geometric
        /// polygon types. The server creates new objects, rules and classes by kind, and finds
        /// boards and libraries through the client's documents; when the focused content is a PCB
        /// library, it takes that library's board. The iterator is given its filters first.
        /// FirstPCBObject then takes a snapshot of the container's children, going into groups only
        /// when it was built to and is set to process all, and keeps those that pass the object and
        /// layer filters. NextPCBObject hands these out in turn and returns null once they run out.
        /// A geometric polygon holds contours flagged as outlines or holes, and its area adds the
        /// outline areas and subtracts the hole areas.
        /// </summary>
        private readonly Client client;
        private readonly PcbLayerUtilsObject layerUtils = new PcbLayerUtilsObject();

        public PcbServerObject(Client client)
        {
            this.client = client;
        }

        // The stand-in keeps no undo history: there is nothing to open or close around a change.
        public void PreProcess()
        {
        }

        public void PostProcess()
        {
        }

        /// <summary>
        /// A new object of the kind; the dimension kind applies to dimensions only. Kinds that are
        /// not free-standing PCB objects (boards, rules, classes, schematic kinds) throw.
        /// </summary>
        public IPCB_Primitive PCBObjectFactory(TObjectId objectId, TDimensionKind dimensionKind, TObjectCreationMode mode)
        {
            switch (objectId)
            {
                case TObjectId.Arc:
                    return new PcbArcObject();
                case TObjectId.ExtendedPad:
                    return new PcbPadObject();
                case TObjectId.Via:
                    return new PcbViaObject();
                case TObjectId.Track:
                    return new PcbTrackObject();
                case TObjectId.Text:
                    return new PcbTextObject("Text");
                case TObjectId.Fill:
                    return new PcbFillObject();
                case TObjectId.Net:
                    return new PcbNetObject();
                case TObjectId.Component:
                    return new PcbComponentObject();
                case TObjectId.Polygon:
                    return new PcbPolygonObject();
                case TObjectId.Region:
                    return new PcbRegionObject();
                case TObjectId.ComponentBody:
                    return new PcbComponentBodyObject();
                case TObjectId.Dimension:
                    return new PcbDimensionObject(dimensionKind);
                default:
                    throw new ArgumentOutOfRangeException("objectId", objectId, "Not a PCB object kind the factory creates.");
            }
        }

        public IPCB_Rule PCBRuleFactory(TRuleKind ruleKind)
        {
            switch (ruleKind)
            {
                case TRuleKind.eRule_Clearance:
                case TRuleKind.eRule_ComponentClearance:
                    return new PcbClearanceRuleObject(ruleKind);
                case TRuleKind.eRule_ConfinementConstraint:
                    return new PcbConfinementRuleObject();
                case TRuleKind.eRule_DifferentialPairsRouting:
                case TRuleKind.eRule_MaxMinWidth:
                    return new PcbWidthRuleObject(ruleKind);
                case TRuleKind.eRule_SilkToSolderMaskClearance:
                    return new PcbRuleObject(ruleKind);
                default:
                    return new PcbValueRuleObject(ruleKind);
            }
        }

        public IPCB_ObjectClass PCBClassFactoryByClassMember(TClassMemberKind kind)
        {
            return new PcbObjectClassObject(kind);
        }

        public IPCB_GeometricPolygon PCBGeometricPolygonFactory()
        {
            return new PcbGeometricPolygonObject();
        }

        public IPCB_Contour PCBContourFactory()
        {
            return new PcbContourObject();
        }

        /// <summary>
        /// The board of the focused document (a library's board for a PCB library), or null.
        /// </summary>
        public IPCB_Board GetCurrentPCBBoard()
        {
            var document = client.FocusedDocument;
            var content = document != null ? document.Content : null;
            var library = content as PcbLibraryObject;
            return library != null ? library.GetState_Board() : content as PcbBoardObject;
        }

        public IPCB_Board GetPCBBoardByPath(string path)
        {
            return ContentByPath(path) as PcbBoardObject;
        }

        public IPCB_Library GetPCBLibraryByPath(string path)
        {
            return ContentByPath(path) as PcbLibraryObject;
        }

        public IPCB_LayerSetUtils LayerSet()
        {
            return layerUtils;
        }

        public IPCB_LayerUtils LayerUtils()
        {
            return layerUtils;
        }

        private IDocumentContent ContentByPath(string path)
        {
            var document = (ServerDocument)client.GetDocumentByPath(path);
            return document != null ? document.Content : null;
        }
    }

    /// <summary>
    /// Walks the objects of a board or group as they are when FirstPCBObject is called. A board
    /// iterator processing all objects also walks the objects of the groups on the board; one
    /// processing free objects only walks the board's own. Filters not set let everything through.
    /// </summary>
    internal class PcbIteratorObject : IPCB_BoardIterator, IPCB_GroupIterator
    {
        private readonly StateRecord container;
        private readonly bool intoGroups;
        private TIterationMethod method;
        private HashSet<uint> layerIds;
        private TObjectSet objectSet;
        private List<PcbObject> objects = new List<PcbObject>();
        private int index;

        public PcbIteratorObject(StateRecord container, bool intoGroups)
        {
            this.container = container;
            this.intoGroups = intoGroups;
        }

        public void AddFilter_Method(TIterationMethod method)
        {
            this.method = method;
        }

        public void AddFilter_LayerSet(TV6_LayerSet layerSet)
        {
            layerIds = layerSet.IDs;
        }

        public void AddFilter_LayerSet_1(IPCB_LayerSet layerSet)
        {
            layerIds = new HashSet<uint>(((PcbLayerSetObject)layerSet).IDs);
        }

        public void AddFilter_ObjectSet(TObjectSet objectSet)
        {
            this.objectSet = new TObjectSet(objectSet);
        }

        public void SetState_FilterAll()
        {
            method = TIterationMethod.eProcessAll;
            layerIds = null;
            objectSet = null;
        }

        public object FirstPCBObject()
        {
            objects = Walk(container).Where(Passes).ToList();
            index = 0;
            return NextPCBObject();
        }

        public object NextPCBObject()
        {
            return index < objects.Count ? objects[index++] : null;
        }

        private IEnumerable<PcbObject> Walk(StateRecord owner)
        {
            foreach (var child in owner.Children.OfType<PcbObject>())
            {
                yield return child;
                if (intoGroups && method == TIterationMethod.eProcessAll && child is PcbGroupObject)
                {
                    foreach (var member in Walk(child))
                    {
                        yield return member;
                    }
                }
            }
        }

        private bool Passes(PcbObject primitive)
        {
            return (objectSet == null || objectSet.Contains(primitive.ObjectId))
                && (layerIds == null || primitive.IsOnLayer(layerIds));
        }
    }

    internal class PcbContourObject : IPCB_Contour
    {
        public PcbContourObject()
        {
            Points = new List<(int X, int Y)>();
        }

        public List<(int X, int Y)> Points { get; private set; }

        public void AddPoint(int x, int y)
        {
            Points.Add((x, y));
        }

        public int GetState_Count()
        {
            return Points.Count;
        }

        public int GetState_PointX(int index)
        {
            return Points[index].X;
        }

        public int GetState_PointY(int index)
        {
            return Points[index].Y;
        }

        /// <summary>
        /// The enclosed area (shoelace formula), whatever the direction of the points.
        /// </summary>
        public double Area()
        {
            double twice = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                var a = Points[i];
                var b = Points[(i + 1) % Points.Count];
                twice += (double)a.X * b.Y - (double)b.X * a.Y;
            }
            return Math.Abs(twice) / 2;
        }

        public override string ToString()
        {
            return string.Join(" ", Points.Select(p => string.Format(CultureInfo.InvariantCulture, "({0},{1})", p.X, p.Y)));
        }
    }

    /// <summary>
    /// Contours, each an outline or a hole. Its area is that of the outlines less that of the holes.
    /// </summary>
    internal class PcbGeometricPolygonObject : IPCB_GeometricPolygon
    {
        public PcbGeometricPolygonObject()
        {
            Contours = new List<(PcbContourObject Contour, bool IsHole)>();
        }

        public List<(PcbContourObject Contour, bool IsHole)> Contours { get; private set; }

        public void AddContourIsHole(IPCB_Contour contour, bool isHole)
        {
            Contours.Add(((PcbContourObject)contour, isHole));
        }

        public double GetState_Area()
        {
            return Contours.Sum(c => c.IsHole ? -c.Contour.Area() : c.Contour.Area());
        }

        public int GetState_Count()
        {
            return Contours.Count;
        }

        public bool GetState_IsHole(int index)
        {
            return Contours[index].IsHole;
        }

        public IPCB_Contour GetState_Contour(int index)
        {
            return Contours[index].Contour;
        }

        /// <summary>
        /// A new polygon whose contour points are the images of these under the map.
        /// </summary>
        public PcbGeometricPolygonObject Map(Func<int, int, (int X, int Y)> map)
        {
            var polygon = new PcbGeometricPolygonObject();
            foreach (var contour in Contours)
            {
                var image = new PcbContourObject();
                image.Points.AddRange(contour.Contour.Points.Select(p => map(p.X, p.Y)));
                polygon.Contours.Add((image, contour.IsHole));
            }
            return polygon;
        }

        public override string ToString()
        {
            return "[" + string.Join("; ", Contours.Select(c => (c.IsHole ? "hole " : string.Empty) + c.Contour)) + "]";
        }
    }
}
