/*
 * Writes an EDIFNode tree back to a file as parenthesised text. It walks the tree depth first and
 * indents each level by two spaces. Values are written as stored, separated by single spaces, with
 * no quoting or escaping.
 */
using System.IO;

namespace EDIF
{
    internal class EDIFSaver
    {
        public void SaveToFile(string fileName, EDIFNode rootNode)
        {
            using (var file = new StreamWriter(fileName))
            {
                WriteNode(file, rootNode, 0);
            }
        }

        private void WriteNode(StreamWriter file, EDIFNode node, int level)
        {
            // A node starts on a new indented line only when it has siblings, and its ')' goes on
            // its own line only when it has several children. For example, a node with values a
            // and b and a single child c is written as (a b (c)) on one line.
            var fromNewLine = node.Parent != null && node.Parent.ChildCount > 1;
            WriteNodeBegin(file, fromNewLine, level);
            WriteNodeValues(file, node);
            WriteNodeChildren(file, node, level);
            WriteNodeEnd(file, node.ChildCount > 1, level);
        }

        private void WriteNodeBegin(StreamWriter file, bool fromNewLine, int level)
        {
            if (fromNewLine)
            {
                file.WriteLine();
                for (var i = 0; i < level*2; i++)
                {
                    file.Write(" ");
                }
            }
            else if (level != 0)
            {
                // A lone child stays on its parent's line, set off by one space; only the root has
                // no leading space.
                file.Write(" ");
            }
            file.Write("(");
        }

        private void WriteNodeEnd(StreamWriter file, bool fromNewLine, int level)
        {
            if (fromNewLine)
            {
                file.WriteLine();
                for (var i = 0; i < level*2; i++)
                {
                    file.Write(" ");
                }
            }
            file.Write(")");
        }

        private void WriteNodeValues(StreamWriter file, EDIFNode node)
        {
            for (var i = 0; i < node.ValueCount; i++)
            {
                if (i == node.ValueCount - 1) file.Write(node.GetValue(i));
                else file.Write(node.GetValue(i) + " ");
            }
        }

        private void WriteNodeChildren(StreamWriter file, EDIFNode node, int level)
        {
            foreach (var child in node.Childs)
            {
                WriteNode(file, child, level + 1);
            }
        }
    }
}
