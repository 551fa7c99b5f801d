/*
 * Stores and reads exchange rates through AccountancyDbContext, and keeps the rate-import settings
 * as ProfileStrings rows. Save and the Delete that takes ids each run inside a TransactionScope
 * and hook the ambient transaction's completion. That way a CurrencyRateModifiedEvent with the
 * added, modified and deleted ids reaches the event aggregator only after a commit. The Delete
 * overload that takes rates and the read methods open their own short-lived context and publish
 * nothing. GetSettings and SaveSettings share GetIniSettngs, which loads every row of the import
 * section through the context it is given.
 */
using Microsoft.Practices.Prism.Events;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Dal;
using Sage.PL.FK.Api.Interfaces.Events;
using Sage.PL.FK.Api.Interfaces.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class CurrencyRateRepository : ICurrencyRateRepository
    {
        /// <summary>
        /// Supplied by the constructor and used only inside the commit handlers to publish
        /// CurrencyRateModifiedEvent.
        /// </summary>
        private IEventAggregator eventAggregator;

        /// <summary>
        /// Coordinates of the import settings in the ProfileStrings table: FileName and Section
        /// select the rows, the remaining values are the Key of each setting, and On and Off are
        /// the stored forms of the auto-import flag.
        /// </summary>
        private readonly string INI_FILE = "FIRMA.FK";
        private readonly string INI_SECTION_IMPORT_NBP = "KursyNBP";
        private readonly string INI_IMPORT_NBP_AUTO = "wTle";
        private readonly string INI_IMPORT_NBP_AUTO_ON = "On";
        private readonly string INI_IMPORT_NBP_AUTO_OFF = "Off";
        private readonly string INI_IMPORT_NBP_INTERVAL = "MinInt";
        private readonly string INI_IMPORT_NBP_EXCLUDED_CURRENCIES = "WalutyNieImportowane";
        private readonly string INI_IMPORT_NBP_URL = "URL";

        public CurrencyRateRepository(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }
        public void Save(IEnumerable<CurrencyRate> currencyRates)
        {
            // Both lists are filled during the loop and read later by the commit handler. New
            // rates are kept as objects rather than ids because their Id is assigned only by
            // SaveChanges.
            var modifiedRates = new List<int>();
            var addedRates = new List<CurrencyRate>();
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (var context = new AccountancyDbContext())
                {
                    foreach (var itemToSave in currencyRates)
                    {
                        // A positive Id means an existing row, which is loaded and has every
                        // editable field overwritten from the incoming rate. Otherwise the rate is
                        // inserted only if no stored row has the same Date, Currency and Remarks;
                        // a match is skipped and appears in neither list.
                        if (itemToSave.Id > 0)
                        {
                            CurrencyRate itemToModify = context.CurrencyRates.Where(x => x.Id == itemToSave.Id).FirstOrDefault();
                            itemToModify.Date = itemToSave.Date;
                            itemToModify.Currency = itemToSave.Currency;
                            itemToModify.TableName = itemToSave.TableName;
                            itemToModify.BuyingRate = itemToSave.BuyingRate;
                            itemToModify.SellingRate = itemToSave.SellingRate;
                            itemToModify.Remarks = itemToSave.Remarks;
                            itemToModify.IsUsed = itemToSave.IsUsed;
                            modifiedRates.Add(itemToSave.Id);
                        }
                        else if (!context.CurrencyRates.Any(x => x.Date == itemToSave.Date && x.Currency == itemToSave.Currency && x.Remarks == itemToSave.Remarks))
                        {
                            context.CurrencyRates.Add(itemToSave);
                            addedRates.Add(itemToSave);
                        }
                    }               
                    
                    // One SaveChanges writes all updates and inserts inside the scope, so an
                    // exception here leaves scope.Complete unreached and the transaction rolls
                    // back.
                    context.SaveChanges();
                }
                // Transaction.Current is the ambient transaction the scope created or joined, so
                // under an outer scope the handler waits for the outer commit. The handler also
                // runs on rollback, hence the status check. The added ids are read here, after
                // SaveChanges has filled in the generated keys.
                Transaction.Current.TransactionCompleted += (sender, e) =>
                {
                    if (e.Transaction.TransactionInformation.Status == TransactionStatus.Committed)
                    {
                        eventAggregator.GetEvent<CompositePresentationEvent<CurrencyRateModifiedEvent>>().Publish(new CurrencyRateModifiedEvent(addedRates.Select(x => x.Id).ToList(), modifiedRates, new List<int>()));
                    }
                };

                // Without Complete the scope rolls back when disposed and the handler publishes
                // nothing.
                scope.Complete();
            }
        }

        /// <summary>
        /// This overload opens no scope of its own and publishes no change event; entries without a
        /// positive Id, or with no stored rate of that Id and currency, are skipped.
        /// </summary>
        public void Delete(IEnumerable<CurrencyRate> currencyRates)
        {
            using (var context = new AccountancyDbContext())
            {
                foreach (var itemToDelete in currencyRates)
                {
                    if (itemToDelete.Id > 0)
                    {
                        // The match needs both Id and Currency, so a rate whose Currency differs
                        // from the stored row is left in place.
                        CurrencyRate item = context.CurrencyRates.Where(x=>x.Id == itemToDelete.Id && x.Currency == itemToDelete.Currency).FirstOrDefault();
                        if (item != null)
                        {
                            context.CurrencyRates.Remove(item);
                        }
                    }
                }
                context.SaveChanges();
            }
        }

        public void Delete(IEnumerable<int> currencyRatesIds)
        {
            using (var scope = new TransactionScope(TransactionScopeOption.Required))
            {
                using (var context = new AccountancyDbContext())
                {
                    foreach (var id in currencyRatesIds)
                    {
                        // An id is removed only when it is positive and exactly one row has it;
                        // that row is then loaded again and marked for removal.
                        if (id > 0 && context.CurrencyRates.Where(x=>x.Id == id).Count() == 1)
                        {
                            CurrencyRate itemToDelete = context.CurrencyRates.Where(x => x.Id == id).FirstOrDefault();
                            if (itemToDelete != null)
                            {
                                context.CurrencyRates.Remove(itemToDelete);
                            }
                        }
                    }
                    context.SaveChanges();
                }
                // The deleted list published is the currencyRatesIds argument itself, so it also
                // holds any ids skipped by the checks above.
                Transaction.Current.TransactionCompleted += (sender, e) =>
                {
                    if (e.Transaction.TransactionInformation.Status == TransactionStatus.Committed)
                    {
                        eventAggregator.GetEvent<CompositePresentationEvent<CurrencyRateModifiedEvent>>().Publish(new CurrencyRateModifiedEvent(new List<int>(), new List<int>(), currencyRatesIds));
                    }
                };
                scope.Complete();
            }
        }

        public CurrencyRate GetById(int id)
        {
            using (var context = new AccountancyDbContext())
            {
                // Non-positive ids return null without a query; Find also returns null when no row
                // has the id.
                if (id > 0)
                {
                    return context.CurrencyRates.Find(id);
                }
            }
            return null;
        }

        public List<CurrencyRate> GetByIds(IEnumerable<int> ids)
        {
            using (var context = new AccountancyDbContext())
            {
                // An empty id list returns an empty list without querying; otherwise Contains
                // becomes an IN filter on Id.
                if (ids.Count() > 0)
                {
                    return context.CurrencyRates.Where(c=>ids.Contains(c.Id)).ToList();
                }
            }
            return new List<CurrencyRate>();
        }

        #region CurrencyRateSettings

        private List<ProfileString> GetIniSettngs(AccountancyDbContext context)
        {
            return context.ProfileStrings.Where(p => p.FileName == INI_FILE && p.Section == INI_SECTION_IMPORT_NBP).ToList();
        }

        public CurrencyRatesSettings GetSettings()
        {
            CurrencyRatesSettings settings = new CurrencyRatesSettings();
            List<ProfileString> settingsIni;
            using (var context = new AccountancyDbContext())
            {
                settingsIni = GetIniSettngs(context);
            }
            // Each key is read with SingleOrDefault, which throws if the section holds the same
            // key twice. A missing key leaves that property as CurrencyRatesSettings initialises
            // it.
            if (settingsIni.Count > 0)
            {
                ProfileString autoImportString = settingsIni.SingleOrDefault(s => s.Key == INI_IMPORT_NBP_AUTO);
                if (autoImportString != null)
                {
                    // Only the exact, case-sensitive value On gives true; Off or any other text
                    // gives false.
                    settings.AutoImport = (autoImportString.Value == INI_IMPORT_NBP_AUTO_ON);
                }

                ProfileString importInterval = settingsIni.SingleOrDefault(s => s.Key == INI_IMPORT_NBP_INTERVAL);
                // A value that is not an integer, such as empty text, is ignored and the interval
                // keeps its initial value.
                if (importInterval != null && int.TryParse(importInterval.Value, out int val))
                {
                    settings.ImportInterval = val;
                }

                ProfileString tableUrl = settingsIni.SingleOrDefault(s => s.Key == INI_IMPORT_NBP_URL);
                if (tableUrl != null)
                {
                    settings.TableUrl = tableUrl.Value;
                }

                ProfileString excludedCurrencies = settingsIni.SingleOrDefault(s => s.Key == INI_IMPORT_NBP_EXCLUDED_CURRENCIES);
                if (excludedCurrencies != null)
                {
                    // Split on commas with no trimming: the value USD,EUR gives USD and EUR, while
                    // USD, EUR gives USD and " EUR".
                    settings.ExcludedCurrencies = excludedCurrencies.Value.Split(',');
                }
            }
            return settings;
        }

        public void SaveSettings(CurrencyRatesSettings settings)
        {
            using (var context = new AccountancyDbContext())
            {
                // Only the auto-import key is written here. An existing row is changed only when
                // its value differs, and a missing row is added only for On, so turning the flag
                // off with no row writes nothing.
                List<ProfileString> settingsIni = GetIniSettngs(context);
                string autoImportValue = settings.AutoImport ? INI_IMPORT_NBP_AUTO_ON : INI_IMPORT_NBP_AUTO_OFF;
                ProfileString autoImportString = settingsIni.SingleOrDefault(s => s.Key == INI_IMPORT_NBP_AUTO);
                if (autoImportString != null)
                {
                    if (autoImportString.Value != autoImportValue)
                    {
                        autoImportString.Value = autoImportValue;
                    }
                }
                else if(settings.AutoImport)
                {
                    ProfileString item = new ProfileString() { FileName = INI_FILE, Section = INI_SECTION_IMPORT_NBP, Key = INI_IMPORT_NBP_AUTO, Value = autoImportValue };
                    context.ProfileStrings.Add(item);
                }
                context.SaveChanges();
            }
        }

        #endregion

    }
}
