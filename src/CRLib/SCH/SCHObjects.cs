/*
 * Models schematic data in memory: tagged primitives such as nets, ports, instances, pages, views
 * and figure groups, and the collections that hold them. Dictionary-based lists key items by Name.
 * Their Add(item) returns false rather than throwing for a null item, a null or empty name or a
 * duplicate key, and only the property list lower-cases its keys. List-based collections are
 * searched linearly with FirstOrDefault. Pages, port implementations and views receive their
 * parent view or cell in the constructor. The net types find the path point, path or net nearest
 * to a location by measuring distances over every PathGeometry in each net's Figure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SDKImporter;

namespace CRLib.SCH
{
    #region Common

    #region Bases
    /// <summary>
    /// Base class for schematics objects.
    /// </summary>
    internal abstract class SCHPrimitive
    {
        /// <summary>
        /// Identifier passed to the constructor. SCHFigureGroupList.FindByTag matches on it, and
        /// SCHFigureGroupList.Add overwrites it on an existing group.
        /// </summary>
        public int Tag { get; set; }

        /// <summary>
        /// The dictionary-based lists key on this, so their Add(item) refuses an item whose Name is
        /// null or empty.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Example: an SCHNet named N1 with tag 5 gives "CRLib.SCH.SCHNet N1 (tag: 5)", since
        /// GetType().ToString() is the namespace-qualified type name.
        /// </summary>
        public override string ToString()
        {
            string typeName = GetType().ToString();
            return String.Format("{0} {1} (tag: {2})", typeName, Name, Tag);
        }

        /// <summary>
        /// Every subclass passes its tag through here; the parameterless SCHFigureGroup constructor
        /// passes 0.
        /// </summary>
        protected SCHPrimitive(int tag)
        {
            Tag = tag;
        }
    }
    #endregion

    #region Graphical

    /// <summary>
    /// Adds a figure group and a justification to the Origin and Orientation kept by Display.
    /// </summary>
    internal class StringDisplay : Display
    {
        public SCHFigureGroup FigureGroup { get; set; }

        public SchTextJustify Justify { get; set; }

        /// <summary>
        /// FigureGroup must be non-null, since SCHFigureGroup.DeepCopy is an instance call, and the
        /// copied group keeps the original Tag. Justify and Orientation are assigned directly.
        /// </summary>
        public StringDisplay DeepCopy()
        {
            StringDisplay newInst = new StringDisplay();
            newInst.FigureGroup = FigureGroup.DeepCopy();
            newInst.Origin = Origin.DeepCopy();
            newInst.Justify = Justify;
            newInst.Orientation = Orientation;
            return newInst;
        }
    }

    #endregion

    #region Property

    /// <summary>
    /// A named text value, shown on the sheet when StringDisplay is set.
    /// </summary>
    internal class SCHProperty
    {
        /// <summary>
        /// Set once by the constructor; SCHPropertyList keys the property on the lower-cased form
        /// of this name.
        /// </summary>
        public string Name { get; private set; }

        public string Value { get; set; }

        public StringDisplay StringDisplay { get; set; }

        public SCHProperty(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// <see cref="SCHProperty"/> list where items are indexed by their lower-case name.
    /// </summary>
    internal class SCHPropertyList : Dictionary<string, SCHProperty>
    {
        #region Methods
        /// <summary>
        /// Returns normalized name.
        /// </summary>
        private string NormalizeName(string name)
        {
            // ToLower follows the current culture's casing rules. Null stays null, so
            // FindByName(null) passes a null key to TryGetValue, which throws
            // ArgumentNullException.
            return name == null ? null : name.ToLower();
        }

        /// <summary>
        /// Adds a property. The value is stored with normalized index.
        /// Updating the value already in list is not possible.
        /// </summary>
        /// <param name="property">Property to insert.</param>
        /// <returns>True if property is successfully added.</returns>
        public bool Add(SCHProperty property)
        {
            // Returns false instead of throwing for a null property or a null or empty name.
            if (property == null || String.IsNullOrEmpty(property.Name))
                return false;

            string key = NormalizeName(property.Name);
            // Names that differ only in case share one key: adding "Comp" after "comp" returns
            // false and keeps the first property and its value.
            if (ContainsKey(key))
                return false;

            // Resolves to the inherited Dictionary.Add(key, value). The ContainsKey check above
            // keeps it from throwing on a duplicate key.
            Add(key, property);
            return true;
        }

        /// <summary>
        /// Finds a property with specified name.
        /// </summary>
        /// <param name="name">Property name. The name is compared case-insensitively.</param>
        /// <returns>The property or null if nothing found.</returns>
        public SCHProperty FindByName(string name)
        {
            SCHProperty value;
            // The name is lower-cased the same way as on Add, so FindByName("CLASS") finds a
            // property added as "Class".
            return TryGetValue(NormalizeName(name), out value) ? value : null;
        }
        #endregion
    }
    #endregion

    #region Net

    /// <summary>
    /// A connection on a page, drawn by the geometries of Figure. It counts as a bus when Array has
    /// a value and as a wire otherwise.
    /// </summary>
    internal class SCHNet : SCHPrimitive
    {
        public string Rename { get; set; }

        public StringDisplay RenameDisplay { get; set; }

        public SCHFigure Figure { get; set; }

        /// <summary>
        /// Joined and JoinedList are created empty by the constructor and cannot be replaced from
        /// outside, so callers fill them in place.
        /// </summary>
        public SCHNetJoinPairList Joined { get; private set; }

        public List<SCHNetJoinPairList> JoinedList { get; private set; }

        public SCHPropertyList Properties { get; private set; }

        public int? Array { get; set; }

        #region Methods
        /// <summary>
        /// Any value of Array, 0 included, makes this a bus; IsWire is its exact negation.
        /// </summary>
        public bool IsBus()
        {
            return Array != null;
        }

        public bool IsWire()
        {
            return !IsBus();
        }

        public SCHNet(int tag)
            : base(tag)
		{
            Properties = new SCHPropertyList();
            Joined = new SCHNetJoinPairList();
            JoinedList = new List<SCHNetJoinPairList>();
        }

        /// <summary>
        /// Finds the point of Figure closest to portLocation. The candidates are each path's start
        /// and finish points, plus the perpendicular foot on each segment between consecutive
        /// PointList entries when that foot falls on the segment. Figure must be set and every
        /// geometry must be a PathGeometry, since Cast throws InvalidCastException otherwise.
        /// Returns null when there is no candidate.
        /// </summary>
        public Pt FindNearestJoinPoint(Pt portLocation)
        {

            Pt resultPoint = null;
            // Starting at Double.MaxValue lets the first candidate win. The strict comparison
            // keeps the earlier of two equally near candidates.
            double minDistance = Double.MaxValue;
            foreach (PathGeometry resultPath in Figure.Geometries.Cast<PathGeometry>())
            {
                Pt p1 = resultPath.StartPoint();
                Pt p2 = resultPath.FinishPoint();
                // A path whose start or finish is null adds no end-point candidate for that end.
                if (p1 != null)
                {
                    double distance = SDKImporter.Common.Geometry.GeometryUtils.GetDistanceBetweenPoints(p1, portLocation);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        resultPoint = p1;
                    }
                }
                if (p2 != null)
                {
                    double distance = SDKImporter.Common.Geometry.GeometryUtils.GetDistanceBetweenPoints(p2, portLocation);
                    if (distance < minDistance)
                    {
                        minDistance = distance;
                        resultPoint = p2;
                    }
                }

                // prevPoint walks PointList in pairs, so n points give n−1 segments; the first
                // point only seeds prevPoint.
                Pt prevPoint = null;
                foreach (Pt currentPoint in resultPath.PointList)
                {
                    if (prevPoint == null)
                    {
                        prevPoint = currentPoint;
                    }
                    else
                    {
                        // A null result, or a foot on the line past either end of the segment,
                        // adds no candidate.
                        Pt point = SDKImporter.Zuken.CR5000.SCH.SchematicsUtils.GetPerpendicularFromPtToLine(prevPoint, currentPoint, portLocation);
                        // The dot product of the vectors from the foot to both segment ends is ≤ 0
                        // only when the foot lies between them, ends included. For segment
                        // (0,0)–(10,0) and port (4,3), foot (4,0) gives 4×(−6) = −24 and a
                        // distance of 3. For port (12,3), foot (12,0) gives 12×2 = 24 and is
                        // dropped.
                        if (point != null && (point.X - prevPoint.X) * (point.X - currentPoint.X) + (point.Y - prevPoint.Y) * (point.Y - currentPoint.Y) <= 0)
                        {
                            double distance = SDKImporter.Common.Geometry.GeometryUtils.GetDistanceBetweenPoints(point, portLocation);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                resultPoint = point;
                            }
                        }
                        // Advances on every pair, whether or not the segment added a candidate.
                        prevPoint = currentPoint;
                    }
                }
            }

            return resultPoint;
        }
		#endregion
    }

    /// <summary>
    /// Names a port and, optionally, the instance it belongs to.
    /// </summary>
    internal class SCHNetJoinPair
    {
        public string PortRef { get; set; }

        public string InstanceRef { get; set; }
      
        /// <summary>
        /// With PortRef A and InstanceRef U1 this gives "Port: A  instance: U1." with two spaces.
        /// With a null InstanceRef it gives "Port: A .".
        /// </summary>
        public override string ToString()
        {
            return String.Format("Port: {0} {1}.", PortRef, 
                (InstanceRef != null) ? (" instance: " + InstanceRef) : "");
        }
    }

    internal class SCHNetJoinPairList : List<SCHNetJoinPair>
    {
    }

    /// <summary>
    /// These searches look only at path start and finish points, not at points inside segments as
    /// SCHNet.FindNearestJoinPoint does.
    /// </summary>
    internal class SCHNetList : List<SCHNet>
    {
        /// <summary>
        /// Returns the start or finish point nearest to portLocation over every path of every net,
        /// and through nearestPath the path it came from. Both stay null when the list is empty or
        /// no path has an end point. Every net needs a Figure whose geometries are all
        /// PathGeometry.
        /// </summary>
        public Pt FindNearestJoinPoint(Pt portLocation, out PathGeometry nearestPath)
        {
            Pt resultPoint = null;
            double minDistance = Double.MaxValue;
            // An out parameter must be assigned on every return path, so it is cleared before the
            // loop.
            nearestPath = null;
            foreach (SCHNet net in this)
            {
                foreach (PathGeometry resultPath in net.Figure.Geometries.Cast<PathGeometry>())
                {
                    Pt p1 = resultPath.StartPoint();
                    Pt p2 = resultPath.FinishPoint();
                    if (p1 != null)
                    {
                        double distance = SDKImporter.Common.Geometry.GeometryUtils.GetDistanceBetweenPoints(p1, portLocation);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            resultPoint = p1;
                            // Set together with resultPoint so that both always describe the same
                            // candidate.
                            nearestPath = resultPath;
                        }
                    }
                    if (p2 != null)
                    {
                        double distance = SDKImporter.Common.Geometry.GeometryUtils.GetDistanceBetweenPoints(p2, portLocation);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            resultPoint = p2;
                            nearestPath = resultPath;
                        }
                    }
                }
            }

            return resultPoint;
        }

        /// <summary>
        /// Returns the net that owns the path end point nearest to location, with no distance
        /// limit. It returns null only when no net has an end point. On equal distances the earlier
        /// net in the list is kept.
        /// </summary>
        public SCHNet FindNetByPoint(Pt location)
        {
            SCHNet resultNet = null;
            double minDistance = Double.MaxValue;
            foreach (SCHNet net in this)
            {                
                foreach (PathGeometry path in net.Figure.Geometries.Cast<PathGeometry>())
                {
                    Pt p1 = path.StartPoint();
                    Pt p2 = path.FinishPoint();
                    if (p1 != null)
                    {
                        double distance = SDKImporter.Common.Geometry.GeometryUtils.GetDistanceBetweenPoints(p1, location);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            resultNet = net;
                        }
                    }
                    if (p2 != null)
                    {
                        double distance = SDKImporter.Common.Geometry.GeometryUtils.GetDistanceBetweenPoints(p2, location);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            resultNet = net;
                        }
                    }
                }
            }

            return resultNet;
        }
    }

    #endregion

    /// <summary>
    /// A tagged, named connector with an optional rename and an optional Array value; views keep
    /// them in OffPageConnectors.
    /// </summary>
    internal class SCHOffPageConnector : SCHPrimitive
    {
        public string Rename { get; set; }

        public int? Array { get; set; }

        public SCHOffPageConnector(int tag)
            : base(tag)
        {
        }
    }

	internal class SCHOffPageConnectorList : List<SCHOffPageConnector>
    {
        /// <summary>
        /// Linear search using SameText on each connector's Name; returns the first match in list
        /// order, or null.
        /// </summary>
        public SCHOffPageConnector FindByName(string name)
        {
            return this.FirstOrDefault(connector => connector.Name.SameText(name));
        }
    }

    #region Pages
    /// <summary>
    /// Page of a view. Its instances, port implementations, nets and comment graphics are created
    /// empty here and cannot be replaced from outside.
    /// </summary>
    internal class SCHPage : SCHPrimitive
    {
        public PageSize PageSize { get; set; }

        public SCHInstanceList Instances { get; private set; }

        public SCHPortImplementationList PortImplementations { get; private set; }

        public SCHNetList Nets { get; private set; }

        /// <summary>
        /// Fixed by the constructor; UniqueName reads the cell name through it.
        /// </summary>
        public SCHView ParentView { get; private set; }

        public SCHInstance TemplateInstance { get; set; }

        public SCHCommentGraphicsList CommentGraphics { get; private set; }

        #region Creation
        public SCHPage(int tag, SCHView parentView)
            : base(tag)
        {
            Instances = new SCHInstanceList();
            PortImplementations = new SCHPortImplementationList();
            Nets = new SCHNetList();
            CommentGraphics = new SCHCommentGraphicsList();
            ParentView = parentView;
        }
        #endregion

        /// <summary>
        /// Example: cell CPU and page 2 give CPU_page_2. ParentView and its Cell must be non-null
        /// when this is read.
        /// </summary>
        public string UniqueName
        {
            get
            {
                return String.Format("{0}_page_{1}", ParentView.Cell.Name, Name);
            }
        }
    }
    #endregion

    #region Port implementations and instances
    /// <summary>
    /// A port defined on a view; it is a bus port when Array has any value, 0 included.
    /// </summary>
    internal class SCHPort : SCHPrimitive
    {
        public string Rename { get; set; }

        public string Designator { get; set; }

        public SchPortDirection Direction { get; set; }

        public SCHPropertyList Properties { get; private set; }

        public int? Array { get; set; }

        #region Methods
        public bool IsBusPort()
        {
            return Array != null;
        }
        #endregion

        #region Creation
        public SCHPort(int tag)
            : base(tag)
		{
            Properties = new SCHPropertyList();
        }
        #endregion
    }

    /// <summary>
    /// Links a port definition (Port) and, when set, an instance to a connect location, along with
    /// how its name, keyword and properties are displayed. View is fixed by the constructor;
    /// ParentPage is set separately.
    /// </summary>
    internal class SCHPortImplementation
    {
        public string Name { get; set; }

        public StringDisplay NameDisplay { get; set; }

        public string Keyword { get; set; }

        public StringDisplay KeywordDisplay { get; set; }

        /// <summary>
        /// Created empty by the constructor and not replaceable from outside; callers add entries
        /// to this list.
        /// </summary>
        public PropertyDisplayListy PropertyDisplays { get; private set; }

        public Pt ConnectLocation { get; set; }

        public SCHPort Port { get; set; }

        public SCHInstance Instance { get; set; }

        public SCHView View { get; private set; }

        public SCHPage ParentPage { get; set; }

        #region Creation
        public SCHPortImplementation(SCHView view)
        {
            View = view;
            PropertyDisplays = new PropertyDisplayListy();
        }
        #endregion
    }

    /// <summary>
    /// Port on an instance, keyed by Name in SCHPortInstanceList. The constructor sets the name and
    /// fixes the port implementation it refers to.
    /// </summary>
    internal class SCHPortInstance : SCHPrimitive
    {
        public string Designator { get; set; }

        public StringDisplay DesignatorDisplay { get; set; }

        public SCHPropertyList Properties { get; private set; }

        public SCHPortImplementation PortImplementation { get; private set; }

        #region Creation
        public SCHPortInstance(int tag, string name, SCHPortImplementation portImplementation) :
            base(tag)
        {
            Name = name;
            PortImplementation = portImplementation;
            Properties = new SCHPropertyList();
        }
        #endregion
    }

    /// <summary>
    /// <see cref="SCHPort"/> list where items are indexed by their name.
    /// </summary>
    internal class SCHPortList : Dictionary<string, SCHPort>
    {
        #region Methods
        /// <summary>
        /// Adds a port.
        /// </summary>
        /// <param name="port">Port to insert.</param>
        /// <returns>True if port is successfully added.</returns>
        public bool Add(SCHPort port)
        {
            // Same rules as SCHPropertyList.Add, except that the key is Name exactly as given, so
            // ports A and a are distinct.
            if (port == null || String.IsNullOrEmpty(port.Name))
                return false;

            if (ContainsKey(port.Name))
                return false;

            Add(port.Name, port);
            return true;
        }

        /// <summary>
        /// Finds a port with specified name.
        /// </summary>
        /// <param name="name">Port renamed name. The name must be exact including all spaces and case.</param>
        /// <returns>The port or null if nothing found.</returns>
        public SCHPort FindByName(string name)
        {
            SCHPort value;
            // A null name reaches TryGetValue, which throws ArgumentNullException for a null key.
            return TryGetValue(name, out value) ? value : null;
        }

        #endregion
    }

    internal class SCHPortImplementationList : List<SCHPortImplementation>
    {
        /// <summary>
        /// Compares with ==, an ordinal, case-sensitive test. The list may hold several entries
        /// with one name, and the first in list order is returned.
        /// </summary>
        public SCHPortImplementation FindByName(string name)
        {
            return this.FirstOrDefault(port => (port.Name == name));
        }
    }

    /// <summary>
    /// <see cref="SCHPortInstance"/> list where items are indexed by their name.
    /// </summary>
    internal class SCHPortInstanceList : Dictionary<string, SCHPortInstance>
    {
        #region Methods
        /// <summary>
        /// Adds a port.
        /// </summary>
        /// <param name="port">Port to insert.</param>
        /// <returns>True if port is successfully added.</returns>
        public bool Add(SCHPortInstance port)
        {
            if (port == null || String.IsNullOrEmpty(port.Name))
                return false;

            // A second port instance with the same name returns false, and the first one stays.
            if (ContainsKey(port.Name))
                return false;

            Add(port.Name, port);
            return true;
        }

        /// <summary>
        /// Finds a port with specified name.
        /// </summary>
        /// <param name="name">Port renamed name. The name must be exact including all spaces and case.</param>
        /// <returns>The port or null if nothing found.</returns>
        public SCHPortInstance FindByName(string name)
        {
            SCHPortInstance value;
            return TryGetValue(name, out value) ? value : null;
        }

        #endregion
    }
    #endregion

    #region Instances
    internal class SCHInstance : SCHPrimitive
    {
        /// <summary>
        /// Cache for ComponentName; null means not yet computed.
        /// </summary>
        private string componentName;

        public string Rename { get; set; }

        public SCHView View { get; set; }

        public Transform Transform { get; set; }

        public SCHPropertyList Properties { get; private set; }

        public string Designator { get; set; }

        public StringDisplay DesignatorDisplay { get; set; }

        public SCHPortInstanceList PortInstances { get; private set; }

        public SCHPortImplementation ParentPort { get; set; }

        /// <summary>
        /// Built on first read from the properties comp and class, which are found
        /// case-insensitively. Comp R10K with class RES gives RES-R10K, comp alone gives R10K, and
        /// no comp gives an empty string. The value is cached, so later changes to those properties
        /// are not seen.
        /// </summary>
        public string ComponentName
        {
            get
            {
                if (componentName == null)
                {
                    // Assigned before the lookups so that a missing comp property still leaves a
                    // cached empty result.
                    componentName = String.Empty;
                    SCHProperty prop = Properties.FindByName("comp");
                    if (prop == null)
                        return componentName;
                    componentName = prop.Value;
                    SCHProperty classProp = Properties.FindByName("class");
                    if (classProp == null)
                        return componentName;
                    componentName = classProp.Value + "-" + prop.Value;
                }
                return componentName;
            }
        }

        public SCHInstance(int tag)
            :
            base(tag)
        {
            Properties = new SCHPropertyList();
            PortInstances = new SCHPortInstanceList();
        }
    }

    internal class SCHInstanceList : List<SCHInstance>
    { }
    #endregion

    /// <summary>
    /// Pairs a property name with the StringDisplay used to show it.
    /// </summary>
    internal class PropertyDisplay
    {
        public string PropertyName { get; set; }

        public StringDisplay Display { get; set; }
    }

    internal class PropertyDisplayListy : List<PropertyDisplay>
    {
    }

    internal class SCHAnnotate
    {
        public string Value { get; set; }

        public StringDisplay StringDisplay { get; set; }
        
        #region Methods
        /// <summary>
        /// Example: Value NOTE with no StringDisplay gives NOTE; with one it appends a space and
        /// the Origin in parentheses.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}{1}", Value, StringDisplay != null ? " (" + StringDisplay.Origin + ")" : "");
        }
        #endregion
    }

    internal class SCHAnnotateList : List<SCHAnnotate>
    { }

    /// <summary>
    /// Holds comment content: properties, annotation texts and figures, each list created empty by
    /// the constructor.
    /// </summary>
    internal class SCHCommentGraphics
    {
        public SCHPropertyList Properties { get; private set; }

        public SCHAnnotateList Annotates { get; private set; }

        public SCHFigureList Figures { get; private set; }

        #region Creation
        public SCHCommentGraphics()
        {
			Properties = new SCHPropertyList();
            Annotates = new SCHAnnotateList();
			Figures = new SCHFigureList();
		}
        #endregion
    }

    internal class SCHCommentGraphicsList : List<SCHCommentGraphics>
    { }
    #endregion

    #region SCH
    /// <summary>
    /// Drawing settings that SCHFigureGroupList finds by tag, name or type. Figures and string
    /// displays refer to one.
    /// </summary>
    internal class SCHFigureGroup : SCHPrimitive
    {
        public int GroupNo { get; set; }

        public SchFigureGroupType FigureGroupType { get; set; }

        public int? TextHeight { get; set; }

        public bool? Visible { get; set; }

        public int? Color { get; set; }

        public int? PathWidth { get; set; }

        /// <summary>
        /// Tag and GroupNo are both 0 here.
        /// </summary>
        public SCHFigureGroup()
            : base(0)
        {
        }

        public SCHFigureGroup(int tag, int groupNo)
            : base(tag)
        {
            GroupNo = groupNo;
        }

        #region Methods
        public SCHFigureGroup DeepCopy()
        {
            // Keeps the same Tag, so the copy and the original can both be found by FindByTag.
            // Every other field is a value type, nullable or a string, so the copy is fully
            // independent of the original.
            SCHFigureGroup newInst = new SCHFigureGroup(Tag, GroupNo);
            newInst.Name = Name;
            newInst.FigureGroupType = FigureGroupType;
            newInst.TextHeight = TextHeight;
            newInst.Visible = Visible;
            newInst.Color = Color;
            newInst.PathWidth = PathWidth;
            return newInst;
        }
        #endregion
    }

    /// <summary>
    /// A list of figure groups, kept unique by name using SameText, or by group type for groups
    /// without a name.
    /// </summary>
    internal class SCHFigureGroupList : List<SCHFigureGroup>
    {
        /// <summary>
        /// Adds a group if it is not already added.
        /// If group already exist - replace it with added one.
        /// </summary>
        /// <param name="figureGroup"></param>
        public new void Add(SCHFigureGroup figureGroup)
        {
            // On a match, the existing object is updated in place, not swapped out.
            // References already held to it stay valid and see the new values.
            SCHFigureGroup figure = figureGroup.Name != null
                ? FindByName(figureGroup.Name)
                : this.FirstOrDefault(item => item.Name == null && item.FigureGroupType == figureGroup.FigureGroupType);
            // figureGroup must be non-null, as its Name is read first. Because Add hides List.Add
            // with new, a call through a List<SCHFigureGroup> reference appends without this
            // check.
            if (figure == null)
                base.Add(figureGroup);
            else
            {
                // Name is not copied. A named match already agrees by SameText and an unnamed
                // match is null on both sides, so the stored spelling stays. The Tag is replaced,
                // so FindByTag finds this group only under the new tag.
                figure.Tag = figureGroup.Tag;
                figure.GroupNo = figureGroup.GroupNo;
                figure.FigureGroupType = figureGroup.FigureGroupType;
                figure.TextHeight = figureGroup.TextHeight;
                figure.Visible = figureGroup.Visible;
                figure.Color = figureGroup.Color;
                figure.PathWidth = figureGroup.PathWidth;
            }
        }

        public SCHFigureGroup FindByName(string name)
        {
            // Returns the first group in list order whose Name matches by SameText.
            return this.FirstOrDefault(item => item.Name.SameText(name));
        }
        
        public SCHFigureGroup FindByTag(int tag)
        {
            // Add never checks tags, so several groups may share one; the first in list order is
            // returned.
            return this.FirstOrDefault(item => item.Tag == tag);
        }

        /// <summary>
        /// Returns the first group of this type, or null.
        /// </summary>
        public SCHFigureGroup FindByGroupType(SchFigureGroupType type)
        {
            return this.FirstOrDefault(item => item.FigureGroupType == type);
        }
    }

    /// <summary>
    /// Zuken schematics view object base type.
    /// </summary>
    internal class SCHView : SCHPrimitive
    {
        public SchViewType ViewType { get; set; }

        /// <summary>
        /// Ports, Properties, Pages and OffPageConnectors are all created empty by the constructor
        /// and cannot be replaced from outside.
        /// </summary>
        public SCHPortList Ports { get; private set; }

        public SCHPropertyList Properties { get; private set; }

        public SCHSymbol Symbol { get; set; }

        public SCHPageList Pages { get; private set; }

        public SCHOffPageConnectorList OffPageConnectors { get; private set; }

        /// <summary>
        /// Owning cell, fixed by the constructor; SCHPage.UniqueName reads its Name.
        /// </summary>
        public SCHCell Cell { get; private set; }

        #region Creation
        /// <summary>
        /// Initializes a new <see cref="SCHView"/> instance.
        /// </summary>
        /// <param name="name">View name.</param>
        /// <param name="tag">Tag number who is identifie the view object.</param>
        /// <param name="cell">View parent cell.</param>
        public SCHView(string name, int tag, SCHCell cell)
            : base(tag)
        {
            Name = name;
            Ports = new SCHPortList();
            Properties = new SCHPropertyList();
            Pages = new SCHPageList();
            OffPageConnectors = new SCHOffPageConnectorList();
            Cell = cell;
        }
        #endregion
    }

    /// <summary>
    /// Views keyed by exact name, with the same Add rules as SCHPortList. FindByName(null) throws
    /// ArgumentNullException from TryGetValue.
    /// </summary>
    internal class SCHViewList : Dictionary<string, SCHView>
    {
        /// <summary>
        /// Adds a view.
        /// </summary>
        /// <param name="view">View to insert.</param>
        /// <returns>True if view is successfully added.</returns>
        public bool Add(SCHView view)
        {
            if (view == null || String.IsNullOrEmpty(view.Name))
                return false;

            if (ContainsKey(view.Name))
                return false;

            Add(view.Name, view);
            return true;
        }

        /// <summary>
        /// Finds a view with specified name.
        /// </summary>
        /// <param name="name">View name. The name must be exact including all spaces and case.</param>
        /// <returns>The view or null if nothing found.</returns>
        public SCHView FindByName(string name)
        {
            SCHView value;
            return TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Get added default view.
        /// </summary>
        public SCHView Default()
        {
            // Returns the first view the dictionary enumerates, or null when it is empty.
            // Dictionary does not document its enumeration order, so which view comes first is not
            // fixed by contract.
            return Values.FirstOrDefault();
        }
    }
    #endregion

}
