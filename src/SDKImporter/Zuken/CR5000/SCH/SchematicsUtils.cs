/*
 * Returns the foot of the perpendicular dropped from a point onto the infinite line through two
 * points, rounded through Utils.Round.
 */
using System.Linq;
using CRLib.SCH;
using EDP;

namespace SDKImporter.Zuken.CR5000.SCH {
    class SchematicsUtils {
        #region geometry utils
        static public Pt GetPerpendicularFromPtToLine(Pt lineStart, Pt lineFinish, Pt from) {
            double x0 = lineStart.X;
            double y0 = lineStart.Y;

            double x1 = lineFinish.X;
            double y1 = lineFinish.Y;

            double px = from.X;
            double py = from.Y;

            double dx = x1 - x0;
            double dy = y1 - y0;

            // Vertical and horizontal lines are answered directly, which also keeps the divisions
            // by dx and dy below away from zero.
            if (dx == 0) {
                return new Pt(x0, from.Y);
            }
            else if (dy == 0) {
                return new Pt(from.X, y0);
            }

            //запись уравнения прямой в виде y = k*x + b
            double k = dy / dx;
            double b = y0 - k * x0;

            //угловой коэффициент перпендикулярной прямой равен -dx/dy

            double x = (dy * py - dy * b + dx * px) / (dx + dy * k);
            double y = -dx * (x - px) / dy + py;
            if (double.IsNaN(x) || double.IsNaN(y)) {
                return null;
            }

            x = Utils.Round(x);
            y = Utils.Round(y);
            return new Pt(x, y);
        }

        #endregion geometry utils
    }

}
