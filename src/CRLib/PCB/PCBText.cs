/*
 * Wraps a Text as a PCB primitive with an optional font, taking its bounds from the text.
 */
namespace CRLib.PCB
{
    class PCBText : PCBPrimitive
    {
        public Text Text { get; set; }

        public int? Font { get; set; }

        public override CoordRect Rect()
        {
            return Text.Rect();
        }

        public PCBText(PCBLayer layer, int tag) : base(layer, tag) {}

        public override string ToString()
        {
            // A null Text prints as empty quotes.
            return string.Format("Text '{0}'", (Text != null ? Text.String : ""));
        }
    }
}
