// Stand-in for the IQ Build plug-in API and result tree (Symenex.IQ.Build), which no registry
// serves: the filter and pre-processor contracts, the result that a filter fills and the requests
// a plug-in sends to the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;

namespace Symenex.IQ.Build
{
    public enum eRunScope
    {
        NonRecursive,
        Post
    }

    public interface IPreProcessor
    {
        string Id { get; }

        string[] PreProcessors { get; }

        eRunScope RunScope { get; }

        void Process(DocumentIQ documentIQ, List<ParagraphIQ> paragraphsIQ, DataObjectIQ dataObjectIQ, Dispatcher dispatcher);
    }

    public interface IFilter
    {
        string Id { get; }

        string[] PreProcessors { get; }

        eRunScope RunScope { get; }

        void Process(DataResult dataResult, DocumentIQ documentIQ, DataObjectIQ dataObjectIQ, Dispatcher dispatcher);

        DataResult CreateDataResult(string stringCaption, Dispatcher dispatcher);

        void LoadResults(DataResult dataResult, bool loadAll);

        DataResult CachedDataResult { get; }
    }

    public delegate bool Function_Bool_1P_GroupWordsIQ(GroupWordsIQ groupWordsIQ);

    public enum eDocumentObject
    {
        Result
    }

    public enum eDocumentOperation
    {
        MarkAsComplete,
        UpdateFilter
    }

    /// <summary>
    /// A request to the host; disposing it lets go of the result it names.
    /// </summary>
    public class IQEventArgs : EventArgs, IDisposable
    {
        public IQEventArgs(string text, eDocumentObject documentObject, eDocumentOperation documentOperation, object value, GroupWordsIQ groupWordsIQ, Dispatcher dispatcher)
        {
            DocumentOperation = documentOperation;
            GroupWordsIQ = groupWordsIQ;
        }

        public eDocumentOperation DocumentOperation { get; private set; }

        public GroupWordsIQ GroupWordsIQ { get; private set; }

        public void Dispose()
        {
            GroupWordsIQ = null;
        }
    }

    public enum eGroupWordsIQType
    {
        NonDelete,
        ResultWithGroupWords
    }

    /// <summary>
    /// A node of the result tree: a parent group that a filter keys by its text, or a result that
    /// holds the words it found.
    /// </summary>
    public class GroupWordsIQ
    {
        public GroupWordsIQ(string text, string key, Dispatcher dispatcher) : this(new List<WordIQ>(), eGroupWordsIQType.NonDelete, dispatcher)
        {
            Text = text;
            Key = key;
        }

        /// <summary>
        /// The character map only serves the host's search in its user interface.
        /// </summary>
        public GroupWordsIQ(TextExtendedIQ starting, TextExtendedIQ ending, Hashtable characterMap, Dispatcher dispatcher)
            : this(TextOf(starting), TextOf(starting) + "\n" + TextOf(ending), dispatcher)
        {
        }

        public GroupWordsIQ(List<WordIQ> words, eGroupWordsIQType type, Dispatcher dispatcher)
        {
            Words = new List<WordIQ>(words);
            GroupsWordsIQ = new List<GroupWordsIQ>();
            ShowMarkIncompleteMenu = true;
        }

        public GroupWordsIQ(WordIQ word, eGroupWordsIQType type, Dispatcher dispatcher) : this(new List<WordIQ> { word }, type, dispatcher)
        {
        }

        public List<WordIQ> Words { get; private set; }

        public WordIQ FirstWord
        {
            get { return Words.FirstOrDefault(); }
        }

        public string Text { get; set; }

        public int StartingCharIndexToSelect { get; set; }

        public int EndingCharIndexToSelect { get; set; }

        public bool ShowMarkIncompleteMenu { get; set; }

        public bool MarkAsCompleteWasIssued { get; set; }

        public Comparison<GroupWordsIQ> ResultComparisonGroups { get; set; }

        public List<GroupWordsIQ> GroupsWordsIQ { get; private set; }

        internal string Key { get; private set; }

        internal bool ExistsInCurrentResults { get; set; }

        public void AddWord(WordIQ word, eGroupWordsIQType type)
        {
            Words.Add(word);
        }

        public void AddGroupWordsIQ(GroupWordsIQ groupWordsIQ)
        {
            GroupsWordsIQ.Add(groupWordsIQ);
        }

        private static string TextOf(TextExtendedIQ textExtendedIQ)
        {
            return new string(textExtendedIQ.CharacterList.Select(character => character.Character).ToArray());
        }
    }

    /// <summary>
    /// A filter's result: its parent groups, each holding the results found under it.
    /// </summary>
    public class DataResult
    {
        public DataResult(string id, Dispatcher dispatcher)
        {
            GroupsWordsIQ = new List<GroupWordsIQ>();
        }

        public bool RemoveChildless { get; set; }

        public string Header { get; set; }

        public Dictionary<int, Dictionary<string, object[]>> DataDelegates { get; set; }

        public Comparison<GroupWordsIQ> ResultComparisonGroups { get; set; }

        public List<GroupWordsIQ> GroupsWordsIQ { get; private set; }

        /// <summary>
        /// Starts a reload: every group but the one given is taken as gone and emptied until it
        /// is added again.
        /// </summary>
        public void RunReset_ExistsInCurrentResults(GroupWordsIQ groupWordsIQToKeep)
        {
            foreach (var groupWordsIQ in GroupsWordsIQ.Where(groupWordsIQ => groupWordsIQ != groupWordsIQToKeep))
            {
                groupWordsIQ.ExistsInCurrentResults = false;
                groupWordsIQ.GroupsWordsIQ.Clear();
            }
        }

        /// <summary>
        /// Returns the group already held under the same key, and hands it back through the
        /// argument, or adds the one given.
        /// </summary>
        public GroupWordsIQ AddGroupWordsIQ(ref GroupWordsIQ groupWordsIQ)
        {
            var key = groupWordsIQ.Key;
            var heldGroupWordsIQ = GroupsWordsIQ.FirstOrDefault(held => held.Key == key);
            if (heldGroupWordsIQ == null)
            {
                GroupsWordsIQ.Add(groupWordsIQ);
            }
            else
            {
                groupWordsIQ = heldGroupWordsIQ;
            }
            groupWordsIQ.ExistsInCurrentResults = true;
            return groupWordsIQ;
        }

        /// <summary>
        /// Ends a reload: drops the groups not added again, and the childless ones where asked,
        /// then orders the groups and their results.
        /// </summary>
        public void RunReleaseFromGui_BasedOn_ExistsInCurrentResults()
        {
            GroupsWordsIQ.RemoveAll(groupWordsIQ => !groupWordsIQ.ExistsInCurrentResults || (RemoveChildless && groupWordsIQ.GroupsWordsIQ.Count == 0));
            if (ResultComparisonGroups != null)
            {
                GroupsWordsIQ.Sort(ResultComparisonGroups);
            }
            foreach (var groupWordsIQ in GroupsWordsIQ.Where(groupWordsIQ => groupWordsIQ.ResultComparisonGroups != null))
            {
                groupWordsIQ.GroupsWordsIQ.Sort(groupWordsIQ.ResultComparisonGroups);
            }
        }
    }
}
