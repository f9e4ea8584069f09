/*
 * Serves as the shared base for builders that read a parsed EDIF node tree into a Document. A
 * subclass implements Build and walks nodes with the child-lookup and value helpers. Those helpers
 * turn text tokens into coordinates, booleans and enum members, and the builder logs through the
 * document. Each node handled is passed to NodeProcessed, which raises OnProgress with the root
 * node's Tag as the total and the highest tag seen so far as the amount done. A handler can set
 * Cancel, which latches NeedToCancel for the subclass to poll. The constructor reads
 * Document.SrcFileName to open a log section, so the document must be ready before the builder is
 * made.
 */
using System;
using System.Globalization;
using System.Linq;
using CRLib;
using CRLib.PCB;
using EDIF;
using SDKImporter.Common;
using StrUtils = SDKImporter.Common.Utils;

namespace SDKImporter.Zuken.CR5000
{
    abstract class DocumentBuilder
    {
        /// <summary>
        /// Highest node Tag reported so far; it only grows, so revisiting a node or reaching one
        /// with a smaller tag raises no progress event.
        /// </summary>
        private int lastProcessedNodeTag = 0;

        /// <summary>
        /// With NumberStyles.Currency, double.TryParse takes its decimal mark from
        /// CurrencyDecimalSeparator, so "." is the decimal mark whatever the machine's culture is.
        /// </summary>
        private static readonly NumberFormatInfo format = new NumberFormatInfo
        {
        	CurrencyDecimalSeparator = "."
        };

        /// <summary>
        /// Latched cancel request: once any progress handler sets Cancel, this stays true for the
        /// rest of this builder's life.
        /// </summary>
        private bool needToCancel = false;

        /// <summary>
        /// Implemented by each concrete builder to fill Document from RootNode; the controller
        /// links a design rules document to a board only when this returns true.
        /// </summary>
        public abstract bool Build();

        protected DocumentBuilder(Document document, EDIFNode rootNode)
        {
            this.Document = document;
            this.RootNode = rootNode;
            this.Document.AddLogSection(String.Format("Analyze Document from - {0}", Document.SrcFileName));
        }

        public Document Document { get; private set; }
        protected EDIFNode RootNode { get; private set; }

        protected void LogError(string message)
        {
            Document.LogError(message);
        }

        protected void LogWarning(string message)
        {
            Document.LogWarning(message);
        }

        protected void LogEvent(string message)
        {
            Document.LogEvent(message);
        }

        /// <summary>
        /// Condition.Check rejects a null node; otherwise this returns whatever EDIFNode.GetValue
        /// gives for the index, which defaults to 1.
        /// </summary>
        protected string GetNodeValue(EDIFNode node, int index = 1)
        {
            Condition.Check(node != null, "Node not assigned.");
            return node.GetValue(index);
        }

        /// <summary>
        /// Performs the same null check and lookup as GetNodeValue.
        /// </summary>
        protected string GetNodeValueOrNull(EDIFNode node, int index = 1)
        {
            Condition.Check(node != null, "Node not assigned.");
            return node.GetValue(index);
        }

        /// <summary>
        /// Passes a parsed integer through unchanged and gives null when GetValueInt yields no
        /// value.
        /// </summary>
        protected int? GetNodeValueAsInt(EDIFNode node, int index = 1)
        {
            Condition.Check(node != null, "Node not assigned.");
            var value = node.GetValueInt(index);
            if (value.HasValue)
            {
                return value.Value;
            }

            return null;
        }

        /// <summary>
        /// A missing or empty token and any text TryParse rejects both give null, never an
        /// exception. For example "12.5" gives 12.5 and "-0.25" gives -0.25. Because the Currency
        /// style accepts parentheses for negatives, "(3)" gives -3.
        /// </summary>
        public double? GetNodeValueAsCoord(EDIFNode node, int index = 1)
        {
            string s = GetNodeValue(node, index);
            if (String.IsNullOrEmpty(s))
            {
                return null;
            }

            double result;
        
        #pragma warning disable 618
            if (double.TryParse(s, NumberStyles.Currency, format, out result))
        #pragma warning restore 618
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Matches the token against TRUE/YES/ON, then FALSE/NO/OFF, through SameText. A token in
        /// neither set, including a missing one, also yields false, so callers never receive null
        /// from this method.
        /// </summary>
        protected bool? GetNodeValueAsBool(EDIFNode node, int index = 1)
        {
            string s = GetNodeValue(node, index);
            if (StrUtils.SameText(s, "TRUE") || StrUtils.SameText(s, "YES") || StrUtils.SameText(s, "ON"))
            {
                return true;
            }

            if (StrUtils.SameText(s, "FALSE") || StrUtils.SameText(s, "NO") || StrUtils.SameText(s, "OFF"))
            {
                return false;
            }

            return false;
        }
                
        /// <summary>
        /// With the default index of -1, the first child carrying the name is returned, whether
        /// there is one match or several. A non-negative index selects that match in order and
        /// gives null when it is past the end, and no match at all gives null. For example, with
        /// three "layer" children, index 1 gives the second and index 5 gives null.
        /// </summary>
        public EDIFNode GetNodeChildByName(EDIFNode node, string name = null, int index = -1)
        {
            Condition.Check(node != null, "Node not assigned.");
            var childNodes = node.FindChildrenByName(name);

            if (!childNodes.Any())
            {
                return null;
            }

            // Testing Count before Single keeps Single from throwing when several children share
            // the name.
            if (index == -1 && childNodes.Count() > 1)
            {
                return childNodes.First();
            }

            if (index == -1)
            {
                return childNodes.Single();
            }

            return childNodes.ElementAtOrDefault(index);            
        }   

        /// <summary>
        /// Gives the same result as GetNodeChildByName with its default index: the first match or
        /// null.
        /// </summary>
        public EDIFNode GetNodeChildByNameOrNull(EDIFNode node, string name)
        {
            Condition.Check(node != null, "Node not assigned.");
            var childNodes = node.FindChildrenByName(name);
            
            if (!childNodes.Any())
            {
                return null;
            }

            if (childNodes.Count() > 1)
            {
                return childNodes.First();
            }

            return childNodes.Single();             
        }

        /// <summary>
        /// Returns the first child of any name, or null for a node without children.
        /// </summary>
        public EDIFNode GetNodeSingleChild(EDIFNode node)
        {
            Condition.Check(node != null, "Node not assigned.");
            var childNodes = node.Childs;

            if (!childNodes.Any())
            {
                return null;
            }

            if (childNodes.Count() > 1)
            {
                return childNodes.First();
            }

            return childNodes.Single();
        }

        /// <summary>
        /// Reads the value from the first child with that name; a missing child gives null rather
        /// than an error.
        /// </summary>
        public string GetNodeChildValue(EDIFNode node, string childName, int valueIndex = 1)
        {
            Condition.Check(node != null, "Node not assigned.");
            EDIFNode childNode = GetNodeChildByName(node, childName);
            if (childNode != null)
            {
                return GetNodeValue(childNode, valueIndex);
            }
            return null;
        }

        /// <summary>
        /// Raised from NodeProcessed whenever a node with a higher Tag than any before is
        /// processed; the controller hooks a StatusHolder here.
        /// </summary>
        public event ProgressDelegate OnProgress;

        /// <summary>
        /// The root node's Tag serves as the progress total, so a percentage reaches 100 only when
        /// the last processed tag equals the root's tag.
        /// </summary>
        private int MaxNodeTag
        {
            get { return RootNode.Tag; }
        }

        protected bool NeedToCancel
        {
            get { return needToCancel; }
        }

        /// <summary>
        /// Skips all work when nobody is subscribed. A handler may set Cancel on the event args,
        /// and that is OR-ed into needToCancel, so a later event cannot clear it.
        /// </summary>
        private void DoProgress()
        {
            if (OnProgress != null)
            {
                var e = new ProgressEventArgs(MaxNodeTag, lastProcessedNodeTag);
                OnProgress(this, e);
                needToCancel = needToCancel || e.Cancel;
            }
        }

        /// <summary>
        /// Call with each handled node. Only a tag above the previous maximum fires progress, so
        /// for tags 5, 3 and 9 events fire for 5 and 9 only.
        /// </summary>
        protected void NodeProcessed(EDIFNode node)
        {
            if (lastProcessedNodeTag < node.Tag)
            {
                lastProcessedNodeTag = node.Tag;
                DoProgress();
            }
        }

        /// <summary>
        /// True when name matches either of the two names NameAttribute gives for the enum member.
        /// </summary>
        public bool NameInEnumValueNames(string name, Enum e)
        {
            return StrUtils.SameText(name, NameAttribute.GetName(e)) || StrUtils.SameText(name, NameAttribute.GetName2(e));
        }

        /// <summary>
        /// Scans T's members in Enum.GetValues order and returns the first whose NameAttribute
        /// names match, or defaultValue when none match. T must be an enum, because Enum.GetValues
        /// throws for any other type.
        /// </summary>
        protected T EnumValueByName<T>(string name, T defaultValue, string errorText)
        {
            foreach (Enum value in Enum.GetValues(typeof(T)))
            {
                if (NameInEnumValueNames(name, value))
                {
                    // The value is boxed through object because C# cannot cast an Enum straight to
                    // an unconstrained T.
                    return (T)(object)value;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Every StrTo method below delegates to EnumValueByName with its type's UNKNOWN member as
        /// the fallback, so an unrecognised string yields UNKNOWN.
        /// </summary>
        public CRUnit StrToUnit(string str)
        {
            return EnumValueByName(str, CRUnit.UNKNOWN, "Unknown Unit");
        }

        public FootprintLayerType StrToFootprintLayerType(string str)
        {
            return EnumValueByName(str, FootprintLayerType.UNKNOWN, "Unknown FootprintLayerType");
        }

        public NonConductiveLayerType StrToNonConductiveLayerType(string str)
        {
            return EnumValueByName(str, NonConductiveLayerType.UNKNOWN, "Unknown NonConductiveLayerType");
        }

        public ConductiveLayerType StrToConductiveLayerType(string str)
        {
            return EnumValueByName(str, ConductiveLayerType.UNKNOWN, "Unknown ConductiveLayerType");
        }

        public SystemLayerType StrToSystemLayerType(string str, bool exceptionIfUnknown = true)
        {
            return EnumValueByName(str, SystemLayerType.UNKNOWN, exceptionIfUnknown ? "Unknown SystemLayerType" : null);
        }

        public PropertyType StrToPropertyType(string str, bool exceptionIfUnknown = true)
        {
            return EnumValueByName(str, PropertyType.UNKNOWN, exceptionIfUnknown ? "Unknown PropertyType" : null);
        }

        public NetType StrToNetType(string str)
        {
            return EnumValueByName(str, NetType.UNKNOWN, "Unknown NetType");
        }

        public NetLockMode StrToNetLockMode(string str)
        {
            return EnumValueByName(str, NetLockMode.UNKNOWN, "Unknown NetLockMode");
        }

        public ArcDirection StrToArcDirection(string str)
        {
            return EnumValueByName(str, ArcDirection.UNKNOWN, "Unknown ArcDirection");
        }

        public TextDir StrToTextDir(string str)
        {
            return EnumValueByName(str, TextDir.UNKNOWN, "Unknown TextDir");
        }

        public TextJustify StrToTextJustify(string str)
        {
            return EnumValueByName(str, TextJustify.UNKNOWN, "Unknown TextJustify");
        }

        public TextFlip StrToTextFlip(string str)
        {
            return EnumValueByName(str, TextFlip.UNKNOWN, "Unknown TextFlip");
        }

        public DrillType StrToDrillType(string str)
        {
            return EnumValueByName(str, DrillType.UNKNOWN, "Unknown DrillType");
        }

        public FilletType StrToFilletType(string str)
        {
            return EnumValueByName(str, FilletType.UNKNOWN, "Unknown FilletType");
        }

        public FilletDir StrToFilletDir(string str)
        {
            return EnumValueByName(str, FilletDir.UNKNOWN, "Unknown FilletDir");
        }

        public PadstackLayerConnectStatus StrToPadstackLayerConnectStatus(string str)
        {
            return EnumValueByName(str, PadstackLayerConnectStatus.UNKNOWN, "Unknown PadstackLayerConnectStatus");
        }

        public FootprintPadstackType StrToFootprintPadstackType(string str)
        {
            return EnumValueByName(str, FootprintPadstackType.UNKNOWN, "Unknown FootprintPadstackType");
        }

        public FootprintPadstackThroughMode StrToFootprintThroughMode(string str)
        {
            return EnumValueByName(str, FootprintPadstackThroughMode.UNKNOWN, "Unknown FootprintPadstackThroughMode");
        }

        public DimArrowDir StrToArrowDir(string str)
        {
            return EnumValueByName(str, DimArrowDir.UNKNOWN, "Unknown DimArrowDir");
        }

        public DimMeasureType StrToMeasureType(string str)
        {
            return EnumValueByName(str, DimMeasureType.UNKNOWN, "Unknown DimMeasureType");
        }

        public DimTextDir StrToDimTextDir(string str)
        {
            return EnumValueByName(str, DimTextDir.UNKNOWN, "Unknown DimTextDir");
        }

        public DimToleAlign StrToDimToleAlign(string str)
        {
            return EnumValueByName(str, DimToleAlign.UNKNOWN, "Unknown DimToleAlign");
        }

        public DimArrowShape StrToDimArrowShape(string str)
        {
            return EnumValueByName(str, DimArrowShape.UNKNOWN, "Unknown DimArrowShape");
        }

        public PinLockMode StrToPinLockMode(string str)
        {
            return EnumValueByName(str, PinLockMode.UNKNOWN, "Unknown PinLockMode");
        }

        public LineType StrToLineType(string str)
        {
            return EnumValueByName(str, LineType.UNKNOWN, "Unknown LineType");
        }

        public SymbolTextType StrToSymbolTextType(string str)
        {
            return EnumValueByName(str, SymbolTextType.UNKNOWN, "Unknown SymbolTextType");
        }

        public PatterWidthShape StrToPatterWidthShape(string str)
        {
            return EnumValueByName(str, PatterWidthShape.UNKNOWN, "Unknown PatterWidthShape");
        }

        public RuleElement StrToRuleElement(string str)
        {
            return EnumValueByName(str, RuleElement.UNKNOWN, "Unknown RuleElement");
        }

        public PlacementLayer StrToPlacementLayer(string str)
        {
            return EnumValueByName(str, PlacementLayer.UNKNOWN, "Unknown PlacementLayer");
        }
    }
}
