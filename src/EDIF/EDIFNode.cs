/*
 * A node of a parsed EDIF tree. It holds an ordered list of string values, whose first entry
 * serves as the node's name, and a list of child nodes linked back through Parent. It also carries
 * an integer Tag, which the loader fills with a line number. The value and child lists are created
 * only when first needed. The name helpers throw EDIFException when a node has no usable name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EDIF
{
    internal class EDIFNode
    {
        public int Tag { get; set; }

        public EDIFNode(int tag)
        {
            Tag = tag;
        }

        #region has a parent

        public EDIFNode Parent { get; set; }

        #endregion

        #region has a name

        public string Name
        {
            // Name is simply values[0]; a node with no values has a null name.
            get { return ValueCount > 0 ? values[0] : null; }
            set
            {
                // The setter either creates the value list with the name as its only entry or
                // overwrites the first value of an existing list.
                if (values == null) { values = new List<string> {value}; }
                else { values[0] = value; }
            }
        }

        public bool NameIs(string name)
        {
            // A missing or empty name throws instead of returning false. Name checks and searches
            // therefore fail on a node written as (), and FindChildrenByName fails if any child is
            // nameless.
            if (string.IsNullOrEmpty(Name))
                throw new EDIFException(string.Format("Unrecognized node name of {0}.", this));

            // The comparison is case-sensitive and ordinal.
            return Name.Equals(name);
        }

        public bool NameIn(params string[] names)
        {
            // Stops at the first match. Each candidate goes through NameIs, so a nameless node
            // throws unless the names list is empty.
            foreach (var name in names)
                if (NameIs(name)) return true;
            return false;
        }

        public bool IsUniqueChildNames()
        {
            if (childs != null)
            {
                var nameSet = new HashSet<string>();
                foreach (var child in childs)
                {
                    // Nameless children all add null to the set, so two nameless children also
                    // count as a duplicate.
                    if (!nameSet.Add(child.Name))
                        return false;
                }
            }
            return true;
        }

        public void CheckName(string name)
        {
            if (!NameIs(name))
                throw new EDIFException(string.Format("Incorrect node name: {0}. Expected name: {1}.", Name, name));
        }

        public void CheckName(params string[] names)
        {
            if (!NameIn(names))
                throw new EDIFException(string.Format("Incorrect node name: {0}. Expected one of the: {1}.", Name,
                    string.Join(", ", names)));
        }

        #endregion

        #region has values

        private List<string> values;

        public int ValueCount
        {
            get { return values != null ? values.Count : 0; }
        }

        public void AddValue(string value)
        {
            if (values == null)
            {
                values = new List<string>();
            }
            values.Add(value);
        }

        public bool GetValue(int valueIndex, out string value)
        {
            // Indexes start at 0, and index 0 is the name. An index at or past ValueCount returns
            // false with a null value.
            if (valueIndex < ValueCount)
            {
                value = values[valueIndex];
                return true;
            }
            value = null;
            return false;
        }

        public int? GetValueInt(int valueIndex)
        {
            string value;
            int int_value;
            // Returns null when the value is missing or is not a whole number: 12 gives 12, while
            // 1.5 or abc give null.
            if (GetValue(valueIndex, out value) && int.TryParse(value, out int_value))
                return int_value;
            return null;
        }

        public string GetValue(int valueIndex)
        {
            string value;
            return GetValue(valueIndex, out value) ? value : null;
        }

        public delegate void IterateNodeValuesDelegate(EDIFNode node, string value);

        public void IterateValues(IterateNodeValuesDelegate dlg)
        {
            if (values != null)
            {
                foreach (var value in values)
                {
                    dlg(this, value);
                }
            }
        }

        #endregion

        #region has childs

        /// <summary>
        /// A single shared empty list stands in for every childless node, so treat Childs as
        /// read-only and add children only through AddChild.
        /// </summary>
        private static readonly List<EDIFNode> EmptyList = new List<EDIFNode>();

        private List<EDIFNode> childs;

        public List<EDIFNode> Childs
        {
            get { return childs ?? EmptyList; }
        }

        public int ChildCount
        {
            get { return childs != null ? childs.Count : 0; }
        }

        public EDIFNode AddChild(int tag)
        {
            // The child links back to this node through Parent, which the loader follows when it
            // meets ')'.
            var childNode = new EDIFNode(tag) {Parent = this};
            if (childs == null)
            {
                childs = new List<EDIFNode>();
            }
            childs.Add(childNode);
            return childNode;
        }

        public IEnumerable<EDIFNode> FindChildrenByName(string name)
        {
            // Evaluated lazily: names are checked during enumeration, and a nameless child throws
            // at that point.
            return Childs.Where(child => child.NameIs(name));
        }

        public delegate void IterateNodeChildsDelegate(EDIFNode node, EDIFNode child);

        public void IterateChilds(IterateNodeChildsDelegate dlg)
        {
            if (childs != null)
            {
                foreach (var item in childs)
                {
                    dlg(this, item);
                }
            }
        }

        public delegate void IterateNodeChildsDelegate2(EDIFNode node, EDIFNode child, ref bool doBreak);

        public void IterateChilds(IterateNodeChildsDelegate2 dlg)
        {
            if (childs == null) return;
            bool doBreak = false;
            foreach (var item in childs)
            {
                // The callback sets doBreak to stop the loop after the current child.
                dlg(this, item, ref doBreak);
                if (doBreak)
                    return;
            }
        }

        #endregion

        #region inherited methods

        public override string ToString()
        {
            return Name;
        }

        #endregion
    }
}
