// Stand-in for the IQ Build incomplete-items settings and settings assistant contracts
// (Symenex.IQ.Build), which no registry serves. The settings are read from the user data storage.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Symenex.IQ.Build.IncompleteItems.Settings.Interfaces;

namespace Symenex.IQ.Build.IncompleteItems.Settings
{
    public class IncompleteItem
    {
        public string Marker { get; set; }

        public string StartingPattern { get; set; }

        public string EndingPattern { get; set; }

        public bool Repeatable { get; set; }

        public bool IsBullet { get; set; }

        public bool MatchFormat { get; set; }
    }

    public class AdapterFactory : IAdapterFactory
    {
        private readonly TermDefinitionStorage _termDefinitionStorage;

        public AdapterFactory(TermDefinitionStorage termDefinitionStorage)
        {
            _termDefinitionStorage = termDefinitionStorage;
        }

        public List<IncompleteItem> ReadIncompleteItems()
        {
            return _termDefinitionStorage.Tables["IncompleteItems"].Rows.Cast<DataRow>().Select(row => new IncompleteItem
            {
                Marker = row["Marker"] as string,
                StartingPattern = row["StartingPattern"] as string,
                EndingPattern = row["EndingPattern"] as string,
                Repeatable = row["Repeatable"] as bool? ?? false,
                IsBullet = row["IsBullet"] as bool? ?? false,
                MatchFormat = row["MatchFormat"] as bool? ?? false
            }).ToList();
        }
    }

    public class SettingsFactory : ISettingsFactory
    {
        private readonly IAdapterFactory _adapterFactory;

        public SettingsFactory(IAdapterFactory adapterFactory)
        {
            _adapterFactory = adapterFactory;
        }

        public ISettings CreateIncompleteItemsSettings()
        {
            return new IncompleteItemsSettings { IncompleteItems = _adapterFactory.ReadIncompleteItems() };
        }

        private class IncompleteItemsSettings : ISettings
        {
            public List<IncompleteItem> IncompleteItems { get; set; }
        }
    }
}

namespace Symenex.IQ.Build.IncompleteItems.Settings.Interfaces
{
    public interface IAdapterFactory
    {
        List<IncompleteItem> ReadIncompleteItems();
    }

    public interface ISettingsFactory
    {
        ISettings CreateIncompleteItemsSettings();
    }

    public interface ISettings
    {
        List<IncompleteItem> IncompleteItems { get; }
    }
}

namespace Symenex.IQ.Build.SettingsAssistant
{
    public interface ISettingsAssistant
    {
        bool IsRun(DataObjectIQ dataObjectIQ);

        IRecommendedSettings Run(DataObjectIQ dataObjectIQ, DocumentIQ documentIQ);
    }

    public interface IRecommendedSettings
    {
        void Finish(bool doNotShowMeAgain);
    }
}
