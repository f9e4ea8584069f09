/*
 * Turns a parsed EDIF tree from a Zuken CR5000 PCB file into CRLib PCB objects, as a base for
 * concrete builders. Header and layer sections write straight into Document. BuildHeader throws
 * when no unit can be resolved, and the layer sections append system and footprint layers to
 * Document.Layers. Each Build* primitive method checks the node name and requires a layer. It
 * fills a new primitive from the node's children and adds it to the given container only when its
 * required geometry was built; otherwise it logs an error and returns null. The Construct* helpers
 * build the geometry values recursively, from geometry down to line, surface or text, then vertex,
 * then pt or arc, then tarc or fillet. They log unknown children as warnings and skip them, and
 * most return null when a required part is missing.
 */
using System;
using System.Linq;

using EDIF;
using CRLib;
using CRLib.PCB;

namespace SDKImporter.Zuken.CR5000.PCB
{
    /// <summary>
    /// Declares no fields of its own: every result lands either in Document or in the PCBContainer
    /// passed to a Build* method, so one builder can be reused across sections of the same
    /// document.
    /// </summary>
    abstract class PCBDocumentBuilder : DocumentBuilder
    {
        /// <summary>
        /// Hides the base property with a PCBDocument view. The constructor hands a PCBDocument to
        /// the base builder, so the cast holds as long as base.Document returns that same object;
        /// any other type would throw InvalidCastException here.
        /// </summary>
        public new PCBDocument Document
        {
            get
            {
                return (PCBDocument)base.Document;
            }
        }

        protected PCBDocumentBuilder(PCBDocument document, EDIFNode rootNode)
            : base(document, rootNode)
        { }

        /// <summary>
        /// Reads the first value of the "version" and "unit" children of the header. The version is
        /// stored without any check, while the unit is validated below, so a header can pass with
        /// no version but never with an unresolved unit.
        /// </summary>
        protected void BuildHeader(EDIFNode headerNode)
        {
            // Version
            var version = GetNodeChildValue(headerNode, "version", 1);
            Document.Version = version;

            // Units
            var unit = GetNodeChildValue(headerNode, "unit", 1);
            if (unit != null)
            {
                Document.Unit = StrToUnit(unit);
            }

            // The unit must be resolved by this point, or the whole import stops with
            // ZukenException. An absent unit node leaves Document.Unit at its prior value, so the
            // import passes only if the unit was already set. A unit string that StrToUnit maps to
            // UNKNOWN fails the same way.
            if (Document.Unit == CRUnit.UNKNOWN)
            {
                throw new ZukenException("Unknown units of document.");
            }
        }

        /// <summary>
        /// Virtual so derived builders can read more from the section. The name check runs first,
        /// the technology string is optional, and the system layers are created afterwards in every
        /// case.
        /// </summary>
        protected virtual void BuildTechnologyContainer(EDIFNode technologyContainer)
        {
            technologyContainer.CheckName("technologyContainer");

            // A missing technology child is tolerated and leaves Document.Technology unchanged.
            var techNode = GetNodeChildByName(technologyContainer, "technology");
            if (techNode != null)
            {
                Document.Technology = GetNodeValue(techNode, 1);
            }

            // Runs whether or not a technology node was found. Each call appends another full set
            // of system layers, so running it twice for one document would duplicate them.
            CreateSystemLayers();
        }

        /// <summary>
        /// Adds the layers without checking what Document.Layers already holds, so the list gains
        /// one entry per non-UNKNOWN enum member on every call.
        /// </summary>
        private void CreateSystemLayers()
        {
            // Enum.GetValues returns the members sorted by their underlying numeric value. One
            // system layer is added per member except UNKNOWN, in that order.
            foreach (SystemLayerType type in Enum.GetValues(typeof(SystemLayerType)))
            {
                if (type == SystemLayerType.UNKNOWN)
                    continue;
                var layer = new PCBSystemLayer(type);
                Document.Layers.Add(layer);
            }
        }

        /// <summary>
        /// Each "layer" child becomes a PCBFootprintLayer appended to Document.Layers after
        /// whatever is already there. For example, if BuildTechnologyContainer ran first, these
        /// follow the system layers. Any other child is logged and skipped, so a bad entry never
        /// stops the rest of the pool.
        /// </summary>
        protected void BuildFootprintLayerPool(EDIFNode footprintLayerSection)
        {
            footprintLayerSection.CheckName("footprintLayer");

            footprintLayerSection.IterateChilds((node, child) =>
            {
                if (child.NameIs("layer"))
                {
                    // The layer name is the first value on the layer node itself, not a child.
                    string name = GetNodeValue(child, 1);

                    var typeStr = GetNodeChildValue(child, "type", 1);
                    var type = StrToFootprintLayerType(typeStr);                    

                    // An unrecognized type only produces a warning. The layer is still added, with
                    // FootprintLayerType.UNKNOWN.
                    if (type == FootprintLayerType.UNKNOWN)
                    {
                        LogWarning("Unknown type of footprint layer.");
                    }

                    var layer = new PCBFootprintLayer(name, type);
                    Document.Layers.Add(layer);
                }
                else
                {
                    LogWarning(string.Format("Unknown child footprint layer node: {0}.", child));
                }
            });
        }

        /// <summary>
        /// Maps the node name to a PropertyType and, when it is known, stores the node's first
        /// value as the property name and its second as the value. For example, a node named after
        /// a known type with values "a" and "b" becomes AddProperty(type, "a", "b"). A false result
        /// tells the caller the node was not consumed, so it can warn.
        /// </summary>
        protected bool TryProcessNodeAsObjectProperty(EDIFNode node, PCBObject obj)
        {
            var propertyType = StrToPropertyType(node.Name, false);
            if (propertyType == PropertyType.UNKNOWN)
            {
                return false;
            }
            string name = GetNodeValue(node, 1);
            string value = GetNodeValue(node, 2);
            obj.AddProperty(propertyType, name, value);
            return true;
        }

        /// <summary>
        /// Shared child handler for BuildLine and BuildShieldLine, so an override in a derived
        /// builder changes both. It returns true when the child was consumed and false to make the
        /// caller log it as unknown.
        /// </summary>
        protected virtual bool ProcessLineChildNode(EDIFNode lineChildNode, PCBLine line)
        {
            if (lineChildNode.NameIs("geometry"))
            {
                // A geometry node without a "line" child is still reported as handled; the missing
                // geometry is caught afterwards by the caller's Line null check.
                var lineNode = GetNodeChildByName(lineChildNode, "line");
                if (lineNode != null)
                {
                    // ConstructLineFromNode returns null for a line without vertices, which again
                    // leaves Line null and gets the primitive rejected.
                    line.Line = ConstructLineFromNode(lineNode);
                }
                return true;
            }

            if (lineChildNode.NameIs("msgTag"))
            {
                line.MsgTag = GetNodeValue(lineChildNode, 1);
                return true;
            }

            return false;
        }

        // "line" can be child of following section:
        // "verification": circuit, cuPatten, cuShape, footCuShapePlug, footCuShape, topLayer
        protected PCBLine BuildLine(EDIFNode lineNode, PCBContainer container, PCBLayer layer)
        {
            // The steps run in a fixed order: name check, layer check, child reading, geometry
            // check, and only then AddPrimitive. A rejected line therefore never reaches the
            // container.
            lineNode.CheckName("line");
            if (layer == null)
            {
                LogError(string.Format("Cannot build line from node '{0}' because layer is undefined.", lineNode));
                return null;
            }

            // Created before the children are read because the child handlers write into it; it is
            // dropped with no trace if no geometry results.
            var line = new PCBLine(layer, lineNode.Tag); 
            lineNode.IterateChilds((node, child) =>
            {                
                if (!ProcessLineChildNode(child, line))
                {
                    LogWarning(string.Format("Unknown line node child: {0}.", child));
                }
            });
            if (line.Line == null)
            {
                LogError("Cannot import line because geometry is undefined.");
                return null;
            }

            // Added only after validation, so every line in a container has non-null geometry.
            container.AddPrimitive(line);
            return line;
        }

        // "shieldLine" can be child of following sections:
        // "artwork": circuit, cuPattern, footprinntCuShapePlug, footprint, topLayer
        protected PCBShieldLine BuildShieldLine(EDIFNode shieldLineNode, PCBContainer container, PCBLayer layer)
        {
            // Same flow as BuildLine, plus the shieldNet child. The shield line is passed where
            // ProcessLineChildNode expects a PCBLine, so geometry and msgTag are handled exactly
            // as for plain lines.
            shieldLineNode.CheckName("shieldLine");
            if (layer == null)
            {
                LogError(string.Format("Cannot build shieldLine from node '{0}' because layer is undefined.", shieldLineNode));
                return null;
            }

            var shieldLine = new PCBShieldLine(layer, shieldLineNode.Tag);
            shieldLineNode.IterateChilds((node, child) =>
            {
                // Checked before the shared handler so shieldNet is never reported as unknown. The
                // return only ends the handling of this child.
                if (child.NameIs("shieldNet"))
                {
                    shieldLine.ShieldNet = GetNodeValue(child, 1);
                    return;
                }

                if (!ProcessLineChildNode(child, shieldLine))
                {
                    LogWarning(string.Format("Unknown child {0} of {1}.", child, node));
                }
            });

            if (shieldLine.Line == null)
            {
                LogError(string.Format("Cannot import {0} because geometry is undefined.", shieldLine));
                return null;
            }

            container.AddPrimitive(shieldLine);
            return shieldLine;
        }

        // "text" can be child of following sections:
        // "board", "pattern"
        protected PCBText BuildText(EDIFNode textNode, PCBContainer container, PCBLayer layer)
        {
            // Reads a font number and the text geometry. The text is accepted only if its geometry
            // carries a point as well, which is stricter than BuildSymbolText.
            textNode.CheckName("text");
            if (layer == null)
            {
                LogError(string.Format("Cannot build text from node '{0}' because layer is undefined.", textNode));
                return null;
            }

            var text = new PCBText(layer, textNode.Tag);
            textNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("font"))
                {
                    text.Font = GetNodeValueAsInt(child, 1);
                    return;
                }                

                if (child.NameIs("geometry"))
                {
                    // A geometry node with no "text" child leaves Text null, which the check below
                    // turns into an error.
                    var textGeomNode = GetNodeChildByName(child, "text");
                    if (textGeomNode != null)
                    {
                        text.Text = ConstructTextFromNode(textGeomNode);
                    }                    
                    return;
                }

                LogWarning(string.Format("Unknown child {0} of {1}.", child, node));
            });

            // ConstructTextFromNode returns a Text even when no pt child was present, so the point
            // has to be checked here. For example, geometry holding (text (string "A")) alone
            // yields a Text with Pt null and the primitive is rejected.
            if (text.Text == null || text.Text.Pt == null)
            {
                LogError(string.Format("Cannot import {0} because Text or Pt is undefined.", text));
                return null;
            }

            container.AddPrimitive(text);
            return text;
        }

        // "symbolText" can be child of following sections:
        // "footprint", "verification"->"footprint"
        protected PCBSymbolText BuildSymbolText(EDIFNode symbolTextNode, PCBContainer container, PCBLayer layer)
        {
            // Like BuildText, but it also maps a "type" child through StrToSymbolTextType. The
            // error for a missing layer does not include the node, unlike the other builders.
            symbolTextNode.CheckName("symbolText");
            if (layer == null)
            {
                LogError("Cannot build symbolText because layer is undefined.");
                return null;
            }

            var symbolText = new PCBSymbolText(layer, symbolTextNode.Tag);
            symbolTextNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("type"))
                {
                    symbolText.SymbolTextType = StrToSymbolTextType(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("font"))
                {
                    symbolText.Font = GetNodeValueAsInt(child, 1);
                    return;
                }

                if (child.NameIs("geometry"))
                {
                    var textGeomNode = GetNodeChildByName(child, "text");
                    if (textGeomNode != null)
                    {
                        symbolText.Text = ConstructTextFromNode(textGeomNode);
                    }
                    return;
                }

                LogWarning(string.Format("Unknown child {0} of {1}.", child, node));
            });

            // Only the Text object is required here; unlike BuildText a missing point does not
            // reject a symbol text.
            if (symbolText.Text == null)
            {
                LogError(string.Format("Cannot import {0} because text is undefined.", symbolText));
                return null;
            }         

            container.AddPrimitive(symbolText);
            return symbolText;
        }

        /// <summary>
        /// Shared child handler for BuildSurface and BuildShieldSurface. Names matched explicitly
        /// are consumed first, and anything else is offered to TryProcessNodeAsObjectProperty
        /// before being reported as unknown.
        /// </summary>
        protected virtual bool ProcessSurfaceChildNode(EDIFNode surfaceChildNode, PCBSurface surface)
        {
            if (surfaceChildNode.NameIs("geometry"))
            {
                // As with lines, a geometry node without a "surface" child counts as handled and
                // leaves Surface null for the caller to reject.
                var surfaceNode = GetNodeChildByName(surfaceChildNode, "surface");
                if (surfaceNode != null)
                {
                    surface.Surface = ConstructSurfaceFromNode(surfaceNode);
                }
                return true;
            }

            // This child and the three after it return true without storing anything, which only
            // keeps them out of the unknown-child warning.
            if (surfaceChildNode.NameIs("msgTag"))
            {
                // COMMENT: custom property
                return true;
            }

            if (surfaceChildNode.NameIs("deleteLock"))
            {
                // COMMENT: custom property
                return true;
            }

            if (surfaceChildNode.NameIs("moveLock"))
            {
                // COMMENT: custom property
                return true;
            }

            if (surfaceChildNode.NameIs("materialNumber"))
            {
                // COMMENT: custom property
                return true;
            }

            // Names matched above never reach this property lookup, so adding a name to the checks
            // above takes it away from the property path.
            if (TryProcessNodeAsObjectProperty(surfaceChildNode, surface))
            {
                return true;
            }

            return false;
        }

        // "surface" can be child of following sections:
        // "verification": circuit, cuPattern, cuArea, topLayer
        protected PCBSurface BuildSurface(EDIFNode surfaceNode, PCBContainer container, PCBLayer layer)
        {
            // Same order as BuildLine: the surface is added to the container only after
            // ConstructSurfaceFromNode produced an outline with at least one vertex.
            surfaceNode.CheckName("surface");
            if (layer == null)
            {
                LogError(string.Format("Cannot build surface from node {0} because layer is undefined.", surfaceNode));
                return null;
            }

            var surface = new PCBSurface(layer, surfaceNode.Tag);
            surfaceNode.IterateChilds((node, child) =>
            {
                if (!ProcessSurfaceChildNode(child, surface))
                {
                    LogWarning(string.Format("Unknown child {0} of {1}.", child, node));
                }
            });

            if (surface.Surface == null)
            {
                LogError(string.Format("Cannot import {0} because geometry is undefined.", surface));
                return null;
            }

            container.AddPrimitive(surface);
            return surface;
        }

        // "shieldSurface" can be child of following sections:
        // "artwork": circuit, cuPattern, footprinntCuShapePlug, footprint, topLayer
        protected PCBShieldSurface BuildShieldSurface(EDIFNode shieldSurfaceNode, PCBContainer container, PCBLayer layer)
        {
            // Adds shieldNet handling on top of the shared surface handler, and the shield surface
            // is passed where a PCBSurface is expected.
            shieldSurfaceNode.CheckName("shieldSurface");
            if (layer == null)
            {
                LogError(string.Format("Cannot build shieldSurface from node '{0}' because layer is undefined.", shieldSurfaceNode));
                return null;
            }

            var shieldSurface = new PCBShieldSurface(layer, shieldSurfaceNode.Tag);
            shieldSurfaceNode.IterateChilds((node, child) =>
            {                
                // Checked before ProcessSurfaceChildNode so that shieldNet is never sent to the
                // property lookup.
                if (child.NameIs("shieldNet"))
                {
                    shieldSurface.ShieldNet = GetNodeValue(child, 1);
                    return;
                }

                if (!ProcessSurfaceChildNode(child, shieldSurface))
                {
                    LogWarning(string.Format("Unknown child {0} of {1}.", child, node));
                }
            });

            if (shieldSurface.Surface == null)
            {
                LogError(string.Format("Cannot import {0} because geometry is undefined.", shieldSurface));
                return null;
            }

            container.AddPrimitive(shieldSurface);
            return shieldSurface;
        }

        // "area" can be child of following sections:
        // "artwork": circuit, cuPattern, topLayer
        // NOTE: "area" must contains one of following sections: "line" or "surface" o "text"
        protected PCBArea BuildArea(EDIFNode areaNode, PCBContainer container, PCBLayer layer)
        {
            // Reads lock flags and heights directly. The geometry comes from the single shape node
            // inside "geometry", dispatched by name through ConstructGeometryFromNode.
            areaNode.CheckName("area");
            if (layer == null)
            {
                LogError(string.Format("Cannot build area from node '{0}' because layer is undefined.", areaNode));
                return null;
            }

            var area = new PCBArea(layer, areaNode.Tag);
            areaNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("deleteLock"))
                {
                    area.DeleteLock = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("moveLock"))
                {
                    area.MoveLock = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("upperHeight"))
                {
                    // Heights are read as coordinates, so they are nullable and stay unset if the
                    // value cannot be read.
                    area.UpperHeight = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("lowerHeight"))
                {
                    area.LowerHeight = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("geometry"))
                {
                 
                    // The geometry node is expected to wrap one shape node; if GetNodeSingleChild
                    // gives null, Geometry stays unset and the area is rejected below.
                    var geomNode = GetNodeSingleChild(child);
                    if (geomNode != null)
                    {
                        area.Geometry = ConstructGeometryFromNode(geomNode);
                    }                   
                    return;
                }

                LogWarning(string.Format("Unknown child {0} of {1}.", child, node));
            });

            // Only line, surface and text geometry passes this test. An "is" test is also false
            // for null, so a missing or unrecognized geometry child fails here too, while a
            // circle, rectangle, oblong or donut built by ConstructGeometryFromNode is rejected as
            // well.
            if (!(area.Geometry is Line || area.Geometry is Surface || area.Geometry is Text))
            {
                LogError(string.Format("Cannot import {0} because geometry is undefined.", area));
                return null;
            }

            container.AddPrimitive(area);
            return area;
        }

        // "dimension" can be child of following sections:
        // "artwork": circuit, cuPattern, topLayer
        // NOTE: "dimension" must contains "linearDimension" or "angleDimension"
        protected PCBDimension BuildDimension(EDIFNode dimensionNode, PCBContainer container, PCBLayer layer)
        {
            // Reads font, infoTag and dimensionConnect directly, and the geometry through
            // BuildDimensionGeometry. That geometry must be a linearDimension or angleDimension
            // with both end points, or the dimension is rejected.
            dimensionNode.CheckName("dimension");
            if (layer == null)
            {
                LogError("Cannot build dimension because layer is undefined.");
                return null;
            }

            var dimension = new PCBDimension(layer, dimensionNode.Tag);
            dimensionNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("font"))
                {
                    dimension.Font = GetNodeValueAsInt(child, 1);
                    return;
                }

                if (child.NameIs("infoTag"))
                {
                    dimension.InfoTag = GetNodeValueAsInt(child, 1);
                    return;
                }

                if (child.NameIs("dimensionConnect"))
                {
                    dimension.DimensionConnect = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("geometry"))
                {
                    // The single child of "geometry" selects the dimension kind by its name.
                    var geomNode = GetNodeSingleChild(child);
                    if (geomNode != null)
                    {
                        dimension.Geometry = BuildDimensionGeometry(geomNode);
                    }                    
                    return;
                }

                LogWarning(string.Format("Unknown child {0} of {1}.", child, node));
            });

            // Null here covers an unknown geometry name as well as a linear or angle dimension
            // whose own validation failed.
            if (dimension.Geometry == null)
            {
                LogError(string.Format("Cannot import {0} because geometry is undefined.", dimension));
                return null;
            }

            container.AddPrimitive(dimension);
            return dimension;
        }

        /// <summary>
        /// Returns null for any name other than the two dimension kinds, so the caller treats it as
        /// missing geometry.
        /// </summary>
        private Dimension BuildDimensionGeometry(EDIFNode geometryDimensionNode)
        {
            if (geometryDimensionNode.NameIs("linearDimension"))
            {
                return ConstructLinearDimensionFromNode(geometryDimensionNode);
            }
            else if (geometryDimensionNode.NameIs("angleDimension"))
            {
                return ConstructAngleDimensionFromNode(geometryDimensionNode);
            }            
            return null;
        }        

        /// <summary>
        /// Accepts a box only with exactly two children, both named "pt". For example, (box (pt 0
        /// 10) (pt 20 0)) gives Left 0, Top 10, Right 20, Bottom 0. The points are not reordered,
        /// so the first always supplies Left and Top.
        /// </summary>
        protected CoordRect ConstructBoxFromNode(EDIFNode boxNode)
        {
            // The total child count is checked first, so a box with two points plus any other
            // child is rejected even though the pt count alone would pass.
            if (boxNode.Childs.Count != 2)
            {
                return null;
            }

            if (boxNode.FindChildrenByName("pt").Count() != 2)
            {
                return null;
            }

            // With exactly two pt children, First and Last are those two in document order.
            var pt1 = boxNode.FindChildrenByName("pt").First();
            var pt2 = boxNode.FindChildrenByName("pt").Last();

            var p1 = ConstructPtFromNode(pt1);
            var p2 = ConstructPtFromNode(pt2);
            // Either point failing, for example through a missing y value, rejects the whole box.
            if (p1 == null || p2 == null)
            {
                return null;
            }

            return new CoordRect()
            {
                Left = p1.X,
                Top = p1.Y,
                Right = p2.X,
                Bottom = p2.Y
            };
        }

        /// <summary>
        /// Never returns null: a fillet with no recognized children comes back with every field at
        /// its default. The only feedback for bad children is the warning.
        /// </summary>
        private Fillet ConstructFilletFromNode(EDIFNode filletNode)
        {
            filletNode.CheckName("fillet");

            var fillet = new Fillet();            
            filletNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("type"))
                {
                    string val = GetNodeValue(child, 1);
                    fillet.Type = StrToFilletType(val);
                    return;
                }

                if (child.NameIs("dir"))
                {
                    string val = GetNodeValue(child, 1);
                    fillet.Dir = StrToFilletDir(val);
                    return;
                }

                if (child.NameIs("filletWidth"))
                {
                    fillet.FilletWidth = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("length"))
                {
                    fillet.Length = GetNodeValueAsCoord(child, 1);
                    return;
                }
                                
                if (child.NameIs("width"))
                {
                    fillet.Width = GetNodeValueAsCoord(child, 1);
                    return;
                }

                LogWarning(string.Format("Unknown fillet node child: {0}", child));
            });
            return fillet;
        }

        // "tarc" can be child of following sections:
        // "point"
        public Tarc ConstructTarcFromNode(EDIFNode tarcNode)
        {
            tarcNode.CheckName("tarc");

            var tarc = new Tarc();
            tarc.Value = GetNodeValueAsBool(tarcNode, 1);
            tarcNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("r"))
                {
                    tarc.R = GetNodeValueAsCoord(child, 1);
                    return;
                }

                LogWarning(string.Format("Unknown tarc node child: {0}.", child));
            });

            // A tarc with a flag but no radius is treated the same as an unreadable one.
            if (!tarc.R.HasValue)
            {
                return null;
            }

            return tarc;
        }

        // "pt" can be child of following sections:
        // "arc", "area", "circle", "dimension", "fillet", "line",
        // "rectangle", "shieldLine", "surface", "text",
        // "oblong", "donut", etc.
        public Pt ConstructPtFromNode(EDIFNode nodePt)
        {
            // A missing pt node, as in an arc's begin or a circle without a point, gives no point.
            if (nodePt == null)
            {
                return null;
            }
            nodePt.CheckName("pt");

            // x and y are the first and second values on the pt node itself. For example, (pt 100
            // 200) gives Pt(100, 200), while (pt 100) gives null because y has no value.
            var x = GetNodeValueAsCoord(nodePt, 1);
            var y = GetNodeValueAsCoord(nodePt, 2);
            if (!x.HasValue || !y.HasValue)
            {
                return null;
            }

            // The coordinates are the only hard requirement. Width, tarc and fillet are optional
            // extras whose failures log warnings but still return the point.
            var pt = new Pt(x.Value, y.Value);
            nodePt.IterateChilds((node, child) =>
            {
                if (child.NameIs("width"))
                {
                    pt.Width = GetNodeValueAsCoord(child, 1);
                    if (!pt.Width.HasValue)
                    {
                        LogWarning("Cannot read width of point.");
                    }                    
                    return;
                }

                if (child.NameIs("tarc"))
                {
                    pt.Tarc = ConstructTarcFromNode(child);
                    if (pt.Tarc == null)
                    {
                        LogWarning("Cannot construct tarc parameter of point.");
                    }
                    return;
                }

                if (child.NameIs("fillet"))
                {
                    pt.Fillet = ConstructFilletFromNode(child);
                    return;
                }

                LogWarning(string.Format("Unknown pt node child: {0}.", child));                
            });
            return pt;
        }
        
        /// <summary>
        /// Direction is the first value on the arc node. All five parts are required: a known
        /// direction, a radius, begin, end and center. Any one of them missing turns the whole arc
        /// into null, which FillVertexListFromNode logs and skips.
        /// </summary>
        private Arc ConstructArcFromNode(EDIFNode arcNode)
        {
            arcNode.CheckName("arc"); 

            var arc = new Arc();
            arc.Direction = StrToArcDirection(GetNodeValue(arcNode, 1));
            arcNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("r"))
                {
                    arc.R = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("begin"))
                {
                    // Begin and end wrap a pt child, and ConstructPtFromNode accepts the null
                    // given for a missing one, so a bare "begin" simply leaves Begin null.
                    arc.Begin = ConstructPtFromNode(GetNodeChildByName(child, "pt"));
                    return;
                }

                if (child.NameIs("center"))
                {
                    // Unlike begin and end, the center coordinates sit directly on the center node
                    // as its first and second values, so no width, tarc or fillet is read for it.
                    var x = GetNodeValueAsCoord(child, 1);
                    var y = GetNodeValueAsCoord(child, 2);
                    if (x.HasValue && y.HasValue)
                    {
                        arc.Center = new Pt(x.Value, y.Value);
                    }
                    return;
                }

                if (child.NameIs("end"))
                {
                    arc.End = ConstructPtFromNode(GetNodeChildByName(child, "pt"));
                    return;
                }

                LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
            });

            if (arc.Direction == ArcDirection.UNKNOWN || !arc.R.HasValue ||
                arc.Begin == null || arc.End == null || arc.Center == null)
            {
                return null;
            }
            return arc;
        }

        /// <summary>
        /// Appends points and arcs to the caller's list in document order, mixed as they appear.
        /// Entries that fail to build are warned about and skipped, so the list can end shorter
        /// than the node. Callers invoke it once per vertex child, so two vertex children are
        /// concatenated into one list.
        /// </summary>
        private void FillVertexListFromNode(EDIFNode vertexNode, VertexList vertexList)
        {
            vertexNode.CheckName("vertex");
            
            vertexNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pt"))
                {
                    var pt = ConstructPtFromNode(child);
                    if (pt != null)
                    {
                        vertexList.Add(pt);
                    }
                    else
                    {
                        LogWarning(string.Format("Cannot construct point from node: {0}", child));
                    }
                    return;
                }

                if (child.NameIs("arc"))
                {
                    var arc = ConstructArcFromNode(child);
                    if (arc != null)
                    {
                        vertexList.Add(arc);                       
                    }
                    else
                    {
                        LogWarning(string.Format("Cannot construct arc from node: {0}.", child));
                    }
                    return;
                }

                LogWarning(string.Format("Unknown vertex node: {0}.", child));
            });
        }

        /// <summary>
        /// An open shape is kept only if at least one vertex was built; outlineWidth is optional. A
        /// null result makes ConstructSurfaceFromNode log a warning and leave the shape out.
        /// </summary>
        private OpenShape ConstructOpenShapeFromNode(EDIFNode shapeNode)
        {
            shapeNode.CheckName("openShape");

            var openShape = new OpenShape();
            shapeNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("outlineWidth"))
                {
                    openShape.OutlineWidth = GetNodeValueAsCoord(child, 1);
                    return;
                }
                   
                if (child.NameIs("vertex"))
                {
                    FillVertexListFromNode(child, openShape.Vertices);
                    return;
                }
                            
                LogWarning(string.Format("Unknown OpenShape child: {0}.", child));
            });

            if (!openShape.Vertices.Any())
            {
                return null;
            }
            return openShape;
        }

        /// <summary>
        /// Dash and blank lengths are required and dot is optional. On failure it warns and returns
        /// null, but ConstructLineFromNode stores that null as DashLine and still returns the line.
        /// </summary>
        private DashLine ConstructDashLineFromNode(EDIFNode dashLineNode)
        {
            dashLineNode.CheckName("dashLine");

            var dashLine = new DashLine();            
            dashLineNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("dash"))
                {
                    dashLine.Dash = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("blank"))
                {
                    dashLine.Blank = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("dot"))
                {
                    dashLine.Dot = GetNodeValueAsCoord(child, 1);                    
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of node '{1}'.", child, node));
            });

            if (!dashLine.Dash.HasValue || !dashLine.Blank.HasValue)
            {
                LogWarning(string.Format("Cannot import DashLine from node {0} because Dash or Blank property is not defined.", dashLineNode));
                return null;
            }

            return dashLine;
        }

        /// <summary>
        /// Type, dash pattern and vertices are read in any order. The line is rejected only when no
        /// vertex was built; a missing type or dash pattern still yields a line.
        /// </summary>
        public CRLib.PCB.Line ConstructLineFromNode(EDIFNode geometryLineNode)
        {
            geometryLineNode.CheckName("line");

            var geometryLine = new CRLib.PCB.Line();            
            geometryLineNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("type"))
                {
                    // The type string is mapped by StrToLineType without a check here, so an
                    // unrecognized value still produces a line.
                    geometryLine.LineType = StrToLineType(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("dashLine"))
                {
                    geometryLine.DashLine = ConstructDashLineFromNode(child);
                    return;
                }
                
                if (child.NameIs("vertex"))
                {
                    FillVertexListFromNode(child, geometryLine.Vertices);
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
            });

            if (!geometryLine.Vertices.Any())
            {
                return null;
            }

            return geometryLine;
        }

        /// <summary>
        /// Returns a Text even when no child is recognized. Requirements such as a point
        /// (BuildText) or a width (ConstructLeaderTextFromNode) are enforced by the callers.
        /// </summary>
        public CRLib.PCB.Text ConstructTextFromNode(EDIFNode geometryTextNode)
        {
            geometryTextNode.CheckName("text");

            var text = new CRLib.PCB.Text();            
            geometryTextNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("string"))
                {
                    text.String = GetNodeValue(child, 1);
                    return;
                }

                if (child.NameIs("font"))
                {
                    text.Font = GetNodeValueAsInt(child, 1);
                    return;
                }

                if (child.NameIs("kFont"))
                {
                    text.KFont = GetNodeValueAsInt(child, 1);
                    return;
                }

                if (child.NameIs("width"))
                {
                    text.Width = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("height"))
                {
                    text.Height = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("space"))
                {
                    text.Space = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("vSpace"))
                {
                    text.VSpace = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("strokeWidth"))
                {
                    text.StrokeWidth = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("pt"))
                {
                    // ConstructPtFromNode may return null for an incomplete point, which is how
                    // BuildText's Pt check gets triggered.
                    text.Pt = ConstructPtFromNode(child);
                    return;
                }

                if (child.NameIs("textAngle"))
                {
                    text.TextAngle = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("dir"))
                {
                    string val = GetNodeValue(child, 1);
                    text.Dir = StrToTextDir(val);
                    return;
                }

                if (child.NameIs("justify"))
                {
                    string val = GetNodeValue(child, 1);
                    text.Justify = StrToTextJustify(val);
                    return;
                }

                if (child.NameIs("flip"))
                {
                    string val = GetNodeValue(child, 1);
                    text.Flip = StrToTextFlip(val);
                    return;
                }

                if (child.NameIs("reverse"))
                {
                    text.Reverse = GetNodeValueAsBool(child, 1);
                    return;                    
                }

                LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
            });
            return text;
        }

        /// <summary>
        /// Outline settings and vertices go into Shape, and each valid openShape is appended to
        /// OpenShapes. The surface is rejected when the outline has no vertex, even if open shapes
        /// were built.
        /// </summary>
        public CRLib.PCB.Surface ConstructSurfaceFromNode(EDIFNode geometrySurfaceNode)
        {
            geometrySurfaceNode.CheckName("surface");

            var geometrySurface = new CRLib.PCB.Surface();
            geometrySurfaceNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("outlineWidth"))
                {
                    geometrySurface.Shape.OutlineWidth = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("fillWidth"))
                {
                    geometrySurface.Shape.FillWidth = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("fillAngle"))
                {
                    geometrySurface.Shape.FillAngle = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("alreadySpread"))
                {
                    geometrySurface.Shape.AlreadySpread = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("vertex"))
                {                    
                    // Several vertex children all append to the same outline list, in order.
                    FillVertexListFromNode(child, geometrySurface.Shape.Vertices);
                    return;
                }

                if (child.NameIs("openShape"))
                {
                    var openShape = ConstructOpenShapeFromNode(child);
                    if (openShape != null)
                    {
                        geometrySurface.OpenShapes.Add(openShape);
                    }
                    else
                    {
                        LogWarning(string.Format("Cannot construct openShape from node: {0}.", child));
                    }
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of '{1}'.", child, node));
            });

            if (!geometrySurface.Shape.Vertices.Any())
            {
                return null;
            }
            return geometrySurface;
        }

        /// <summary>
        /// The radius is the first value on the circle node and the point is its pt child; both are
        /// required. For example, (circle 50 (pt 0 0)) gives R 50 and Pt (0, 0). A child count
        /// other than one only logs a warning, and the values are still read.
        /// </summary>
        public Circle ConstructCircleFromNode(EDIFNode geometryCircleNode)
        {
            geometryCircleNode.CheckName("circle");

            var circle = new Circle();
            if (geometryCircleNode.ChildCount != 1)
            {
                LogWarning(string.Format("Unknown circle node format: {0}.", geometryCircleNode));                
            }
            circle.R = GetNodeValueAsCoord(geometryCircleNode, 1);

            var ptNode = GetNodeChildByName(geometryCircleNode, "pt");
            circle.Pt = ConstructPtFromNode(ptNode);

            if (circle.Pt == null || !circle.R.HasValue)
            {
                return null;
            }
            return circle;
        }

        /// <summary>
        /// Reads out, in and pt from named children and returns the donut without checking any of
        /// them, so missing parts come back as unset fields rather than null.
        /// </summary>
        private Donut ConstructDonutFromNode(EDIFNode donutNode)
        {
            donutNode.CheckName("donut");
           
            var donut = new Donut();

            var outNode = GetNodeChildByName(donutNode, "out");
            donut.Out = GetNodeValueAsCoord(outNode, 1);

            var inNode = GetNodeChildByName(donutNode, "in");
            donut.In = GetNodeValueAsCoord(inNode, 1);

            var ptNode = GetNodeChildByName(donutNode, "pt");
            donut.Pt = ConstructPtFromNode(ptNode);

            return donut;
        }

        /// <summary>
        /// Also returns the oblong unchecked. Pt1 and Pt2 are the first and last pt children, so a
        /// node with a single pt child gives both the same point.
        /// </summary>
        private Oblong ConstructOblongFromNode(EDIFNode oblongNode)
        {
            oblongNode.CheckName("oblong");

            var oblong = new Oblong();

            var widthNode = GetNodeChildByName(oblongNode, "width");
            oblong.Width = GetNodeValueAsCoord(widthNode, 1);

            // Enumerable.First with a predicate throws InvalidOperationException when no child is
            // named "pt", so an oblong without points ends the call with an exception instead of
            // null.
            var pt1Node = oblongNode.Childs.First(node => node.NameIs("pt"));
            oblong.Pt1 = ConstructPtFromNode(pt1Node);

            var pt2Node = oblongNode.Childs.Last(node => node.NameIs("pt"));
            oblong.Pt2 = ConstructPtFromNode(pt2Node);

            return oblong;
        }

        /// <summary>
        /// Width and height are required, while the point, angle and fill settings are optional. An
        /// unreadable rAngle only warns.
        /// </summary>
        private Rectangle ConstructRectangleFromNode(EDIFNode rectangleNode)
        {
            rectangleNode.CheckName("rectangle");

            var rectangle = new Rectangle();
            rectangleNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("pt"))
                {
                    rectangle.Pt = ConstructPtFromNode(child);
                    return;
                }

                if (child.NameIs("width"))
                {
                    rectangle.Width = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("height"))
                {
                    rectangle.Height = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("rAngle"))
                {
                    rectangle.RAngle = GetNodeValueAsCoord(child, 1);
                    if (!rectangle.RAngle.HasValue)
                    {
                        LogWarning("Cannot read rAngle of rectangle.");  
                    }
                    return;
                }

                if (child.NameIs("outlineWidth"))
                {
                    rectangle.OutlineWidth = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("fillWidth"))
                {
                    rectangle.FillWidth = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("fillAngle"))
                {
                    rectangle.FillAngle = GetNodeValueAsCoord(child, 1);
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of node '{1}'.", child, node));
            });

            if (!rectangle.Width.HasValue || !rectangle.Height.HasValue)
            {
                return null;
            }
            return rectangle;
        }

        /// <summary>
        /// Dispatches on the node name to one of seven shape constructors. Any other name,
        /// including the dimension kinds, gives null, and each constructor can also return null for
        /// incomplete input, so callers must check the result.
        /// </summary>
        public Geometry ConstructGeometryFromNode(EDIFNode geometryNode)
        {
            if (geometryNode.NameIs("line"))
            {
                return ConstructLineFromNode(geometryNode);
            }
            else if (geometryNode.NameIs("text"))
            {
                return ConstructTextFromNode(geometryNode);
            }
            else if (geometryNode.NameIs("surface"))
            {
                return ConstructSurfaceFromNode(geometryNode);
            }
            else if (geometryNode.NameIs("circle"))
            {
                return ConstructCircleFromNode(geometryNode);
            }
            else if (geometryNode.NameIs("rectangle"))
            {
                return ConstructRectangleFromNode(geometryNode);
            }
            else if (geometryNode.NameIs("oblong"))
            {
                return ConstructOblongFromNode(geometryNode);
            }
            else if (geometryNode.NameIs("donut"))
            {
                return ConstructDonutFromNode(geometryNode);
            }
            return null;
        }

        /// <summary>
        /// Fills the fields that linear and angle dimensions share. The two public dimension
        /// constructors run it first and then check which of these fields were set.
        /// </summary>
        private void ReadDimensionFromNode(EDIFNode geometryDimensionNode, Dimension dimension)
        {
            geometryDimensionNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("arrowDir"))
                {
                    dimension.ArrowDir = StrToArrowDir(GetNodeValue(child, 1));
                    if (dimension.ArrowDir == DimArrowDir.UNKNOWN)
                    {
                        LogWarning("Cannot parse arrowDir of dimension.");
                    }
                    return;
                }

                if (child.NameIs("lineOmit"))
                {
                    dimension.LineOmit = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("text"))
                {
                    dimension.Text = ConstructDimensionTextFromNode(child);
                    if (dimension.Text == null)
                    {
                        LogWarning("Cannot parse text of dimension.");
                    }
                    return;
                }

                if (child.NameIs("beginPoint"))
                {
                    // Begin and end points live in an assistArrow child. Without one the point
                    // stays null, which makes both dimension constructors reject the dimension.
                    var assistArrowNode = GetNodeChildByName(child, "assistArrow");
                    if (assistArrowNode != null)
                    {
                        dimension.BeginPoint = ConstructAssistArrowFromNode(assistArrowNode);
                    }
                    return;
                }

                if (child.NameIs("endPoint"))
                {
                    var assistArrowNode = GetNodeChildByName(child, "assistArrow");
                    if (assistArrowNode != null)
                    {
                        dimension.EndPoint = ConstructAssistArrowFromNode(assistArrowNode);
                    }
                    return;
                }

                if (child.NameIs("termOffset"))
                {
                    dimension.TermOffset = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("measureType"))
                {
                    dimension.MeasureType = StrToMeasureType(GetNodeValue(child, 1));
                    return;
                }

                // Only the presence of hideLine matters; no value is read, and a missing node
                // leaves the field unchanged.
                if (child.NameIs("hideLine"))
                {
                    dimension.HideLine = true;
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of node '{1}'.", child, node));
            });           
        }
        
        /// <summary>
        /// Reads the dimension text fields plus base, begin and end points and an arrow. It
        /// requires BasePoint, BeginPoint, EndPoint, Str with a readable width, and Arrow. For
        /// example, a str whose text has no width child makes the whole leader text null.
        /// </summary>
        public LeaderText ConstructLeaderTextFromNode(EDIFNode leaderTextNode)
        {
            leaderTextNode.CheckName("leaderText");

            var leaderText = new LeaderText();
            leaderTextNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("textDir"))
                {
                    leaderText.TextDir = StrToDimTextDir(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("basePoint"))
                {
                    // ConstructPtFromNode accepts the null given for a missing pt child, so no
                    // guard is needed before it.
                    var ptNode = GetNodeChildByName(child, "pt");
                    leaderText.BasePoint = ConstructPtFromNode(ptNode);
                    return;
                }

                if (child.NameIs("str"))
                {
                    var textNode = GetNodeChildByName(child, "text");
                    if (textNode != null)
                    {
                        leaderText.Str = ConstructTextFromNode(textNode);
                        if (leaderText.Str == null)
                        {
                            LogWarning("Cannot parse text of dimension.");
                        }
                    }
                    else
                    {
                        LogWarning("Cannot find text of str.");
                    }
                    return;
                }

                if (child.NameIs("postStr"))
                {
                    var textNode = GetNodeChildByName(child, "text");
                    if (textNode != null)
                    {
                        leaderText.PostStr = ConstructTextFromNode(textNode);
                        if (leaderText.PostStr == null)
                        {
                            LogWarning("Cannot parse text of dimension.");
                        }
                    }
                    else
                    {
                        LogWarning("Cannot find text of postStr.");
                    }
                    return;
                }

                // Unlike str and postStr, a toleStr without a text child is skipped without a
                // warning.
                if (child.NameIs("toleStr"))
                {
                    var textNode = GetNodeChildByName(child, "text");
                    if (textNode != null)
                    {
                        leaderText.ToleStr = ConstructTextFromNode(textNode);
                    }
                    return;
                }
                
                if (child.NameIs("isRealValue"))
                {
                    leaderText.IsRealValue = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("preStrLength"))
                {
                    leaderText.PreStrLength = GetNodeValueAsInt(child, 1);
                    return;
                }

                if (child.NameIs("toleAlign"))
                {
                    leaderText.ToleAlign = StrToDimToleAlign(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("subUnit"))
                {
                    leaderText.SubUnit = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("textFrame"))
                {
                    leaderText.TextFrame = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("textFrameShape"))
                {
                    leaderText.TextFrameShape = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("justify"))
                {
                    leaderText.Justify = StrToTextJustify(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("beginPoint"))
                {
                    var ptNode = GetNodeChildByName(child, "pt");
                    leaderText.BeginPoint = ConstructPtFromNode(ptNode);
                    return;
                }

                if (child.NameIs("endPoint"))
                {
                    var ptNode = GetNodeChildByName(child, "pt");
                    leaderText.EndPoint = ConstructPtFromNode(ptNode);
                    return;
                }

                if (child.NameIs("arrowDir"))
                {
                    leaderText.ArrowDir = StrToArrowDir(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("type"))
                {
                    leaderText.Type = GetNodeValue(child, 1);
                    return;
                }

                if (child.NameIs("arrow"))
                {
                    leaderText.Arrow = ConstructArrowFromNode(child);
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of node '{1}'.", child, node));
            });
            
            if (leaderText.BasePoint == null || leaderText.BeginPoint == null || leaderText.EndPoint == null ||
                leaderText.Str == null || !leaderText.Str.Width.HasValue || leaderText.Arrow == null)
            {
                return null;
            }

            return leaderText;
        }
        
        /// <summary>
        /// Reads the same text fields as ConstructLeaderTextFromNode but without points or an
        /// arrow, and returns the object without any required-field check.
        /// </summary>
        private DimensionText ConstructDimensionTextFromNode(EDIFNode dimensionTextNode)
        {
            dimensionTextNode.CheckName("text");

            var text = new CRLib.PCB.DimensionText();
            dimensionTextNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("textDir"))
                {
                    text.TextDir = StrToDimTextDir(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("basePoint"))
                {
                    var ptNode = GetNodeChildByName(child, "pt");
                    if (ptNode != null)
                    {
                        text.BasePoint = ConstructPtFromNode(ptNode);
                    }                    
                    return;
                }

                if (child.NameIs("str"))
                {
                    var textNode = GetNodeChildByName(child, "text");
                    if (textNode != null)
                    {
                        text.Str = ConstructTextFromNode(textNode);
                        if (text.Str == null)
                        {
                            LogWarning("Cannot parse text node of dimension.");
                        }
                    }
                    else
                    {
                        LogWarning("Cannot find text of str.");
                    }
                    return;
                }

                if (child.NameIs("postStr"))
                {
                    var textNode = GetNodeChildByName(child, "text");
                    if (textNode != null)
                    {
                        text.PostStr = ConstructTextFromNode(textNode);
                        if (text.PostStr == null)
                        {
                            LogWarning("Cannot parse text node of dimension.");
                        }
                    }
                    else
                    {
                        LogWarning("Cannot find text of postStr.");
                    }
                    return;
                }

                if (child.NameIs("toleStr"))
                {
                    var textNode = GetNodeChildByName(child, "text");
                    if (textNode != null)
                    {
                        text.ToleStr = ConstructTextFromNode(textNode);
                        if (text.ToleStr == null)
                        {
                            LogWarning("Cannot parse text node of dimension.");
                        }
                    }
                    else
                    {
                        LogWarning("Cannot find text of toleStr.");
                    }
                    return;
                }
            
                if (child.NameIs("isRealValue"))
                {
                    text.IsRealValue = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("preStrLength"))
                {
                    text.PreStrLength = GetNodeValueAsInt(child, 1);
                    return;
                }

                if (child.NameIs("toleAlign"))
                {
                    text.ToleAlign = StrToDimToleAlign(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("subUnit"))
                {
                    text.SubUnit = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("textFrame"))
                {
                    text.TextFrame = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("textFrameShape"))
                {
                    text.TextFrameShape = GetNodeValueAsBool(child, 1);
                    return;
                }

                if (child.NameIs("justify"))
                {
                    text.Justify = StrToTextJustify(GetNodeValue(child, 1));
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of node '{1}'.", child, node));
            });
            return text;
        }

        /// <summary>
        /// Both the arrow point and the assist point are required; arrowShape, line length and
        /// assistOmit are optional.
        /// </summary>
        private AssistArrow ConstructAssistArrowFromNode(EDIFNode assistArrowNode)
        {
            assistArrowNode.CheckName("assistArrow");

            var arrow = new AssistArrow();
            assistArrowNode.IterateChilds((node, child) =>
            {
                if (child.NameIs("arrowShape"))
                {
                    arrow.ArrowShape = StrToDimArrowShape(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("arrowPoint"))
                {
                    var ptNode = GetNodeChildByName(child, "pt");
                    if (ptNode != null)
                    {
                        arrow.ArrowPoint = ConstructPtFromNode(ptNode);
                    }
                    return;
                }

                if (child.NameIs("arrowLineLength"))
                {
                    arrow.ArrowLineLength = GetNodeValueAsCoord(child, 1);
                    return;
                }

                if (child.NameIs("assistPoint"))
                {
                    var ptNode = GetNodeChildByName(child, "pt");
                    if (ptNode != null)
                    {
                        arrow.AssistPoint = ConstructPtFromNode(ptNode);
                    }
                    return;
                }

                if (child.NameIs("assistOmit"))
                {
                    arrow.AssistOmit = GetNodeValueAsBool(child, 1);
                    return;
                }
                
                LogWarning(string.Format("Unknown child '{0}' of node '{1}'.", child, node));
            });

            if (arrow.ArrowPoint == null || arrow.AssistPoint == null)
            {
                return null;
            }
            return arrow;
        }

        /// <summary>
        /// Only the arrow point is required. A missing pt child gives null through
        /// ConstructPtFromNode and so rejects the arrow.
        /// </summary>
        private Arrow ConstructArrowFromNode(EDIFNode arrowNode)
        {
            arrowNode.CheckName("arrow");

            var arrow = new Arrow();
            arrowNode.IterateChilds((node, child) =>
            {                
                if (child.NameIs("arrowShape"))
                {
                    arrow.ArrowShape = StrToDimArrowShape(GetNodeValue(child, 1));
                    return;
                }

                if (child.NameIs("arrowPoint"))
                {
                    var ptNode = GetNodeChildByName(child, "pt");
                    arrow.ArrowPoint = ConstructPtFromNode(ptNode);
                    return;
                }

                if (child.NameIs("arrowLineLength"))
                {
                    arrow.ArrowLineLength = GetNodeValueAsCoord(child, 1);
                    return;
                }

                LogWarning(string.Format("Unknown child '{0}' of node '{1}'.", child, node));
            });

            if (arrow.ArrowPoint == null)
            {
                return null;
            }
            return arrow;
        }

        /// <summary>
        /// Fills the shared fields, then rejects the dimension unless both assist arrows were built
        /// with both of their points.
        /// </summary>
        public LinearDimension ConstructLinearDimensionFromNode(EDIFNode geometryDimensionNode)
        {
            geometryDimensionNode.CheckName("linearDimension");

            var linearDimension = new CRLib.PCB.LinearDimension();
            ReadDimensionFromNode(geometryDimensionNode, linearDimension);
                        
            if (linearDimension.BeginPoint == null || linearDimension.EndPoint == null)
            {
                return null;
            }
            return linearDimension;
        }

        public AngleDimension ConstructAngleDimensionFromNode(EDIFNode geometryDimensionNode)
        {
            geometryDimensionNode.CheckName("angleDimension");

            var angleDimension = new CRLib.PCB.AngleDimension();
            ReadDimensionFromNode(geometryDimensionNode, angleDimension);
            
            if (angleDimension.BeginPoint == null || angleDimension.EndPoint == null)
            {
                return null;
            }

            // On top of the begin and end check, an angle dimension also needs GetBasePoint to
            // return a point.
            if (angleDimension.GetBasePoint() == null)
            {
                return null;
            }

            return angleDimension;
        }
    }
}
