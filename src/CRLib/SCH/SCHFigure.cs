/*
 * A tagged schematic figure: an optional figure group plus a geometry list that the constructor
 * creates empty and that cannot be replaced from outside.
 */
using System.Collections.Generic;

namespace CRLib.SCH
{
    internal class SCHFigure : SCHPrimitive
    {
        public SCHFigureGroup FigureGroup { get; set; }

        public GeometryList Geometries { get; private set; }

        #region Creation
        public SCHFigure(int tag)
            : base(tag)
        {
            Geometries = new GeometryList();
        }
        #endregion
    }

    internal class SCHFigureList : List<SCHFigure>
    { }
}
