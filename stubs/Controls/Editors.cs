// Stand-in for the commercial UI controls library (no registry serves it): plain WinForms controls.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        Default,
        True,
        False
    }
}

namespace DevExpress.XtraEditors
{
    public enum LabelAutoSizeMode
    {
        None,
        Horizontal,
        Vertical
    }

    public enum LineLocation
    {
        None,
        Top,
        Bottom
    }

    public enum ImageAlignToText
    {
        None,
        TopLeft
    }

    public class AppearanceOptions
    {
        private readonly AppearanceObject owner;
        private bool useBackColor;
        private bool useFont;

        internal AppearanceOptions(AppearanceObject owner)
        {
            this.owner = owner;
        }

        public bool UseBackColor
        {
            get { return useBackColor; }
            set { useBackColor = value; owner.Apply(); }
        }

        public bool UseFont
        {
            get { return useFont; }
            set { useFont = value; owner.Apply(); }
        }
    }

    /// <summary>
    /// Colours and font of a control; each is applied to the control while its Use option is on.
    /// </summary>
    public class AppearanceObject
    {
        private readonly Control control;
        private Color backColor;
        private Font font;

        internal AppearanceObject(Control control)
        {
            this.control = control;
            Options = new AppearanceOptions(this);
        }

        public AppearanceOptions Options { get; private set; }

        public Color BackColor
        {
            get { return backColor; }
            set { backColor = value; Apply(); }
        }

        public Font Font
        {
            get { return font; }
            set { font = value; Apply(); }
        }

        internal void Apply()
        {
            if (Options.UseBackColor)
            {
                control.BackColor = backColor;
            }
            if (Options.UseFont && font != null)
            {
                control.Font = font;
            }
        }
    }

    /// <summary>
    /// A label that sizes itself horizontally or wraps within its width, with an optional rule
    /// along its top or bottom edge.
    /// </summary>
    public class LabelControl : Label
    {
        private LabelAutoSizeMode autoSizeMode;
        private LineLocation lineLocation;

        public LabelControl()
        {
            Appearance = new AppearanceObject(this);
            System.EventHandler fitHeight = delegate { FitHeight(); };
            TextChanged += fitHeight;
            FontChanged += fitHeight;
            SizeChanged += fitHeight;
            PaddingChanged += fitHeight;
        }

        public AppearanceObject Appearance { get; private set; }

        /// <summary>
        /// The stub only stores this value and never reads it, so it has no effect on tooltips; in
        /// the library, turning it on lets the label's tooltip render HTML formatting.
        /// </summary>
        public DevExpress.Utils.DefaultBoolean AllowHtmlTextInToolTip { get; set; }

        /// <summary>
        /// The stub only stores this value and draws no image, so it changes nothing; in the
        /// library, it places the label's image relative to its text.
        /// </summary>
        public ImageAlignToText ImageAlignToText { get; set; }

        public LabelAutoSizeMode AutoSizeMode
        {
            get { return autoSizeMode; }
            set { autoSizeMode = value; AutoSize = value == LabelAutoSizeMode.Horizontal; FitHeight(); }
        }

        public LineLocation LineLocation
        {
            get { return lineLocation; }
            set { lineLocation = value; Invalidate(); }
        }

        /// <summary>
        /// In Vertical mode the height follows the text, wrapped within the width, and the padding.
        /// </summary>
        private void FitHeight()
        {
            if (autoSizeMode == LabelAutoSizeMode.Vertical)
            {
                Height = TextRenderer.MeasureText(Text, Font, new Size(Width - Padding.Horizontal, 0), TextFormatFlags.WordBreak).Height + Padding.Vertical;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (lineLocation != LineLocation.None)
            {
                int y = lineLocation == LineLocation.Top ? 0 : ClientSize.Height - 1;
                e.Graphics.DrawLine(SystemPens.ControlDark, 0, y, ClientSize.Width, y);
            }
        }
    }

    /// <summary>
    /// Settings of a text editor; initialising them suspends the editor's layout.
    /// </summary>
    public class RepositoryItemTextEdit : ISupportInitialize
    {
        private readonly Control editor;

        internal RepositoryItemTextEdit(Control editor)
        {
            this.editor = editor;
        }

        public void BeginInit()
        {
            editor.SuspendLayout();
        }

        public void EndInit()
        {
            editor.ResumeLayout();
        }
    }

    public class TextEdit : TextBox
    {
        public TextEdit()
        {
            Properties = new RepositoryItemTextEdit(this);
        }

        public RepositoryItemTextEdit Properties { get; private set; }
    }
}
