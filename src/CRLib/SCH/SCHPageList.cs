using System.Collections.Generic;

namespace CRLib.SCH
{
    /// <summary>
    /// <see cref="SCHPage"/> list.
    /// </summary>
    internal class SCHPageList : List<SCHPage>
    { }
}
