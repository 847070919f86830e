// Stand-in for the IQ Build run data, descriptions and user data storage (Symenex.IQ.Build), which
// no registry serves. The user data is a DataSet kept as XML in the user's application-data folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Symenex.IQ.Build.IncompleteItems.Settings;

namespace Symenex.IQ.Build
{
    public enum eDescriptionType
    {
        IncompleteItem
    }

    public enum eSideFilterType
    {
        FindCharacter
    }

    public enum eSideFilterTriggersCollectionType
    {
        StopSearch
    }

    /// <summary>
    /// One stored incomplete item and the places found for it.
    /// </summary>
    public class DescriptionIQ
    {
        public DescriptionIQ(IncompleteItem incompleteItem)
        {
            IncompleteItem = incompleteItem;
            Definitions = new List<GroupWordsIQ>();
        }

        public IncompleteItem IncompleteItem { get; private set; }

        public List<GroupWordsIQ> Definitions { get; private set; }

        /// <summary>
        /// Adds the place under the definitions' lock; lockTaken tells, as with Monitor.Enter,
        /// whether the lock was taken.
        /// </summary>
        public void AddDefinitionLock(GroupWordsIQ groupWordsIQ, ref bool lockTaken)
        {
            try
            {
                Monitor.Enter(Definitions, ref lockTaken);
                Definitions.Add(groupWordsIQ);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(Definitions);
                }
            }
        }
    }

    /// <summary>
    /// What the host hands to each plug-in for a run: the run data it sets, one description per
    /// stored incomplete item, and the settings assistant's flags as stored.
    /// </summary>
    public class DataObjectIQ
    {
        private readonly Dictionary<string, object> _runData = new Dictionary<string, object>();
        private readonly List<DescriptionIQ> _incompleteItemDescriptions;

        static DataObjectIQ()
        {
            DataDescriptions = new Dictionary<string, string>();
            var stopSearch = new Dictionary<eSideFilterTriggersCollectionType, object> { { eSideFilterTriggersCollectionType.StopSearch, new Hashtable() } };
            var findCharacter = new Dictionary<string, Dictionary<eSideFilterTriggersCollectionType, object>> { { "CharacterMap", stopSearch } };
            SideFilters = new Dictionary<eSideFilterType, Dictionary<string, Dictionary<eSideFilterTriggersCollectionType, object>>> { { eSideFilterType.FindCharacter, findCharacter } };
        }

        public DataObjectIQ(TermDefinitionStorage termDefinitionStorage)
        {
            var settings = new SettingsFactory(new AdapterFactory(termDefinitionStorage)).CreateIncompleteItemsSettings();
            _incompleteItemDescriptions = settings.IncompleteItems.Select(incompleteItem => new DescriptionIQ(incompleteItem)).ToList();
            SettingsAssistantEnabled = termDefinitionStorage.GetProperty("SettingsAssistantEnabled", true);
            SettingsAssistantIncompleteItemsDone = termDefinitionStorage.GetProperty("SettingsAssistantIncompleteItemsDone", false);
        }

        public static Dictionary<string, string> DataDescriptions { get; private set; }

        /// <summary>
        /// The host's side filters; the stand-in's character map is empty.
        /// </summary>
        public static object SideFilters { get; private set; }

        public bool SettingsAssistantEnabled { get; set; }

        public bool SettingsAssistantIncompleteItemsDone { get; set; }

        public static string GetTitleDescription(Dictionary<string, string> dataDescriptions, string id, string suffix)
        {
            return dataDescriptions[id] + suffix;
        }

        public object GetRunData(string name)
        {
            return _runData[name];
        }

        public void SetRunData(string name, object value)
        {
            _runData[name] = value;
        }

        public List<DescriptionIQ> GetRunDescriptions(eDescriptionType descriptionType)
        {
            return _incompleteItemDescriptions;
        }
    }

    /// <summary>
    /// The user data: properties, incomplete items and help flags, kept as XML in
    /// USER_DATA_STORAGE_FILE.
    /// </summary>
    public class TermDefinitionStorage : DataSet
    {
        private static TermDefinitionStorage _cachedInstance;

        public TermDefinitionStorage() : base("TermDefinitionStorage")
        {
            var properties = Tables.Add("Properties");
            properties.Columns.Add("Name");
            properties.Columns.Add("Value");
            var incompleteItems = Tables.Add("IncompleteItems");
            incompleteItems.Columns.Add("Marker");
            incompleteItems.Columns.Add("StartingPattern");
            incompleteItems.Columns.Add("EndingPattern");
            incompleteItems.Columns.Add("Repeatable", typeof(bool));
            incompleteItems.Columns.Add("IsBullet", typeof(bool));
            incompleteItems.Columns.Add("MatchFormat", typeof(bool));
            var help = Tables.Add("Help");
            help.Columns.Add("Name");
            help.Columns.Add("ShowHelp", typeof(bool));
        }

        public static FileInfo USER_DATA_STORAGE_FILE
        {
            get { return new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Symenex", "IQBuild", "UserDataStorage.xml")); }
        }

        /// <summary>
        /// Loaded from disk on first use, then kept.
        /// </summary>
        public static TermDefinitionStorage CachedInstance
        {
            get { return _cachedInstance ?? (_cachedInstance = LoadFromDisk()); }
        }

        public static TermDefinitionStorage LoadFromDisk()
        {
            var termDefinitionStorage = new TermDefinitionStorage();
            var fileInfo = USER_DATA_STORAGE_FILE;
            if (fileInfo.Exists)
            {
                termDefinitionStorage.ReadXml(fileInfo.FullName);
            }
            return termDefinitionStorage;
        }

        public void SetProperty(string name, string value)
        {
            var row = PropertyRow(name);
            if (row == null)
            {
                Tables["Properties"].Rows.Add(name, value);
            }
            else
            {
                row["Value"] = value;
            }
        }

        internal bool GetProperty(string name, bool missingValue)
        {
            var row = PropertyRow(name);
            return row == null ? missingValue : bool.Parse((string)row["Value"]);
        }

        private DataRow PropertyRow(string name)
        {
            return Tables["Properties"].Rows.Cast<DataRow>().FirstOrDefault(property => (string)property["Name"] == name);
        }

        public void Save()
        {
            var fileInfo = USER_DATA_STORAGE_FILE;
            Directory.CreateDirectory(fileInfo.DirectoryName);
            WriteXml(fileInfo.FullName);
        }

        /// <summary>
        /// Sets every stored help flag and saves.
        /// </summary>
        public void SetAllShowHelp(bool showHelp)
        {
            foreach (DataRow row in Tables["Help"].Rows)
            {
                row["ShowHelp"] = showHelp;
            }
            Save();
        }
    }
}
