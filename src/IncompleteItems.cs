/*
 * Turns the incomplete-item descriptions held in the run data into a two-level result tree, and
 * adds one context-menu command that marks a found item complete. CreateDataResult has to be
 * called first: it makes the DataResult that Process later fills, and it stores the caption in the
 * shared DataObjectIQ.DataDescriptions dictionary under the filter Id. Process reads the preview
 * length limit and passes the IncompleteItem descriptions to LoadResultsIncompleteItems. That
 * method adds a parent group for each description's marker or pattern and a child under it for
 * each definition, holding the matched words and a shortened paragraph preview. LoadResults and
 * CachedDataResult throw, so no cached-result path exists.
 */
using Symenex.IQ.Build;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Symenex.IncompleteItems
{
    class IncompleteItems : IFilter
    {
        /// <summary>
        /// The Id is the runtime type name, "IncompleteItems". It keys both the DataResult and the
        /// caption entry in DataDescriptions, so renaming the class changes that key.
        /// </summary>
        public string Id
        {
            get
            {
                return this.GetType().Name;
            }
        }

        public string[] PreProcessors
        {
            get
            {
                // Each call returns a new one-element array naming LocateIncompleteItems as this
                // filter's only pre-processor.
                var preProcessors = new string[1];
                preProcessors[0] = "LocateIncompleteItems";
                return preProcessors;
            }
        }

        public eRunScope RunScope
        {
            get
            {
                return eRunScope.NonRecursive;
            }
        }

        // Process to the next stage of filtering
        public void Process(DataResult dataResult, DocumentIQ documentIQ, DataObjectIQ dataObjectIQ, Dispatcher dispatcher)
        {
            // This value caps the length of every child's preview text in
            // LoadResultsIncompleteItems.
            int intMaxLengthDescription = (int)dataObjectIQ.GetRunData("rd_intMaxLengthDescription");

            LoadResultsIncompleteItems(dataResult, dataObjectIQ.GetRunDescriptions(eDescriptionType.IncompleteItem), DocumentIQ.GetComparisonGroupTextPosition(), intMaxLengthDescription, dispatcher);
        }

        public DataResult CreateDataResult(string stringCaption, Dispatcher dispatcher)
        {
            var dataResult = new DataResult(this.Id, dispatcher)
            {
                RemoveChildless = true
            };

            // The caption is added or overwritten, so calling this again with a new caption
            // replaces the old one instead of throwing on a duplicate key.
            if (!DataObjectIQ.DataDescriptions.ContainsKey(this.Id))
            {
                DataObjectIQ.DataDescriptions.Add(this.Id, stringCaption);
            }
            else
            {
                DataObjectIQ.DataDescriptions[this.Id] = stringCaption;
            }

            dataResult.Header = DataObjectIQ.GetTitleDescription(DataObjectIQ.DataDescriptions, this.Id, string.Empty);
            dataResult.DataDelegates = GetMenuCommands();

            return dataResult;
        }

        private Dictionary<int, Dictionary<string, object[]>> GetMenuCommands()
        {
            // The entry is stored under key 1. It maps the command name to an array holding, in
            // this order, the action, the enable-state check and the label resource.
            var menuCommands = new Dictionary<int, Dictionary<string, object[]>>();
            var subCommands = new Dictionary<string, object[]>();

            object[] arrayObject = new object[]{new Function_Bool_1P_GroupWordsIQ(MarkComplete),
                                                new Function_Bool_1P_GroupWordsIQ(CheckIfNavigationActive),
                                                Properties.Resources.MARK_AS_COMPLETE};
            subCommands.Add("MARK_AS_COMPLETE", arrayObject);

            menuCommands.Add(1, subCommands);
            return menuCommands;
        }

        /// <summary>
        /// Returns false and sends nothing for an empty word group. Otherwise it flags the group
        /// and sends two requests to the document of its first word: MarkAsComplete first, then
        /// UpdateFilter, so the refreshed filter sees the item already marked.
        /// </summary>
        private static bool MarkComplete(GroupWordsIQ groupWordsIQ)
        {
            bool completed = false;

            // An empty group has no first word through which to reach the document, so this guard
            // has to come before FirstWord is used.
            if (groupWordsIQ.Words.Count > 0)
            {
                groupWordsIQ.MarkAsCompleteWasIssued = true;
                DocumentIQ documentIQ = groupWordsIQ.FirstWord.Sentence.Paragraph.Document;
                // Each IQEventArgs is disposed by its using block right after its single request.
                using (var e = new IQEventArgs("", eDocumentObject.Result, eDocumentOperation.MarkAsComplete, null, groupWordsIQ, Dispatcher.CurrentDispatcher))
                {
                    documentIQ.InformationRequest(e);
                }
                // Update the filter in order to remove the marked as complete result
                using (var e = new IQEventArgs("", eDocumentObject.Result, eDocumentOperation.UpdateFilter, null, null, Dispatcher.CurrentDispatcher))
                {
                    documentIQ.InformationRequest(e);
                }
                completed = true;
            }

            return completed;
        }

        /// <summary>
        /// Method to return the active state of the navigation buttons
        /// </summary>
        /// <param name="groupWordsIQ">The result that holds the words or source of the filter</param>
        /// <returns>Returns true to make the navigation arrows active</returns>
        private static bool CheckIfNavigationActive(GroupWordsIQ groupWordsIQ)
        {
            // A null word list and an empty one both leave the navigation arrows inactive.
            return groupWordsIQ.Words != null && groupWordsIQ.Words.Count > 0;
        }

        private static void LoadResultsIncompleteItems(DataResult dataResult, IEnumerable<DescriptionIQ> descriptionsIQ, Comparison<GroupWordsIQ> comparisonGroups,
                                                       int intMaxLengthDescription, Dispatcher dispatcher)
        {
            // Release dataResult from its GUI
            dataResult.RunReset_ExistsInCurrentResults(null);

            // Reset lists
            dataResult.ResultComparisonGroups = DocumentIQ.GetComparisonGroupTextPosition();
            foreach (var descriptionIQ in descriptionsIQ)
            {
                // Reorder the list 
                descriptionIQ.Definitions.Sort(comparisonGroups);
                // The in-place sort just above makes the children follow the text-position order
                // for each description.
                foreach (var definitionIQ in descriptionIQ.Definitions)
                {
                    GroupWordsIQ tempGroupWordsIQ;

                    // This means that it refers to bullets and no actual marker is to be used
                    if (descriptionIQ.IncompleteItem.IsBullet)
                    {
                        // Every bullet description shares a group keyed by the literal "All
                        // Bullets", whatever its marker is.
                        tempGroupWordsIQ = new GroupWordsIQ("All Bullets", "All Bullets", dispatcher);
                    }
                    // This means that the IncompleteItem definition has an element marker defined with the "Repeatable" property set to true
                    else if (descriptionIQ.IncompleteItem.Repeatable)
                    {
                        // This chain of casts and indexers throws InvalidCastException if
                        // SideFilters is not this dictionary type. It throws KeyNotFoundException
                        // if the FindCharacter, "CharacterMap" or StopSearch entry is missing. The
                        // pattern branch and the plain-marker branch repeat the same lookup.
                        var hashtableCharacterMap = (Hashtable)((Dictionary<eSideFilterType, Dictionary<string, Dictionary<eSideFilterTriggersCollectionType, object>>>)DataObjectIQ.SideFilters)[eSideFilterType.FindCharacter]["CharacterMap"][eSideFilterTriggersCollectionType.StopSearch];

                        // A repeatable marker gets a display form as its starting text: the marker
                        // rendered by MarkerHelper, then labelled by
                        // GetMarkerWithRepeatableDisplay. The raw marker stays as the ending text.
                        string markerWithThreeCharactersRepeatable = Symenex.IncompleteItems.UI.Helpers.MarkerHelper.GetMarkerWithThreeCharactersAsRuns(descriptionIQ.IncompleteItem.Marker);

                        markerWithThreeCharactersRepeatable = GetMarkerWithRepeatableDisplay(markerWithThreeCharactersRepeatable);

                        var textExtendedIQStarting = new TextExtendedIQ(markerWithThreeCharactersRepeatable, eCompareTypeSpacesHyphenes.None);
                        var textExtendedIQEnding = new TextExtendedIQ(descriptionIQ.IncompleteItem.Marker, eCompareTypeSpacesHyphenes.None);
                        tempGroupWordsIQ = new GroupWordsIQ(textExtendedIQStarting, textExtendedIQEnding, hashtableCharacterMap, dispatcher);
                    }
                    // This means that the IncompleteItem definition has a starting and an ending pattern
                    else if (!string.IsNullOrEmpty(descriptionIQ.IncompleteItem.StartingPattern))
                    {
                        var hashtableCharacterMap = (Hashtable)((Dictionary<eSideFilterType, Dictionary<string, Dictionary<eSideFilterTriggersCollectionType, object>>>)DataObjectIQ.SideFilters)[eSideFilterType.FindCharacter]["CharacterMap"][eSideFilterTriggersCollectionType.StopSearch];

                        // The starting and ending texts are both the starting pattern joined to
                        // the ending pattern; for example, "[" and "]" give "[]" for each. This
                        // branch is reached only when the item is neither a bullet nor repeatable,
                        // so Repeatable wins over patterns.
                        var textExtendedIQStarting = new TextExtendedIQ(descriptionIQ.IncompleteItem.StartingPattern + descriptionIQ.IncompleteItem.EndingPattern, eCompareTypeSpacesHyphenes.None);
                        var textExtendedIQEnding = new TextExtendedIQ(descriptionIQ.IncompleteItem.StartingPattern + descriptionIQ.IncompleteItem.EndingPattern, eCompareTypeSpacesHyphenes.None);
                        tempGroupWordsIQ = new GroupWordsIQ(textExtendedIQStarting, textExtendedIQEnding, hashtableCharacterMap, dispatcher);
                    }
                    // This is a normal marker configuration
                    else
                    {
                        var hashtableCharacterMap = (Hashtable)((Dictionary<eSideFilterType, Dictionary<string, Dictionary<eSideFilterTriggersCollectionType, object>>>)DataObjectIQ.SideFilters)[eSideFilterType.FindCharacter]["CharacterMap"][eSideFilterTriggersCollectionType.StopSearch];

                        var textExtendedIQStarting = new TextExtendedIQ(descriptionIQ.IncompleteItem.Marker, eCompareTypeSpacesHyphenes.None);
                        var textExtendedIQEnding = new TextExtendedIQ(descriptionIQ.IncompleteItem.Marker, eCompareTypeSpacesHyphenes.None);
                        tempGroupWordsIQ = new GroupWordsIQ(textExtendedIQStarting, textExtendedIQEnding, hashtableCharacterMap, dispatcher);
                    }
                    // The child is attached to the group returned here, not to tempGroupWordsIQ.
                    // That group's ResultComparisonGroups is then set to the position comparison,
                    // while the whole result uses the text-position comparison.
                    var groupWordsIQ = dataResult.AddGroupWordsIQ(ref tempGroupWordsIQ);
                    groupWordsIQ.ResultComparisonGroups = DocumentIQ.GetComparisonGroupPosition();

                    // Each definition becomes its own child, carrying its words and the character
                    // range to select.
                    var childGroupWordsIQ = new GroupWordsIQ(definitionIQ.Words, eGroupWordsIQType.ResultWithGroupWords, dispatcher);
                    childGroupWordsIQ.StartingCharIndexToSelect = definitionIQ.StartingCharIndexToSelect;
                    childGroupWordsIQ.EndingCharIndexToSelect = definitionIQ.EndingCharIndexToSelect;
                    // Deactivate the Mark as Complete feature for descriptionIQ that have a starting-ending pattern configuration
                    childGroupWordsIQ.ShowMarkIncompleteMenu = string.IsNullOrEmpty(descriptionIQ.IncompleteItem.StartingPattern);

                    // Add the result text
                    if (definitionIQ.Words != null && definitionIQ.Words.Count > 0)
                    {
                        // The preview is the whole paragraph of the first matched word, cut to
                        // intMaxLengthDescription characters. For example, a 250-character
                        // paragraph with a limit of 100 keeps its first 100 characters. A limit of
                        // zero gives an empty preview, and a negative limit makes Substring throw
                        // ArgumentOutOfRangeException.
                        string text = definitionIQ.Words[0].Sentence.Paragraph.Text;
                        if (text.Length > intMaxLengthDescription)
                        {
                            text = text.Substring(0, intMaxLengthDescription);
                        }
                        childGroupWordsIQ.Text = text;
                    }

                    groupWordsIQ.AddGroupWordsIQ(childGroupWordsIQ);
                }
            }
            // Runs only after every description has been added, closing the pass opened by
            // RunReset_ExistsInCurrentResults at the top. Moving it inside the loops would run it
            // on a partial set of groups.
            dataResult.RunReleaseFromGui_BasedOn_ExistsInCurrentResults();
        }

        /// <summary>
        /// This method will only be called if cached results are found
        /// </summary>
        /// <param name="dataResult">The filter's result</param>
        /// <param name="loadAll">Set this to true if you need to load all post registered filters with results</param>
        /// <remarks>This allows for a two stage filter</remarks>
        public void LoadResults(DataResult dataResult, bool loadAll)
        {
            // Always throws, so any caller that takes the cached-results route fails with
            // NotSupportedException.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Puts " (Repeatable)" right before the first "&lt;/w:t&gt;" closing tag if there is one,
        /// otherwise at the end. For example, "&lt;w:t&gt;X&lt;/w:t&gt;" becomes "&lt;w:t&gt;X
        /// (Repeatable)&lt;/w:t&gt;" and "X" becomes "X (Repeatable)".
        /// </summary>
        private static string GetMarkerWithRepeatableDisplay(string marker)
        {
            int indexTagEnd = marker.IndexOf("</w:t>", StringComparison.Ordinal);
            if (indexTagEnd != -1)
            {
                marker = marker.Insert(indexTagEnd, " (Repeatable)");
            }
            else
            {
                marker = marker + " (Repeatable)";
            }
            return marker;
        }

        #region IFilter Members


        public DataResult CachedDataResult
        {
            // Reading this property always throws NotSupportedException.
            get { throw new NotSupportedException(); }
        }

        #endregion 
    }
}
