namespace CRLib
{
    /// <summary>
    /// A point with double coordinates. It is a class, so holders such as Pt share it by
    /// reference and an unset point can be null.
    /// </summary>
    internal class CoordPoint
    {
        public double X { get; set; }
        public double Y { get; set; }

        public CoordPoint()
        {
        }

        public CoordPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public CoordPoint DeepCopy()
        {
            return new CoordPoint(X, Y);
        }
    }
}
