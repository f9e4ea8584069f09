/*
 * Wraps a Surface as a PCB primitive on a layer, taking its bounds from the surface and describing
 * it by vertex count.
 */
namespace CRLib.PCB
{
    class PCBSurface : PCBPrimitive
    {
        public Surface Surface { get; set; }

        public override CoordRect Rect()
        {
            // Throws if Surface is unset, unlike ToString, which reports zero vertices.
            return Surface.Rect();
        }

        public PCBSurface(PCBLayer layer, int tag) : base(layer, tag) { }

        public override string ToString()
        {
            return string.Format("Surface with {0} vertices", (Surface != null ? Surface.Shape.Vertices.Count : 0));
        }
    }
}
