using Altium.AD6.Docking;
using Altium.AD6.Sch.Document;
using Altium.UbDev.DXP;
using Altium.UbDev.Editor.PCB;
using Altium.UbDev.Editor.Sch;
using Altium.UbDev.InterfaceToCore;
using Altium.UbDev.Server.ServerUtils.Entities;
using DevExpress.Data.Mask;

namespace CRLib.PCB
{
    class PCBText : PCBPrimitive
    {
        public Text Text { get; set; }

        public int? Font { get; set; }

        /// <summary>
        /// Text must be assigned before this is called; only ToString tolerates a null Text,
        /// showing empty quotes.
        /// </summary>
        public override CoordRect Rect()
        {
            return Text.Rect();
        }

        public PCBText(PCBLayer layer, int tag) : base(layer, tag) {}

        public override string ToString()
        {
            return string.Format("Text '{0}'", (Text != null ? Text.String : ""));
        }
    }
}
