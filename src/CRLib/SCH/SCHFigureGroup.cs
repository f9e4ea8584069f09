using System.Collections.Generic;

namespace CRLib.SCH
{
    internal class SCHFigureGroup
    {
        public SchFigureGroupType FigureGroupType { get; set; }
		public int? TextHeight { get; set; }
        public bool? Visible { get; set; }
        public int? Color { get; set; }
        public int? PathWidth { get; set; }

        public SCHFigureGroup DeepCopy()
        {
			// Every field is a value type or nullable, so this copy is fully independent of the
			// original.
			return new SCHFigureGroup
			{
				FigureGroupType = FigureGroupType,
				TextHeight = TextHeight,
				Visible = Visible,
				Color = Color,
				PathWidth = PathWidth
			};
        }
    }

    /// <summary>
    /// One entry per group type; Add throws on a second group of the same type.
    /// </summary>
    internal class SCHFigureGroupList : Dictionary<SchFigureGroupType, SCHFigureGroup>
    {
        public void Add(SCHFigureGroup figureGroup)
        {
            Add(figureGroup.FigureGroupType, figureGroup);
        }

        public SCHFigureGroup FindByGroupType(SchFigureGroupType type)
        {
            SCHFigureGroup result;
            return TryGetValue(type, out result) ? result : null;
        }
    }
}
