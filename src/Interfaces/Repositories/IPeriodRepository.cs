/*
 * Period lookups. They cover financial years by id or by date, a year's period dates, month
 * periods and VAT periods, the calendar years, and key–value lists of years and periods. They also
 * return a year's first and last period dates as a tuple and whether the current year uses the
 * cost schema for automatic accounts.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;
using Sage.PL.FK.Api.BusinessLayer;
using System;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IPeriodRepository
    {
        IEnumerable<FinancialYear> GetAllFinancialYears();
        FinancialYear GetFinancialYear(int yearId);
        FinancialYear GetFinancialYearByDate(DateTime date);
        IEnumerable<DateTime> GetFinancialPeriods(int yearId);
        IEnumerable<int> GetAllCalendarYears();
        List<KeyValueDTO> GetAllYears();
        KeyValueDTO GetYearForTerm(int year, int month);
        List<KeyValueDTO> GetAllPeriodsForYear(int yearId);
        List<KeyValueDTO> GetAllPeriodsForYearContainingTerm(int year, int month);
        Tuple<DateTime, DateTime> GetPeriodsBordersForYear(int yearId);
        List<string> GetAllPeriodsForDocuments(int yearId);
        List<Tuple<DateTime, string>> GetAllVatPeriodsForFinancialYear(int yearId);
        List<DateTime> GetMonthPeriodsForFinancialYear(int yearId);
        bool IsCostSchemaForAutomaticAccountsInCurrentYear();
    }
}
