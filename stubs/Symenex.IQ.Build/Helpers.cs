// Stand-in for the maker's Symenex.Helpers, which no registry serves: the checks around Word's
// cursor, and the WordML document that Word's InsertXML takes.
using System.Linq;
using System.Xml;
using Symenex.IQ.Build;

namespace Symenex.Helpers
{
    /// <summary>
    /// The text on either side of the cursor, as far as it is known.
    /// </summary>
    public class Cursor
    {
        private readonly char _left;
        private readonly char _right;

        public Cursor(string textToTheLeft, string textToTheRight)
        {
            _left = string.IsNullOrEmpty(textToTheLeft) ? '\0' : textToTheLeft[textToTheLeft.Length - 1];
            _right = string.IsNullOrEmpty(textToTheRight) ? '\0' : textToTheRight[0];
        }

        public bool SpaceOrTabToTheLeft()
        {
            return _left == ' ' || _left == '\t';
        }

        public bool PreviousCharacterALeftParen()
        {
            return _left == '(';
        }

        public bool SpaceOrTabToTheRight()
        {
            return _right == ' ' || _right == '\t';
        }

        public bool NextCharacterAnExclamationMark()
        {
            return _right == '!';
        }

        public bool NextCharacterAPeriod()
        {
            return _right == '.';
        }

        public bool NextCharacterARightParen()
        {
            return _right == ')';
        }
    }

    /// <summary>
    /// Wraps a fragment of runs, plain text or both in a WordprocessingML 2003 document of one
    /// paragraph; text outside runs, even where it is not XML, gets a run of its own.
    /// </summary>
    public class WordXmlDocumentCreator
    {
        private const string WordMlNamespace = "http://schemas.microsoft.com/office/word/2003/wordml";
        private readonly string _documentFragment;

        public WordXmlDocumentCreator(string documentFragment)
        {
            _documentFragment = documentFragment;
        }

        public XmlDocument GetWordMlXmlDocument()
        {
            const string documentFormat = "<w:wordDocument xmlns:w=\"{0}\"><w:body><w:p>{1}</w:p></w:body></w:wordDocument>";
            var document = WordMl.LoadFragment(_documentFragment, fragment => string.Format(documentFormat, WordMlNamespace, fragment));
            var paragraph = document.DocumentElement.FirstChild.FirstChild;
            foreach (var text in paragraph.ChildNodes.OfType<XmlCharacterData>().ToList())
            {
                var run = document.CreateElement("w", "r", WordMlNamespace);
                var runText = (XmlElement)run.AppendChild(document.CreateElement("w", "t", WordMlNamespace));
                runText.SetAttribute("space", "http://www.w3.org/XML/1998/namespace", "preserve");
                runText.InnerText = text.Value;
                paragraph.ReplaceChild(run, text);
            }
            return document;
        }
    }
}
