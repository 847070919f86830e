// Stand-in for the IQ Build document model (Symenex.IQ.Build), which no registry serves. It builds
// a document from WordprocessingML: each w:p a paragraph of one sentence, ending with its mark
// '\r'; words split after white space; characters with the underline, bold and italic of their run,
// linked through the whole document; numbering levels from w:numPr/w:ilvl.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Symenex.SDS.Attributes;

namespace Symenex.IQ.Build
{
    public enum eCharacterType
    {
        Letter,
        Digit,
        WhiteSpace,
        PunctuationCharacter,
        ControlCharacter,
        Symbol
    }

    public enum eCompareType
    {
        RegularExpression
    }

    /// <summary>
    /// The stand-in keeps spaces and hyphens as they are for every compare type.
    /// </summary>
    public enum eCompareTypeSpacesHyphenes
    {
        None,
        WSpHn,
        TreatAllHyphensAsNonRequired
    }

    public class DocumentIQ
    {
        public DocumentIQ(XmlDocument wordprocessingML)
        {
            Paragraphs = new List<ParagraphIQ>();
            NumberingEngine = new NumberingEngine();
            CharacterIQ previousCharacter = null;
            foreach (var paragraphElement in wordprocessingML.GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "p"))
            {
                var characters = paragraphElement.SelectNodes(".//*[local-name()='r']").OfType<XmlElement>().SelectMany(WordMl.ReadRun).ToList();
                characters.Add(WordMl.NewCharacter('\r', eFontStyle.Regular, eFontUnderlineStyle.None));
                var paragraph = new ParagraphIQ(this, Paragraphs.Count, WordMl.Value(paragraphElement, "pPr", "pStyle"), characters);
                if (Paragraphs.Count > 0)
                {
                    paragraph.PreviousParagraph = Paragraphs[Paragraphs.Count - 1];
                    paragraph.PreviousParagraph.NextParagraph = paragraph;
                }
                Paragraphs.Add(paragraph);
                foreach (var character in characters)
                {
                    character.PreviousCharacter = previousCharacter;
                    if (previousCharacter != null)
                    {
                        previousCharacter.NextCharacter = character;
                    }
                    previousCharacter = character;
                }
                var level = WordMl.Value(paragraphElement, "pPr", "numPr", "ilvl");
                if (level != null)
                {
                    NumberingEngine.NumberingElements[paragraph] = new NumberingElement { Ilvl = int.Parse(level), IlvlGUI = int.Parse(level) };
                }
            }
        }

        public List<ParagraphIQ> Paragraphs { get; private set; }

        public NumberingEngine NumberingEngine { get; private set; }

        /// <summary>
        /// Raised by InformationRequest: the host answers the add-in's requests through it.
        /// </summary>
        public event EventHandler<IQEventArgs> InformationRequested;

        public void InformationRequest(IQEventArgs e)
        {
            var handler = InformationRequested;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// The words touched by each occurrence of the pattern's characters, in document order,
        /// a word once for each occurrence that touches it. Occurrences do not overlap.
        /// </summary>
        public static List<WordIQ> ApplyFilters(List<ParagraphIQ> paragraphsIQ, List<CharacterIQ> pattern, eCompareType compareType, bool matchFormat)
        {
            var words = new List<WordIQ>();
            if (pattern.Count == 0)
            {
                return words;
            }
            foreach (var characters in paragraphsIQ.Select(paragraph => paragraph.Characters))
            {
                for (var start = 0; start + pattern.Count <= characters.Count; start++)
                {
                    if (!pattern.Select((character, index) => SameCharacter(character, characters[start + index], matchFormat)).All(same => same))
                    {
                        continue;
                    }
                    for (var index = start; index < start + pattern.Count; index++)
                    {
                        if (index == start || characters[index].Word != characters[index - 1].Word)
                        {
                            words.Add(characters[index].Word);
                        }
                    }
                    start += pattern.Count - 1;
                }
            }
            return words;
        }

        private static bool SameCharacter(CharacterIQ first, CharacterIQ second, bool matchFormat)
        {
            return first.Character == second.Character &&
                   (!matchFormat || (first.FontUnderlineStyle == second.FontUnderlineStyle && first.FontStyle == second.FontStyle));
        }

        public static Comparison<CharacterIQ> GetCompareCharacterPosition()
        {
            return (first, second) => ComparePositions(first.Word.Sentence.Paragraph, first.Position.CharacterIndex,
                                                       second.Word.Sentence.Paragraph, second.Position.CharacterIndex);
        }

        /// <summary>
        /// Orders groups by their text, then by where they start.
        /// </summary>
        public static Comparison<GroupWordsIQ> GetComparisonGroupTextPosition()
        {
            return (first, second) =>
            {
                var byText = string.CompareOrdinal(first.Text, second.Text);
                return byText != 0 ? byText : CompareGroupPositions(first, second);
            };
        }

        public static Comparison<GroupWordsIQ> GetComparisonGroupPosition()
        {
            return CompareGroupPositions;
        }

        /// <summary>
        /// A group without words sorts after every group with words.
        /// </summary>
        private static int CompareGroupPositions(GroupWordsIQ first, GroupWordsIQ second)
        {
            if (first.FirstWord == null || second.FirstWord == null)
            {
                return (first.FirstWord == null).CompareTo(second.FirstWord == null);
            }
            return ComparePositions(first.FirstWord.Sentence.Paragraph, first.StartingCharIndexToSelect,
                                    second.FirstWord.Sentence.Paragraph, second.StartingCharIndexToSelect);
        }

        private static int ComparePositions(ParagraphIQ firstParagraph, int firstIndex, ParagraphIQ secondParagraph, int secondIndex)
        {
            var byParagraph = firstParagraph.Position.ParagraphPositionHash.CompareTo(secondParagraph.Position.ParagraphPositionHash);
            return byParagraph != 0 ? byParagraph : firstIndex.CompareTo(secondIndex);
        }
    }

    /// <summary>
    /// The stand-in's position hash is the paragraph's index in the document.
    /// </summary>
    public class ParagraphPositionIQ
    {
        public int ParagraphPositionHash { get; set; }
    }

    public class ParagraphIQ
    {
        internal ParagraphIQ(DocumentIQ document, int positionHash, string style, List<CharacterIQ> characters)
        {
            Document = document;
            Position = new ParagraphPositionIQ { ParagraphPositionHash = positionHash };
            Style = style;
            Characters = characters;
            Text = new string(characters.Take(characters.Count - 1).Select(character => character.Character).ToArray());
            var sentence = new SentenceIQ { Paragraph = this };
            WordIQ word = null;
            for (var index = 0; index < characters.Count; index++)
            {
                var character = characters[index];
                var previousType = index > 0 ? characters[index - 1].CharacterType : eCharacterType.ControlCharacter;
                if (previousType == eCharacterType.ControlCharacter || character.CharacterType == eCharacterType.ControlCharacter ||
                    (previousType == eCharacterType.WhiteSpace && character.CharacterType != eCharacterType.WhiteSpace))
                {
                    word = new WordIQ { Sentence = sentence };
                }
                word.CharactersList.Add(character);
                character.Word = word;
                character.Position = new CharacterPositionIQ { CharacterIndex = index };
            }
        }

        public DocumentIQ Document { get; private set; }

        public ParagraphIQ NextParagraph { get; internal set; }

        public ParagraphIQ PreviousParagraph { get; internal set; }

        /// <summary>
        /// True for numbering typed as text; the stand-in reads only Word's own numbering.
        /// </summary>
        public bool NumberingPattern
        {
            get { return false; }
        }

        public ParagraphPositionIQ Position { get; private set; }

        public string Style { get; private set; }

        /// <summary>
        /// The paragraph's text without its mark.
        /// </summary>
        public string Text { get; private set; }

        internal List<CharacterIQ> Characters { get; private set; }
    }

    public class SentenceIQ
    {
        public ParagraphIQ Paragraph { get; internal set; }
    }

    public class WordIQ
    {
        public WordIQ()
        {
            CharactersList = new List<CharacterIQ>();
        }

        public SentenceIQ Sentence { get; internal set; }

        public List<CharacterIQ> CharactersList { get; private set; }
    }

    public class CharacterPositionIQ
    {
        public int CharacterIndex { get; set; }
    }

    public class CharacterIQ
    {
        /// <summary>
        /// The font name, size and colour are not kept by the stand-in.
        /// </summary>
        public CharacterIQ(char character, string fontName, string fontSize, string fontColor, string fontHighlight, eFontEffect fontEffect,
                           eFontStyle fontStyle, eFontUnderlineStyle fontUnderlineStyle, bool trackChanges, bool fieldCode)
        {
            Character = character;
            FontHighlight = fontHighlight;
            FontEffect = fontEffect;
            FontStyle = fontStyle;
            FontUnderlineStyle = fontUnderlineStyle;
            TrackChanges = trackChanges;
            FieldCode = fieldCode;
            CharacterType = character == '\t' ? eCharacterType.WhiteSpace
                          : char.IsControl(character) ? eCharacterType.ControlCharacter
                          : char.IsWhiteSpace(character) ? eCharacterType.WhiteSpace
                          : char.IsLetter(character) ? eCharacterType.Letter
                          : char.IsDigit(character) ? eCharacterType.Digit
                          : char.IsPunctuation(character) ? eCharacterType.PunctuationCharacter
                          : eCharacterType.Symbol;
        }

        public char Character { get; set; }

        public WordIQ Word { get; internal set; }

        public CharacterIQ NextCharacter { get; internal set; }

        public CharacterIQ PreviousCharacter { get; internal set; }

        public eFontUnderlineStyle FontUnderlineStyle { get; private set; }

        public eFontStyle FontStyle { get; private set; }

        public eFontEffect FontEffect { get; private set; }

        public string FontHighlight { get; private set; }

        public bool TrackChanges { get; private set; }

        public bool FieldCode { get; private set; }

        public eCharacterType CharacterType { get; private set; }

        public CharacterPositionIQ Position { get; internal set; }
    }

    /// <summary>
    /// A marker or pattern, given as WordML runs, plain text or both, read into characters.
    /// </summary>
    public class TextExtendedIQ
    {
        public TextExtendedIQ(string text, eCompareTypeSpacesHyphenes compareType)
        {
            CharacterList = WordMl.ReadFragment(text);
        }

        public List<CharacterIQ> CharacterList { get; private set; }
    }

    public class NumberingElement
    {
        public int Ilvl { get; set; }

        public int IlvlGUI { get; set; }
    }

    public class NumberingEngine
    {
        public NumberingEngine()
        {
            NumberingElements = new Dictionary<ParagraphIQ, NumberingElement>();
        }

        public Dictionary<ParagraphIQ, NumberingElement> NumberingElements { get; private set; }

        /// <summary>
        /// The numbered paragraphs that skip a level, more than one below the numbered paragraph
        /// before them; none when the result is suppressed.
        /// </summary>
        public List<NumberingElement> GetNumberingElementsWithNumberingProblems(bool suppressResult)
        {
            var problems = new List<NumberingElement>();
            var previousLevel = -1;
            foreach (var element in NumberingElements.OrderBy(pair => pair.Key.Position.ParagraphPositionHash).Select(pair => pair.Value))
            {
                if (!suppressResult && element.Ilvl > previousLevel + 1)
                {
                    problems.Add(element);
                }
                previousLevel = element.Ilvl;
            }
            return problems;
        }
    }

    /// <summary>
    /// Reads WordprocessingML by local names, so either WordML namespace serves.
    /// </summary>
    internal static class WordMl
    {
        private const string Namespace = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        private static readonly Regex Run = new Regex(@"<w:r[\s>].*?</w:r>", RegexOptions.Singleline);

        /// <summary>
        /// Runs and text outside runs, in order; where the fragment is not XML, the text outside
        /// its runs is plain text.
        /// </summary>
        public static List<CharacterIQ> ReadFragment(string fragment)
        {
            var document = LoadFragment(fragment, text => string.Format("<fragment xmlns:w=\"{0}\">{1}</fragment>", Namespace, text));
            return document.DocumentElement.ChildNodes.Cast<XmlNode>()
                           .SelectMany(node => node.LocalName == "r" ? ReadRun((XmlElement)node) : node is XmlCharacterData ? PlainCharacters(node.Value) : Enumerable.Empty<CharacterIQ>())
                           .ToList();
        }

        /// <summary>
        /// Loads the fragment inside the markup that wrap puts around it; where that is not XML,
        /// the fragment's runs stay markup and the text around them is escaped.
        /// </summary>
        public static XmlDocument LoadFragment(string fragment, Func<string, string> wrap)
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            try
            {
                document.LoadXml(wrap(fragment));
            }
            catch (XmlException)
            {
                document.LoadXml(wrap(EscapeTextOutsideRuns(fragment)));
            }
            return document;
        }

        private static string EscapeTextOutsideRuns(string fragment)
        {
            var escaped = new StringBuilder();
            var end = 0;
            foreach (Match run in Run.Matches(fragment))
            {
                escaped.Append(SecurityElement.Escape(fragment.Substring(end, run.Index - end))).Append(run.Value);
                end = run.Index + run.Length;
            }
            return escaped.Append(SecurityElement.Escape(fragment.Substring(end))).ToString();
        }

        public static IEnumerable<CharacterIQ> ReadRun(XmlElement run)
        {
            var bold = IsOn(run, "b");
            var italic = IsOn(run, "i");
            var style = bold ? (italic ? eFontStyle.BoldItalic : eFontStyle.Bold) : (italic ? eFontStyle.Italic : eFontStyle.Regular);
            var underline = Value(run, "rPr", "u");
            var underlineStyle = underline != null && underline != "none" ? eFontUnderlineStyle.Single : eFontUnderlineStyle.None;
            foreach (var element in run.ChildNodes.OfType<XmlElement>())
            {
                var text = element.LocalName == "t" ? element.InnerText : element.LocalName == "tab" ? "\t" : string.Empty;
                foreach (var character in text)
                {
                    yield return NewCharacter(character, style, underlineStyle);
                }
            }
        }

        public static CharacterIQ NewCharacter(char character, eFontStyle style, eFontUnderlineStyle underlineStyle)
        {
            return new CharacterIQ(character, string.Empty, string.Empty, string.Empty, string.Empty, eFontEffect.None, style, underlineStyle, false, false);
        }

        /// <summary>
        /// The w:val of the element at the path below the given one: null where there is no such
        /// element, an empty string where it has no value.
        /// </summary>
        public static string Value(XmlElement element, params string[] path)
        {
            foreach (var name in path)
            {
                element = element == null ? null : element.ChildNodes.OfType<XmlElement>().FirstOrDefault(child => child.LocalName == name);
            }
            return element == null ? null : element.Attributes.Cast<XmlAttribute>().Where(attribute => attribute.LocalName == "val").Select(attribute => attribute.Value).FirstOrDefault() ?? string.Empty;
        }

        private static bool IsOn(XmlElement run, string property)
        {
            var value = Value(run, "rPr", property);
            return value != null && value != "0" && value != "false";
        }

        private static IEnumerable<CharacterIQ> PlainCharacters(string text)
        {
            return text.Select(character => NewCharacter(character, eFontStyle.Regular, eFontUnderlineStyle.None));
        }
    }
}
