/*
 * Supplies the incomplete-items settings the settings assistant recommends, and saves the user's
 * "do not show me again" choice. The constructor loads the term-definition storage from disk,
 * accepts its pending changes and builds Settings through an adapter factory and a settings
 * factory. Finish reloads the storage separately and saves it.
 */
using Symenex.IQ.Build;
using Symenex.IQ.Build.IncompleteItems.Settings;
using Symenex.IQ.Build.IncompleteItems.Settings.Interfaces;
using Symenex.IQ.Build.SettingsAssistant;

namespace Symenex.IncompleteItems.SettingsAssistant
{
    public class IncompleteItemsRecommendedSettings : IIncompleteItemsRecommendedSettings
    {
        public IncompleteItemsRecommendedSettings()
        {
            var termDefinitionStorage = TermDefinitionStorage.LoadFromDisk();
            termDefinitionStorage.AcceptChanges();
            IAdapterFactory adapterFactory = new AdapterFactory(termDefinitionStorage);
            ISettingsFactory settingsFactory = new SettingsFactory(adapterFactory);

            Settings = settingsFactory.CreateIncompleteItemsSettings();
        }

        public ISettings Settings { get; private set; }

        public void Finish(bool doNotShowMeAgain)
        {
            SaveNotShowMeAgain(doNotShowMeAgain);
        }

        private void SaveNotShowMeAgain(bool doNotShowMeAgain)
        {
            var termDefinitionStorage = TermDefinitionStorage.LoadFromDisk();
            // The stored flag is the negation of the choice, so passing true saves
            // SettingsAssistantEnabled as "False".
            termDefinitionStorage.SetProperty("SettingsAssistantEnabled", (!doNotShowMeAgain).ToString());
            termDefinitionStorage.Save();
        }
    }
}
