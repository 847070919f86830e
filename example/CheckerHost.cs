using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using System.Xml;
using Symenex.IQ.Build;

namespace Symenex.IncompleteItems.Example
{
    /// <summary>
    /// The IQ Build checker's part: it builds the document and the run data, loads the add-in's
    /// filter and the pre-processors that the filter names, runs them, and answers the add-in's
    /// requests.
    /// </summary>
    public class CheckerHost
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private IFilter _filter;

        public CheckerHost(XmlDocument wordprocessingML, TermDefinitionStorage termDefinitionStorage)
        {
            Document = new DocumentIQ(wordprocessingML);
            Document.InformationRequested += AnswerInformationRequest;
            DataObject = new DataObjectIQ(termDefinitionStorage);
            MaxLengthDescription = 60;
        }

        public DocumentIQ Document { get; private set; }

        public DataObjectIQ DataObject { get; private set; }

        public DataResult Result { get; private set; }

        public int MaxLengthDescription { get; set; }

        public DataResult Run()
        {
            DataObject.SetRunData("rd_intMaxLengthDescription", MaxLengthDescription);
            DataObject.SetRunData("rd_SuppressResultFromNumbering", false);
            DataObject.SetRunData("rd_dictionary_toc_paragraphs", ParagraphsWithStyle("TOC"));
            DataObject.SetRunData("rd_dictionary_toa_paragraphs", ParagraphsWithStyle("TableofAuthorities"));
            var addInTypes = LoadableTypes(Assembly.Load("Symenex.IncompleteItems")).Where(type => type.IsClass && !type.IsAbstract).ToList();
            _filter = (IFilter)Activator.CreateInstance(addInTypes.Single(typeof(IFilter).IsAssignableFrom));
            var preProcessors = addInTypes.Where(typeof(IPreProcessor).IsAssignableFrom).Select(type => (IPreProcessor)Activator.CreateInstance(type)).ToList();
            foreach (var id in _filter.PreProcessors)
            {
                preProcessors.Single(preProcessor => preProcessor.Id == id).Process(Document, Document.Paragraphs, DataObject, _dispatcher);
            }
            Result = _filter.CreateDataResult("Incomplete items", _dispatcher);
            _filter.Process(Result, Document, DataObject, _dispatcher);
            return Result;
        }

        /// <summary>
        /// The menu entry's action on a result, run only where the result offers the add-in's menu
        /// and the entry's enabling check allows it.
        /// </summary>
        public bool RunMenuCommand(string command, GroupWordsIQ groupWordsIQ)
        {
            if (!groupWordsIQ.ShowMarkIncompleteMenu)
            {
                return false;
            }
            var entry = Result.DataDelegates.Values.Single(commands => commands.ContainsKey(command))[command];
            return ((Function_Bool_1P_GroupWordsIQ)entry[1])(groupWordsIQ) && ((Function_Bool_1P_GroupWordsIQ)entry[0])(groupWordsIQ);
        }

        /// <summary>
        /// Under Mono the add-in's WPF window does not load; the checker's plug-ins do.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly addIn)
        {
            try
            {
                return addIn.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }

        private Dictionary<int, bool> ParagraphsWithStyle(string stylePrefix)
        {
            return Document.Paragraphs.Where(paragraph => paragraph.Style != null && paragraph.Style.StartsWith(stylePrefix, StringComparison.Ordinal))
                           .ToDictionary(paragraph => paragraph.Position.ParagraphPositionHash, paragraph => true);
        }

        /// <summary>
        /// A result marked complete is no longer an incomplete item of the document; an update
        /// runs the filter again on the same result.
        /// </summary>
        private void AnswerInformationRequest(object sender, IQEventArgs e)
        {
            if (e.DocumentOperation == eDocumentOperation.MarkAsComplete)
            {
                foreach (var descriptionIQ in DataObject.GetRunDescriptions(eDescriptionType.IncompleteItem))
                {
                    descriptionIQ.Definitions.RemoveAll(definitionIQ => definitionIQ.Words.SequenceEqual(e.GroupWordsIQ.Words) &&
                                                                        definitionIQ.StartingCharIndexToSelect == e.GroupWordsIQ.StartingCharIndexToSelect &&
                                                                        definitionIQ.EndingCharIndexToSelect == e.GroupWordsIQ.EndingCharIndexToSelect);
                }
            }
            else if (e.DocumentOperation == eDocumentOperation.UpdateFilter)
            {
                _filter.Process(Result, Document, DataObject, _dispatcher);
            }
        }
    }
}
