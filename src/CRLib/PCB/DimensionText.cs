namespace CRLib.PCB
{
    /// <summary>
    /// Dimension entity text properties.
    /// In Zuken CR5000 it is the DTEXT element in the DIMENSION element.
    /// </summary>
    internal class DimensionText
    {
        /// <summary>
        /// Dimension text direction.
        /// </summary>
        public DimTextDir TextDir { get; set; }

        /// <summary>
        /// Text base point.
        /// </summary>
        public Pt BasePoint { get; set; }

        /// <summary>
        /// Text value. In DSN file it is the STRING element in the DTEXT element.
        /// </summary>
        public Text Str { get; set; }

        /// <summary>
        /// Text value. In DSN file it is the STRING element in the DTEXT element.
        /// </summary>
        public Text PostStr { get; set; }

        /// <summary>
        /// Tolerance text value. In DSN file it is the STRING element in the DTEXT element.
        /// </summary>
        public Text ToleStr { get; set; }

        /// <summary>
        /// Shows whether measurement value is real or integer. 
        /// In DSN file it is the RSW element in the DTEXT element.
        /// </summary>
        public bool? IsRealValue { get; set; }

        /// <summary>
        /// Text value. In DSN file it is the NSTR element in the DTEXT element.
        /// </summary>
        public int? PreStrLength { get; set; }

        /// <summary>
        /// Tolerance alignment. In DSN file it is the TOLE element in the DTEXT element.
        /// </summary>
        public DimToleAlign ToleAlign { get; set; }

        /// <summary>
        /// Sub unit shows. In DSN file it is the SUBU element in the DTEXT element.
        /// </summary>
        public bool? SubUnit { get; set; }

        /// <summary>
        /// Text frame. In DSN file it is the TFSW element in the DTEXT element.
        /// </summary>
        public bool? TextFrame { get; set; }

        /// <summary>
        /// Text frame shape. In DSN file it is the TFSW element in the DTEXT element.
        /// </summary>
        public bool? TextFrameShape { get; set; }

        /// <summary>
        /// Text gravity. In DSN file it is the GRAV element in the DTEXT element.
        /// </summary>
        public TextJustify Justify { get; set; }

        #region Methods
        /// <summary>
        /// Gets precision of dimension text. Returns 0 if text is not real value.
        /// </summary>
        public int GetPrecision()
        {
            // Precision is the count of characters after the first dot.
            int precision = 0;

            // A null or false IsRealValue is treated as an integer value, giving 0.
            if (IsRealValue == null || !IsRealValue.Value)
                return precision;

            if (Str == null)
                return precision;

            int i = Str.String.IndexOf(".", System.StringComparison.Ordinal);
            if (i == -1)
                return precision;
            // For example, "12.345" has its dot at index 2, giving 6 - 2 - 1 = 3. "12." gives 0.
            return Str.String.Length - i - 1;
        }

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public virtual DimensionText DeepCopy()
        {
            // BasePoint, Str, PostStr and ToleStr are dereferenced without null checks, so all
            // four must be set. LeaderText does not override this, so copying one returns a plain
            // DimensionText without the leader fields.
            return new DimensionText
            {
                TextDir = this.TextDir,
                BasePoint = (Pt)this.BasePoint.DeepCopy(),
                Str = (Text)this.Str.DeepCopy(),
                PostStr = (Text)this.PostStr.DeepCopy(),
                ToleStr = (Text)this.ToleStr.DeepCopy(),
                IsRealValue = this.IsRealValue,
                PreStrLength = this.PreStrLength,
                ToleAlign = this.ToleAlign,
                SubUnit = this.SubUnit,
                TextFrame = this.TextFrame,
                TextFrameShape = this.TextFrameShape,
                Justify = this.Justify
            };
        }
        #endregion
    }
}
