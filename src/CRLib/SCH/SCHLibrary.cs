using System.Collections.Generic;

namespace CRLib.SCH
{
    /// <summary>
    /// A library of cells, with figure groups that are de-duplicated by name.
    /// </summary>
    internal class SCHLibrary : SCHPrimitive
    {
        public string Rename { get; set; }

        public SCHCellList Cells { get; private set; }

        public SCHFigureGroupList FigureGroups { get; set; }

        #region Methods
        public SCHLibrary(string name, int tag)
            : base(tag)
        {
            Name = name;
            Cells = new SCHCellList();
            FigureGroups = new SCHFigureGroupList();
        }
        #endregion
    }

    /// <summary>
    /// <see cref="SCHLibrary"/> list where items are indexed by their name.
    /// </summary>
    internal class SCHLibaryList : Dictionary<string, SCHLibrary>
    {
        #region Methods
        /// <summary>
        /// Adds a library.
        /// </summary>
        /// <param name="library">Library to insert.</param>
        /// <returns>True if library is successfully added.</returns>
        public bool Add(SCHLibrary library)
        {
            // Unnamed libraries are rejected. Keys are case-sensitive, and the first library with
            // a given name is kept.
            if (library == null || string.IsNullOrEmpty(library.Name))
                return false;

            if (ContainsKey(library.Name))
                return false;

            Add(library.Name, library);
            return true;
        }

        /// <summary>
        /// Finds a library with specified name.
        /// </summary>
        /// <param name="name">Library name. The name must be exact including all spaces and case.</param>
        /// <returns>The library or null if nothing found.</returns>
        public SCHLibrary FindByName(string name)
        {
            SCHLibrary value;
            return TryGetValue(name, out value) ? value : null;
        }
        #endregion
    }
}
