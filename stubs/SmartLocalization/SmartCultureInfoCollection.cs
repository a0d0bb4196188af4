// Stand-in for SmartLocalization.SmartCultureInfoCollection (Smart Localization): the languages listed in the AvailableCultures resource.
using System.Collections.Generic;

namespace SmartLocalization
{
    public class SmartCultureInfoCollection
    {
        public List<SmartCultureInfo> cultureInfos = new List<SmartCultureInfo>();

        public SmartCultureInfo FindCulture(string languageCode)
        {
            return cultureInfos.Find(c => c.languageCode == languageCode);
        }
    }
}
