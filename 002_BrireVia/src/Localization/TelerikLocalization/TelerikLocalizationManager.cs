using Telerik.Windows.Controls;

namespace BrireVia.Localization.TelerikLocalization
{
    /// <summary>
    /// Gives the Telerik controls their texts from TelerikResource; keys it does not hold keep the
    /// controls' own texts.
    /// </summary>
    public class TelerikLocalizationManager : LocalizationManager
    {
        public override string GetStringOverride(string key)
        {
            string value = TelerikResource.ResourceManager.GetString(key, TelerikResource.Culture);
            return value ?? base.GetStringOverride(key);
        }
    }
}
