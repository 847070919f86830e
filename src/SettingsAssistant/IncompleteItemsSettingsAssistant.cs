/*
 * Decides whether the incomplete-items settings assistant should run and, when it runs, marks it
 * done both in memory and on disk before returning new recommended settings. IsRun is true only
 * while the assistant is enabled and not yet done, so after Run it returns false for that same
 * DataObjectIQ.
 */
using Symenex.IQ.Build;
using Symenex.IQ.Build.SettingsAssistant;

namespace Symenex.IncompleteItems.SettingsAssistant
{
    public class IncompleteItemsSettingsAssistant : ISettingsAssistant
    {
        public bool IsRun(DataObjectIQ dataObjectIQ)
        {
            return dataObjectIQ.SettingsAssistantEnabled && !dataObjectIQ.SettingsAssistantIncompleteItemsDone;
        }

        public IRecommendedSettings Run(DataObjectIQ dataObjectIQ, DocumentIQ documentIQ)
        {
            dataObjectIQ.SettingsAssistantIncompleteItemsDone = true;
            var termDefinitionStorage = TermDefinitionStorage.LoadFromDisk();
            termDefinitionStorage.SetProperty("SettingsAssistantIncompleteItemsDone", true.ToString());
            termDefinitionStorage.Save();

            return new IncompleteItemsRecommendedSettings();
        }
    }
}
