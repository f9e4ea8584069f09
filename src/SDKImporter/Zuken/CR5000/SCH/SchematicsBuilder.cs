/*
 * Turns a parsed EDIF node tree into an SCHDocument of libraries, cells, views, symbols, pages and
 * a design root. Build finds the edif node and walks it top-down, with one Build method per node
 * kind that checks the node name, dispatches on each child's name, logs unknown children and
 * returns null when required parts are missing, so the parent drops that element. Libraries are
 * added to the shared Document as they are read, and instances and the design later resolve
 * library and cell names against that list, so referenced libraries and cells must come earlier in
 * the tree. Figure groups read from a library's technology node act as styles that figures and
 * text displays look up by group type, optionally replaced by an adjusted copy. Text values pass
 * through TranslateString, which expands %n% escapes into characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using SDKImporter.Common;
using EDIF;
using CRLib.SCH;

namespace SDKImporter.Zuken.CR5000.SCH
{
    /// <summary>
    /// A rejected element is logged and dropped while the walk goes on; an ImporterException that
    /// escapes any helper ends Build with false.
    /// </summary>
    class SchematicsBuilder : DocumentBuilder
    {
        #region Building helpers

        /// <summary>
        /// Reads a point from the node's own values at positions 1 and 2, so it fits any node
        /// shaped as a name followed by x and y. Besides pt nodes, BuildTransform uses it for
        /// scalex and scaley.
        /// </summary>
        private Pt BuildPt(EDIFNode pointNode)
        {
            var x = GetNodeValueAsCoord(pointNode, 1);
            var y = GetNodeValueAsCoord(pointNode, 2);
            return new Pt(x.Value, y.Value);
        }

        /// <summary>
        /// Path geometry is just the points of the node's pointList child, kept in document order.
        /// </summary>
        private PathGeometry BuildGeometryPath(EDIFNode pathNode)
        {
            pathNode.CheckName("path");

            PathGeometry pathGeometry = new PathGeometry();

            EDIFNode pointListNode = GetNodeChildByName(pathNode, "pointList", -1);
            BuildPointList(pathGeometry.PointList, pointListNode);

            return pathGeometry;
        }

        /// <summary>
        /// Appends each pt child to the caller's list in order. Any other child is warned about and
        /// skipped, so a bad entry shortens the shape instead of failing it. Unlike the other
        /// walkers, this one does not call NodeProcessed for its children.
        /// </summary>
        private void BuildPointList(PtList pointList, EDIFNode pointListNode)
        {
            pointListNode.CheckName("pointList");
            pointListNode.IterateChilds((node, child) =>
                {
                    if (child.NameIs("pt")) {
                        Pt point = BuildPt(child);
                        pointList.Add(point);
                    }
                    else
                        LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
                });            
        }

        /// <summary>
        /// Same reading as a path, but the points go into a Polygon.
        /// </summary>
        private Polygon BuildGeometryPolygon(EDIFNode polygonNode)
        {
            polygonNode.CheckName("polygon");

            Polygon polygon = new Polygon();

            EDIFNode pointListNode = GetNodeChildByName(polygonNode, "pointList", -1);
            BuildPointList(polygon.PointList, pointListNode);

            return polygon;
        }

        /// <summary>
        /// An arc is read through two single-child steps: openShape to its curve child, then to
        /// that child's only child, whose first three children give the three points. With fewer
        /// than three, ElementAt throws ArgumentOutOfRangeException.
        /// </summary>
        private Arc BuildGeometryArc(EDIFNode openShapeNode)
        {
            openShapeNode.CheckName("openShape");
            Arc arc = new Arc();

            EDIFNode curveNode = GetNodeSingleChild(openShapeNode);
            EDIFNode pointListNode = GetNodeSingleChild(curveNode);
            arc.Pt1 = BuildPt(pointListNode.Childs.ElementAt(0));
            arc.Pt2 = BuildPt(pointListNode.Childs.ElementAt(1));
            arc.Pt3 = BuildPt(pointListNode.Childs.ElementAt(2));

            return arc;
        }

        /// <summary>
        /// Takes the first and last children as the two points; with a single child both points are
        /// read from the same node and so are equal.
        /// </summary>
        private Circle BuildGeometryCircle(EDIFNode circleNode)
        {
            circleNode.CheckName("circle");
            return new Circle()
            {
                Pt1 = BuildPt(circleNode.Childs.First()),
                Pt2 = BuildPt(circleNode.Childs.Last())
            };
        }

        /// <summary>
        /// Dispatches on the node name. A dot yields null, which BuildFigure skips, so a figure
        /// made only of dots has no geometry and is rejected. The throw covers any name not matched
        /// by the branches above and ends Build through its ImporterException handler.
        /// </summary>
        protected Geometry BuildGeometry(EDIFNode geometryNode)
        {
            geometryNode.CheckName("path", "polygon", "dot", "openShape", "circle");

            if (geometryNode.NameIs("path")) {
                return BuildGeometryPath(geometryNode);
            }
            else if (geometryNode.NameIs("polygon")) {
                return BuildGeometryPolygon(geometryNode);
            }
            else if (geometryNode.NameIs("openShape")) {
                return BuildGeometryArc(geometryNode);
            }
            else if (geometryNode.NameIs("circle")) {
                return BuildGeometryCircle(geometryNode);
            }
            else if (geometryNode.NameIs("dot")) {
                return null;
            }

            throw new ImporterException("Unknown node name: " + geometryNode.Name);
        }

        /// <summary>
        /// Every child is optional. A part with no child keeps whatever a new Transform holds, and
        /// BuildInstance only requires that a Transform exists, not that each part is set.
        /// </summary>
        private Transform BuildTransform(EDIFNode transformNode)
        {
            transformNode.CheckName("transform");
            Transform transform = new Transform();
            transformNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("orientation")){
                    // EnumValueByName gets UNKNOWN as the fallback, the same pattern used for
                    // every enum field in this class.
                    transform.Orientation = EnumValueByName<SchOrientation>(GetNodeValue(child, 1), SchOrientation.UNKNOWN, "Unknown orientation");
                }
                else if (child.NameIs("origin")) {
                    EDIFNode pointNode = GetNodeChildByName(child, "pt", -1);
                    transform.Origin = BuildPt(pointNode);
                }
                else if (child.NameIs("scalex")) {
                    // scalex and scaley are read as points from the node's own values 1 and 2, not
                    // from a pt child as origin is.
                    transform.ScaleX = BuildPt(child);
                }
                else if (child.NameIs("scaley")) {
                    transform.ScaleY = BuildPt(child);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
            });
            return transform;
        }

        #endregion

        /// <summary>
        /// Typed access to the base Document, which the constructor fills with the SCHDocument it
        /// receives.
        /// </summary>
        private SCHDocument Document { get { return (SCHDocument)base.Document; } }

        public SchematicsBuilder(SCHDocument document, EDIFNode rootNode)
            : base(document, rootNode)
        {
        }

        /// <summary>
        /// Entry point. True means the walk finished, even if many elements were dropped with
        /// warnings. An ImporterException from anywhere below is logged with the source file name
        /// and reported as false.
        /// </summary>
        public override bool Build()
        {
            try
            {
                EDIFNode edifNode = GetNodeChildByName(RootNode, "edif", -1);
                if (edifNode == null)
                    throw new ZukenException("'edif' node not found in document.");

                BuildRoot(edifNode);
                return true;
            }
            catch (ImporterException ex)
            {
                string message = String.Format("Document building critical error\n File : {0}\n {1}", Document.SrcFileName, ex.Message);
                LogError(message);
                return false;
            }
        }

        /// <summary>
        /// Children are handled in document order, and that order matters. Library nodes fill
        /// Document.Libraries, while the design node and every instance look names up in what is
        /// already there. Version, level and keyword map nodes are accepted and ignored.
        /// </summary>
        private void BuildRoot(EDIFNode rootNode)
        {
            rootNode.CheckName("edif");
            rootNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("edifVersion"))
                { }
                else if (child.NameIs("edifLevel"))
                { }
                else if (child.NameIs("keywordMap"))
                { }
                else if (child.NameIs("status")) {
                    BuildStatus(child);
                }
                else if (child.NameIs("library")) {
                    BuildLibrary(child);
                }
                else if (child.NameIs("design"))
                    BuildDesign(child);
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
        }

        private void BuildStatus(EDIFNode statusNode)
        {
        }

        /// <summary>
        /// The library name is value 1 or, when that is missing or empty, value 1 of the rename
        /// child. Without either, the library is skipped and none of its cells load.
        /// </summary>
        private void BuildLibrary(EDIFNode libraryNode)
        {
            libraryNode.CheckName("library");

            string libraryName = GetNodeValueOrNull(libraryNode, 1);
            if (string.IsNullOrEmpty(libraryName))
                libraryName = GetNodeChildValue(libraryNode, "rename", 1);

            if (string.IsNullOrEmpty(libraryName)) {
                LogError(String.Format("Cannot import library because it has incorrect structure: {0}", libraryNode));
                return;
            }
            SCHLibrary library = new SCHLibrary(libraryName, libraryNode.Tag);

            // The library is added before its children are read, so an instance in a later cell of
            // this same library can already find earlier cells through Document.Libraries. If Add
            // returns false, the contents are still built into this object but are not reachable
            // through Document.Libraries.
            if (!Document.Libraries.Add(library))
                LogError(String.Format("Cannot import library: {0}", libraryNode));

            libraryNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("edifLevel")) {
                }
                else if (child.NameIs("technology")) {
                    BuildLibraryTechnology(library, child);
                }
                else if (child.NameIs("rename")) {
                    // The rename's second value is the display text, decoded by TranslateString;
                    // the name itself was taken from value 1 above.
                    library.Rename = TranslateString(GetNodeValue(child, 2));
                }
                else if (child.NameIs("cell")) {
                    // A null cell has already been logged by BuildCell; only a refused Add is
                    // logged here.
                    var cell = BuildCell(library, child);
                    if (cell != null)
                        if(!library.Cells.Add(cell))
                            LogError(String.Format("Cannot import cell: {0}", child));
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
        }

        /// <summary>
        /// Only figureGroup children are read here. Each valid one becomes a library-level style
        /// that figures, displays and overrides later look up by group type.
        /// </summary>
        private void BuildLibraryTechnology(SCHLibrary library, EDIFNode technologyNode)
        {
            technologyNode.CheckName("technology");
            technologyNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("numberDefinition"))
                { }
                else if (child.NameIs("figureGroup"))
                {
                    var figureGroup = BuildFigureGroup(child);
                    if (figureGroup != null)
                        library.FigureGroups.Add(figureGroup);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
        }

        private SCHFigureGroup BuildFigureGroup(EDIFNode figureGroupNode)
        {
            figureGroupNode.CheckName("figureGroup");

            SCHFigureGroup figureGroup = new SCHFigureGroup();
            ReadFigureGroupFromNode(figureGroup, figureGroupNode);
            // A base group must be complete: a known type, a text height, a color and Visible
            // equal to true. A group marked invisible is rejected too, while an override only
            // needs Visible to have some value.
            if (figureGroup.FigureGroupType == SchFigureGroupType.UNKNOWN
                || !figureGroup.TextHeight.HasValue
                || !figureGroup.Color.HasValue
                || figureGroup.Visible != true)
            {
                LogWarning(String.Format("Cannot import figureGroup because it has incorrect structure: {0}", figureGroupNode));
                return null;
            }

            return figureGroup;
        }

        /// <summary>
        /// Starts from the library's group of the same type and deep-copies it, so the shared
        /// library group stays untouched. Only the fields the override node names are then
        /// replaced. Example: a library group with TextHeight 10 and an override carrying only
        /// textHeight 20 yields a copy with height 20 and the library's color and visibility.
        /// </summary>
        private SCHFigureGroup BuildFigureGroupOverride(SCHLibrary library, EDIFNode figureGroupNode)
        {
            figureGroupNode.CheckName("figureGroupOverride");

            var figureGroupTypeStr = GetNodeValue(figureGroupNode, 1);
            var figureGroupType = EnumValueByName<CRLib.SCH.SchFigureGroupType>(figureGroupTypeStr, CRLib.SCH.SchFigureGroupType.UNKNOWN, "Unknown figureGroup type");

            SCHFigureGroup figureGroup = library.FigureGroups.FindByGroupType(figureGroupType);
            if (figureGroup == null) {
                LogWarning(String.Format("Cannot import figureGroupOverride because related figureGroup not found: {0}", figureGroupNode));
                return null;
            }

            figureGroup = figureGroup.DeepCopy();
            ReadFigureGroupFromNode(figureGroup, figureGroupNode);

            // Here visible false passes, because only HasValue is checked, unlike in
            // BuildFigureGroup.
            if (figureGroup.FigureGroupType == SchFigureGroupType.UNKNOWN
                                || !figureGroup.TextHeight.HasValue
                                || !figureGroup.Color.HasValue
                                || !figureGroup.Visible.HasValue)
            {
                LogWarning(String.Format("Cannot import figureGroup because it has incorrect structure: {0}", figureGroupNode));
                return null;
            }

            return figureGroup;
        }

        /// <summary>
        /// Shared by base groups and overrides. The type comes from value 1, then text height,
        /// color, visibility and path width are set only when their child is present. Fields
        /// without a child keep what the object already held, which is what makes overrides
        /// partial.
        /// </summary>
        private void ReadFigureGroupFromNode(SCHFigureGroup figureGroup, EDIFNode figureGroupNode)
        {
            figureGroupNode.CheckName("figureGroup", "figureGroupOverride");

            var figureGroupTypeStr = GetNodeValue(figureGroupNode, 1);
            figureGroup.FigureGroupType = EnumValueByName<CRLib.SCH.SchFigureGroupType>(figureGroupTypeStr, CRLib.SCH.SchFigureGroupType.UNKNOWN, "Unknown figureGroup type");

            figureGroupNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("textHeight")) {
                    figureGroup.TextHeight = GetNodeValueAsInt(child, 1);
                }
                else if (child.NameIs("color")) {
                    int? r = GetNodeValueAsInt(child, 1);
                    int? g = GetNodeValueAsInt(child, 2);
                    int? b = GetNodeValueAsInt(child, 3);
                    // A color child with any missing component still yields a value, 0, from
                    // ConvertToColor. Color therefore stays null only when there is no color child
                    // at all.
                    figureGroup.Color = ConvertToColor(r, g, b);
                }
                else if (child.NameIs("visible")) {
                    // Visibility is read from the name of the single child: true gives true and
                    // any other name gives false. With no child, Visible is left as it was.
                    var trueFalse = GetNodeSingleChild(child);
                    if (trueFalse != null)
                        figureGroup.Visible = trueFalse.NameIs("true");
                }
                else if (child.NameIs("fillPattern"))
                {
                }
                else if (child.NameIs("pathWidth"))
                {
                    figureGroup.PathWidth = GetNodeValueAsInt(child, 1);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
        }

        /// <summary>
        /// Weighted sum r*18 + g*10 + b. For example, r=1, g=2, b=3 gives 18 + 20 + 3 = 41. If any
        /// component is null the result is 0, never null.
        /// </summary>
        private int? ConvertToColor(int? r, int? g, int? b) {
            if (r.HasValue && g.HasValue && b.HasValue)
                return (r * 18 + g * 10 + b);
            else
                return 0;
        }

        /// <summary>
        /// The name is value 1 or, when that is null, value 1 of a rename child. A rename on an
        /// already named cell only logs a warning but still sets Rename. A cell needs a non-empty
        /// name and a view, and only the first accepted view is kept.
        /// </summary>
        private SCHCell BuildCell(SCHLibrary library, EDIFNode cellNode)
        {
            cellNode.CheckName("cell");

            SCHCell cell = new SCHCell(cellNode.Tag, library);

            cell.Name = GetNodeValueOrNull(cellNode, 1);

            cellNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("rename")) {
                    if (cell.Name == null)
                        cell.Name = GetNodeValue(child, 1);
                    else
                        LogWarning(String.Format("Cell already have a name: {0}", child));
                    // Rename is value 2 in both cases and is stored here without TranslateString.
                    cell.Rename = GetNodeValue(child, 2);
                }
                else if (child.NameIs("cellType")) {
                    cell.CellType = EnumValueByName<SchCellType>(GetNodeValue(child, 1), SchCellType.UNKNOWN, "Unknown cellType");
                }
                else if (child.NameIs("view")) {
                    var view = BuildCellView(cell, child);
                    if (view != null)
                        if (cell.View == null)
                            cell.View = view;
                        else
                            LogWarning(String.Format("Cannot set view because it was already initialized: {0}", child));
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (String.IsNullOrEmpty(cell.Name) || cell.View == null) {
                LogError(String.Format("Cannot import cell because it has incorrect structure: {0}", cellNode));
                return null;
            }

            return cell;
        }

        /// <summary>
        /// The view name is value 1. The interface supplies ports, properties and the symbol, and
        /// the contents supply pages, extra symbol graphics and off-page connectors. A view with
        /// neither a symbol nor a page is dropped, which in turn drops its cell.
        /// </summary>
        private SCHView BuildCellView(SCHCell cell, EDIFNode viewNode)
        {
            viewNode.CheckName("view");
            string viewName = GetNodeValue(viewNode, 1);
            SCHView view = new SCHView(viewName, viewNode.Tag, cell);

            viewNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("viewType")) {
                    view.ViewType = EnumValueByName<SchViewType>(GetNodeValue(child, 1), SchViewType.UNKNOWN, "Unknown viewType");
                }
                else if (child.NameIs("interface")) {
                    BuildCellViewInterface(view, child);
                }
                else if (child.NameIs("contents")) {
                    BuildCellViewContents(view, child);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (view.Symbol == null && !view.Pages.Any()) {
                LogWarning(String.Format("Cannot import view because it has incorrect structure: {0}", viewNode));
                return null;
            }
            
            return view;
        }

        /// <summary>
        /// commentGraphics and figure children attach to the view's symbol, creating one tagged
        /// with the contents node when the interface gave none. An interface node read after this
        /// still replaces view.Symbol outright, because BuildCellViewInterface assigns it
        /// unconditionally.
        /// </summary>
        private void BuildCellViewContents(SCHView view, EDIFNode contentsNode)
        {
            contentsNode.CheckName("contents");

            contentsNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("page")) {
                    var page = BuildPage(view, child);
                    if (page != null)
                        view.Pages.Add(page);
                }
                else if (child.NameIs("commentGraphics")) {
                    if (view.Symbol == null)
                        view.Symbol = new SCHSymbol(contentsNode.Tag);

                    // Graphics are styled from the owning library's figure groups, reached through
                    // view.Cell.Library.
                    var comment = BuildCommentGraphics(view.Cell.Library, child);
                    if (comment != null)
                        view.Symbol.CommentGraphics.Add(comment);
                }
                else if (child.NameIs("figure"))
                {
                    if (view.Symbol == null)
                        view.Symbol = new SCHSymbol(contentsNode.Tag);

                    var figure = BuildFigure(view.Cell.Library, child);
                    if (figure != null)
                        view.Symbol.Figures.Add(figure);
                }
                else if (child.NameIs("offPageConnector")) {
                    var connector = BuildOffPageConnector(child);
                    if (connector != null)
                        view.OffPageConnectors.Add(connector);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
        }

        /// <summary>
        /// Name and display text come from a rename child. When an array child exists, its value 1
        /// becomes the size and the rename inside the array replaces the outer one, even with null.
        /// Both the name and the decoded text must be non-empty.
        /// </summary>
        private SCHOffPageConnector BuildOffPageConnector(EDIFNode offPageConnectorNode)
        {
            offPageConnectorNode.CheckName("offPageConnector");

            SCHOffPageConnector connector = new SCHOffPageConnector(offPageConnectorNode.Tag);
            EDIFNode renameNode = GetNodeChildByNameOrNull(offPageConnectorNode, "rename");
            EDIFNode arrayNode = GetNodeChildByNameOrNull(offPageConnectorNode, "array");

            if (arrayNode != null)
            {
                connector.Array = GetNodeValueAsInt(arrayNode, 1);
                renameNode = GetNodeChildByNameOrNull(arrayNode, "rename");
            }

            if (renameNode != null)
            {
                connector.Name = GetNodeValue(renameNode, 1);
                connector.Rename = TranslateString(GetNodeValue(renameNode, 2));
            }

            if (String.IsNullOrEmpty(connector.Name) || String.IsNullOrEmpty(connector.Rename))
            {
                LogWarning(String.Format("Cannot import offPageConnector because it has incorrect structure: {0}", offPageConnectorNode));
                return null;
            }

            return connector;
        }

        /// <summary>
        /// The name is value 1. Instances, nets, comment graphics and port implementations are each
        /// built by their own method and left out when that method returns null.
        /// </summary>
        private SCHPage BuildPage(SCHView view, EDIFNode pageNode)
        {
            pageNode.CheckName("page");

            SCHPage page = new SCHPage(pageNode.Tag, view);

            page.Name = GetNodeValue(pageNode, 1);

            pageNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pageSize")) 
                    page.PageSize = BuildPageSize(child);

                else if (child.NameIs("instance")) {
                    var instance = BuildInstance(child);
                    if (instance != null)
                        page.Instances.Add(instance);
                }
                else if (child.NameIs("net")) {
                    var net = BuildNet(view, child);
                    if (net != null)
                        page.Nets.Add(net);
                }
                else if (child.NameIs("commentGraphics")) {
                    var comment = BuildCommentGraphics(view.Cell.Library, child);
                    if (comment != null)
                        page.CommentGraphics.Add(comment);
                }
                else if (child.NameIs("portImplementation")) {
                    // Page-level port implementations get a back link to their page; the ones
                    // built inside BuildSymbol are not given one.
                    var portImpl = BuildPortImplementation(view, child);
                    if (portImpl != null) {
                        page.PortImplementations.Add(portImpl);
                        portImpl.ParentPage = page;
                    }
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            // The first instance placed exactly at (0,0) becomes the page template: it is removed
            // from Instances and kept in TemplateInstance. Example: instances at (0,0) and
            // (500,300) leave one regular instance plus the template. A page needs a page size and
            // at least one instance or a template.
            page.TemplateInstance = page.Instances.FirstOrDefault(instance => instance != null && instance.Transform.Origin.X == 0 && instance.Transform.Origin.Y == 0);
            if (page.TemplateInstance != null)
                page.Instances.Remove(page.TemplateInstance);

            if ((!page.Instances.Any() && page.TemplateInstance == null) || page.PageSize == null)
            {
                LogWarning(String.Format("Cannot import page because it has incorrect structure: {0}", pageNode));
                return null;
            }

            return page;
        }

        /// <summary>
        /// Name and display text come from a rename child or from the rename inside an array child,
        /// and a later one overwrites an earlier one. The net needs a name and a figure, while
        /// joins and properties are optional.
        /// </summary>
        private SCHNet BuildNet(SCHView view, EDIFNode netNode)
        {
            netNode.CheckName("net");

            SCHNet net = new SCHNet(netNode.Tag);

            netNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("rename")) {
                    net.Name = GetNodeValue(child, 1);
                    EDIFNode renameNode = GetNodeChildByNameOrNull(child, "stringDisplay");
                    if (renameNode != null) {
                        net.Rename = TranslateString(GetNodeValue(renameNode, 1));
                        // The display is optional here; without stringDisplay only Name is set.
                        EDIFNode displayNode = GetNodeChildByName(renameNode, "display", -1);
                        if (displayNode != null)
                            net.RenameDisplay = BuildDisplay(view.Cell.Library, displayNode);
                    }
                }
                else if (child.NameIs("array")) {
                    net.Array = GetNodeValueAsInt(child, 1);
                    EDIFNode renameNode = GetNodeChildByNameOrNull(child, "rename");
                    if (renameNode != null)
                    {
                        net.Name = GetNodeValue(renameNode, 1);
                        EDIFNode stringDisplayNode = GetNodeChildByNameOrNull(renameNode, "stringDisplay");
                        if (stringDisplayNode != null) {
                            net.Rename = TranslateString(GetNodeValue(stringDisplayNode, 1));
                            EDIFNode displayNode = GetNodeChildByName(stringDisplayNode, "display", -1);
                            if (displayNode != null)
                                net.RenameDisplay = BuildDisplay(view.Cell.Library, displayNode);
                        }
                    }
                }
                else if (child.NameIs("joined")) {
                    BuildNetJoinedList(net, child);
                }
                else if (child.NameIs("figure")) {
                    // Only the last figure child counts. A later rejected figure overwrites an
                    // earlier good one with null and so rejects the net.
                    net.Figure = BuildFigure(view.Cell.Library, child);
                }
                else if (child.NameIs("property")) {
                    BuildProperty(view.Cell.Library, net.Properties, child);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (String.IsNullOrEmpty(net.Name) || net.Figure == null) {
                LogWarning(String.Format("Cannot build net because it has incorrect format: {0}.", netNode));
                return null;
            }

            return net;
        }

        /// <summary>
        /// Single portRef children go to Joined, and each portList goes to JoinedList as one unit.
        /// </summary>
        private void BuildNetJoinedList(SCHNet net, EDIFNode joinedNode)
        {
            joinedNode.CheckName("joined");

            joinedNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("portRef")) {
                    var joinPair = BuildNetJoinPair(child);
                    if (joinPair != null)
                        net.Joined.Add(joinPair);
                }
                else if (child.NameIs("portList")) {
                    var joinPairList = BuildNetJoinPairList(child);
                    if (joinPairList != null)
                        net.JoinedList.Add(joinPairList);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
        }

        /// <summary>
        /// Every child is handed to BuildNetJoinPair as a portRef. Invalid ones are warned about
        /// and skipped, and a list left empty is dropped.
        /// </summary>
        private SCHNetJoinPairList BuildNetJoinPairList(EDIFNode portListNode)
        {
            portListNode.CheckName("portList");

            SCHNetJoinPairList portList = new SCHNetJoinPairList();
            
            portListNode.IterateChilds((node, child) =>
            {
                var joinPair = BuildNetJoinPair(child);
                if (joinPair != null)
                    portList.Add(joinPair);
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));
            });

            if (!portList.Any())
            {
                LogWarning(String.Format("Cannot build join-pair list that has no any join-pair: {0}.", portListNode));
                return null;
            }

            return portList;
        }

        /// <summary>
        /// PortRef is value 1 or, failing that, value 1 of a member child, and it is the only
        /// required part. InstanceRef stays null when there is no instanceRef child.
        /// </summary>
        private SCHNetJoinPair BuildNetJoinPair(EDIFNode portRefNode)
        {
            portRefNode.CheckName("portRef");

            SCHNetJoinPair joinPair = new SCHNetJoinPair();
            
            joinPair.PortRef = GetNodeValueOrNull(portRefNode, 1);
            if (joinPair.PortRef == null)
            {
                var memberNode = GetNodeChildByName(portRefNode, "member", -1);
                if (memberNode != null)
                    joinPair.PortRef = GetNodeValue(memberNode, 1);
            }

            var instanceRef = GetNodeChildByNameOrNull(portRefNode, "instanceRef");
            if (instanceRef != null)
                joinPair.InstanceRef = GetNodeValue(instanceRef, 1);

            if (String.IsNullOrEmpty(joinPair.PortRef))
            {
                LogWarning(String.Format("Cannot build join-pair that has no portRef: {0}.", portRefNode));
                return null;
            }

            return joinPair;
        }

        /// <summary>
        /// Resolves viewRef to cellRef to libraryRef against the libraries already in the document,
        /// so the referenced cell must have been built earlier. The library found there is kept in
        /// a local used for properties, designators and port instances. Children before viewRef see
        /// it as null, and portInstance children also need instance.View, so viewRef has to come
        /// first for them.
        /// </summary>
        private SCHInstance BuildInstance(EDIFNode instanceNode)
        {
            instanceNode.CheckName("instance");

            SCHInstance instance = new SCHInstance(instanceNode.Tag);

            SCHLibrary library = null;
            SCHCell cell = null;

            instanceNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("rename")) {
                    instance.Name = GetNodeValue(child, 1);
                    instance.Rename = TranslateString(GetNodeValue(child, 2));
                }
                else if (child.NameIs("viewRef")) {
                    string viewName = GetNodeValue(child, 1);

                    var cellRefNode = GetNodeChildByName(child, "cellRef", -1);
                    // A return inside the lambda only ends the handling of this child and skips
                    // its NodeProcessed call. The loop goes on, and the instance is later rejected
                    // for having no view.
                    if (cellRefNode == null)
                        return;
                    var libraryNode = GetNodeChildByName(cellRefNode, "libraryRef", -1);
                    if (libraryNode == null)
                        return;

                    var cellRef = GetNodeValue(cellRefNode, 1);
                    var libraryRef = GetNodeValue(libraryNode, 1);
                    
                    library = Document.Libraries.FindByName(libraryRef);
                    if (library == null) {
                        return;
                    }

                    cell = library.Cells.FindByName(cellRef);
                    if (cell == null) {
                        return;
                    }
                    // Cells in a library always have a non-null View, because BuildCell rejects
                    // cells without one. The view name is compared ignoring case.
                    if (String.Equals(cell.View.Name, viewName, StringComparison.OrdinalIgnoreCase))
                        instance.View = cell.View;
                    else
                        LogWarning(String.Format("View with name '{0}' not found for instance: {1}.", viewName, instanceNode));
                }
                else if (child.NameIs("transform")) {
                    instance.Transform = BuildTransform(child);
                }
                else if (child.NameIs("property")) {
                    BuildProperty(library, instance.Properties, child);
                }
                else if (child.NameIs("designator")) {
                    var stringDisplayNode = GetNodeChildByNameOrNull(child, "stringDisplay");
                    if (stringDisplayNode != null) {
                        // Designator text is decoded here, and its display is optional.
                        instance.Designator = TranslateString(GetNodeValue(stringDisplayNode, 1));
                        var displayNode = GetNodeChildByName(stringDisplayNode, "display", -1);
                        if (displayNode != null)
                            instance.DesignatorDisplay = BuildDisplay(library, displayNode);
                    }
                }
                else if (child.NameIs("portInstance")) {
                    SCHPortInstance portInstance = BuildPortInstance(library, instance, child);
                    if (portInstance != null) {
                        if (!instance.PortInstances.Add(portInstance))
                            LogWarning(String.Format("Cannot add port to list: {0}", child));
                    }
                    else
                        LogWarning(String.Format("Cannot build port instance: {0}", child));
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            // Only instances whose cell view has a symbol are accepted, so an instance of a cell
            // whose view has only pages is dropped. Every accepted instance, including those
            // nested in port implementations, is passed to Document.Components.ProcessInstance.
            if (instance.View == null || instance.View.Cell == null || instance.View.Symbol == null || instance.Transform == null)
            {
                LogWarning(String.Format("Cannot import instance because it has incorrect structure: {0}", instanceNode));
                return null;
            }
            Document.Components.ProcessInstance(instance);
            return instance;
        }

        /// <summary>
        /// Returns null without logging when the name is empty, the instance has no view or symbol
        /// yet, or the symbol has no port implementation of that name; the caller logs. The
        /// designator is value 1 of the designator child, replaced by the stringDisplay value when
        /// present, and is not run through TranslateString.
        /// </summary>
        private SCHPortInstance BuildPortInstance(SCHLibrary library, SCHInstance instance, EDIFNode portInstanceNode)
        {
            portInstanceNode.CheckName("portInstance");

            string portImplName = GetNodeValue(portInstanceNode, 1);
            if (string.IsNullOrEmpty(portImplName))
                return null;

            if (instance.View == null || instance.View.Symbol == null)
                return null;

            SCHPortImplementation portImpl = instance.View.Symbol.PortImplementations.FindByName(portImplName);
            if (portImpl == null)
                return null;

            SCHPortInstance portInstance = new SCHPortInstance(portInstanceNode.Tag, portImplName, portImpl);

            portInstanceNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("designator")) {
                    portInstance.Designator = GetNodeValueOrNull(child, 1);
                    var stringDisplay = GetNodeChildByNameOrNull(child, "stringDisplay");
                    if (stringDisplay != null) {
                        portInstance.Designator = GetNodeValue(stringDisplay, 1);

                        var displayNode = GetNodeChildByName(stringDisplay, "display", -1);
                        portInstance.DesignatorDisplay = BuildDisplay(library, displayNode);
                    }
                }
                else if (child.NameIs("property")) {
                    BuildProperty(library, portInstance.Properties, child);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
            return portInstance;
        }

        /// <summary>
        /// designator and joined children are accepted and ignored. A symbol child replaces
        /// view.Symbol, even with null when BuildSymbol rejects it. Port children should precede
        /// the symbol, because symbol port implementations look up their port in view.Ports as they
        /// are built.
        /// </summary>
        private void BuildCellViewInterface(SCHView view, EDIFNode interfaceNode)
        {
            interfaceNode.CheckName("interface");

            interfaceNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("port")) {
                    SCHPort port = BuildViewPort(view, child);

                    if (port != null)
                        if (!view.Ports.Add(port))
                            LogWarning(String.Format("Cannot add port to list: {0}", child));
                }
                else if (child.NameIs("property")) {
                    BuildProperty(view.Cell.Library, view.Properties, child);
                }
                else if (child.NameIs("designator")) {
                }
                else if (child.NameIs("symbol")) {
                    view.Symbol = BuildSymbol(view, child);
                }
                else if (child.NameIs("joined")) {
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
        }

        /// <summary>
        /// A symbol needs at least one figure; otherwise it is null and instances of its cell are
        /// rejected. keywordDisplay and propertyDisplay at symbol level are ignored.
        /// </summary>
        private SCHSymbol BuildSymbol(SCHView view, EDIFNode symbolNode)
        {
            symbolNode.CheckName("symbol");

            SCHSymbol symbol = new SCHSymbol(symbolNode.Tag);
            symbolNode.IterateChilds((node, child) => {
                if (child.NameIs("pageSize")) {
                    symbol.PageSize = BuildPageSize(child);
                }
                else if (child.NameIs("portImplementation")) {
                    var portImpl = BuildPortImplementation(view, child);
                    if (portImpl != null) {
                        symbol.PortImplementations.Add(portImpl);
                    }
                }
                else if (child.NameIs("keywordDisplay")){
                }
                else if (child.NameIs("propertyDisplay")) {
                }
                else if (child.NameIs("figure")) {
                    var figure = BuildFigure(view.Cell.Library, child);
                    if (figure != null)
                        symbol.Figures.Add(figure);
                }
                else if (child.NameIs("commentGraphics"))
                {
                    var comment = BuildCommentGraphics(view.Cell.Library, child);
                    if (comment != null)
                        symbol.CommentGraphics.Add(comment);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (!symbol.Figures.Any())
            {
                LogWarning(String.Format("Cannot import symbol because it has incorrect structure: {0}", symbolNode));
                return null;
            }

            return symbol;
        }

        /// <summary>
        /// Comment graphics are kept only if at least one annotation was built. Figures and
        /// properties alone are not enough, and this drop is not logged.
        /// </summary>
        private SCHCommentGraphics BuildCommentGraphics(SCHLibrary library, EDIFNode commentNode)
        {
            commentNode.CheckName("commentGraphics");

            SCHCommentGraphics comment = new SCHCommentGraphics();

            commentNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("property")) {
                    BuildProperty(library, comment.Properties, child);
                }
                else if (child.NameIs("annotate")) {
                    SCHAnnotate annotate = BuildAnnotate(library, child);
                    if (annotate != null)
                        comment.Annotates.Add(annotate);
                }
                else if (child.NameIs("figure")) {
                    SCHFigure figure = BuildFigure(library, child);
                    if (figure != null)
                        comment.Figures.Add(figure);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
            if (!comment.Annotates.Any())
                return null;
            return comment;
        }

        /// <summary>
        /// The text is the decoded stringDisplay value, and a later stringDisplay overwrites an
        /// earlier one. Both the text and its display are required.
        /// </summary>
        private SCHAnnotate BuildAnnotate(SCHLibrary library, EDIFNode annotateNode)
        {
            annotateNode.CheckName("annotate");

            SCHAnnotate annotate = new SCHAnnotate();

            annotateNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("stringDisplay")) {
                    annotate.Value = TranslateString(GetNodeValue(child, 1));
                    EDIFNode displayNode = GetNodeChildByName(child, "display", -1);
                    annotate.StringDisplay = BuildDisplay(library, displayNode);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (String.IsNullOrEmpty(annotate.Value) || annotate.StringDisplay == null) {
                LogWarning(String.Format("Cannot import annotate because it has incorrect structure: {0}", annotateNode));
                return null;
            }

            return annotate;
        }

        /// <summary>
        /// Value 1 names a library figure group by type, and a figureGroupOverride child replaces
        /// it with an adjusted copy. If the override fails, the group becomes null and the display
        /// is rejected, as it also is without an origin.
        /// </summary>
        private StringDisplay BuildDisplay(SCHLibrary library, EDIFNode displayNode)
        {
            displayNode.CheckName("display");

            StringDisplay display = new StringDisplay();

            var groupNameStr = GetNodeValueOrNull(displayNode, 1);
            if (groupNameStr != null) {
                var figureGroupType = EnumValueByName<CRLib.SCH.SchFigureGroupType>(groupNameStr, CRLib.SCH.SchFigureGroupType.UNKNOWN, "Unknown figureGroup type");
                display.FigureGroup = library.FigureGroups.FindByGroupType(figureGroupType);
            }

            displayNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("figureGroupOverride")) {
                    display.FigureGroup = BuildFigureGroupOverride(library, child);
                }
                else if (child.NameIs("justify")) {
                    var justifyStr = GetNodeValue(child, 1);
                    display.Justify = EnumValueByName<CRLib.SCH.SchTextJustify>(justifyStr, CRLib.SCH.SchTextJustify.UNKNOWN, "Unknown justify");
                }
                else if (child.NameIs("origin")) {
                    EDIFNode pt = GetNodeChildByName(child, "pt", -1);
                    display.Origin = BuildPt(pt);
                }
                else if (child.NameIs("orientation")) {
                    string orientationStr = GetNodeValue(child, 1);
                    display.Orientation = EnumValueByName<CRLib.SCH.SchOrientation>(orientationStr, CRLib.SCH.SchOrientation.UNKNOWN, "Unknown figureGroup");
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (display.FigureGroup == null || display.Origin == null)
            {
                LogWarning(String.Format("Cannot import display because it has incorrect structure: {0}", displayNode));
                return null;
            }

            return display;
        }

        /// <summary>
        /// The name starts as value 1 and is replaced by a name child if one exists. The connection
        /// point is read from connectLocation, then figure, dot and pt, and without it the port
        /// implementation is rejected. Port is looked up by name in view.Ports after all children
        /// and may stay null without rejection.
        /// </summary>
        private SCHPortImplementation BuildPortImplementation(SCHView view, EDIFNode portNode)
        {
            portNode.CheckName("portImplementation");

            SCHPortImplementation portImpl = new SCHPortImplementation(view);

            portImpl.Name = portNode.GetValue(1);

            portNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("name")) {
                    portImpl.Name = GetNodeValue(child, 1);
                    EDIFNode displayNode = GetNodeChildByName(child, "display", -1);
                    portImpl.NameDisplay = BuildDisplay(view.Cell.Library, displayNode);
                }
                else if (child.NameIs("keywordDisplay")) {
                    portImpl.Keyword = GetNodeValue(child, 1);
                    EDIFNode displayNode = GetNodeChildByName(child, "display", -1);
                    portImpl.KeywordDisplay = BuildDisplay(view.Cell.Library, displayNode);
                }
                else if (child.NameIs("propertyDisplay")) {
                    PropertyDisplay propertyDisplay = BuildPropertyDisplay(view.Cell.Library, child);
                    if (propertyDisplay != null)
                        portImpl.PropertyDisplays.Add(propertyDisplay);
                    else
                        LogWarning(String.Format("Cannot import incorrect propertyDisplay: {0}.", child));
                }
                else if (child.NameIs("connectLocation")) {
                    EDIFNode figureNode = GetNodeChildByName(child, "figure", -1);
                    if (figureNode != null) {
                        EDIFNode dotNode = GetNodeChildByName(figureNode, "dot", -1);
                        if (dotNode != null) {
                            EDIFNode pointNode = GetNodeChildByName(dotNode, "pt", -1);
                            if (pointNode != null) {
                                portImpl.ConnectLocation = BuildPt(pointNode);
                            }
                        }
                    }
                }
                else if (child.NameIs("instance")) {
                    // A nested instance goes through BuildInstance, so it is also reported to
                    // Document.Components. Only the first non-null one is attached and linked back
                    // to this port implementation; a null result leaves the slot free for a later
                    // instance child.
                    var instance = BuildInstance(child);
                    if (portImpl.Instance == null) {
                        portImpl.Instance = instance;
                        if (instance != null)
                            instance.ParentPort = portImpl;
                    }
                    else
                        LogWarning(String.Format("Port implementation {0} already has instance: {1}.", portImpl, portNode));
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            portImpl.Port = view.Ports.FindByName(portImpl.Name);
            if (String.IsNullOrEmpty(portImpl.Name) || portImpl.ConnectLocation == null) {
                LogWarning(String.Format("Cannot import port implementation because it has incorrect structure: {0}.", portNode));
                return null;
            }

            return portImpl;
        }

        /// <summary>
        /// Ties a property name, value 1, to how and where that property is drawn; both the name
        /// and the display are required.
        /// </summary>
        private PropertyDisplay BuildPropertyDisplay(SCHLibrary library, EDIFNode propertyDisplayNode)
        {
            propertyDisplayNode.CheckName("propertyDisplay");

            PropertyDisplay propertyDisplay = new PropertyDisplay();

            propertyDisplay.PropertyName = GetNodeValue(propertyDisplayNode, 1);
            var displayNode = GetNodeChildByName(propertyDisplayNode, "display", -1);
            if (displayNode != null)
                propertyDisplay.Display = BuildDisplay(library, displayNode);

            if (String.IsNullOrEmpty(propertyDisplay.PropertyName) || propertyDisplay.Display == null)
            {
                LogWarning(String.Format("Cannot import property display because it has incorrect structure: {0}", propertyDisplayNode));
                return null;
            }

            return propertyDisplay;
        }

        /// <summary>
        /// A figure needs a resolved style group and at least one geometry that is not a dot.
        /// Library groups never have the UNKNOWN type, because BuildFigureGroup rejects it, so an
        /// unrecognised group name finds no group. Such a figure survives only through a successful
        /// override.
        /// </summary>
        private SCHFigure BuildFigure(SCHLibrary library, EDIFNode figureNode)
        {
            figureNode.CheckName("figure");

            SCHFigure figure = new SCHFigure(figureNode.Tag);

            var figureGroupNameStr = GetNodeValueOrNull(figureNode, 1);
            if (!string.IsNullOrEmpty(figureGroupNameStr)) {
                var figureGroupType = EnumValueByName<CRLib.SCH.SchFigureGroupType>(figureGroupNameStr, CRLib.SCH.SchFigureGroupType.UNKNOWN, "Unknown figureGroup");
                figure.FigureGroup = library.FigureGroups.FindByGroupType(figureGroupType);
            }
            figureNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("figureGroupOverride")) {
                    figure.FigureGroup = BuildFigureGroupOverride(library, child);
                }
                else if (child.NameIn("path", "polygon", "dot", "openShape", "circle")) {
                    Geometry geometry = BuildGeometry(child);
                    if (geometry != null)
                        figure.Geometries.Add(geometry);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });
            if (figure.FigureGroup == null || !figure.Geometries.Any())
            {
                LogWarning(String.Format("Cannot import figure because it has incorrect structure: {0}", figureNode));
                return null;
            }

            return figure;
        }

        /// <summary>
        /// The corners are the first and last children of the rectangle child, and a later
        /// rectangle overwrites an earlier one. BuildPage rejects a page without a page size; a
        /// symbol does not require one.
        /// </summary>
        private PageSize BuildPageSize(EDIFNode pageSizeNode)
        {
            pageSizeNode.CheckName("pageSize");

            PageSize pageSize = new PageSize();

            pageSizeNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("rectangle")){
                    var pt1Node = child.Childs.First();
                    pageSize.Pt1 = BuildPt(pt1Node);
                    var pt2Node = child.Childs.Last();
                    pageSize.Pt2 = BuildPt(pt2Node);
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (pageSize.Pt1 == null || pageSize.Pt2 == null)
            {
                LogWarning(String.Format("Cannot import page size because it has incorrect structure: {0}", pageSizeNode));
                return null;
            }

            return pageSize;
        }

        /// <summary>
        /// The name comes from a rename child or from an array child. An array child seen after the
        /// name is set is ignored with a warning, while a rename after an array overwrites the
        /// name.
        /// </summary>
        private SCHPort BuildViewPort(SCHView view, EDIFNode portNode)
        {
            portNode.CheckName("port");

            SCHPort port = new SCHPort(portNode.Tag);

            portNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("rename")) {
                    port.Name = GetNodeValue(child, 1);
                    port.Rename = TranslateString(GetNodeValue(child, 2));
                }
                else if (child.NameIs("direction")) {
                    string directionStr = GetNodeValue(child, 1);
                    port.Direction = EnumValueByName<CRLib.SCH.SchPortDirection>(directionStr, CRLib.SCH.SchPortDirection.UNKNOWN, "Unknown direction");
                }
                else if (child.NameIs("property")) {
                    BuildProperty(view.Cell.Library, port.Properties, child);
                }
                else if (child.NameIs("designator")) {
                    port.Designator = GetNodeValue(child, 1);
                }
                else if (child.NameIs("array")) {
                    if (port.Name == null) {
                        // With two values, value 1 is the array size; with three, value 1 is the
                        // name and value 2 the size. The name is then taken from a rename child
                        // inside the array or else from value 1, so in the two-value case one
                        // value serves as both size and name.
                        switch (child.ValueCount) {
                            case 2:
                                port.Array = GetNodeValueAsInt(child, 1);
                                break;
                            case 3:
                                port.Array = GetNodeValueAsInt(child, 2);
                                port.Name = GetNodeValue(child, 1);
                                break;
                            default:
                                LogWarning(String.Format("Port array node has incorrect format {0}.", child));
                                break;
                        }
                        EDIFNode renameNode = GetNodeChildByNameOrNull(child, "rename");
                        if (renameNode != null) {
                            port.Name = GetNodeValue(renameNode, 1);
                            port.Rename = TranslateString(GetNodeValue(renameNode, 2));
                        }
                        else {
                            port.Name = GetNodeValue(child, 1);
                        }
                    }
                    else {
                        LogWarning(String.Format("Port name already initialized to '{0}' for node: {1}.", port.Name, child));
                    }
                }
                else
                    LogWarning(String.Format("Unknown child {0} of {1}.", child, node));

                NodeProcessed(child);
            });

            if (String.IsNullOrEmpty(port.Name))
            {
                LogWarning(String.Format("Cannot import view port because it has incorrect structure: {0}", portNode));
                return null;
            }

            return port;
        }

        /// <summary>
        /// Expands %n% escapes. Null or empty input gives null. Because the regex has a capture
        /// group, Regex.Split keeps each %...% token in the result next to the plain text around
        /// it, and the empty pieces between adjacent tokens are skipped. Each token's inner text is
        /// parsed as a decimal byte and becomes one ASCII character. Example: A%65%B splits into A,
        /// %65% and B and becomes AAB.
        /// </summary>
        private string TranslateString(string value)
        {
            if (String.IsNullOrEmpty(value))
                return null;
            var rx = new Regex("(%.*?%)");
            var words = rx.Split(value);
            StringBuilder builder = new StringBuilder();
            foreach (var word in words.Where(word => !String.IsNullOrEmpty(word)))
            {
                if (rx.IsMatch(word))
                {
                    // Inner text that is not a number from 0 to 255 makes Convert.ToByte throw a
                    // FormatException or OverflowException.
                    var chr = Convert.ToByte(word.Replace("%", ""));
                    builder.Append(Encoding.ASCII.GetChars(new[] { chr }));
                }
                else
                    builder.Append(word);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The name is value 1 or the rename child's value 1. The value is the string child's value
        /// 1, or the stringDisplay value when that is empty, and it is then decoded. A property
        /// with no name or no value is dropped silently, while a refused Add is logged.
        /// </summary>
        private void BuildProperty(SCHLibrary library, SCHPropertyList properties, EDIFNode propertyNode)
        {
            string name = GetNodeValueOrNull(propertyNode, 1);
            if (String.IsNullOrEmpty(name)) {
                name = GetNodeChildValue(propertyNode, "rename", 1);
            }

            SCHProperty property = new SCHProperty(name);

            EDIFNode stringNode = GetNodeChildByName(propertyNode, "string", -1);
            if (stringNode != null)
                property.Value = GetNodeValueOrNull(stringNode, 1);

            EDIFNode stringDisplayNode = GetNodeChildByNameOrNull(stringNode, "stringDisplay");
            if (stringDisplayNode != null) {
                if (String.IsNullOrEmpty(property.Value))
                    property.Value = GetNodeValue(stringDisplayNode, 1);

                stringDisplayNode = GetNodeChildByName(stringDisplayNode, "display", -1);
                property.StringDisplay = BuildDisplay(library, stringDisplayNode);
            }

            property.Value = TranslateString(property.Value);
            if (String.IsNullOrEmpty(property.Name) || String.IsNullOrEmpty(property.Value))
                return;
            if (!properties.Add(property))
                LogWarning(String.Format("Cannot import property: {0}", propertyNode));
        }

        /// <summary>
        /// The design node's tag is recorded first, even if the lookups below fail. cellRef and
        /// libraryRef are then resolved to a cell that is already loaded, and DesignRoot is set
        /// only when both are found, so the design node must come after the libraries.
        /// </summary>
        private void BuildDesign(EDIFNode designNode)
        {
            designNode.CheckName("design");

            Document.DesignRootTag = designNode.Tag;

            EDIFNode cellRefNode = GetNodeChildByName(designNode, "cellRef", -1);
            if (cellRefNode == null)
            {
                LogWarning(String.Format("Cannot import design because cellRef not found: {0}", designNode));
                return;
            }
            EDIFNode libraryRefNode = GetNodeChildByName(cellRefNode, "libraryRef", -1);
            if (libraryRefNode == null)
            {
                LogWarning(String.Format("Cannot import design because labraryRef not found: {0}", designNode));
                return;
            }

            var cellRef = GetNodeValue(cellRefNode, 1);
            var libraryRef = GetNodeValue(libraryRefNode, 1);

            SCHLibrary library = Document.Libraries.FindByName(libraryRef);
            if (library == null)
            {
                LogWarning(String.Format("Cannot import design because library not found: {0}", designNode));
                return;
            }

            SCHCell cell = library.Cells.FindByName(cellRef);
            if (cell == null)
            {
                LogWarning(String.Format("Cannot import design because cell not found: {0}", designNode));
                return;
            }

            Document.DesignRoot = cell;
        }
    }
}
