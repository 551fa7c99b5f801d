/*
 * Builds a SQLite database from Schema.sql, seeds it and runs the API end to end against it. The
 * steps run in this order: print the dictionaries and periods, save a currency rate and read it
 * back, create a 300 PLN billing plan over three months, print its preview, then bill its first
 * month through the document engine. Each repository reads and writes the file named in
 * FKAPI_DATABASE, and the rows seeded at the top feed every later step. The classes at the end
 * supply the services the repositories need: fixed dates, an error handler that stops on any
 * error, a logged-on user and database details.
 */
using Microsoft.Practices.Prism.Events;
using MXDokFKForte;
using Sage.PL.Database.Interfaces;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.BusinessLayer.Models;
using Sage.PL.FK.Api.DAL.ITG;
using Sage.PL.FK.Api.DAL.Repositories;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal;
using Sage.PL.FK.Api.Interfaces;
using Sage.PL.FK.Api.Interfaces.Events;
using Sage.PL.Users.Interfaces.DTO;
using Sage.PL.Users.Interfaces.Services;
using SqlServerStandIn;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Currency = Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils.Currency;

// The stand-in database: a SQLite file made from Schema.sql, then a few rows of our own.
if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FKAPI_DATABASE")))
    Environment.SetEnvironmentVariable("FKAPI_DATABASE", "fkapi-example.db");
// Schema.sql comes from the Sql folder next to the program and must run before the inserts below,
// which fill its FK tables.
ScriptLoader.Reset(Path.Combine(AppContext.BaseDirectory, "Sql", "Schema.sql"));
// Seeds financial year 1 with length 12, three XT rows, two countries and synthetic account 640 in
// year 1. The plan's creation account "640" below refers to that account.
ScriptLoader.Run(@"INSERT INTO FK.FROK (rokId, katalog, poczatek, koniec, dlugosc) VALUES (1, 'ROK2024', '20240101', '20241231', 12)
INSERT INTO FK.XT (id, typ, wartosc, flag) VALUES (1, 50, 23, 0), (2, 50, 8, 0), (3, 50, -1, 0)
INSERT INTO FK.AMXTFK (id, kod, nazwa, flag) VALUES (1, 'PL', 'Polska', 202), (2, 'DE', 'Niemcy', 202)
INSERT INTO FK.konta (rokId, synt, nazwa) VALUES (1, 640, 'Rozliczenia międzyokresowe kosztów')");
Console.WriteLine($"Database: {Environment.GetEnvironmentVariable("FKAPI_DATABASE")}");

// Dictionaries.
Console.WriteLine("VAT rates: " + string.Join(", ", new VatRateRepository().GetAllVatRates().Select(x => x.Name)));
// Each country prints as shortcut then name, e.g. "PL Polska".
Console.WriteLine("Countries: " + string.Join(", ", new CountryRepository().GetAll().Select(x => $"{x.Shortcut} {x.Name}")));

// Periods.
var dates = new DateProvider();
var periods = new PeriodRepository(dates);
// Reads the year seeded above; DateProvider also reports 1 as the current year id, so both agree.
var year = periods.GetFinancialYear(1);
Console.WriteLine($"Financial year {year.Id}: {year.Name} {year.BeginDate:yyyy-MM-dd}..{year.EndDate:yyyy-MM-dd}");
// Only the first three periods are printed, followed by "...".
Console.WriteLine("Periods: " + string.Join(", ", periods.GetAllPeriodsForYear(1).Take(3).Select(x => $"{x.Id} {x.Name}")) + ", ...");

// A currency rate saved, announced and read back.
var events = new EventAggregator();
// The handler is subscribed before Save, so any rate change event published during the save
// reaches it.
events.GetEvent<CompositePresentationEvent<CurrencyRateModifiedEvent>>().Subscribe(e => Console.WriteLine($"Rate change event: added {string.Join(",", e.Added)}"));
var rates = new CurrencyRateRepository(events);
var rate = new CurrencyRate { Date = new DateTime(2024, 1, 15), Currency = "EUR", TableName = "008/A/NBP/2024", BuyingRate = 4.3512m, SellingRate = 4.4391m, AverageRate = 4.3951m, Remarks = "NBP" };
rates.Save(new[] { rate });
var saved = rates.GetById(rate.Id);
Console.WriteLine($"Rate {saved.Id}: {saved.Currency} {saved.Date:yyyy-MM-dd} table {saved.TableName} buy {saved.BuyingRate} sell {saved.SellingRate}");

// A billing plan without a creation document: 300 PLN over three months.
var plans = new BillingPlanRepository();
// A plan without a creation document is keyed by a fresh Guid, and its document, record and year
// ids are 0, 0, 0.
var planId = BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(Guid.NewGuid());
var months = new[] { new DateTime(2024, 1, 1), new DateTime(2024, 2, 1), new DateTime(2024, 3, 1) };
// Ids 0, 0, 0 with isEmpty true match the Guid-keyed plan id. The cost is 300 PLN on the debit
// side of account 640, and the plan is dated to the first month.
var creation = BillingPlanCreationDocument.New(0, 0, 0, new Money(300m, Currency.PLN), new DocumentSide(DocumentSideEnum.Debit), new DocumentAccount("640"), months[0], "Ubezpieczenie 2024", true);
// Each month gets one item of 100 on account 402-1, so the three items sum to 3 × 100 = 300,
// matching the creation cost. The billing document is empty, so every period starts unsettled, and
// no period has additional accounts.
var installments = months.Select(m => BillingPlanInstallmentPeriod.RestoreFrom(m,
    new List<BillingPlanInstallmentPeriodItem> { new BillingPlanInstallmentPeriodItem(new DocumentAccount("402-1"), 100m, "Rata ubezpieczenia") },
    InstallmentPeriodBillingDocument.CreateEmpty(), new List<BillingPlanInstallmentPeriodAdditionalItem>(), new List<BillingPlanInstallmentPeriodAdditionalItem>()));
// The plan is created with no correction documents and is not confirmed.
plans.Create(new BillingPlan(planId, creation, installments, new BillingPlanCorrectionDocument[0], false));
// The snapshot copies the plan's lists, so InstallmentPeriods.Count here is 3.
var plan = plans.Get(planId).GetSimpleSnapshot();
Console.WriteLine($"Plan created: {plan.BillingPlanCreationDocument.Description}, {plan.BillingPlanCreationDocument.Cost.Amount} PLN, {plan.InstallmentPeriods.Count} installments");

// The plan previewed over its months.
foreach (var r in new BillingPlanPreviewRecordsRepository().GetAllFor(months).OrderBy(x => x.Amount != null))
    Console.WriteLine(r.Amount == null ? $"Preview account {r.Account}" : $"Preview plan: {r.DocumentName}, {r.Amount} PLN, opening {r.DueBO ?? r.HaveBO}, "
        + string.Join(", ", r.AdditionalFields.Where(f => f.Value != null).Select(f => $"{f.Key} {((BillingInstallmentCost)f.Value).Cost}")) + $", closing {r.DueBZ ?? r.HaveBZ} (planned {r.PlanDueBZ ?? r.PlanHaveBZ})");

// January billed: one buffered document through the document engine.
var itg = new ITGInitializer(new DatabaseManager(), new LoginService());
// CheckErrors returns false, so any reported error or fatal error is printed and billing does not
// continue.
var billing = new BillBillingPlanRepository(dates, itg, new CheckErrors(), plans);
// Bills only the January period of this one plan, with document type code "PK".
var result = billing.BillInstallmentPeriod(new List<BillingPlanId> { planId }, months[0], "Rozliczenie RMK 01/2024", new DocumentTypeDTO { Code = "PK" });
// Assumes the engine behind itg.ITG is a BtDatabaseClass and takes the last document it holds as
// the one just created.
var doc = ((BtDatabaseClass)itg.ITG).Documents.Last();
Console.WriteLine($"Billing January: {result}, document {doc.Value["id"]} with {doc.Records.Count} records, {doc.Value["kwota"]} PLN");
// A plan row counts as settled once dokRozliczId is set.
Console.WriteLine($"Installments settled: {ScriptLoader.Scalar("SELECT COUNT(*) FROM FK.RMK_RozliczeniaMiedzyokrBezDokumentu WHERE dokRozliczId IS NOT NULL")} of {plan.InstallmentPeriods.Count}");

// What the program hands in.
class DateProvider : IDateProvider
{
    /// <summary>
    /// Year id 1 matches the seeded year; the posting date is the last day of the plan's first
    /// month.
    /// </summary>
    public int GetCurrentYearId() => 1;
    public DateTime GetCurrentPostingDate() => new DateTime(2024, 1, 31);
}

class CheckErrors : ICheckErrorsUIService
{
    /// <summary>
    /// Prints the title with fatal errors first, then the other errors.
    /// </summary>
    public bool AllowContinue(List<string> fatalErrors, List<string> errors, string title)
    {
        Console.WriteLine($"{title}: {string.Join("; ", fatalErrors.Concat(errors))}");
        // Returning false tells the caller not to go on after errors.
        return false;
    }
}

class LoginService : ILoginService2
{
    /// <summary>
    /// The accessors store no handlers, so subscribers are never called.
    /// </summary>
    public event CancelEventHandler UserLoggingOff { add { } remove { } }
    public bool IsUserLoggedOn() => true;
    /// <summary>
    /// A fixed user, reported as always logged on.
    /// </summary>
    public User CurrentUser { get; } = new User { Login = "ADMIN", Authentication = AuthenticationMode.PasswordAuthentication };
    public string GetUserToken() => "token";
}

class DatabaseManager : IDatabaseManager
{
    /// <summary>
    /// Handlers are discarded, so this event never reaches anyone.
    /// </summary>
    public event EventHandler<CancelDatabaseEventArgs> DatabaseClosing { add { } remove { } }
    public DatabaseInfo CurrentDatabase { get; } = new DatabaseInfo { Location = "localhost", DatabaseName = "FIRMA" };
}
