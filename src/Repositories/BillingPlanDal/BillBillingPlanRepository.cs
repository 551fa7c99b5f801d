/*
 * Turns the unbilled installments of the chosen billing plans for one month into a single
 * accounting document built through the PDokument object, then marks the billed rows in the
 * database. BillInstallmentPeriods reads the plan rows with one of two SQL builders, one for plans
 * tied to a creation document and one for plans keyed only by a GUID. It groups the rows and
 * writes each group as a position of lines through NewPosition and NewDivision, then adds extra
 * automatic and on-demand lines through SetAdditionalPositions. AddDivisions and GetRmkItem attach
 * dimension rows to whichever line is current, so they must run before the next line is inserted.
 * SaveDocument validates and inserts the document, and only on success does
 * UpdateBillingPlanTablesWithBillingDocument write the document ids back to the plan tables.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal
{
    using BusinessLayer.BillingPlanDomainModel;
    using BusinessLayer.Entities;
    using DAL.ITG;
    using DBO;
    using Interfaces;
    using Interfaces.Repositories.BillingPlanDal;
    using MXDokFKForte;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Dimensioning.Services;
    using Dimensioning.Services.Generic;
    using DocSide = BusinessLayer.BillingPlanDomainModel.DocumentSideEnum;

    /// <summary>
    /// Holds no per-call state in its fields beyond the injected services; each
    /// BillInstallmentPeriod call opens its own document and its own database context.
    /// </summary>
    public class BillBillingPlanRepository : IBillBillingPlanRepository
    {
        private readonly IDateProvider dateProvider;
        /// <summary>
        /// Supplies the ITG object that every new document is opened against.
        /// </summary>
        private readonly ITGInitializer itgInitializer;
        private readonly ICheckErrorsUIService checkErrorsService;
        private readonly IBillingPlanRepository billingPlanRepository;

        public BillBillingPlanRepository(
            IDateProvider dateProvider,
            ITGInitializer itgInitializer,
            ICheckErrorsUIService checkErrorsService,
            IBillingPlanRepository billingPlanRepository)
        {
            this.dateProvider = dateProvider;
            this.itgInitializer = itgInitializer;
            // The ITG's CurrentDate is set from the posting date only here, at construction;
            // SaveDocument reads the posting date again on each call.
            this.itgInitializer.ITG.CurrentDate = dateProvider.GetCurrentPostingDate();
            this.checkErrorsService = checkErrorsService;
            this.billingPlanRepository = billingPlanRepository;
        }

        /// <summary>
        /// Public entry point; passes every argument unchanged to BillInstallmentPeriods, which
        /// holds all the logic.
        /// </summary>
        public BillBillingPlanResult BillInstallmentPeriod(
            List<BillingPlanId> billingPlanIds,
            DateTime installmentPeriod,
            string billingName,
            DocumentTypeDTO selectedDocumentType)
        {
            return BillInstallmentPeriods(billingPlanIds, installmentPeriod, billingName, selectedDocumentType);
        }

        /// <summary>
        /// Creates a new document object and opens it with a key built from the current year id and
        /// the text BUFOR, against the shared ITG. The caller owns the returned object and releases
        /// it in its finally block.
        /// </summary>
        private PDokument NewPDokument()
        {
            var dok = new PDokumentClass();
            int yearId = dateProvider.GetCurrentYearId();
            dok.Open($"{yearId};BUFOR", itgInitializer.ITG);
            return dok;
        }

        /// <summary>
        /// Builds and saves one document for all given plans in the month of installmentPeriod. It
        /// returns Success for an empty id list, ZeroCountMatchingItems when no unbilled rows
        /// match, and otherwise the result of SaveDocument. Plans with a creation document are
        /// written first and plans without one after them, so their positions are numbered in that
        /// order. All groups add into one running kwotaTworz, which becomes the document amount.
        /// </summary>
        private BillBillingPlanResult BillInstallmentPeriods(
            List<BillingPlanId> billingPlanIds,
            DateTime installmentPeriod,
            string billingName,
            DocumentTypeDTO selectedDocumentType)
        {
            // Nothing is opened or queried for an empty list, and the result is Success rather
            // than ZeroCountMatchingItems.
            if (!billingPlanIds.Any())
            {
                return BillBillingPlanResult.Success;
            }

            // Dimension data for all plans is loaded once, before the document is opened, and
            // later narrowed per group by ParentId.
            var dimensionedItems = this.billingPlanRepository.GetDimensionedItems(billingPlanIds, installmentPeriod);

            // The context serves the SELECT queries, the lookups of additional account rows and
            // the final UPDATE statements, so all of them run inside this using block.
            using (var dbContext = new RmkDbContext())
            {
                // Declared outside the try so the finally block can release the document even when
                // opening or filling it throws.
                PDokument dok = null;

                try
                {
                    dok = NewPDokument();
                    // periodStart is the first day of the installment's month and periodEnd its
                    // last day, so a period on the 17th of a 30-day month gives the 1st and the
                    // 30th. Rows are matched on periodStart, while periodEnd becomes the document
                    // date passed to SaveDocument.
                    var periodStart = new DateTime(installmentPeriod.Year, installmentPeriod.Month, 1);
                    DateTime periodEnd = periodStart.AddMonths(1).AddDays(-1);
                    // Running total of the per-group kwotaTworz values across both plan kinds; it
                    // is the amount written to the document header.
                    double kwotaTworz = 0.0;
                    // Starts at -1 because each group increments it before writing, so the first
                    // position gets pozycja 0 and the following ones get 1, 2 and so on.
                    int posNr = -1;

                    List<BillingPlanInstallmentPeriodItemForBillingWithDocument> billingIdsWithDocs
                        = new List<BillingPlanInstallmentPeriodItemForBillingWithDocument>();
                    List<BillingPlanInstallmentPeriodItemForBillingBaseWithoutDocument> billingIdsWithoutDocs
                        = new List<BillingPlanInstallmentPeriodItemForBillingBaseWithoutDocument>();

                    // Collects the additional account rows of every group, so they are written
                    // after all plan positions and numbered on from the last posNr.
                    List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additional
                        = new List<RMK_BillingPlanInstallmentAdditionalAccountDbo>();
                    // One tuple per with-document group holding the idDlaRozliczen returned by
                    // NewPosition, a constant 1, the installment period, dokTworzId, dokTworzRokId
                    // and zapisTworzIdDlaRozliczen. The update step reads the first value and the
                    // last three.
                    List<(int, byte, DateTime, int, short, int)> result
                        = new List<(int, byte, DateTime, int, short, int)>();
                    // One tuple per GUID-keyed group holding idDlaRozliczen, a constant 1, the
                    // period and the BillingPlanId. The update step reads the first value and the
                    // last.
                    List<(int, byte, DateTime, Guid)> resultWithoutDocs
                        = new List<(int, byte, DateTime, Guid)>();

                    // Only plans flagged as having a creation document go to the document-based
                    // query; plans with the other flag are handled below, so a mixed list runs
                    // both queries.
                    if (billingPlanIds.Any(x => !x.IsBillingPlanWithEmptyCreationDocument))
                    {
                        string queryWithDocs = GetBillinPlanItemsWithDocumentQuery(
                            billingPlanIds.Where(x => !x.IsBillingPlanWithEmptyCreationDocument).ToList(),
                            periodStart);

                        billingIdsWithDocs = dbContext.Database
                            .SqlQuery<BillingPlanInstallmentPeriodItemForBillingWithDocument>(queryWithDocs)
                            .ToList();

                        // The query orders rows by the same three keys, and GroupBy keeps source
                        // order within each group. The first row of a group is therefore the first
                        // row the database returned for that key: that row becomes the position,
                        // and the rest become divisions.
                        foreach (var group in billingIdsWithDocs.GroupBy(x =>
                                     new
                                         {
                                             x.dokTworzRokId, x.dokTworzId, x.zapisTworzIdDlaRozliczen
                                         }))
                        {
                            // kwotaTworz repeats the per-plan subquery sum on every row of the
                            // group, so it is taken once per group.
                            kwotaTworz += group.First().kwotaTworz;
                            posNr++;

                            var first = group.First();

                            // Dimension entries whose parent equals this group's document key,
                            // matched by CompareTo returning 0. The filter is deferred and runs
                            // when GetRmkItem enumerates it.
                            var dimensionedItemsForDocumentCreation = dimensionedItems.Where(x =>
                                x.ParentId.CompareTo(
                                    new RmkPlanDocumentId(
                                        group.Key.dokTworzRokId,
                                        group.Key.dokTworzId,
                                        group.Key.zapisTworzIdDlaRozliczen))
                                == 0);

                            // Loads the additional accounts for this creation-document key in the
                            // same month. The HasValue checks leave out rows that are keyed only
                            // by BillingPlanId.
                            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additionalList =
                                dbContext.BillingPlanInstallmentAdditionalAccountDbos.Where(
                                    x => x.dokTworzId.HasValue
                                         && x.dokTworzId == group.Key.dokTworzId
                                         && x.dokTworzRokId.HasValue
                                         && x.dokTworzRokId.Value == group.Key.dokTworzRokId
                                         && x.zapisTworzIdDlaRozliczen.HasValue
                                         && x.zapisTworzIdDlaRozliczen.Value == group.Key.zapisTworzIdDlaRozliczen
                                         && x.PeriodMonthAndYear == periodStart)
                                         .ToList();

                            // Each additional row takes the text of the group's first plan row, so
                            // the extra lines written later by SetAdditionalPositions carry the
                            // same opis as the position.
                            foreach (RMK_BillingPlanInstallmentAdditionalAccountDbo item in additionalList)
                            {
                                item.Description = first.tresc;
                            }

                            // Appended in group order, which is the order SetAdditionalPositions
                            // later writes them in.
                            additional.AddRange(additionalList);

                            // Decides whether the plan's lines on accounts accepted by
                            // Consts.Is4xxAccountNumber get the automatic-creation zapisRownolegly
                            // marker in NewPosition and NewDivision.
                            bool hasAdditionalAutomaticRecords = HasAdditionalAutomaticRecords(additionalList);

                            // Writes the two lines of the position, a due line with rozbicie 0 and
                            // a have line with rozbicie 1. It returns the idDlaRozliczen of the
                            // line that carries the creation account, and that id is later written
                            // to the plan rows.
                            int idDlaRozliczen = NewPosition(
                                first.zapisTworzSynt,
                                first.zapisTworzPoz1,
                                first.zapisTworzPoz2,
                                first.zapisTworzPoz3,
                                first.zapisTworzPoz4,
                                first.zapisTworzPoz5,
                                first.zapisRozliczSynt,
                                first.zapisRozliczPoz1,
                                first.zapisRozliczPoz2,
                                first.zapisRozliczPoz3,
                                first.zapisRozliczPoz4,
                                first.zapisRozliczPoz5,
                                first.kwota,
                                first.kwotaTworz,
                                first.tresc,
                                ref dok,
                                first.strona,
                                posNr,
                                hasAdditionalAutomaticRecords,
                                dimensionedItemsForDocumentCreation);

                            result.Add((
                                idDlaRozliczen,
                                1,
                                installmentPeriod,
                                first.dokTworzId,
                                first.dokTworzRokId,
                                first.zapisTworzIdDlaRozliczen));

                            // The position already uses rozbicie 0 and 1, so further rows of the
                            // group continue at 2; a group of four rows gives divisions 2, 3 and 4
                            // on the same pozycja.
                            int rozbicie = 1;
                            foreach (BillingPlanInstallmentPeriodItemForBillingWithDocument item in
                                     group.Skip(1))
                            {
                                rozbicie++;
                                // Each further row adds only one line, with its own settlement
                                // account and kwota. A strona of 1 maps to the have side and any
                                // other value to the due side. The creation account is not
                                // repeated, because the position's kwotaTworz is already the sum
                                // over the group.
                                NewDivision(
                                    item.zapisRozliczSynt,
                                    item.zapisRozliczPoz1,
                                    item.zapisRozliczPoz2,
                                    item.zapisRozliczPoz3,
                                    item.zapisRozliczPoz4,
                                    item.zapisRozliczPoz5,
                                    item.kwota,
                                    item.tresc,
                                    ref dok,
                                    posNr,
                                    rozbicie,
                                    item.strona == 1 ? Consts.HaveSide : Consts.DueSide,
                                    hasAdditionalAutomaticRecords,
                                    dimensionedItemsForDocumentCreation);
                            }
                        }
                    }

                    // Plans without a creation document are keyed only by their GUID. They go
                    // through the same steps as above, with RmkPlanGuid in place of the three-part
                    // document key.
                    if (billingPlanIds.Any(x => x.IsBillingPlanWithEmptyCreationDocument))
                    {
                        string queryWithoutDocs = GetBillinPlanItemsWithoutDocumentQuery(
                            billingPlanIds.Where(x => x.IsBillingPlanWithEmptyCreationDocument).ToList(),
                            periodStart);

                        billingIdsWithoutDocs = dbContext.Database
                            .SqlQuery<BillingPlanInstallmentPeriodItemForBillingBaseWithoutDocument>(
                                queryWithoutDocs)
                            .ToList();

                        // Rows are ordered by BillingPlanId in the query, so each group's first
                        // row is the one the position is built from.
                        foreach (var group in billingIdsWithoutDocs.GroupBy(x =>
                                     new { x.BillingPlanId }))
                        {
                            kwotaTworz += group.First().kwotaTworz;
                            posNr++;

                            BillingPlanInstallmentPeriodItemForBillingBaseWithoutDocument first = group.First();

                            IEnumerable<RmkItem> dimensionedItemsForDocumentCreation =
                                dimensionedItems.Where(x => x.ParentId.CompareTo(new RmkPlanGuid(group.Key.BillingPlanId)) == 0);

                            // Loads only the additional rows with this BillingPlanId and month;
                            // rows keyed by document fields are not matched here.
                            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additionalList =
                                dbContext.BillingPlanInstallmentAdditionalAccountDbos.Where(
                                    x => x.BillingPlanId.HasValue
                                         && x.BillingPlanId == group.Key.BillingPlanId
                                         && x.PeriodMonthAndYear == periodStart)
                                         .ToList();

                            additional.AddRange(additionalList);

                            // Setting Description after AddRange still reaches the collected rows,
                            // because the list holds the same objects.
                            foreach (RMK_BillingPlanInstallmentAdditionalAccountDbo item in additionalList)
                            {
                                item.Description = first.tresc;
                            }

                            bool hasAdditionalAutomaticRecords = HasAdditionalAutomaticRecords(additionalList);

                            int idDlaRozliczen = NewPosition(
                                first.zapisTworzSynt,
                                first.zapisTworzPoz1,
                                first.zapisTworzPoz2,
                                first.zapisTworzPoz3,
                                first.zapisTworzPoz4,
                                first.zapisTworzPoz5,
                                first.zapisRozliczSynt,
                                first.zapisRozliczPoz1,
                                first.zapisRozliczPoz2,
                                first.zapisRozliczPoz3,
                                first.zapisRozliczPoz4,
                                first.zapisRozliczPoz5,
                                first.kwota,
                                first.kwotaTworz,
                                first.tresc,
                                ref dok,
                                first.strona,
                                posNr,
                                hasAdditionalAutomaticRecords,
                                dimensionedItemsForDocumentCreation);

                            resultWithoutDocs.Add((
                                idDlaRozliczen,
                                1,
                                installmentPeriod,
                                first.BillingPlanId));

                            int rozbicie = 1;
                            foreach (BillingPlanInstallmentPeriodItemForBillingBaseWithoutDocument item in group.Skip(1))
                            {
                                rozbicie++;
                                NewDivision(
                                    item.zapisRozliczSynt,
                                    item.zapisRozliczPoz1,
                                    item.zapisRozliczPoz2,
                                    item.zapisRozliczPoz3,
                                    item.zapisRozliczPoz4,
                                    item.zapisRozliczPoz5,
                                    item.kwota,
                                    item.tresc,
                                    ref dok,
                                    posNr,
                                    rozbicie,
                                    item.strona == 1 ? Consts.HaveSide : Consts.DueSide,
                                    hasAdditionalAutomaticRecords,
                                    dimensionedItemsForDocumentCreation);
                            }
                        }
                    }

                    // Checked after both passes. No line has been written in this case, the
                    // document is not saved, and the finally block still releases it.
                    if (!billingIdsWithDocs.Any() && !billingIdsWithoutDocs.Any())
                    {
                        return BillBillingPlanResult.ZeroCountMatchingItems;
                    }

                    // The header text, the document label and the creation account all come from a
                    // single row: the first with-document row when there is one, otherwise the
                    // first GUID-keyed row.
                    BillingPlanInstallmentPeriodItemForBillingBase firstItem = !billingIdsWithDocs.Any()
                        ? billingIdsWithoutDocs.FirstOrDefault()
                        : billingIdsWithDocs.FirstOrDefault();

                    // Extra lines are added after every plan position, so their pozycja values
                    // start at posNr + 1.
                    NewAdditionalPositions(additional, ref dok, posNr, dimensionedItems: dimensionedItems);

                    // The six account parts of the chosen row are turned into an account string
                    // through DocumentAccount.Number.
                    string kontoTworz =
                        new DocumentAccount(
                                new int[]
                                    {
                                        firstItem.zapisTworzSynt,
                                        firstItem.zapisTworzPoz1,
                                        firstItem.zapisTworzPoz2,
                                        firstItem.zapisTworzPoz3,
                                        firstItem.zapisTworzPoz4,
                                        firstItem.zapisTworzPoz5
                                    })
                            .Number;


                    // The document date passed here is the month's last day; SaveDocument caps it
                    // at the posting date.
                    BillBillingPlanResult saveDocumentResult = SaveDocument(
                        ref dok,
                        kwotaTworz,
                        periodEnd,
                        billingName,
                        firstItem.tresc,
                        firstItem.dokTworz,
                        kontoTworz,
                        selectedDocumentType);

                    // Plan rows are marked as billed only when the insert succeeded. After a
                    // validation or insert failure they stay unbilled, and the queries pick them
                    // up again because they select only rows whose dokRozliczId is NULL.
                    if (saveDocumentResult == BillBillingPlanResult.DocumentSaved)
                    {
                        // The id is read from the saved document and stored as a long in the plan
                        // tables.
                        var dokRozliczId = Convert.ToInt64(dok.Value["id"]);
                        // The year id comes from the same date provider call that NewPDokument
                        // used when opening the document.
                        int dokRozliczRokId = this.dateProvider.GetCurrentYearId();

                        UpdateBillingPlanTablesWithBillingDocument(
                            periodStart,
                            result,
                            dokRozliczId,
                            dokRozliczRokId,
                            dbContext,
                            resultWithoutDocs);
                    }
                    return saveDocumentResult;
                }
                finally
                {
                    // Runs on every exit, including the early ZeroCountMatchingItems return and
                    // exceptions, so the document object is released before the context is
                    // disposed.
                    if (dok != null && Marshal.IsComObject(dok))
                    {
                        Marshal.ReleaseComObject(dok);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the saved document's identifiers back to the billed plan rows of the month, with
        /// one UPDATE per group tuple. The parameter named installmentPeriod receives periodStart
        /// from the caller, so rows are matched on the first day of the month, the same date the
        /// SELECT queries used.
        /// </summary>
        private static void UpdateBillingPlanTablesWithBillingDocument(
            DateTime installmentPeriod,
            List<(int, byte, DateTime, int, short, int)> billingIdsWithDocs,
            long dokRozliczId,
            int dokRozliczRokId,
            RmkDbContext dbContext,
            List<(int, byte, DateTime, Guid)> billingIdsWithoutDocs)
        {
            // The constant and the period in each tuple are discarded. Rows are found by the three
            // creation-document keys, the date and korekta = 0.
            foreach ((int zapisRozliczIdDlaRozliczen, _, _, int dokTworzId, short dokTworzRokId, int zapisTworzIdDlaRozliczen) in
                     billingIdsWithDocs)
            {
                // Setting dokRozliczId removes the rows from later runs, because both SELECT
                // builders require it to be NULL. The ids and a yyyyMMdd date are formatted
                // directly into the statement text.
                var query =
                    "UPDATE [FK].[rozliczeniaMiedzyokr] " +
                    $"SET zapisRozliczIdDlaRozliczen = {zapisRozliczIdDlaRozliczen}, dokRozliczBufor = 1, dokRozliczId = {dokRozliczId}, dokRozliczRokId = {dokRozliczRokId} " +
                    $"WHERE data = cast('{installmentPeriod:yyyyMMdd}' as smallDateTime) AND korekta = 0" +
                    $"AND dokTworzId = {dokTworzId} AND dokTworzRokId = {dokTworzRokId} AND zapisTworzIdDlaRozliczen = {zapisTworzIdDlaRozliczen}";

                // Each group is updated by its own ExecuteSqlCommand call, in the order of the
                // list.
                dbContext.Database.ExecuteSqlCommand(query);
            }

            // Rows without a creation document are keyed by BillingPlanId alone, so the update
            // filters on the GUID, the date and korekta = 0.
            foreach ((int zapisRozliczIdDlaRozliczen, _, _, Guid billingPlanId) in billingIdsWithoutDocs)
            {
                // The GUID is written in its default string form inside quotes.
                var query =
                    "UPDATE [FK].[RMK_RozliczeniaMiedzyokrBezDokumentu] " +
                    $"SET zapisRozliczIdDlaRozliczen = {zapisRozliczIdDlaRozliczen}, dokRozliczBufor = 1, dokRozliczId = {dokRozliczId}, dokRozliczRokId = {dokRozliczRokId} " +
                    $"WHERE data = cast('{installmentPeriod:yyyyMMdd}' as smallDateTime) AND BillingPlanId = '{billingPlanId}' AND korekta = 0";

                dbContext.Database.ExecuteSqlCommand(query);
            }
        }

        /// <summary>
        /// Builds the SELECT for GUID-keyed plans. The ids are first put into a temp table as a
        /// UNION of one-row SELECTs, and the unbilled rows of the month are then joined to it. For
        /// ids A and B the first part reads SELECT allRows.* INTO #rmk1… FROM ((SELECT 'A' AS
        /// BillingPlanId) UNION (SELECT 'B' AS BillingPlanId)) AS allRows.
        /// </summary>
        private static string GetBillinPlanItemsWithoutDocumentQuery(
            List<BillingPlanId> bpIds,
            DateTime periodStart)
        {
            // The name is the prefix followed by the current time formatted as hhmmss on a 12-hour
            // clock; the document-based builder uses the prefix #rmk0 instead.
            string tmpTableName = "#rmk1" + DateTime.Now.ToString("hhmmss");
            string query = "SELECT allRows.* INTO " + tmpTableName + " FROM (";

            foreach (BillingPlanId bpi in bpIds)
            {
                query += $"(SELECT '{bpi.Id}' AS BillingPlanId)";

                // The separator is left out after any element that Equals the last one, so n
                // distinct ids give n - 1 UNIONs.
                if (!bpIds.Last().Equals(bpi))
                {
                    query += " UNION ";
                }
            }

            query += ") AS allRows ";

            // kwotaTworz is a correlated subquery that sums kwota over all rows of the same plan
            // with korekta = 0 on periodStart, so every row of a plan carries the same total. The
            // outer filter also requires dokRozliczId IS NULL, and the ORDER BY keeps each plan's
            // rows together.
            query += "SELECT ro.*," +
                     "  (SELECT SUM(roInner.kwota) FROM fk.RMK_RozliczeniaMiedzyokrBezDokumentu roInner" +
                     $" WHERE roInner.BillingPlanId = ro.BillingPlanId AND roInner.korekta = 0 AND roInner.data = cast('{periodStart:yyyyMMdd}' as smallDateTime)" +
                     "  GROUP BY roInner.BillingPlanId) AS kwotaTworz " +
                     " FROM fk.RMK_RozliczeniaMiedzyokrBezDokumentu ro JOIN " + tmpTableName + " rtt ON ro.BillingPlanId = rtt.BillingPlanId" +
                     $" WHERE korekta = 0 AND data = cast('{periodStart:yyyyMMdd}' as smallDateTime) AND ro.dokRozliczId IS NULL " +
                                    "/*AND dokRozliczRokId IS NULL AND zapisRozliczIdDlaRozliczen IS NULL */ " +
                                    "ORDER BY ro.BillingPlanId";

            return query;
        }

        /// <summary>
        /// Same shape as the GUID builder, but each temp-table row holds the three
        /// creation-document keys as unquoted numbers. The result also joins fk.dokumenty to add a
        /// dokTworz label made from skrot, numer and nazwa.
        /// </summary>
        private static string GetBillinPlanItemsWithDocumentQuery(
            List<BillingPlanId> bpIds,
            DateTime periodStart)
        {
            string tmpTableName = "#rmk0" + DateTime.Now.ToString("hhmmss");
            string query = "SELECT allRows.* INTO " + tmpTableName + " FROM (";
            foreach (BillingPlanId bpi in bpIds)
            {
                // For a plan with ParentDocumentId 10, ParentDocumentYearId 3 and RecordDocumentId
                // 7, the row reads (SELECT 10 AS dokTworzId, 3 AS dokTworzRokId, 7 AS
                // zapisTworzIdDlaRozliczen).
                query += $"(SELECT {bpi.ParentDocumentId} AS dokTworzId, " +
                                             $"{bpi.ParentDocumentYearId} AS dokTworzRokId, " +
                                             $"{bpi.RecordDocumentId} AS zapisTworzIdDlaRozliczen)";

                if (!bpIds.Last().Equals(bpi))
                {
                    query += " UNION ";
                }
            }

            query += ") AS allRows ";

            // The subquery total is grouped by the same three keys as the join and the C# GroupBy,
            // so all rows of a key carry the same kwotaTworz. LTRIM(STR(d.numer)) turns the number
            // into text without the leading padding that STR adds.
            query += "SELECT ro.* , d.skrot + ' ' + LTRIM(STR(d.numer)) + ',  ' + d.nazwa AS dokTworz, " +
                                        "   (SELECT SUM(roInner.kwota) FROM fk.rozliczeniaMiedzyokr roInner " +
                                        "    WHERE roInner.dokTworzId = ro.dokTworzId And roInner.dokTworzRokId = ro.dokTworzRokId " +
                                        "    AND roInner.zapisTworzIdDlaRozliczen = ro.zapisTworzIdDlaRozliczen " +
                                        "    AND roInner.korekta = 0" +
                                        $"    AND roInner.data = cast('{periodStart:yyyyMMdd}' as smallDateTime)" +
                                        "    GROUP BY roInner.dokTworzRokId, roInner.dokTworzId, roInner.zapisTworzIdDlaRozliczen) AS kwotaTworz " +
                                        " FROM fk.rozliczeniaMiedzyokr ro JOIN fk.dokumenty d ON ro.dokTworzId = d.id AND ro.dokTworzRokId = d.rokId " +
                                        " JOIN " + tmpTableName + " rtt ON ro.dokTworzId = rtt.dokTworzId AND ro.dokTworzRokId = rtt.dokTworzRokId AND ro.zapisTworzIdDlaRozliczen = rtt.zapisTworzIdDlaRozliczen" +
                                        $"   WHERE ro.korekta = 0 AND ro.data = cast('{periodStart:yyyyMMdd}' as smallDateTime)" +
                                        "    AND ro.dokRozliczId IS NULL " +
                                        "    /*AND dokRozliczRokId IS NULL AND zapisRozliczIdDlaRozliczen IS NULL */ " +
                                        "ORDER BY ro.dokTworzRokId, ro.dokTworzId, ro.zapisTworzIdDlaRozliczen";

            return query;
        }

        /// <summary>
        /// True when the list holds at least one Automatic row, whether or not OnDemand rows are
        /// also present. False for an empty list or for a list of OnDemand rows only.
        /// </summary>
        private bool HasAdditionalAutomaticRecords(List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additional)
        {
            if (additional.Any(x
                   => x.InstallmentAdditionalAccountType == InstallmentAdditionalAccountType.Automatic))
            {
                if (additional.Any(x => x.InstallmentAdditionalAccountType == InstallmentAdditionalAccountType.OnDemand))
                {
                    return true;
                }
            }

            return additional.Any(x
                => x.InstallmentAdditionalAccountType == InstallmentAdditionalAccountType.Automatic);
        }

        /// <summary>
        /// Writes one position as two lines on pozycja: a due line with rozbicie 0 and a have line
        /// with rozbicie 1. stronaTworz decides which line gets the creation account and
        /// kwotaTworz: 1 puts it on the due line and 0 on the have line, and the other line gets
        /// the settlement account and kwotaRozlicz. The return value is the creation-account line's
        /// idDlaRozliczen, and it stays 0 if stronaTworz is neither 0 nor 1.
        /// </summary>
        private int NewPosition(
            int syntTworz,
            int poz1Tworz,
            int poz2Tworz,
            int poz3Tworz,
            int poz4Tworz,
            int poz5Tworz,
            int syntRozlicz,
            int poz1Rozlicz,
            int poz2Rozlicz,
            int poz3Rozlicz,
            int poz4Rozlicz,
            int poz5Rozlicz,
            double kwotaRozlicz,
            double kwotaTworz,
            string opis,
            ref PDokument dok,
            int stronaTworz,
            int pozycja,
            bool hasAdditionalAutomaticRecords,
            IEnumerable<RmkItem> dimensionedItems)
        {
            // Insert makes a new line the current one, so every Value assignment below, and
            // AddDivisions, applies to that line until the next Insert.
            dok.Zapis.Insert();
            dok.Zapis.Value["strona"] = Consts.DueSide;
            dok.Zapis.Value["pozycja"] = pozycja;
            dok.Zapis.Value["rozbicie"] = 0;
            int result = 0;

            // Computed once from the settlement account, because only settlement-account lines can
            // receive the zapisRownolegly marker.
            bool is4xxAccountNumber = Consts.Is4xxAccountNumber(syntRozlicz.ToString());
            if (stronaTworz == 1)
            {
                dok.Zapis.Value["synt"] = syntTworz;
                dok.Zapis.Value["poz1"] = poz1Tworz;
                dok.Zapis.Value["poz2"] = poz2Tworz;
                dok.Zapis.Value["poz3"] = poz3Tworz;
                dok.Zapis.Value["poz4"] = poz4Tworz;
                dok.Zapis.Value["poz5"] = poz5Tworz;

                dok.Zapis.Value["kwota"] = kwotaTworz;
                dok.Zapis.Value["opis"] = opis;
                dok.Zapis.Value["typopisu"] = 1;
                // Read right after the line's values are set and before the second Insert changes
                // the current line, so the id belongs to this line.
                result = Convert.ToInt32(dok.Zapis.Value["idDlaRozliczen"]);

                // Dimension entries are looked up by the creation account and the due side; when
                // nothing matches, no Wymiar rows are added.
                AddDivisions(ref dok, GetRmkItem(dimensionedItems, syntTworz, poz1Tworz, poz2Tworz, poz3Tworz, poz4Tworz, poz5Tworz, Consts.DueSide));
            }
            else
            {
                dok.Zapis.Value["synt"] = syntRozlicz;

                // The marker is set only when the settlement account passes
                // Consts.Is4xxAccountNumber and the plan has an Automatic additional row.
                if (is4xxAccountNumber
                    && hasAdditionalAutomaticRecords)
                {
                    dok.Zapis.Value["zapisRownolegly"] = Consts.ParallelAutomaticCreationRecordId;
                }

                dok.Zapis.Value["poz1"] = poz1Rozlicz;
                dok.Zapis.Value["poz2"] = poz2Rozlicz;
                dok.Zapis.Value["poz3"] = poz3Rozlicz;
                dok.Zapis.Value["poz4"] = poz4Rozlicz;
                dok.Zapis.Value["poz5"] = poz5Rozlicz;

                dok.Zapis.Value["kwota"] = kwotaRozlicz;
                dok.Zapis.Value["opis"] = opis;
                dok.Zapis.Value["typopisu"] = 1;
                AddDivisions(ref dok, GetRmkItem(dimensionedItems, syntRozlicz, poz1Rozlicz, poz2Rozlicz, poz3Rozlicz, poz4Rozlicz, poz5Rozlicz, Consts.DueSide));
            }

            // Second line of the same position; it shares pozycja and uses rozbicie 1.
            dok.Zapis.Insert();
            dok.Zapis.Value["strona"] = Consts.HaveSide;
            dok.Zapis.Value["pozycja"] = pozycja;
            dok.Zapis.Value["rozbicie"] = 1;
            // Mirror of the first branch with the sides swapped: the creation account lands on
            // this have line when stronaTworz is 0.
            if (stronaTworz == 0)
            {
                dok.Zapis.Value["synt"] = syntTworz;
                dok.Zapis.Value["poz1"] = poz1Tworz;
                dok.Zapis.Value["poz2"] = poz2Tworz;
                dok.Zapis.Value["poz3"] = poz3Tworz;
                dok.Zapis.Value["poz4"] = poz4Tworz;
                dok.Zapis.Value["poz5"] = poz5Tworz;

                dok.Zapis.Value["kwota"] = kwotaTworz;
                dok.Zapis.Value["opis"] = opis;
                dok.Zapis.Value["typopisu"] = 1;
                result = Convert.ToInt32(dok.Zapis.Value["idDlaRozliczen"]);
                AddDivisions(ref dok, GetRmkItem(dimensionedItems, syntTworz, poz1Tworz, poz2Tworz, poz3Tworz, poz4Tworz, poz5Tworz, Consts.HaveSide));
            }
            else
            {
                dok.Zapis.Value["synt"] = syntRozlicz;

                if (is4xxAccountNumber
                    && hasAdditionalAutomaticRecords)
                {
                    dok.Zapis.Value["zapisRownolegly"] = Consts.ParallelAutomaticCreationRecordId;
                }

                dok.Zapis.Value["poz1"] = poz1Rozlicz;
                dok.Zapis.Value["poz2"] = poz2Rozlicz;
                dok.Zapis.Value["poz3"] = poz3Rozlicz;
                dok.Zapis.Value["poz4"] = poz4Rozlicz;
                dok.Zapis.Value["poz5"] = poz5Rozlicz;

                dok.Zapis.Value["kwota"] = kwotaRozlicz;
                dok.Zapis.Value["opis"] = opis;
                dok.Zapis.Value["typopisu"] = 1;
                AddDivisions(ref dok, GetRmkItem(dimensionedItems, syntRozlicz, poz1Rozlicz, poz2Rozlicz, poz3Rozlicz, poz4Rozlicz, poz5Rozlicz, Consts.HaveSide));
            }

            return result;
        }

        /// <summary>
        /// Writes all Automatic additional rows first and all OnDemand rows after them. The
        /// position number is passed from the first call into the second, so on-demand positions
        /// are numbered after the automatic ones. Each call sees only the dimension entries of its
        /// own RmkItemKind, and the method returns the last position number used.
        /// </summary>
        private int NewAdditionalPositions(
            List<RMK_BillingPlanInstallmentAdditionalAccountDbo> additional,
            ref PDokument dok,
            int posNr,
            IEnumerable<RmkItem> dimensionedItems)
        {
            var additionalRecords
                = additional.Where(x => x.InstallmentAdditionalAccountType == InstallmentAdditionalAccountType.Automatic).ToList();

            var additionalOnDemandRecords
                = additional.Where(x => x.InstallmentAdditionalAccountType == InstallmentAdditionalAccountType.OnDemand).ToList();

            var rightPosNr = SetAdditionalPositions(dok, posNr, additionalRecords, dimensionedItems?.Where(x => x.Kind == RmkItemKind.BillingPlan));

            rightPosNr = SetAdditionalPositions(dok, rightPosNr, additionalOnDemandRecords, dimensionedItems?.Where(x => x.Kind == RmkItemKind.BillingPlanOnDemand));

            return rightPosNr;
        }

        /// <summary>
        /// Writes additional rows in list order. A row with no DivisionSide opens a new position:
        /// posNr is increased and a due line with rozbicie 0 and a have line with rozbicie 1 are
        /// written. A row with a DivisionSide adds one line to the current position with the next
        /// rozbicie. For posNr 3 and rows [none, due, have, none], the lines as pozycja/rozbicie
        /// are 4/0, 4/1, 4/2, 4/3, 5/0 and 5/1.
        /// </summary>
        private int SetAdditionalPositions(
            PDokument dok,
            int posNr,
            IEnumerable<RMK_BillingPlanInstallmentAdditionalAccountDbo> additionalRecords,
            IEnumerable<RmkItem> dimensionedItems)
        {
            int rozbicie = 0;

            foreach (RMK_BillingPlanInstallmentAdditionalAccountDbo additionalRecord
                     in additionalRecords)
            {
                // Resets the division counter for a new position; it is set to 1 once the
                // position's two lines have been written below.
                if (!additionalRecord.DivisionSide.HasValue)
                {
                    rozbicie = 0;
                }

                // Rows keyed by document fields get the three-part id and rows with a
                // BillingPlanId get the GUID id, the same parent ids used in
                // BillInstallmentPeriods.
                RmkPlanId planId = !additionalRecord.BillingPlanId.HasValue
                    ? new RmkPlanDocumentId(additionalRecord.dokTworzRokId.Value, additionalRecord.dokTworzId.Value, additionalRecord.zapisTworzIdDlaRozliczen.Value)
                    : new RmkPlanGuid(additionalRecord.BillingPlanId.Value);

                // Deferred filter, enumerated by GetRmkItem once for each line written.
                var dimensionedItemsForDocumentCreation = dimensionedItems.Where(x => x.ParentId.CompareTo(planId) == 0);

                if (!additionalRecord.DivisionSide.HasValue)
                {
                    posNr++;
                    dok.Zapis.Insert();
                    dok.Zapis.Value["strona"] = Consts.DueSide;
                    dok.Zapis.Value["pozycja"] = posNr;
                    dok.Zapis.Value["rozbicie"] = 0;
                    // OnDemand rows get ParallelOnDemandRecordId and all other rows get
                    // ParallelAutomaticRecordId, on both lines of the position.
                    dok.Zapis.Value["zapisRownolegly"] =
                        additionalRecord.InstallmentAdditionalAccountType
                        == InstallmentAdditionalAccountType.OnDemand
                            ? Consts.ParallelOnDemandRecordId
                            : Consts.ParallelAutomaticRecordId;
                    // DocumentAccount splits the due account text into its numeric parts, and
                    // GetAccountFromList pads them to six values.
                    List<int> additionalDueAccount
                        = new DocumentAccount(additionalRecord.DueAccount).ParseToCreationRecordsNumber()
                                                                          .ToList();
                    Tuple<int, int, int, int, int, int> oneAdditionalDueAccount
                        = GetAccountFromList(additionalDueAccount);

                    dok.Zapis.Value["synt"] = oneAdditionalDueAccount.Item1;
                    dok.Zapis.Value["poz1"] = oneAdditionalDueAccount.Item2;
                    dok.Zapis.Value["poz2"] = oneAdditionalDueAccount.Item3;
                    dok.Zapis.Value["poz3"] = oneAdditionalDueAccount.Item4;
                    dok.Zapis.Value["poz4"] = oneAdditionalDueAccount.Item5;
                    dok.Zapis.Value["poz5"] = oneAdditionalDueAccount.Item6;

                    // Due lines carry DueCost and have lines carry HaveCost, so the two lines of a
                    // position can differ in amount.
                    dok.Zapis.Value["kwota"] = additionalRecord.DueCost;
                    dok.Zapis.Value["opis"] = additionalRecord.Description;
                    dok.Zapis.Value["typopisu"] = 1;

                    AddDivisions(ref dok, GetRmkItem(dimensionedItemsForDocumentCreation,
                        oneAdditionalDueAccount.Item1,
                        oneAdditionalDueAccount.Item2,
                        oneAdditionalDueAccount.Item3,
                        oneAdditionalDueAccount.Item4,
                        oneAdditionalDueAccount.Item5,
                        oneAdditionalDueAccount.Item6,
                        Consts.DueSide));

                    dok.Zapis.Insert();
                    dok.Zapis.Value["strona"] = Consts.HaveSide;
                    dok.Zapis.Value["pozycja"] = posNr;
                    dok.Zapis.Value["rozbicie"] = 1;
                    dok.Zapis.Value["zapisRownolegly"] =
                        additionalRecord.InstallmentAdditionalAccountType
                        == InstallmentAdditionalAccountType.OnDemand
                            ? Consts.ParallelOnDemandRecordId
                            : Consts.ParallelAutomaticRecordId;
                    List<int> additionalHavAccount
                        = new DocumentAccount(additionalRecord.HavAccount).ParseToCreationRecordsNumber()
                                                                          .ToList();
                    Tuple<int, int, int, int, int, int> oneAdditionalHavAccount
                        = GetAccountFromList(additionalHavAccount);

                    dok.Zapis.Value["synt"] = oneAdditionalHavAccount.Item1;
                    dok.Zapis.Value["poz1"] = oneAdditionalHavAccount.Item2;
                    dok.Zapis.Value["poz2"] = oneAdditionalHavAccount.Item3;
                    dok.Zapis.Value["poz3"] = oneAdditionalHavAccount.Item4;
                    dok.Zapis.Value["poz4"] = oneAdditionalHavAccount.Item5;
                    dok.Zapis.Value["poz5"] = oneAdditionalHavAccount.Item6;

                    dok.Zapis.Value["kwota"] = additionalRecord.HaveCost;
                    dok.Zapis.Value["opis"] = additionalRecord.Description;
                    dok.Zapis.Value["typopisu"] = 1;

                    AddDivisions(ref dok, GetRmkItem(dimensionedItemsForDocumentCreation,
                        oneAdditionalHavAccount.Item1,
                        oneAdditionalHavAccount.Item2,
                        oneAdditionalHavAccount.Item3,
                        oneAdditionalHavAccount.Item4,
                        oneAdditionalHavAccount.Item5,
                        oneAdditionalHavAccount.Item6,
                        Consts.HaveSide));

                    // Set to 1 so that division rows following this one continue at rozbicie 2.
                    rozbicie = 1;
                }
                else if (additionalRecord.DivisionSide == DocSide.DueSide)
                {
                    // A due-side division adds one line with the DueAccount and DueCost on the
                    // current pozycja, without opening a new position.
                    rozbicie++;

                    dok.Zapis.Insert();
                    dok.Zapis.Value["strona"] = Consts.DueSide;
                    dok.Zapis.Value["pozycja"] = posNr;
                    dok.Zapis.Value["rozbicie"] = rozbicie;
                    dok.Zapis.Value["zapisRownolegly"] =
                        additionalRecord.InstallmentAdditionalAccountType
                        == InstallmentAdditionalAccountType.OnDemand
                            ? Consts.ParallelOnDemandRecordId
                            : Consts.ParallelAutomaticRecordId;
                    List<int> additionalDueAccount
                        = new DocumentAccount(additionalRecord.DueAccount).ParseToCreationRecordsNumber()
                                                                          .ToList();
                    Tuple<int, int, int, int, int, int> oneAdditionalDueAccount
                        = GetAccountFromList(additionalDueAccount);

                    dok.Zapis.Value["synt"] = oneAdditionalDueAccount.Item1;
                    dok.Zapis.Value["poz1"] = oneAdditionalDueAccount.Item2;
                    dok.Zapis.Value["poz2"] = oneAdditionalDueAccount.Item3;
                    dok.Zapis.Value["poz3"] = oneAdditionalDueAccount.Item4;
                    dok.Zapis.Value["poz4"] = oneAdditionalDueAccount.Item5;
                    dok.Zapis.Value["poz5"] = oneAdditionalDueAccount.Item6;

                    dok.Zapis.Value["kwota"] = additionalRecord.DueCost;
                    dok.Zapis.Value["opis"] = additionalRecord.Description;
                    dok.Zapis.Value["typopisu"] = 1;
                    AddDivisions(ref dok, GetRmkItem(dimensionedItemsForDocumentCreation,
                        oneAdditionalDueAccount.Item1,
                        oneAdditionalDueAccount.Item2,
                        oneAdditionalDueAccount.Item3,
                        oneAdditionalDueAccount.Item4,
                        oneAdditionalDueAccount.Item5,
                        oneAdditionalDueAccount.Item6,
                        Consts.DueSide));
                }
                else if (additionalRecord.DivisionSide == DocSide.HaveSide)
                {
                    // A have-side division adds one line with the HavAccount and HaveCost. A row
                    // whose DivisionSide matches neither branch writes no line.
                    rozbicie++;

                    dok.Zapis.Insert();
                    dok.Zapis.Value["strona"] = Consts.HaveSide;
                    dok.Zapis.Value["pozycja"] = posNr;
                    dok.Zapis.Value["rozbicie"] = rozbicie;
                    dok.Zapis.Value["zapisRownolegly"] =
                        additionalRecord.InstallmentAdditionalAccountType
                        == InstallmentAdditionalAccountType.OnDemand
                            ? Consts.ParallelOnDemandRecordId
                            : Consts.ParallelAutomaticRecordId;
                    List<int> additionalHavAccount
                        = new DocumentAccount(additionalRecord.HavAccount).ParseToCreationRecordsNumber()
                                                                          .ToList();
                    Tuple<int, int, int, int, int, int> oneAdditionalHavAccount
                        = GetAccountFromList(additionalHavAccount);

                    dok.Zapis.Value["synt"] = oneAdditionalHavAccount.Item1;
                    dok.Zapis.Value["poz1"] = oneAdditionalHavAccount.Item2;
                    dok.Zapis.Value["poz2"] = oneAdditionalHavAccount.Item3;
                    dok.Zapis.Value["poz3"] = oneAdditionalHavAccount.Item4;
                    dok.Zapis.Value["poz4"] = oneAdditionalHavAccount.Item5;
                    dok.Zapis.Value["poz5"] = oneAdditionalHavAccount.Item6;

                    dok.Zapis.Value["kwota"] = additionalRecord.HaveCost;
                    dok.Zapis.Value["opis"] = additionalRecord.Description;
                    dok.Zapis.Value["typopisu"] = 1;

                    AddDivisions(ref dok, GetRmkItem(dimensionedItemsForDocumentCreation,
                        oneAdditionalHavAccount.Item1,
                        oneAdditionalHavAccount.Item2,
                        oneAdditionalHavAccount.Item3,
                        oneAdditionalHavAccount.Item4,
                        oneAdditionalHavAccount.Item5,
                        oneAdditionalHavAccount.Item6,
                        Consts.HaveSide));
                }
            }

            return posNr;
        }

        /// <summary>
        /// Spreads an account list over six slots and fills missing parts with 0, so [5, 12] gives
        /// (5, 12, 0, 0, 0, 0). The list must hold at least one value, otherwise list[0] throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private Tuple<int, int, int, int, int, int> GetAccountFromList(IList<int> list)
        {
            int synt = list[0];
            int p1 = list.Count >= 2 ? list[1] : 0;
            int p2 = list.Count >= 3 ? list[2] : 0;
            int p3 = list.Count >= 4 ? list[3] : 0;
            int p4 = list.Count >= 5 ? list[4] : 0;
            // The fifth sub-account is read only when the list has exactly six entries; a longer
            // list leaves it 0 and ignores the rest.
            int p5 = list.Count == 6 ? list[5] : 0;
            return new Tuple<int, int, int, int, int, int>(synt, p1, p2, p3, p4, p5);
        }

        /// <summary>
        /// Adds one extra line to an existing position with the given rozbicie and strona, using
        /// only the settlement account and its kwota. It applies the same zapisRownolegly rule as
        /// NewPosition and returns the line's idDlaRozliczen.
        /// </summary>
        private int NewDivision(
            int syntRozlicz,
            int poz1Rozlicz,
            int poz2Rozlicz,
            int poz3Rozlicz,
            int poz4Rozlicz,
            int poz5Rozlicz,
            double kwotaRozlicz,
            string opis,
            ref PDokument dok,
            int pozycja,
            int rozbicie,
            int strona,
            bool hasAdditionalAutomaticRecords,
            IEnumerable<RmkItem> dimensionedItems = null)
        {
            // Insert comes first, so every following assignment and the AddDivisions call land on
            // the new line.
            dok.Zapis.Insert();

            bool is4xxAccountNumber = Consts.Is4xxAccountNumber(syntRozlicz.ToString());

            dok.Zapis.Value["pozycja"] = pozycja;
            dok.Zapis.Value["rozbicie"] = rozbicie;
            dok.Zapis.Value["kwota"] = kwotaRozlicz;
            dok.Zapis.Value["strona"] = strona;
            dok.Zapis.Value["synt"] = syntRozlicz;
            if (is4xxAccountNumber && hasAdditionalAutomaticRecords)
            {
                dok.Zapis.Value["zapisRownolegly"] = Consts.ParallelAutomaticCreationRecordId;
            }

            dok.Zapis.Value["poz1"] = poz1Rozlicz;
            dok.Zapis.Value["poz2"] = poz2Rozlicz;
            dok.Zapis.Value["poz3"] = poz3Rozlicz;
            dok.Zapis.Value["poz4"] = poz4Rozlicz;
            dok.Zapis.Value["poz5"] = poz5Rozlicz;
            dok.Zapis.Value["opis"] = opis;
            dok.Zapis.Value["typopisu"] = 1;

            var idDlaRozliczen = Convert.ToInt32(dok.Zapis.Value["idDlaRozliczen"]);

            // The dimension lookup uses the line's own strona, so due and have lines match only
            // entries of the same side.
            AddDivisions(ref dok, GetRmkItem(dimensionedItems, syntRozlicz, poz1Rozlicz, poz2Rozlicz, poz3Rozlicz, poz4Rozlicz, poz5Rozlicz, strona));

            return idDlaRozliczen;
        }

        /// <summary>
        /// Fills the document header, validates the document and inserts it. Each of the three
        /// document dates takes dataDok unless it is later than the current posting date, in which
        /// case the posting date is used; with dataDok on the 30th and a posting date on the 12th,
        /// all three become the 12th. Returns ValidationFailed when the error check refuses to
        /// continue, InsertFailed when Insert returns zero or less, and DocumentSaved otherwise.
        /// </summary>
        private BillBillingPlanResult SaveDocument(
            ref PDokument dok,
            double kwota,
            DateTime dataDok,
            string nazwaDok,
            string trescDok,
            string dokTworz,
            string kontoTworz,
            DocumentTypeDTO selectedDocumentType)
        {
            // A null code or name is written as an empty string.
            dok.set_Value("skrot", selectedDocumentType.Code ?? "");
            dok.set_Value("nazwa", nazwaDok ?? "");
            dok.set_Value("tresc", "Rozliczenia Raty RMK");

            var dateCurrent = dateProvider.GetCurrentPostingDate();
            dok.set_Value("datawpr", dateCurrent);
            dok.set_Value("datadok", dataDok > dateCurrent ? dateCurrent : dataDok);
            dok.set_Value("dataokr", dataDok > dateCurrent ? dateCurrent : dataDok);
            dok.set_Value("dataOper", dataDok > dateCurrent ? dateCurrent : dataDok);
            // kwota is the sum of every group's kwotaTworz, built up in BillInstallmentPeriods.
            dok.set_Value("kwota", kwota);

            DocErrors errors = new DocErrorsClass();
            // Validation runs before Insert, and the document is not inserted when CheckErrors
            // returns false.
            dok.Validate();
            if (!CheckErrors(errors, "Kontrola poprawności dokumentu"))
            {
                return BillBillingPlanResult.ValidationFailed;
            }

            // An Insert result of zero or less counts as failure. The errors are shown under their
            // title, and the answer does not change the InsertFailed result.
            if (dok.Insert() <= 0)
            {
                CheckErrors(errors, "Błąd zapisu dokumentu do bazy FK");
                return BillBillingPlanResult.InsertFailed;
            }

            return BillBillingPlanResult.DocumentSaved;
        }

        /// <summary>
        /// Sorts the entries of errors into fatal ones (type 1) and warnings (type 2), ignores any
        /// other type, and asks checkErrorsService whether to go on, showing title. When there are
        /// no entries the service is not called and the result is true.
        /// </summary>
        private bool CheckErrors(DocErrors errors, string title)
        {
            List<string> listFatalErrors = new List<string>();
            List<string> listErrors = new List<string>();

            var error = 1;
            var warning = 2;
            if (errors.Count() > 0)
            {
                for (int i = 0; i < errors.Count(); i++)
                {
                    if (errors.Type(i) == error)
                    {
                        listFatalErrors.Add(errors.Description[i]);
                    }
                    else if (errors.Type(i) == warning)
                    {
                        listErrors.Add(errors.Description[i]);
                    }
                }

                // The service receives both lists in one call, and a false answer makes the caller
                // stop.
                if (!this.checkErrorsService.AllowContinue(listFatalErrors, listErrors, title))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Adds one Wymiar row to the current line for each division of dimensionedItem, with its
        /// amount, type and percent, and fills WYMIAR01, WYMIAR02 and so on from the division's
        /// dimensions in order. Nothing is added for a null or empty item. Because it writes
        /// through dok.Zapis, it must be called while the intended line is current.
        /// </summary>
        private void AddDivisions(
            ref PDokument dok,
            RmkItem dimensionedItem)
        {
            if (dimensionedItem != null && !dimensionedItem.IsEmpty())
            {
                foreach (DimensionedItemDivision<RmkPlanId, RmkItemId>
                             division in dimensionedItem.Divisions)
                {
                    dok.Zapis.Wymiar.Insert();
                    dok.Zapis.Wymiar.set_Value("kwota", Convert.ToDouble(division.Amount));
                    dok.Zapis.Wymiar.set_Value("podzial", division.DivisionType);
                    dok.Zapis.Wymiar.set_Value("procent", division.DivisionPercent);
                    var i = 1;
                    foreach (var divisionDimension
                             in division.Dimensions)
                    {
                        // The index is formatted with two digits, so the first dimension goes to
                        // WYMIAR01 and the tenth to WYMIAR10.
                        dok.Zapis.Wymiar.set_Value($"WYMIAR{i:00}", divisionDimension.Value.Symbol);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first dimension entry whose six account parts and side all equal the given
        /// ones. It returns null for a null or empty sequence or when nothing matches, and
        /// AddDivisions treats null as no divisions.
        /// </summary>
        private static RmkItem GetRmkItem(
            IEnumerable<RmkItem> items,
            int synt,
            int a1,
            int a2,
            int a3,
            int a4,
            int a5,
            int side)
        {
            if (items == null
                || items.Count() == 0)
            {
                return null;
            }

            // (int)x.Side is compared with the numeric side passed in, which is Consts.DueSide,
            // Consts.HaveSide or the strona given to NewDivision.
            return items.FirstOrDefault(x => x.Synt == synt &&
                                             x.A1 == a1 &&
                                             x.A2 == a2 &&
                                             x.A3 == a3 &&
                                             x.A4 == a4 &&
                                             x.A5 == a5 &&
                                             (int)x.Side == side);
        }
    }
}
