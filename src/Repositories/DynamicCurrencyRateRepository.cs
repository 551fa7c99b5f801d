/*
 * Describes the FK ExchangeRates data set to the DynamicDataRepository base and hands out queries
 * over currency rates. The constructor sets the class and schema names, then passes them with the
 * field list from GetDynamicPropertiesData to Initialize. The untyped query comes from the base
 * class. The typed one reads CurrencyRates from an AccountancyDbContext supplied by the
 * WorkingContext.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Sage.PL.App.Interfaces.DynamicDataAccess;
using Sage.PL.Common.SQL.DAL.DynamicDataAccess;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Interfaces.Repositories;
using Sage.PL.Common.Application;
using Sage.PL.FK.Api.Dal;
using System.Data.Entity.Infrastructure;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class DynamicCurrencyRateRepository : DynamicDataRepository, IDynamicCurrencyRateRepository
    {
        public DynamicCurrencyRateRepository(IDynamicQueryGenerator queryGenerator)
            : base(queryGenerator)
        {
            // These are set before Initialize, which receives them as arguments.
            DataClassName = "ExchangeRates";
            DataSchemaName = "FK";

            this.Initialize(DataClassName, DataSchemaName, GetDynamicPropertiesData());
        }

        private IDynamicPropertyData[] GetDynamicPropertiesData()
        {
            // Eight field descriptors, each pairing a field name with the CLR type used for it,
            // passed in this order to Initialize.
            IDynamicPropertyData[] dpData = new DynamicPropertyData[]
                {
                    new DynamicPropertyData
                    {
                        FieldName = "Id",
                        FieldType = typeof(Int32)
                    },
                    new DynamicPropertyData
                    {
                        FieldName = "Date",
                        FieldType = typeof(DateTime)
                    },
                    new DynamicPropertyData
                    {
                        FieldName = "Currency",
                        FieldType = typeof(String)
                    },
                    new DynamicPropertyData
                    {
                        FieldName = "TableName",
                        FieldType = typeof(String)
                    },
                    new DynamicPropertyData
                    {
                        FieldName = "BuyingRate",
                        FieldType = typeof(decimal)
                    },
                    new DynamicPropertyData
                    {
                        FieldName = "SellingRate",
                        FieldType = typeof(decimal)
                    },
                    new DynamicPropertyData
                    {
                        FieldName = "AverageRate",
                        FieldType = typeof(decimal)
                    },
                    new DynamicPropertyData
                    {
                        FieldName = "Remarks",
                        FieldType = typeof(String)
                    },
                };
            return dpData;
        }

        public IQueryable GetCurrencyRatesQueryable()
        {
            return this.GetDataQueryable();
        }

        public IQueryable<CurrencyRate> GetCurrencyRatesQueryable(WorkingContext ctx)
        {
            // wykorzytuje dodatkową instancję kontekstu tylko dla zwracania wyników odczytu strony, AsNoTracking() daje optymalizację dla wykonania tej metody przez
            // wyłączenie tworzenia obiektów i trzymania ich w pamięci
            var context = ctx.Resolve(() => new AccountancyDbContext());
            // Untracked entities are not picked up by SaveChanges on this context. The context
            // belongs to the WorkingContext and is not disposed in this method.
            return context.CurrencyRates.AsNoTracking();
        }
    }
}
