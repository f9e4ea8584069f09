/*
 * Loads bracketed EDIF-style text through EDIFLoader from a temporary file into a fresh root node,
 * then checks the tree it builds: names, values read by index, child order, parent links and Tag
 * numbers, a quoted value that spans a line break, and the exception an extra closing bracket
 * raises.
 */
using System.IO;
using System.Linq;
using EDIF;
using Xunit;

namespace SDKImporter.Tests
{
    public class EDIFLoaderTests
    {
        /// <summary>
        /// The root starts with Tag 0 and the first test expects 4 after loading, so the loader
        /// sets the given node as well as filling in nodes under it.
        /// </summary>
        private static EDIFNode Load(string text)
        {
            var fileName = Path.GetTempFileName();
            File.WriteAllText(fileName, text);
            var root = new EDIFNode(0);
            new EDIFLoader().LoadFromFile(fileName, root);
            File.Delete(fileName);
            return root;
        }

        [Fact]
        public void LoadsNamesValuesChildrenAndTags()
        {
            var root = Load("(ftf\n  (header (unit MM) (version \"1 2\"))\n  (footprint F1 (uver 3))\n)\n");

            Assert.Equal(4, root.Tag);
            var ftf = root.Childs.Single();
            Assert.Equal("ftf", ftf.Name);
            Assert.Equal(1, ftf.Tag);
            Assert.Equal(2, ftf.ChildCount);

            var header = ftf.Childs[0];
            Assert.Equal(2, header.Tag);
            // GetValue(1) reads the first value after the node's name, and a quoted value such as
            // "1 2" comes back whole, without its quotes.
            Assert.Equal("MM", header.FindChildrenByName("unit").Single().GetValue(1));
            Assert.Equal("1 2", header.FindChildrenByName("version").Single().GetValue(1));

            var footprint = ftf.Childs[1];
            Assert.Equal("F1", footprint.GetValue(1));
            Assert.Equal(3, footprint.Childs.Single().GetValueInt(1));
            Assert.Same(ftf, footprint.Parent);
        }

        [Fact]
        public void MultiLineQuotedValueIsOneValue()
        {
            var root = Load("(text \"first\nsecond\")");

            Assert.Equal("first\nsecond", root.Childs.Single().GetValue(1));
        }

        [Fact]
        public void UnbalancedCloseEndsInLoaderException()
        {
            // The third bracket after (b 1) closes nothing that is still open.
            Assert.Throws<EDIFException>(() => Load("(a (b 1)))\n(c)"));
        }
    }
}
