/*
 * Persists billing plans through an Entity Framework context and rebuilds them on read. Create and
 * UpdateBillingPlan take a snapshot of the plan. They flatten each period item and each correction
 * document into one row that carries copies of the creation-document values from GetParams, and
 * save those rows with the period additional-account rows in one SaveChanges. Most operations
 * choose one of two row types and one of two keys by IsBillingPlanWithEmptyCreationDocument: the
 * plan Guid, or the dokTworzId, dokTworzRokId and zapisTworzIdDlaRozliczen triple. Get reverses
 * the mapping, state changes and deletes run stored procedures, and dimension checks go to
 * DimensioningRmkService.
 */
using Sage.PL.FK.Api.DAL;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.DAL.Repositories;
using Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Sage.PL.FK.Api.BusinessLayer.Extensions;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils;
using Sage.PL.Dimensioning.Services;
using Sage.PL.FK.Api.Interfaces.Models;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using System.Data.SqlClient;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal
{
    /// <summary>
    /// Holds no fields; every method opens its own RmkDbContext, so calls share no state and each
    /// one commits or fails by itself.
    /// </summary>
    public class BillingPlanRepository : IBillingPlanRepository
    {
        /// <summary>
        /// Writes a new plan. The additional-account rows are built once and are the same for both
        /// row types; only the installment row type differs.
        /// </summary>
        public void Create(BillingPlan billingPlan)
        {
            BillingPlan.SimpleBillingPlanSnapshot simpleSnapshot = billingPlan.GetSimpleSnapshot();
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additionalAccounts = MapToAdditionalAccountsDbos(simpleSnapshot);

            // The two checks are exact opposites, so exactly one of the Create<T> calls runs for
            // any plan.
            if (!billingPlan.BillingPlanId.IsBillingPlanWithEmptyCreationDocument)
            {
                Create<BillingPlanInstallmentPeriodItemDbo>(simpleSnapshot, additionalAccounts);
            }
            if (billingPlan.BillingPlanId.IsBillingPlanWithEmptyCreationDocument)
            {
                Create<RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentDbo>(simpleSnapshot, additionalAccounts);
            }
        }

        /// <summary>
        /// Turns the additional accounts of every period into rows. It gives each row either the
        /// plan Guid or the creation-document triple and leaves the other key null, which is the
        /// same key Get and UpdateBillingPlan filter on later.
        /// </summary>
        private List<RMK_BillingPlanInstallmentAdditionalAccountDbo> MapToAdditionalAccountsDbos(BillingPlan.SimpleBillingPlanSnapshot billingPlanSnapshot)
        {
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> resultItems = new List<RMK_BillingPlanInstallmentAdditionalAccountDbo>();
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> automaticAdditionalAccounts = new List<RMK_BillingPlanInstallmentAdditionalAccountDbo>();
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> onDemandAdditionalAccounts = new List<RMK_BillingPlanInstallmentAdditionalAccountDbo>();
            // The key choice here reads the flag on the creation document, while Create and
            // UpdateBillingPlan branch on the flag of the BillingPlanId.
            bool isWithoutCreationDocument = billingPlanSnapshot.BillingPlanCreationDocument.IsEmptyCreationDocument;
            Guid billingPlanId = billingPlanSnapshot.BillingPlanBillingPlanId.Id;
            int dokTworzId = billingPlanSnapshot.BillingPlanBillingPlanId.ParentDocumentId;
            int zapisTworzIdDlaRozliczen = billingPlanSnapshot.BillingPlanBillingPlanId.RecordDocumentId;
            short dokTworzRokId = billingPlanSnapshot.BillingPlanBillingPlanId.ParentDocumentYearId;
            foreach (BillingPlanInstallmentPeriod billingPlanInstallmentPeriod in billingPlanSnapshot.InstallmentPeriods)
            {
                // Each row stores its period date, and BuildBillingPlanInstallmentPeriods later
                // matches rows back to periods by exact equality on this value.
                DateTime monthAndYear = billingPlanInstallmentPeriod.MonthAndYear;
                foreach (BillingPlanInstallmentPeriodAdditionalItem item in billingPlanInstallmentPeriod.AutomaticAdditionalAccounts)
                {
                    // Costs are stored as double, so decimal amounts lose any precision that
                    // double can't hold when they are written and read back.
                    RMK_BillingPlanInstallmentAdditionalAccountDbo additionalAccount = new RMK_BillingPlanInstallmentAdditionalAccountDbo()
                    {
                        PeriodMonthAndYear = monthAndYear,
                        BillingPlanId = isWithoutCreationDocument ? billingPlanId : null,
                        dokTworzId = isWithoutCreationDocument ? null : dokTworzId,
                        zapisTworzIdDlaRozliczen = isWithoutCreationDocument ? null : zapisTworzIdDlaRozliczen,
                        dokTworzRokId = isWithoutCreationDocument ? null : dokTworzRokId,
                        DueCost = (double)item.DueCost,
                        DueAccount = item.DueAccount,
                        HaveCost = (double)item.HaveCost,
                        HavAccount = item.HavAccount,
                        DivisionSide = item.DivisionSide,
                        InstallmentAdditionalAccountType = InstallmentAdditionalAccountType.Automatic
                    };
                    automaticAdditionalAccounts.Add(additionalAccount);
                }
                foreach (BillingPlanInstallmentPeriodAdditionalItem item in billingPlanInstallmentPeriod.OnDemandAdditionalAccounts)
                {
                    RMK_BillingPlanInstallmentAdditionalAccountDbo additionalAccount = new RMK_BillingPlanInstallmentAdditionalAccountDbo()
                    {
                        PeriodMonthAndYear = monthAndYear,
                        BillingPlanId = isWithoutCreationDocument ? billingPlanId : null,
                        dokTworzId = isWithoutCreationDocument ? null : dokTworzId,
                        zapisTworzIdDlaRozliczen = isWithoutCreationDocument ? null : zapisTworzIdDlaRozliczen,
                        dokTworzRokId = isWithoutCreationDocument ? null : dokTworzRokId,
                        DueCost = (double)item.DueCost,
                        DueAccount = item.DueAccount,
                        HaveCost = (double)item.HaveCost,
                        HavAccount = item.HavAccount,
                        DivisionSide = item.DivisionSide,
                        InstallmentAdditionalAccountType = InstallmentAdditionalAccountType.OnDemand
                    };
                    onDemandAdditionalAccounts.Add(additionalAccount);
                }
            }
            // Automatic rows for all periods come before on-demand rows. Example: periods A and B
            // with one of each type give [A automatic, B automatic, A on-demand, B on-demand]. On
            // read the two types are split again by InstallmentAdditionalAccountType, so this
            // order isn't needed to rebuild the plan.
            resultItems.AddRange(automaticAdditionalAccounts);
            resultItems.AddRange(onDemandAdditionalAccounts);
            return resultItems;
        }

        /// <summary>
        /// Maps the plan to installment rows of type T, appends the correction rows, and inserts
        /// them with the additional-account rows in one SaveChanges, so every row of the plan is
        /// submitted in a single save.
        /// </summary>
        private void Create<T>(BillingPlan.SimpleBillingPlanSnapshot billingPlanSnapshot, List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additionalAcocunts)
            where T : BillingPlanInstallmentPeriodItemBase, new()
        {
            // ToList gives a mutable list so that the correction rows can be appended to it before
            // the insert.
            List<T> items = MapToBillingPlanInstallmentPeriodItemDbos<T>(billingPlanSnapshot).ToList();
            IEnumerable<T> correctionItems = MapToBillingPlanCorrectionInstallmentPeriodItemDbos<T>(billingPlanSnapshot);
            items.AddRange(correctionItems);
            using (RmkDbContext dbContext = new RmkDbContext())
            {
                dbContext.Set<T>().AddRange(items);
                dbContext.BillingPlanInstallmentAdditionalAccountDbos.AddRange(additionalAcocunts);
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Replaces the stored rows of an existing plan. The creation-document flag picks the row
        /// type, and return keeps the second call from also running.
        /// </summary>
        public void UpdateBillingPlan(BillingPlan billingPlan)
        {
            BillingPlan.SimpleBillingPlanSnapshot simpleSnapshot = billingPlan.GetSimpleSnapshot();
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additionalAccounts = MapToAdditionalAccountsDbos(simpleSnapshot);

            if (!billingPlan.BillingPlanId.IsBillingPlanWithEmptyCreationDocument)
            {
                UpdateBillingPlan<BillingPlanInstallmentPeriodItemDbo>(simpleSnapshot, additionalAccounts);
                return;
            }
            UpdateBillingPlan<RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentDbo>(simpleSnapshot, additionalAccounts);
        }

        /// <summary>
        /// Rewrites a plan in one context. It removes the stored unsettled rows, all stored
        /// correction rows and all additional-account rows of the plan, then adds freshly mapped
        /// ones. All of this is sent by the single SaveChanges at the end.
        /// </summary>
        private void UpdateBillingPlan<T>(BillingPlan.SimpleBillingPlanSnapshot billingPlanSnapshot, List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additionalAcocunts)
            where T : BillingPlanInstallmentPeriodItemBase, new()
        {
            using (RmkDbContext dbContext = new RmkDbContext())
            {
                bool isWithoutCreationDocument = billingPlanSnapshot.BillingPlanBillingPlanId.IsBillingPlanWithEmptyCreationDocument;
                BillingPlanId bpId = billingPlanSnapshot.BillingPlanBillingPlanId;
                // Only rows of periods that have no billing document are re-inserted. Rows that
                // already have dokRozliczId stay in the table untouched and are excluded from the
                // removal query below, so settled periods keep their stored rows.
                List<T> items = MapToBillingPlanInstallmentPeriodItemDbos<T>(billingPlanSnapshot).Where(x => !x.dokRozliczId.HasValue).ToList();
                IEnumerable<T> correctionItems = MapToBillingPlanCorrectionInstallmentPeriodItemDbos<T>(billingPlanSnapshot);
                // Both queries use the key that matches the row type: the Guid for plans without a
                // creation document, otherwise the full triple. korekta false with no dokRozliczId
                // selects exactly the unsettled regular rows that the filtered items above
                // replace.
                List<T> allitemsToRemove = isWithoutCreationDocument
                    ? dbContext.Set<T>().Where(x => x.BillingPlanId == bpId.Id && x.korekta == false && !x.dokRozliczId.HasValue).ToList()
                    : dbContext.Set<T>().Where(x => x.dokTworzId == bpId.ParentDocumentId && x.zapisTworzIdDlaRozliczen == bpId.RecordDocumentId && x.dokTworzRokId == bpId.ParentDocumentYearId && x.korekta == false && !x.dokRozliczId.HasValue).ToList();
                // Correction rows are removed whatever their settlement state, because every
                // correction document of the snapshot is mapped again and re-added.
                List<T> allCorectionsToRemove = isWithoutCreationDocument
                    ? dbContext.Set<T>().Where(x => x.BillingPlanId == bpId.Id && x.korekta == true).ToList()
                    : dbContext.Set<T>().Where(x => x.dokTworzId == bpId.ParentDocumentId && x.zapisTworzIdDlaRozliczen == bpId.RecordDocumentId && x.dokTworzRokId == bpId.ParentDocumentYearId && x.korekta == true).ToList();
                // Removals and additions are only tracked here. Nothing reaches the database until
                // SaveChanges, so if mapping or a query throws before that, the stored plan stays
                // as it was.
                dbContext.Set<T>().RemoveRange(allitemsToRemove);
                dbContext.Set<T>().RemoveRange(allCorectionsToRemove);
                dbContext.Set<T>().AddRange(items);
                dbContext.Set<T>().AddRange(correctionItems);
                if (isWithoutCreationDocument)
                {
                    // The query is not materialized; RemoveRange enumerates it. All of the plan's
                    // additional accounts are replaced, settled periods included, since
                    // MapToAdditionalAccountsDbos builds them for every period.
                    var allAdditionalAccountsToRemove = dbContext.BillingPlanInstallmentAdditionalAccountDbos.Where(x => x.BillingPlanId == billingPlanSnapshot.BillingPlanBillingPlanId.Id);
                    dbContext.BillingPlanInstallmentAdditionalAccountDbos.RemoveRange(allAdditionalAccountsToRemove);
                    dbContext.BillingPlanInstallmentAdditionalAccountDbos.AddRange(additionalAcocunts);
                }
                else
                {
                    var allAdditionalAccountsToRemove = dbContext.BillingPlanInstallmentAdditionalAccountDbos.Where(x => x.dokTworzId == billingPlanSnapshot.BillingPlanBillingPlanId.ParentDocumentId
                    && x.dokTworzRokId == billingPlanSnapshot.BillingPlanBillingPlanId.ParentDocumentYearId
                    && x.zapisTworzIdDlaRozliczen == billingPlanSnapshot.BillingPlanBillingPlanId.RecordDocumentId);
                    dbContext.BillingPlanInstallmentAdditionalAccountDbos.RemoveRange(allAdditionalAccountsToRemove);
                    dbContext.BillingPlanInstallmentAdditionalAccountDbos.AddRange(additionalAcocunts);
                }
                // One SaveChanges submits the deletes and inserts for both tables together.
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Builds one row per item of each installment period. Every row repeats the plan-level
        /// creation-document values and the plan cost, date and description, because no separate
        /// plan row is written. The result is materialized with ToList, so callers may enumerate it
        /// more than once.
        /// </summary>
        private IEnumerable<T> MapToBillingPlanInstallmentPeriodItemDbos<T>(BillingPlan.SimpleBillingPlanSnapshot billingPlanSnapshot)
            where T : BillingPlanInstallmentPeriodItemBase, new()
        {
            var parameters = GetParams(billingPlanSnapshot);
            int dokTworzId = parameters.dokTworzId;
            short dokTworzRokId = parameters.dokTworzRokId;
            int zapisTworzIdDlaRozliczen = parameters.zapisTworzIdDlaRozliczen;
            short strona = parameters.strona;
            int zapisTworzSynt = parameters.zapisTworzSynt;
            int zapisTworzPoz1 = parameters.zapisTworzPoz1;
            int zapisTworzPoz2 = parameters.zapisTworzPoz2;
            int zapisTworzPoz3 = parameters.zapisTworzPoz3;
            int zapisTworzPoz4 = parameters.zapisTworzPoz4;
            int zapisTworzPoz5 = parameters.zapisTworzPoz5;
            byte stan = parameters.stan;

            // Regular and correction rows both store dokTworzBufor as 1; it doesn't come from the
            // snapshot.
            byte dokTworzBufor = 1;

            // The nested anonymous types keep the period, its billing document and each item
            // together through SelectMany. Inside the last lambda c.c.c.c is the period, c.c.c
            // holds the billing document, c.c.y is the item and c.positionSettledRecords holds the
            // parsed account parts.
            return billingPlanSnapshot.InstallmentPeriods.Select(x => new { x, x.MonthAndYear })
                .Select(c => new { c, c.x.InstallmentPeriodBillingDocument })
                .SelectMany(c => c.c.x.BillingPlanInstallmentPeriodItems, (c, y) => new { c, y })
                .Select(c => new { c, positionSettledRecords = c.y.Account.ParseToCreationRecordsNumber().ToList() })
                .Select(c =>
                {
                    T item = new T();
                    item.BillingPlanId = billingPlanSnapshot.BillingPlanBillingPlanId.Id;
                    item.BillingPlanCost = (double)billingPlanSnapshot.BillingPlanCreationDocument.Cost.Amount;
                    // The plan date is stored without its time part.
                    item.BillingPlanDate = billingPlanSnapshot.BillingPlanCreationDocument.MonthAndYear.Value.ToDateWithoutTime();
                    item.BillingPlanDescription = billingPlanSnapshot.BillingPlanCreationDocument.Description;
                    item.dokTworzId = dokTworzId;
                    item.dokTworzRokId = dokTworzRokId;
                    item.zapisTworzIdDlaRozliczen = zapisTworzIdDlaRozliczen;
                    item.dokTworzBufor = dokTworzBufor;
                    item.strona = strona;
                    item.zapisTworzSynt = zapisTworzSynt;
                    item.zapisTworzPoz1 = zapisTworzPoz1;
                    item.zapisTworzPoz2 = zapisTworzPoz2;
                    item.zapisTworzPoz3 = zapisTworzPoz3;
                    item.zapisTworzPoz4 = zapisTworzPoz4;
                    item.zapisTworzPoz5 = zapisTworzPoz5;
                    // Each item row takes the date of its period, which is the key
                    // BuildBillingPlanInstallmentPeriods groups on when reading.
                    item.data = c.c.c.c.MonthAndYear;
                    item.kwota = (double)c.c.y.Value;
                    // A null or empty item description is stored as an empty string, never null.
                    item.tresc = string.IsNullOrEmpty(c.c.y.Description) ? string.Empty : c.c.y.Description;
                    // The three dokRozlicz fields are set together and only when the period's
                    // billing document exists, otherwise all three are null. UpdateBillingPlan
                    // relies on dokRozliczId alone to tell settled rows from unsettled ones.
                    item.dokRozliczId = c.c.c.InstallmentPeriodBillingDocument.Exists ? c.c.c.InstallmentPeriodBillingDocument.DocumentId : null;
                    item.dokRozliczRokId = c.c.c.InstallmentPeriodBillingDocument.Exists ? c.c.c.InstallmentPeriodBillingDocument.DocumentYearId : null;
                    item.zapisRozliczIdDlaRozliczen = c.c.c.InstallmentPeriodBillingDocument.Exists ? c.c.c.InstallmentPeriodBillingDocument.DocumentRecordId : null;
                    // Regular rows store dokRozliczBufor as 0, while correction rows store null.
                    item.dokRozliczBufor = 0;
                    // The parsed account must have at least one part, or indexing it throws. Later
                    // parts fill the Poz fields in order and missing ones become 0. Example: parts
                    // [201, 3] give Synt 201, Poz1 3 and Poz2 to Poz5 0.
                    item.zapisRozliczSynt = c.positionSettledRecords[0];
                    item.zapisRozliczPoz1 = c.positionSettledRecords.Count >= 2 ? c.positionSettledRecords[1] : 0;
                    item.zapisRozliczPoz2 = c.positionSettledRecords.Count >= 3 ? c.positionSettledRecords[2] : 0;
                    item.zapisRozliczPoz3 = c.positionSettledRecords.Count >= 4 ? c.positionSettledRecords[3] : 0;
                    item.zapisRozliczPoz4 = c.positionSettledRecords.Count >= 5 ? c.positionSettledRecords[4] : 0;
                    // Poz5 is filled only when there are exactly six parts. Otherwise it is 0.
                    item.zapisRozliczPoz5 = c.positionSettledRecords.Count == 6 ? c.positionSettledRecords[5] : 0;
                    item.korekta = false;
                    item.stan = stan;
                    item.uwagi = null;
                    return item;
                }).ToList();
        }

        /// <summary>
        /// Builds one row per correction document of the snapshot with korekta true. These rows sit
        /// in the same table as the installment rows and share their plan-level columns.
        /// </summary>
        private IEnumerable<T> MapToBillingPlanCorrectionInstallmentPeriodItemDbos<T>(BillingPlan.SimpleBillingPlanSnapshot billingPlanSnapshot)
            where T : BillingPlanInstallmentPeriodItemBase, new()
        {
            var parameters = GetParams(billingPlanSnapshot);
            int dokTworzId = parameters.dokTworzId;
            short dokTworzRokId = parameters.dokTworzRokId;
            int zapisTworzIdDlaRozliczen = parameters.zapisTworzIdDlaRozliczen;
            short strona = parameters.strona;
            int zapisTworzSynt = parameters.zapisTworzSynt;
            int zapisTworzPoz1 = parameters.zapisTworzPoz1;
            int zapisTworzPoz2 = parameters.zapisTworzPoz2;
            int zapisTworzPoz3 = parameters.zapisTworzPoz3;
            int zapisTworzPoz4 = parameters.zapisTworzPoz4;
            int zapisTworzPoz5 = parameters.zapisTworzPoz5;
            byte stan = parameters.stan;

            byte dokTworzBufor = 1;

            return billingPlanSnapshot.CorrectionDocuments
                .Select(x => new { x, x.MonthAndYear })
                .Select(c => new { c, positionSettledRecords = c.x.DocumentAccount.ParseToCreationRecordsNumber().ToList() })
                .Select(c =>
                {
                    T item = new T();
                    item.BillingPlanId = billingPlanSnapshot.BillingPlanBillingPlanId.Id;
                    item.BillingPlanCost = (double)billingPlanSnapshot.BillingPlanCreationDocument.Cost.Amount;
                    item.BillingPlanDate = billingPlanSnapshot.BillingPlanCreationDocument.MonthAndYear.Value.ToDateWithoutTime();
                    item.BillingPlanDescription = billingPlanSnapshot.BillingPlanCreationDocument.Description;
                    item.dokTworzId = dokTworzId;
                    item.dokTworzRokId = dokTworzRokId;
                    item.zapisTworzIdDlaRozliczen = zapisTworzIdDlaRozliczen;
                    item.dokTworzBufor = dokTworzBufor;
                    item.strona = strona;
                    item.zapisTworzSynt = zapisTworzSynt;
                    item.zapisTworzPoz1 = zapisTworzPoz1;
                    item.zapisTworzPoz2 = zapisTworzPoz2;
                    item.zapisTworzPoz3 = zapisTworzPoz3;
                    item.zapisTworzPoz4 = zapisTworzPoz4;
                    item.zapisTworzPoz5 = zapisTworzPoz5;
                    // The row date comes from the correction document's own MonthAndYear, not from
                    // an installment period.
                    item.data = c.c.MonthAndYear.Value;
                    item.kwota = (double)c.c.x.Cost.Amount;
                    // Unlike regular rows, the description is copied as it is, so it may be null.
                    item.tresc = c.c.x.Description;
                    // The correction document's ids are stored in the dokRozlicz columns.
                    // MapToBillingPlanCorrectionDocuments reads them back from there and calls
                    // .Value on them.
                    item.dokRozliczId = c.c.x.ParentDocumentId;
                    item.dokRozliczRokId = c.c.x.DocumentYearId;
                    item.zapisRozliczIdDlaRozliczen = c.c.x.DocumentRecordId;
                    item.dokRozliczBufor = null;
                    item.zapisRozliczSynt = c.positionSettledRecords[0];
                    item.zapisRozliczPoz1 = c.positionSettledRecords.Count >= 2 ? c.positionSettledRecords[1] : 0;
                    item.zapisRozliczPoz2 = c.positionSettledRecords.Count >= 3 ? c.positionSettledRecords[2] : 0;
                    item.zapisRozliczPoz3 = c.positionSettledRecords.Count >= 4 ? c.positionSettledRecords[3] : 0;
                    item.zapisRozliczPoz4 = c.positionSettledRecords.Count >= 5 ? c.positionSettledRecords[4] : 0;
                    item.zapisRozliczPoz5 = c.positionSettledRecords.Count == 6 ? c.positionSettledRecords[5] : 0;
                    // korekta true is what Get and UpdateBillingPlan use to keep correction rows
                    // apart from installment rows.
                    item.korekta = true;
                    item.stan = stan;
                    item.uwagi = null;
                    return item;
                }).ToList();
        }

        /// <summary>
        /// Collects the creation-document values copied into every row of the plan. strona is 1 for
        /// a debit side and 0 otherwise; stan is 1 for a confirmed plan and 0 otherwise.
        /// </summary>
        private static (int dokTworzId, short dokTworzRokId, int zapisTworzIdDlaRozliczen, short strona, int zapisTworzSynt, int zapisTworzPoz1, int zapisTworzPoz2, int zapisTworzPoz3, int zapisTworzPoz4, int zapisTworzPoz5, byte stan) GetParams(BillingPlan.SimpleBillingPlanSnapshot billingPlanSnapshot)
        {
            int dokTworzId = billingPlanSnapshot.BillingPlanCreationDocument.ParentDocumentId;
            short dokTworzRokId = billingPlanSnapshot.BillingPlanCreationDocument.DocumentYearId;
            int zapisTworzIdDlaRozliczen = billingPlanSnapshot.BillingPlanCreationDocument.DocumentRecordId;
            short strona = billingPlanSnapshot.BillingPlanCreationDocument.DocumentSide.DocumentSideValue == DocumentSideEnum.DEBIT ? (short)1 : (short)0;
            // The creation account must parse into at least one part, since index 0 is read
            // without a check.
            List<int> zapisTworzPozX = billingPlanSnapshot.BillingPlanCreationDocument.DocumentAccount.ParseToCreationRecordsNumber().ToList();
            int zapisTworzSynt = zapisTworzPozX[0];
            int zapisTworzPoz1 = zapisTworzPozX.Count >= 2 ? zapisTworzPozX[1] : 0;
            int zapisTworzPoz2 = zapisTworzPozX.Count >= 3 ? zapisTworzPozX[2] : 0;
            int zapisTworzPoz3 = zapisTworzPozX.Count >= 4 ? zapisTworzPozX[3] : 0;
            int zapisTworzPoz4 = zapisTworzPozX.Count >= 5 ? zapisTworzPozX[4] : 0;
            // As with the settled account, Poz5 is read only when the parsed list has exactly six
            // entries.
            int zapisTworzPoz5 = zapisTworzPozX.Count == 6 ? zapisTworzPozX[5] : 0;
            byte stan = billingPlanSnapshot.IsConfirmed ? (byte)1 : (byte)0;
            return (
                dokTworzId,
                dokTworzRokId,
                zapisTworzIdDlaRozliczen,
                strona,
                zapisTworzSynt,
                zapisTworzPoz1,
                zapisTworzPoz2,
                zapisTworzPoz3,
                zapisTworzPoz4,
                zapisTworzPoz5,
                stan
                );
        }

        /// <summary>
        /// Sets state 1 on each listed plan through SetBillingPlansState.
        /// </summary>
        public void Confirm(IEnumerable<BillingPlanId> billingPlanIds)
        {
            SetBillingPlansState(billingPlanIds, true);
        }

        /// <summary>
        /// Sets state 0 on each listed plan, which reverses Confirm.
        /// </summary>
        public void Unlock(IEnumerable<BillingPlanId> billingPlanIds)
        {
            SetBillingPlansState(billingPlanIds, false);
        }

        /// <summary>
        /// Runs one stored procedure per plan, keyed by the triple or by the Guid. Each
        /// ExecuteSqlCommand runs at once and no transaction wraps the loop, so a failure partway
        /// leaves the earlier plans deleted.
        /// </summary>
        public void Delete(IEnumerable<BillingPlanId> billingPlanIds)
        {
            using (RmkDbContext dbContext = new RmkDbContext())
            {
                foreach (BillingPlanId billingPlanId in billingPlanIds)
                {
                    if (!billingPlanId.IsBillingPlanWithEmptyCreationDocument)
                    {
                        dbContext.Database.ExecuteSqlCommand(
                        "exec FK.RMK_DeleteBillingPlan @dokTworzId, @dokTworzRokId, @zapisTworzIdDlaRozliczen",
                        new SqlParameter("@dokTworzId", billingPlanId.ParentDocumentId),
                        new SqlParameter("@dokTworzRokId", billingPlanId.ParentDocumentYearId),
                        new SqlParameter("@zapisTworzIdDlaRozliczen", billingPlanId.RecordDocumentId));
                    }
                    else
                    {
                        dbContext.Database.ExecuteSqlCommand(
                        "exec FK.RMK_DeleteBillingPlanWithoutDocument @billingPlanId",
                        new SqlParameter("@billingPlanId", billingPlanId.Id));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the state procedure for each plan at once. As in Delete, there is no shared
        /// transaction, so a failing call leaves the earlier plans updated.
        /// </summary>
        private void SetBillingPlansState(IEnumerable<BillingPlanId> billingPlanIds, bool isConfirmed)
        {
            using (RmkDbContext dbContext = new RmkDbContext())
            {
                foreach (BillingPlanId billingPlanId in billingPlanIds)
                {
                    // The same 0 or 1 value is computed for every plan and passed as a short
                    // parameter.
                    short state = isConfirmed ? (short)1 : (short)0;
                    if (!billingPlanId.IsBillingPlanWithEmptyCreationDocument)
                    {
                        dbContext.Database.ExecuteSqlCommand(
                            "exec FK.RMK_SetBillingPlanState @dokTworzId, @dokTworzRokId, @zapisTworzIdDlaRozliczen, @state",
                            new SqlParameter("@dokTworzId", billingPlanId.ParentDocumentId),
                            new SqlParameter("@dokTworzRokId", billingPlanId.ParentDocumentYearId),
                            new SqlParameter("@zapisTworzIdDlaRozliczen", billingPlanId.RecordDocumentId),
                            new SqlParameter("@state", state)
                            );
                    }
                    else
                    {
                        dbContext.Database.ExecuteSqlCommand(
                            "exec FK.RMK_SetBillingPlanWithoutDocumentState @billingPlanId, @state",
                            new SqlParameter("@billingPlanId", billingPlanId.Id),
                            new SqlParameter("@state", state)
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Picks the row type and key mode from the id. The flag is also passed on so that
        /// Get&lt;T&gt; doesn't need to read it again.
        /// </summary>
        public BillingPlan Get(BillingPlanId billingPlanId)
        {
            if (!billingPlanId.IsBillingPlanWithEmptyCreationDocument)
            {
                return Get<BillingPlanInstallmentPeriodItemDbo>(billingPlanId, false);
            }

            return Get<RMK_BillingPlanInstallmentPeriodItemWithoutCreationDocumentDbo>(billingPlanId, true);
        }

        /// <summary>
        /// Rebuilds a plan. It loads every row of the plan, regular and correction alike, takes
        /// cost, date and description from the row or from a preview query, loads the additional
        /// accounts, then maps the regular rows to the plan and attaches the correction rows as
        /// correction documents.
        /// </summary>
        private BillingPlan Get<T>(BillingPlanId billingPlanId, bool isBillingPlanWithEmptyCreationDocument)
            where T : BillingPlanInstallmentPeriodItemBase, new()
        {
            using (RmkDbContext dbContext = new RmkDbContext())
            {
                // This query returns regular and correction rows together; they are split by
                // korekta further down.
                List<T> billingPlanPeriodItems = isBillingPlanWithEmptyCreationDocument
                ? dbContext.Set<T>().Where(x => x.BillingPlanId == billingPlanId.Id).ToList()
                : dbContext.Set<T>().Where(x => x.dokTworzId == billingPlanId.ParentDocumentId
                    && x.zapisTworzIdDlaRozliczen == billingPlanId.RecordDocumentId
                    && x.dokTworzRokId == billingPlanId.ParentDocumentYearId).ToList();

                // A plan with no stored rows is reported as a BusinessException rather than
                // returned empty.
                if (!billingPlanPeriodItems.Any())
                {
                    throw new BusinessException();
                }

                // The preview query runs for both kinds of plan, with the three ids filled in by
                // string.Format. Its result is used only when a creation document exists, and then
                // it must return at least one row, because index 0 is read.
                List<BillingPlanDataDbo> billingPlanData = dbContext.Database.SqlQuery<BillingPlanDataDbo>(string.Format(SqlResources.BillingPlanPreviewData, billingPlanId.ParentDocumentId, billingPlanId.ParentDocumentYearId, billingPlanId.RecordDocumentId)).ToList();
                // Plans without a creation document take cost, date and description from the first
                // stored row, where Create copied them on every row.
                double cost = isBillingPlanWithEmptyCreationDocument ? billingPlanPeriodItems[0].BillingPlanCost : billingPlanData[0].Amount;
                DateTime documentDate = isBillingPlanWithEmptyCreationDocument ? billingPlanPeriodItems[0].BillingPlanDate : billingPlanData[0].Date;
                string description = isBillingPlanWithEmptyCreationDocument ? billingPlanPeriodItems[0].BillingPlanDescription : billingPlanData[0].Description;


                // Additional accounts are loaded by the same key the row query used, so every row
                // type the plan has reaches BuildBillingPlanInstallmentPeriods.
                List<RMK_BillingPlanInstallmentAdditionalAccountDbo> billingPlanInstallmentAdditionalAccounts = isBillingPlanWithEmptyCreationDocument
                    ? dbContext.BillingPlanInstallmentAdditionalAccountDbos.Where(x => x.BillingPlanId == billingPlanId.Id).ToList()
                    : dbContext.BillingPlanInstallmentAdditionalAccountDbos.Where(x => x.dokTworzId == billingPlanId.ParentDocumentId && x.zapisTworzIdDlaRozliczen == billingPlanId.RecordDocumentId && x.dokTworzRokId == billingPlanId.ParentDocumentYearId).ToList();

                // Only regular rows are passed here, and MapToBillingPlan reads the first of them,
                // so there must be at least one regular row.
                BillingPlan billingPlan = MapToBillingPlan(
                    billingPlanPeriodItems.Where(x => !x.korekta).ToList(),
                    cost,
                    isBillingPlanWithEmptyCreationDocument,
                    documentDate,
                    description,
                    billingPlanInstallmentAdditionalAccounts);

                // Correction rows are turned into documents against the restored plan, because
                // each document copies that plan's creation-document side.
                foreach (BillingPlanCorrectionDocument correctionDocument in MapToBillingPlanCorrectionDocuments(billingPlanPeriodItems.Where(x => x.korekta).ToList(), billingPlan))
                {
                    // The documents are added after the restore, since the snapshot was built with
                    // an empty correction list. The true argument is passed to the domain method
                    // unchanged.
                    billingPlan.AddAndSetValueOfCorrectionDocumentWithoutValidation(correctionDocument, true);
                }

                return billingPlan;
            }
        }

        /// <summary>
        /// Rebuilds the plan's domain objects from rows. Side, account, ids and state come from the
        /// first row, since every row repeats them. The creation document and BillingPlanId are
        /// built for one of the two key modes.
        /// </summary>
        private BillingPlan MapToBillingPlan<T>(IList<T> billingPlanPeriodItems, double cost, bool isBillingPlanWithEmptyCreationDocument, DateTime documentDate, string description, List<RMK_BillingPlanInstallmentAdditionalAccountDbo> billingPlanInstallmentAdditionalAccounts)
            where T : BillingPlanInstallmentPeriodItemBase
        {
            // strona 1 maps back to DEBIT and any other value to CREDIT.
            DocumentSideEnum documentSide = billingPlanPeriodItems[0].strona == 1 ? DocumentSideEnum.DEBIT : DocumentSideEnum.CREDIT;
            // The six stored parts rebuild the creation account, including trailing zeros written
            // for missing parts.
            DocumentAccount account = new DocumentAccount(new int[]
                {
                    billingPlanPeriodItems[0].zapisTworzSynt,
                    billingPlanPeriodItems[0].zapisTworzPoz1,
                    billingPlanPeriodItems[0].zapisTworzPoz2,
                    billingPlanPeriodItems[0].zapisTworzPoz3,
                    billingPlanPeriodItems[0].zapisTworzPoz4,
                    billingPlanPeriodItems[0].zapisTworzPoz5
                });

            // The creation document is always assigned in one of the two branches below; the null
            // is only an initial value.
            BillingPlanCreationDocument billingPlanCreationDocument = null;
            if (!isBillingPlanWithEmptyCreationDocument)
            {
                billingPlanCreationDocument = BillingPlanCreationDocument.New(
                    billingPlanPeriodItems[0].dokTworzId,
                    billingPlanPeriodItems[0].zapisTworzIdDlaRozliczen,
                    billingPlanPeriodItems[0].dokTworzRokId,
                    new Money((decimal)cost, Currency.PLN),
                    new DocumentSide(documentSide),
                    account,
                    documentDate,
                    description,
                    false
                    );
            }
            else
            {
                // Plans without a creation document get zero ids and a true final flag, and keep
                // the cost, side, account, date and description from their rows.
                billingPlanCreationDocument = BillingPlanCreationDocument.New(
                    0,
                    0,
                    0,
                    new Money((decimal)cost, Currency.PLN),
                    new DocumentSide(documentSide),
                    account,
                    documentDate,
                    description,
                    true
                    );
            }

            List<BillingPlanInstallmentPeriod> billingPlanInstallmentPeriods = BuildBillingPlanInstallmentPeriods(billingPlanPeriodItems, billingPlanInstallmentAdditionalAccounts);

            // The id uses the creation document's triple, or the Guid stored on the first row, so
            // that it matches the key the rows were loaded by.
            BillingPlanId billingPlanId;
            if (!isBillingPlanWithEmptyCreationDocument)
            {
                billingPlanId = BillingPlanId.ForBillingPlanWithCreationDocumentOfValue(billingPlanCreationDocument.ParentDocumentId, billingPlanCreationDocument.DocumentRecordId, billingPlanCreationDocument.DocumentYearId);
            }
            else
            {
                billingPlanId = BillingPlanId.ForBillingPlanWithEmptyCreationDocumentOfValueId(billingPlanPeriodItems[0].BillingPlanId);
            }

            // An empty correction list is given to the snapshot; Get<T> adds the corrections
            // afterwards.
            var billingPlanCorrectionDocuments = new List<BillingPlanCorrectionDocument>();
            // Any non-zero stan counts as confirmed.
            bool isConfirmed = billingPlanPeriodItems[0].stan != 0;
            BillingPlan billingPlan = BillingPlan.RestoreFromSimpleBillingPlanSnapshot(
                new BillingPlan.SimpleBillingPlanSnapshot(billingPlanId, billingPlanCreationDocument, billingPlanCorrectionDocuments, billingPlanInstallmentPeriods, isConfirmed));
            // Marks the plan as one that already has stored rows.
            billingPlan.SetAsPersisted();
            return billingPlan;
        }

        /// <summary>
        /// Groups rows by date into periods. Each period takes its billing document from its first
        /// row and attaches the additional accounts whose stored date equals the group date
        /// exactly. Periods appear in the order their dates first appear in the rows.
        /// </summary>
        private static List<BillingPlanInstallmentPeriod> BuildBillingPlanInstallmentPeriods<T>(IList<T> billingPlanPeriodItems, List<RMK_BillingPlanInstallmentAdditionalAccountDbo> billingPlanInstallmentAdditionalAccounts)
            where T : BillingPlanInstallmentPeriodItemBase
        {
            // Splitting by type once up front lets each period take its own slice of both lists by
            // date.
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> automaticAdditionalAccounts = billingPlanInstallmentAdditionalAccounts.Where(x => x.InstallmentAdditionalAccountType == InstallmentAdditionalAccountType.Automatic).ToList();
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> onDemandAdditionalAccounts = billingPlanInstallmentAdditionalAccounts.Where(x => x.InstallmentAdditionalAccountType == InstallmentAdditionalAccountType.OnDemand).ToList();

            List<BillingPlanInstallmentPeriod> periods = new List<BillingPlanInstallmentPeriod>();
            // Rows with the same data value form one period. Example: three rows dated the 1st of
            // two different months give two periods, one with two items and one with one item.
            foreach (var periodItem in billingPlanPeriodItems.GroupBy(x => x.data))
            {
                // All rows of a period carry the same dokRozlicz values, because Create copies
                // them from the period's billing document, so the first row stands for the group.
                var firstItem = periodItem.FirstOrDefault();
                int? dokRozliczId = firstItem.dokRozliczId;
                short? dokRozliczRokId = firstItem.dokRozliczRokId;
                int? zapisRozliczIdDlaRozliczen = firstItem.zapisRozliczIdDlaRozliczen;
                List<BillingPlanInstallmentPeriodItem> periodItems = periodItem.Select(
                    x => new BillingPlanInstallmentPeriodItem(
                        new DocumentAccount(new int[]
                        {
                            x.zapisRozliczSynt,
                            x.zapisRozliczPoz1,
                            x.zapisRozliczPoz2,
                            x.zapisRozliczPoz3,
                            x.zapisRozliczPoz4,
                            x.zapisRozliczPoz5,
                        }),
                        (decimal)x.kwota,
                        x.tresc)).ToList();

                InstallmentPeriodBillingDocument installmentPeriodBillingDocument;
                // When dokRozliczId is set, the other two dokRozlicz fields are read with .Value,
                // which holds for rows written by Create, where all three are set together.
                if (dokRozliczId.HasValue)
                {
                    installmentPeriodBillingDocument = InstallmentPeriodBillingDocument.OfValues(dokRozliczId.Value, zapisRozliczIdDlaRozliczen.Value, dokRozliczRokId.Value);
                }
                else
                {
                    installmentPeriodBillingDocument = InstallmentPeriodBillingDocument.CreateEmpty();
                }

                // Additional-account rows with a date that matches no group are not attached to
                // any period.
                var onDemandAdditionalItems = onDemandAdditionalAccounts
                    .Where(x => x.PeriodMonthAndYear == periodItem.Key)
                    .Select(x => new BillingPlanInstallmentPeriodAdditionalItem(
                        (decimal)x.DueCost,
                        x.DueAccount,
                        (decimal)x.HaveCost,
                        x.HavAccount,
                        x.DivisionSide))
                        .ToList();

                var automaticAdditionalItems = automaticAdditionalAccounts
                    .Where(x => x.PeriodMonthAndYear == periodItem.Key)
                    .Select(x => new BillingPlanInstallmentPeriodAdditionalItem(
                        (decimal)x.DueCost,
                        x.DueAccount,
                        (decimal)x.HaveCost,
                        x.HavAccount,
                        x.DivisionSide))
                        .ToList();

                // The group key becomes the period date, so the period keeps the exact date its
                // rows were stored with.
                periods.Add(
                    BillingPlanInstallmentPeriod.RestoreFrom(periodItem.Key, periodItems, installmentPeriodBillingDocument, automaticAdditionalItems, onDemandAdditionalItems));
            }

            return periods;
        }

        /// <summary>
        /// Turns each correction row into a correction document. It uses the dokRozlicz ids,
        /// amount, date, description and settled account that
        /// MapToBillingPlanCorrectionInstallmentPeriodItemDbos wrote.
        /// </summary>
        private IList<BillingPlanCorrectionDocument> MapToBillingPlanCorrectionDocuments<T>(IList<T> correctionDocuments, BillingPlan billingPlan)
            where T : BillingPlanInstallmentPeriodItemBase
        {
            List<BillingPlanCorrectionDocument> billingPlanCorrectionDocuments = new List<BillingPlanCorrectionDocument>();
            // With no correction rows an empty list is returned, so the caller's loop adds
            // nothing.
            if (!correctionDocuments.Any())
            {
                return new List<BillingPlanCorrectionDocument>();
            }

            foreach (T correctionDocument in correctionDocuments)
            {
                DocumentAccount account = new DocumentAccount(new int[]
                {
                    correctionDocument.zapisRozliczSynt,
                    correctionDocument.zapisRozliczPoz1,
                    correctionDocument.zapisRozliczPoz2,
                    correctionDocument.zapisRozliczPoz3,
                    correctionDocument.zapisRozliczPoz4,
                    correctionDocument.zapisRozliczPoz5
                });
                // The three dokRozlicz fields are read with .Value, which holds for correction
                // rows because Create fills them from the correction document. The side is copied
                // from the plan's creation document.
                BillingPlanCorrectionDocument correctionDocumentItem = BillingPlanCorrectionDocument.New(
                    correctionDocument.dokRozliczId.Value,
                    correctionDocument.zapisRozliczIdDlaRozliczen.Value,
                    correctionDocument.dokRozliczRokId.Value,
                    new Money((decimal)correctionDocument.kwota, Currency.PLN),
                    new DocumentSide(billingPlan.BillingPlanCreationDocumentSide.DocumentSideValue),
                    account,
                    correctionDocument.data,
                    correctionDocument.tresc);
                billingPlanCorrectionDocuments.Add(correctionDocumentItem);
            }
            return billingPlanCorrectionDocuments;
        }

        /// <summary>
        /// Converts each plan id to the identifier type the dimensioning service expects and
        /// returns its items for the optional period date. A null list is rejected before any
        /// service call.
        /// </summary>
        public IEnumerable<RmkItem> GetDimensionedItems(IEnumerable<BillingPlanId> planIds, DateTime? periodDate = null)
        {
            if (planIds == null)
                throw new ArgumentNullException("planIds");

            return new DimensioningRmkService()
                .GetItems(planIds.Select(x =>
                {
                    // Plans with a creation document are identified by year, document and record
                    // id, in that order. Others use their Guid. The cast gives both branches the
                    // common RmkPlanId type for the lambda.
                    if (!x.IsBillingPlanWithEmptyCreationDocument)
                    {
                        return (RmkPlanId)new RmkPlanDocumentId(x.ParentDocumentYearId, x.ParentDocumentId, x.RecordDocumentId);
                    }
                    return new RmkPlanGuid(x.Id);
                }), periodDate)
                .AsEnumerable();
        }

        /// <summary>
        /// Summarizes dimensioning for one plan. Required dimensions count as set until the first
        /// item with invalid divisions is found, and areDimensions is true only when at least one
        /// item is returned.
        /// </summary>
        public BillBilingPlanDimensioningStatus GetDimensionsStatus(BillingPlanId planId, DateTime? periodDate = null)
        {
            var items = GetDimensionedItems(new[] { planId }, periodDate);
            var result = new BillBilingPlanDimensioningStatus();
            // Starts true so that a plan with no items reports its required dimensions as set,
            // together with areDimensions false.
            result.areRequiredDimensionsSet = true;
            foreach (var item in items)
            {
                if (item.Divisions.IsValid == false)
                {
                    result.areRequiredDimensionsSet = false;
                    break;
                }
            }

            // items is enumerated again here, after the validity loop above.
            if (items.Count() == 0)
            {
                result.areDimensions = false;
            }
            else
            {
                result.areDimensions = true;
            }

            return result;
        }
    }
}
