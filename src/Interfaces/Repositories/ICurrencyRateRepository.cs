/*
 * Saves, deletes and loads exchange rates, one or many at a time; deletion takes entities or ids.
 * It also reads and writes the rate settings object.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface ICurrencyRateRepository
    {
        void Save(IEnumerable<CurrencyRate> currencyRates);
        void Delete(IEnumerable<CurrencyRate> currencyRates);
        void Delete(IEnumerable<int> currencyRatesIds);
        CurrencyRate GetById(int id);
        List<CurrencyRate> GetByIds(IEnumerable<int> ids);
        CurrencyRatesSettings GetSettings();
        void SaveSettings(CurrencyRatesSettings settings);
    }
}
