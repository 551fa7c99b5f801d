/*
 * Builds a billing-plan preview for a range of months as a flat list of rows that together
 * describe an account tree. It loads two kinds of plan documents and their installments from the
 * database. It then recursively groups the documents by the synthetic account and up to five
 * sub-levels, emitting a header row for each non-zero account segment plus that segment's
 * children. Each document becomes a leaf row whose monthly "Wn" and "Ma" fields come from its
 * installments and whose closing balances are derived from its opening ones. Grouping runs in
 * parallel into a concurrent bag, so the returned order is not fixed; each row carries
 * ParentAccountNumber and AccountFullNumber to place it.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
    using Sage.PL.FK.Api.BusinessLayer.Entities.RMK;
    using Sage.PL.FK.Api.BusinessLayer.Enums;
    using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
    using Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal;

    public class BillingPlanPreviewRecordsRepository : IBillingPlanPreviewRecordsRepository
    {
        /// <summary>
        /// Grouping levels in tree order: each entry pairs the account segment a level groups by
        /// with the name shown on that level's header row. CreateSubNodes uses the list index as
        /// its depth.
        /// </summary>
        private static readonly List<(Func<BillingPlanTreeDocBase, int> groupingStep, Func<BillingPlanTreeDocBase, string> nameSelector)> selectors =
            new List<(Func<BillingPlanTreeDocBase, int>, Func<BillingPlanTreeDocBase, string>)>
            {
                (x => x.Synt, x => x.SyntName),
                (x => x.Lvl1, x => x.NameLvl1),
                (x => x.Lvl2, x => x.NameLvl2),
                (x => x.Lvl3, x => x.NameLvl3),
                (x => x.Lvl4, x => x.NameLvl4),
                (x => x.Lvl5, x => x.NameLvl5),
            };


        /// <summary>
        /// The first and last elements of months bound every query, so months is expected in
        /// ascending order; an empty sequence makes First throw.
        /// </summary>
        public IEnumerable<BillingPlanRecord> GetAllFor(IEnumerable<System.DateTime> months)
        {

            var startDate = months.First();
            var endDate = months.Last();
            using (var context = new RmkDbContext())
            {
                var tree = new List<BillingPlanTreeDocBase>();
                var installments = new List<BillingPlanPreviewInstallmentBase>();
                // Dates are written into the SQL text as yyyyMMdd. Both document kinds go into one
                // list and are told apart later by runtime type.
                tree.AddRange(
                    context.BillingPlanPreviewDocDbos
                    .SqlQuery(string.Format(SqlResources.BillingPlanPreviewDocs, startDate.ToString("yyyyMMdd"), endDate.ToString("yyyyMMdd"))).
                    AsNoTracking().ToList());
                // Installments use the same inclusive range as the documents.
                installments.AddRange(
                     context.BillingPlanPreviewInstallmentDbos.
                     AsNoTracking().
                     Where(x => x.Date >= startDate && x.Date <= endDate).ToList());
                tree.AddRange(
                    context.BillingPlanPreviewsWithoutCreationDocDbos
                    .SqlQuery(string.Format(SqlResources.BillingPlanPreviewsWithoutDocs, startDate.ToString("yyyyMMdd"), endDate.ToString("yyyyMMdd")))
                    .AsNoTracking().ToList());
                installments.AddRange(
                     context.BillingPlanPreviewInstallmentWithoutCreationDocDbos.
                     AsNoTracking().
                     Where(x => x.Date >= startDate && x.Date <= endDate).ToList());
                // All four queries are materialized with ToList inside the using block, so the
                // deferred mapping that runs when the caller enumerates does not touch the
                // disposed context.
                return this.MapToDocumentRecordsTree(tree, installments, months);
            }

        }

        private IEnumerable<BillingPlanRecord> MapToDocumentRecordsTree(List<BillingPlanTreeDocBase> input, IEnumerable<BillingPlanPreviewInstallmentBase> columns, IEnumerable<System.DateTime> months)
        {
            return CreateSubNodes(input, columns, months);
        }

        /// <summary>
        /// Recursive step: parentNumber is the hyphenated full number of the enclosing header (null
        /// at the top) and selectorIndex picks the level in selectors to group by.
        /// </summary>
        private static IEnumerable<BillingPlanRecord> CreateSubNodes(IEnumerable<BillingPlanTreeDocBase> input, IEnumerable<BillingPlanPreviewInstallmentBase> columns, IEnumerable<System.DateTime> months, string parentNumber = null, int selectorIndex = 0)
        {
            var result = new ConcurrentBag<IEnumerable<BillingPlanRecord>>();

            // Past the last level (Lvl5) there is nothing left to split on, so every document in
            // the group is mapped as a leaf under the current parent.
            if (selectorIndex >= selectors.Count)
            {
                foreach (var records in input
                    .GroupBy(selectors[selectors.Count - 1].groupingStep))
                {
                    var bilingAndPlanningRecordsAsParallel =
                        records
                        .AsParallel()
                        .Select(
                            x => MapDynamicFromDboBase(parentNumber, x, columns, months));
                    result.Add(bilingAndPlanningRecordsAsParallel);
                }

                return result.SelectMany(x => x);
            }

            // Each group at this level is handled on its own thread; all items in a group share
            // the same key, so the first item is enough to read it.
            System.Threading.Tasks.Parallel.ForEach(input.GroupBy(selectors[selectorIndex].groupingStep), (item) =>
            {
                var first = item.First();

                var itemIndex = selectors[selectorIndex].groupingStep(first);
                // A zero segment means these documents have no account at this depth; they become
                // leaves under the current parent and deeper levels are not examined for them.
                if (itemIndex == 0)
                {
                    var bilingAndPlanningRecordsAsParallel =
                        item
                        .AsParallel()
                        .Select(
                            x => MapDynamicFromDboBase(parentNumber, x, columns, months));
                    result.Add(bilingAndPlanningRecordsAsParallel);
                    return;
                }

                // Top-level numbers are padded to three digits, deeper ones are not: Synt 5 then
                // Lvl1 12 gives "005" and then the full number "005-12".
                var accountNumber = string.IsNullOrEmpty(parentNumber) ? selectors[selectorIndex].groupingStep(first).ToString("D3") : selectors[selectorIndex].groupingStep(first).ToString();
                // Header row carries only the account fields; every document and amount field is
                // null.
                var dummyRecordMonthsParents = new BillingPlanRecord()
                {
                    AccountFullNumber = string.IsNullOrEmpty(parentNumber) ? accountNumber : parentNumber + "-" + accountNumber,
                    AccountNumber = accountNumber,
                    ParentAccountNumber = parentNumber,
                    Account = accountNumber + ": " + selectors[selectorIndex].nameSelector(first),
                    DocumentName = null,
                    DocumentId = null,
                    RecordId = null,
                    DocumentYearId = null,
                    RecordDescription = null,
                    Amount = null,
                    Correction = null,
                    IsBilled = null,
                    HaveBO = null,
                    DueBO = null,
                    HaveBZ = null,
                    DueBZ = null,
                    PlanHaveBZ = null,
                    PlanDueBZ = null,
                    Side = null,
                    IsConfirmed = null,
                    DocumentDate = null,
                    Id = null,
                };

                // Empty Wn and Ma fields for each month give headers the same dynamic columns that
                // ApplyAdditionalColumns gives leaf rows.
                foreach (var month in months)
                {
                    dummyRecordMonthsParents.AddAdditionalField("Wn " + month.ToString("yyyy-MM"), null);
                    dummyRecordMonthsParents.AddAdditionalField("Ma " + month.ToString("yyyy-MM"), null);
                }

                // Header and subtree go into the bag as separate entries, and the bag does not
                // keep them in sequence.
                result.Add(new List<BillingPlanRecord>() { dummyRecordMonthsParents });
                result.Add(CreateSubNodes(item, columns, months, (string.IsNullOrEmpty(parentNumber) ? accountNumber : parentNumber + "-" + accountNumber), selectorIndex + 1));
            });

            // Leaf mappings are deferred parallel queries, so they run only when the caller
            // enumerates this result.
            return result.SelectMany(x => x);
        }

        /// <summary>
        /// Chooses the overload by runtime type; anything that is not a BillingPlanPreviewDocDbo
        /// goes to the without-creation overload.
        /// </summary>
        private static BillingPlanRecord MapDynamicFromDboBase(string parentNumber, BillingPlanTreeDocBase x, IEnumerable<BillingPlanPreviewInstallmentBase> columns, IEnumerable<DateTime> months)
        {
            if (x is BillingPlanPreviewDocDbo)
            {
                return MapDynamicFromDbo(parentNumber, x as BillingPlanPreviewDocDbo, columns, months);
            }

            return MapDynamicFromDbo(parentNumber, x as BillingPlanPreviewWithoutCreationDocDbo, columns, months);
        }

        private static BillingPlanRecord MapDynamicFromDbo(string parentNumber, BillingPlanPreviewDocDbo docDbo, IEnumerable<BillingPlanPreviewInstallmentBase> columns, IEnumerable<DateTime> months)
        {
            // The "d" prefix keeps these full numbers distinct from without-creation rows, which
            // use the bare Id. The record's Side is the opposite of the document's, and only the
            // opening balance on the document's own side is copied; the other side gets the
            // default value.
            var record = new BillingPlanRecord
            {
                AccountFullNumber = $"d{docDbo.Id}",
                AccountNumber = null,
                ParentAccountNumber = parentNumber,
                RecordDescription = docDbo.DocumentDescription,
                Account = docDbo.Evidence,
                DocShortcut = docDbo.DocShortcut,
                DocumentName = docDbo.DucumentName,
                DocumentId = docDbo.dokTworzId,
                RecordId = docDbo.zapisTworzIdDlaRozliczen,
                DocumentYearId = docDbo.dokTworzRokId,
                Amount = (decimal)docDbo.Amount,
                Correction = (decimal?)docDbo.CorrectionCost,
                IsBilled = docDbo.IsBilled,
                HaveBO = (decimal?)(docDbo.Side == DocumentSideEnum.Have ? docDbo.HaveBO : default),
                DueBO = (decimal?)(docDbo.Side == DocumentSideEnum.Due ? docDbo.DueBO : default),
                Side = docDbo.Side == DocumentSideEnum.Have ? new BusinessLayer.BillingPlanDomainModel.DocumentSide(DocumentSideEnum.Due) : new BusinessLayer.BillingPlanDomainModel.DocumentSide(DocumentSideEnum.Have),
                IsConfirmed = docDbo.State != 0,
                DocumentDate = docDbo.DocumentDate,
                Id = docDbo.Id.ToString(),
                DimensioningStatus = (BillingPlanDimensioningStatus)docDbo.DimensioningStatus
            };
            var firstMonth = months.Min();
            var lastMonth = months.Max();
            // Only installments of the matching type whose Id equals the document Id and whose
            // date lies between the earliest and latest month count.
            var columnsWithinYear =
            columns
                .Where(x => x is RMK_BillingPlanPreviewInstallmentDbo && (x as RMK_BillingPlanPreviewInstallmentDbo).Id == docDbo.Id && x.Date <= lastMonth && x.Date >= firstMonth)
                .ToList();

            ApplyAdditionalColumns(months, record, columnsWithinYear);
            return record;
        }

        private static BillingPlanRecord MapDynamicFromDbo(string parentNumber, BillingPlanPreviewWithoutCreationDocDbo docDbo, IEnumerable<BillingPlanPreviewInstallmentBase> columns, IEnumerable<DateTime> months)
        {
            // Rows without a creation document have no document or record ids; their description
            // is shown as DocumentName.
            var record = new BillingPlanRecord
            {
                AccountFullNumber = $"{docDbo.Id.ToString()}",
                AccountNumber = null,
                ParentAccountNumber = parentNumber,
                RecordDescription = null,
                Account = null,
                DocumentName = docDbo.Description,
                DocumentId = null,
                RecordId = null,
                DocumentYearId = null,
                Amount = (decimal)docDbo.Amount,
                Correction = (decimal?)docDbo.CorrectionCost,
                IsBilled = docDbo.IsBilled,
                HaveBO = (decimal?)(docDbo.Side == DocumentSideEnum.Have ? docDbo.HaveBO : default),
                DueBO = (decimal?)(docDbo.Side == DocumentSideEnum.Due ? docDbo.DueBO : default),
                Side = docDbo.Side == DocumentSideEnum.Have ? new BusinessLayer.BillingPlanDomainModel.DocumentSide(DocumentSideEnum.Due) : new BusinessLayer.BillingPlanDomainModel.DocumentSide(DocumentSideEnum.Have),
                IsConfirmed = docDbo.State != 0,
                DocumentDate = docDbo.DocumentDate,
                Id = docDbo.Id.ToString(),
                DimensioningStatus = (BillingPlanDimensioningStatus)docDbo.DimensioningStatus
            };
            var firstMonth = months.Min();
            var lastMonth = months.Max();
            // These installments link to the plan through BillingPlanId rather than Id.
            var columnsWithinYear =
            columns
                .Where(x => (x is RMK_BillingPlanPreviewInstallmentWithoutCreationDocDbo && (x as RMK_BillingPlanPreviewInstallmentWithoutCreationDocDbo)?.BillingPlanId == docDbo.Id && x.Date <= lastMonth && x.Date >= firstMonth))
                .ToList();

            ApplyAdditionalColumns(months, record, columnsWithinYear);
            return record;
        }

        /// <summary>
        /// Writes one Wn (Due) and one Ma (Have) field per month and derives the four closing
        /// values from the opening balances.
        /// </summary>
        private static void ApplyAdditionalColumns(IEnumerable<DateTime> months, BillingPlanRecord r, List<BillingPlanPreviewInstallmentBase> columnsWithinYear)
        {
            // haveLeft and dueLeft track what remains after billed installments only, while
            // planHaveLeft and planDueLeft track what remains after all planned installments. For
            // example, HaveBO 1200 with Have installments of 100 billed and 100 unbilled gives
            // haveLeft 1100 and planHaveLeft 1000.
            var haveLeft = (r.HaveBO ?? default);
            var dueLeft = (r.DueBO ?? default);
            var planHaveLeft = (r.HaveBO ?? default);
            var planDueLeft = (r.DueBO ?? default);
            // Corrections are summed over every month and both sides, and the same total is later
            // added to both the Due and the Have closing values.
            var corrections = columnsWithinYear.Where(x => x.IsCorrection).Sum(x => (decimal)x.Cost);
            foreach (var month in months)
            {
                // Only the first non-correction installment per side whose date equals the month
                // value exactly is used; any other installment on that date is ignored.
                var due = columnsWithinYear.FirstOrDefault(x => x.Side == DocumentSideEnum.Due && x.Date == month && x.IsCorrection == false);
                var have = columnsWithinYear.FirstOrDefault(x => x.Side == DocumentSideEnum.Have && x.Date == month && x.IsCorrection == false);
                if (due != null)
                {
                    r.AddAdditionalField("Wn " + month.ToString("yyyy-MM"), new BusinessLayer.Models.BillingInstallmentCost { Cost = (decimal)due.Cost, IsBilled = due.IsBilled, BillingDocumentId = due.BillingDocumentId, BillingDocumentYearId = due.BillingDocumentYearId == null ? default : (int?)due.BillingDocumentYearId });
                    // Planned remainder drops by every installment, the billed remainder only by
                    // billed ones.
                    planDueLeft -= (decimal)(due.Cost ?? 0);
                    dueLeft -= due.IsBilled ? (decimal)(due.Cost ?? 0) : 0;
                }
                else
                {
                    r.AddAdditionalField("Wn " + month.ToString("yyyy-MM"), null);
                }

                if (have != null)
                {
                    r.AddAdditionalField("Ma " + month.ToString("yyyy-MM"), new BusinessLayer.Models.BillingInstallmentCost { Cost = (decimal)have.Cost, IsBilled = have.IsBilled, BillingDocumentId = have.BillingDocumentId, BillingDocumentYearId = have.BillingDocumentYearId == null ? default : (int?)have.BillingDocumentYearId });
                    planHaveLeft -= (decimal)(have.Cost ?? 0);
                    haveLeft -= have.IsBilled ? (decimal)(have.Cost ?? 0) : 0;
                }
                else
                {
                    r.AddAdditionalField("Ma " + month.ToString("yyyy-MM"), null);
                }
            }

            // A missing or zero opening balance is copied through unchanged, with no corrections
            // added. Otherwise, for example, DueBO 1000, Due installments of 300 billed and 200
            // unbilled, and corrections 50 give DueBZ 750 and PlanDueBZ 550.
            if (r.DueBO == null || r.DueBO == 0)
            {
                r.DueBZ = r.PlanDueBZ = r.DueBO;
            }
            else
            {
                r.DueBZ = dueLeft + corrections;
                r.PlanDueBZ = planDueLeft + corrections;
            }

            // Same rule for the Have side, using haveLeft and planHaveLeft.
            if (r.HaveBO == null || r.HaveBO == 0)
            {
                r.PlanHaveBZ = r.HaveBZ = r.HaveBO;
            }
            else
            {
                r.HaveBZ = haveLeft + corrections;
                r.PlanHaveBZ = planHaveLeft + corrections;
            }
        }
    }
}
