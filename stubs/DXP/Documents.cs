// Stand-in for the host program: its server documents and the recording base of their objects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace DXP
{
    public interface IServerDocument
    {
        void Focus();
        string GetFileName();
        void SetFileName(string fileName);
        void SetModified(bool modified);
        void DoFileSave(string fileFormat);
    }

    public interface IServerDocumentView
    {
    }

    public static class IServerDocumentHelper
    {
        /// <summary>
        /// The document's editor view when the name is that view's name, otherwise null.
        /// </summary>
        public static IServerDocumentView GetViewByName(IServerDocument document, string viewName)
        {
            var view = ((ServerDocument)document).View;
            return view.Name == viewName ? view : null;
        }
    }

    /// <summary>
    /// What a server document holds: it writes itself as text when the document is saved.
    /// </summary>
    internal interface IDocumentContent
    {
        void WriteTo(TextWriter writer);
    }

    internal class ServerDocumentView : IServerDocumentView
    {
        public ServerDocumentView(ServerDocument document, string name)
        {
            Document = document;
            Name = name;
        }

        public ServerDocument Document { get; private set; }

        public string Name { get; private set; }
    }

    internal class ServerDocument : IServerDocument
    {
        private readonly Client client;
        private readonly bool readOnly;
        private string fileName;

        public ServerDocument(Client client, string kind, string fileName, IDocumentContent content, bool readOnly)
        {
            this.client = client;
            this.fileName = fileName;
            this.readOnly = readOnly;
            Kind = kind;
            Content = content;
            View = new ServerDocumentView(this, DocumentKinds.ViewName(kind));
        }

        public string Kind { get; private set; }

        public IDocumentContent Content { get; private set; }

        public ServerDocumentView View { get; private set; }

        public bool Modified { get; private set; }

        public void Focus()
        {
            client.Focus(this);
        }

        public string GetFileName()
        {
            return fileName;
        }

        public void SetFileName(string fileName)
        {
            this.fileName = fileName;
        }

        public void SetModified(bool modified)
        {
            Modified = modified;
        }

        /// <summary>
        /// Writes the content to the document's file as plain text, whatever the format name.
        /// </summary>
        public void DoFileSave(string fileFormat)
        {
            if (readOnly)
            {
                throw new InvalidOperationException("Document is read-only: " + fileName);
            }
            using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
            {
                Content.WriteTo(writer);
            }
            Modified = false;
        }
    }

    /// <summary>
    /// The document kinds the stand-in knows: their file extensions, editor views and contents.
    /// </summary>
    internal static class DocumentKinds
    {
        private static readonly Dictionary<string, string> extensions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "PCBPROJECT", "PrjPcb" },
            { "PCB", "PcbDoc" },
            { "PWPCB", "PcbDoc" },
            { "PCBLIB", "PcbLib" },
            { "SCH", "SchDoc" },
            { "SCHDOT", "SchDot" },
            { "SCHLIB", "SchLib" }
        };

        /// <summary>
        /// The extension without the dot, or an empty string for a kind the stand-in does not know.
        /// </summary>
        public static string Extension(string kind)
        {
            string extension;
            return kind != null && extensions.TryGetValue(kind, out extension) ? extension : string.Empty;
        }

        public static string ViewName(string kind)
        {
            return kind.StartsWith("SCH", StringComparison.OrdinalIgnoreCase) ? "SchGraphicalEditor" : "PCBGraphicalEditor";
        }

        /// <summary>
        /// New, empty content of a document kind, or null for a kind that has no editor document.
        /// </summary>
        public static IDocumentContent CreateContent(string kind, Client client)
        {
            switch ((kind ?? string.Empty).ToUpperInvariant())
            {
                case "PCB":
                case "PWPCB":
                    return new PCB.PcbBoardObject();
                case "PCBLIB":
                    return new PCB.PcbLibraryObject();
                case "SCH":
                case "SCHDOT":
                    return new SCH.SchSheetObject(client.SchServer.FontManager);
                case "SCHLIB":
                    return new SCH.SchLibraryObject(client.SchServer.FontManager);
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// An object of a stand-in document. It keeps every value set on it under the name of the
    /// state, in the order first set, and the objects it owns; saved, it prints
    /// "Kind Name=Value ..." with its owned objects indented below.
    /// </summary>
    internal abstract class StateRecord : IDocumentContent
    {
        private List<string> names = new List<string>();
        private Dictionary<string, object> values = new Dictionary<string, object>();

        protected StateRecord(string kind)
        {
            Kind = kind;
            Children = new List<StateRecord>();
        }

        public string Kind { get; private set; }

        public StateRecord Owner { get; private set; }

        public List<StateRecord> Children { get; private set; }

        /// <summary>
        /// The value set under "Name", used where another object refers to this one.
        /// </summary>
        public virtual string DisplayName
        {
            get { return Get<object>("Name") as string ?? Kind; }
        }

        public void Set(string name, object value)
        {
            if (!values.ContainsKey(name))
            {
                names.Add(name);
            }
            values[name] = value;
        }

        public T Get<T>(string name)
        {
            object value;
            return values.TryGetValue(name, out value) && value is T ? (T)value : default(T);
        }

        public bool Has(string name)
        {
            return values.ContainsKey(name);
        }

        public void Add(StateRecord child)
        {
            if (child.Owner != null)
            {
                child.Owner.Children.Remove(child);
            }
            child.Owner = this;
            Children.Add(child);
        }

        public void Remove(StateRecord child)
        {
            if (Children.Remove(child))
            {
                child.Owner = null;
            }
        }

        /// <summary>
        /// A deep copy: the values (which the records only ever replace, never change in place) and
        /// copies of the owned objects. The copy has no owner.
        /// </summary>
        public StateRecord Copy()
        {
            var copy = (StateRecord)MemberwiseClone();
            copy.names = new List<string>(names);
            copy.values = new Dictionary<string, object>(values);
            copy.Owner = null;
            copy.Children = new List<StateRecord>();
            foreach (var child in Children)
            {
                copy.Add(child.Copy());
            }
            return copy;
        }

        /// <summary>
        /// Replaces each of this object's values of type T by its image under the map.
        /// </summary>
        public void MapValues<T>(Func<T, T> map)
        {
            foreach (var name in names.Where(name => values[name] is T))
            {
                values[name] = map((T)values[name]);
            }
        }

        public void WriteTo(TextWriter writer)
        {
            Write(writer, 0);
        }

        protected virtual void Write(TextWriter writer, int depth)
        {
            WriteLine(writer, depth);
            WriteChildren(writer, depth + 1);
        }

        protected void WriteLine(TextWriter writer, int depth)
        {
            var line = new StringBuilder(new string(' ', depth * 2)).Append(Kind);
            foreach (var name in names)
            {
                line.Append(' ').Append(name).Append('=').Append(Format(values[name]));
            }
            writer.WriteLine(line.ToString());
        }

        protected void WriteChildren(TextWriter writer, int depth)
        {
            foreach (var child in Children)
            {
                child.Write(writer, depth);
            }
        }

        protected static void WriteChild(StateRecord child, TextWriter writer, int depth)
        {
            child.Write(writer, depth);
        }

        public static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is string || value is PCB.IV7_Layer)
            {
                return Quote(value.ToString());
            }
            if (value is StateRecord)
            {
                return Quote(((StateRecord)value).DisplayName);
            }
            if (value is System.Collections.IEnumerable)
            {
                return "[" + string.Join(" ", ((System.Collections.IEnumerable)value).Cast<object>().Select(Format)) + "]";
            }
            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n") + "\"";
        }
    }
}
