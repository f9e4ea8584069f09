/*
 * An unchangeable log entry that pairs a log text type with its text, both set only by the
 * constructor.
 */
using PCB;

namespace SDKImporter.LogReport
{
    class LogText
    {
        public LogText(TLogTextType textType, string text)
        {
            Text = text;
            TextType = textType;
        }

        public TLogTextType TextType { get; private set; }

        public string Text { get; private set; }
    }
}
