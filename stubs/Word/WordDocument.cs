// Stand-in for Microsoft Word, which cannot run here: a document held as text in memory, with a
// font name for each character and a selection, behind the local Application, Selection, Range
// and Font declarations of src/. The C# compiler hides those [TypeIdentifier] declarations from
// other assemblies and Mono has no type equivalence, so the stand-in's objects take on src's
// interfaces through WordInterface, which forwards each call to the member of the same name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;
using Symenex.IncompleteItems;

namespace Symenex.WordStandIn
{
    public class WordDocument
    {
        /// <summary>
        /// The font that text inserted as XML takes, as Word gives it its default style's font.
        /// </summary>
        public const string DefaultFontName = "Times New Roman";

        private const int CollapseStart = 1;

        private readonly List<char> _characters;
        private readonly List<string> _fontNames;
        private int _start;
        private int _end;

        public WordDocument(string text, string fontName, int start, int end)
        {
            _characters = text.ToList();
            _fontNames = text.Select(character => fontName).ToList();
            Select(start, end);
        }

        public string Text
        {
            get { return TextBetween(_start, _end); }
            set { Replace(value, FontNameAt(_start, _end)); }
        }

        public string DocumentText
        {
            get { return new string(_characters.ToArray()); }
        }

        /// <summary>
        /// What Word hands to the add-in: its Application.
        /// </summary>
        public object Application
        {
            get { return WordInterface.For("Application", this); }
        }

        public object Selection
        {
            get { return WordInterface.For("Selection", this); }
        }

        public int Start
        {
            get { return _start; }
            set { Select(value, Math.Max(value, _end)); }
        }

        public int End
        {
            get { return _end; }
        }

        public object Font
        {
            get { return WordInterface.For("Font", new WordFont(this, _start, _end)); }
        }

        public object Range
        {
            get { return WordInterface.For("Range", new WordRange(this, _start, _end)); }
        }

        public void Collapse(ref object direction)
        {
            if (Convert.ToInt32(direction) == CollapseStart)
            {
                _end = _start;
            }
            else
            {
                _start = _end;
            }
        }

        /// <summary>
        /// Replaces the selection with the text of the w:t and w:tab elements, and selects it.
        /// </summary>
        public void InsertXML(string xml, [Optional] ref object transform)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml);
            var elements = document.SelectNodes("//*[local-name()='t' or local-name()='tab']").Cast<XmlElement>();
            Replace(string.Concat(elements.Select(element => element.LocalName == "tab" ? "\t" : element.InnerText)), DefaultFontName);
        }

        public string FontNameAt(int position)
        {
            return _fontNames[position];
        }

        internal void Select(int start, int end)
        {
            _start = Clamp(start);
            _end = Math.Max(_start, Clamp(end));
        }

        internal string TextBetween(int start, int end)
        {
            return new string(_characters.Skip(start).Take(end - start).ToArray());
        }

        /// <summary>
        /// The font of the first character, or for an empty stretch the font that typed text
        /// takes there: the one of the character before, or after at the start.
        /// </summary>
        internal string FontNameAt(int start, int end)
        {
            if (_fontNames.Count == 0)
            {
                return DefaultFontName;
            }
            return _fontNames[start < end || start == 0 ? Math.Min(start, _fontNames.Count - 1) : start - 1];
        }

        internal void SetFontName(int start, int end, string fontName)
        {
            for (var position = start; position < end; position++)
            {
                _fontNames[position] = fontName;
            }
        }

        internal int Clamp(int position)
        {
            return Math.Max(0, Math.Min(position, _characters.Count));
        }

        private void Replace(string text, string fontName)
        {
            _characters.RemoveRange(_start, _end - _start);
            _fontNames.RemoveRange(_start, _end - _start);
            _characters.InsertRange(_start, text);
            _fontNames.InsertRange(_start, text.Select(character => fontName));
            _end = _start + text.Length;
        }
    }

    internal class WordRange
    {
        private readonly WordDocument _document;
        private int _start;
        private int _end;

        public WordRange(WordDocument document, int start, int end)
        {
            _document = document;
            SetRange(start, end);
        }

        public string Text
        {
            get { return _document.TextBetween(_start, _end); }
        }

        public object Font
        {
            get { return WordInterface.For("Font", new WordFont(_document, _start, _end)); }
        }

        public void Select()
        {
            _document.Select(_start, _end);
        }

        public void SetRange(int Start, int End)
        {
            _start = _document.Clamp(Start);
            _end = Math.Max(_start, _document.Clamp(End));
        }
    }

    /// <summary>
    /// The font of a stretch of the document: its name as it was when the font was taken, and
    /// setting the name sets it on the whole stretch.
    /// </summary>
    internal class WordFont
    {
        private readonly WordDocument _document;
        private readonly int _start;
        private readonly int _end;
        private string _name;

        public WordFont(WordDocument document, int start, int end)
        {
            _document = document;
            _start = start;
            _end = end;
            _name = document.FontNameAt(start, end);
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                _document.SetFontName(_start, _end, value);
            }
        }
    }

    /// <summary>
    /// Presents a stand-in object as one of src's Word interfaces.
    /// </summary>
    internal class WordInterface : RealProxy
    {
        private readonly object _target;

        private WordInterface(string interfaceName, object target)
            : base(typeof(RibbonCallbacks).Assembly.GetType("Microsoft.Office.Interop.Word." + interfaceName, true))
        {
            _target = target;
        }

        public static object For(string interfaceName, object target)
        {
            return new WordInterface(interfaceName, target).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            var arguments = call.Args;
            var member = _target.GetType().GetMethod(call.MethodName, BindingFlags.Instance | BindingFlags.Public);
            var result = member.Invoke(_target, arguments);
            return new ReturnMessage(result, arguments, arguments.Length, call.LogicalCallContext, call);
        }
    }
}
