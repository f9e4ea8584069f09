/*
 * A tagged symbol holding a page size and three collections: figures, port implementations and
 * comment graphics. The constructor creates each collection empty, and none can be replaced from
 * outside.
 */
namespace CRLib.SCH
{
	internal class SCHSymbol : SCHPrimitive
	{
		public PageSize PageSize { get; set; }


	    public SCHFigureList Figures { get; private set; }

		public SCHPortImplementationList PortImplementations { get; private set; }

		public SCHCommentGraphicsList CommentGraphics { get; private set; }

        #region Creation
		public SCHSymbol(int tag)
			: base(tag)
		{
			Figures = new SCHFigureList();
			PortImplementations = new SCHPortImplementationList();
		    CommentGraphics = new SCHCommentGraphicsList();
		}
        #endregion
	}
}
