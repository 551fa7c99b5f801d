/*
 * Currency rate import settings: an auto-import flag, an interval, a table URL and excluded
 * currencies.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class CurrencyRatesSettings
    {
        public bool AutoImport { get; set; }
        public int ImportInterval { get; set; }
        public string TableUrl { get; set; }
        public string[] ExcludedCurrencies { get; set; }
    }
}
