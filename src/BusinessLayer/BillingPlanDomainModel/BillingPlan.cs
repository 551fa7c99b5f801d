/*
 * Holds one plan: its id, creation document, installment periods, correction documents and
 * confirmation flag. The constructor copies the given sequences into lists the plan owns. After
 * construction, only the corrections can change, through
 * AddAndSetValueOfCorrectionDocumentWithoutValidation. GetSimpleSnapshot hands out fresh copies of
 * both lists, and RestoreFromSimpleBillingPlanSnapshot builds a new plan from a snapshot.
 * IsPersisted starts false in every new or restored plan and becomes true only through
 * SetAsPersisted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class BillingPlan
    {
        /// <summary>
        /// Year cost schemas (1 = 4xx, 2 = 5xx, 3 = both) that give 4xx records parallel records.
        /// </summary>
        public static IReadOnlyCollection<short> CostSchemaIdsForAutomaticAccounts { get; } = Array.AsReadOnly(new short[] { 3 });

        private readonly BillingPlanCreationDocument creationDocument;
        private readonly List<BillingPlanCorrectionDocument> correctionDocuments;
        private readonly List<BillingPlanInstallmentPeriod> installmentPeriods;
        private readonly bool isConfirmed;

        public BillingPlan(BillingPlanId billingPlanId, BillingPlanCreationDocument creationDocument, IEnumerable<BillingPlanInstallmentPeriod> installmentPeriods, IEnumerable<BillingPlanCorrectionDocument> correctionDocuments, bool isConfirmed)
        {
            BillingPlanId = billingPlanId;
            this.creationDocument = creationDocument;
            // ToList enumerates each sequence once and keeps a private copy; Program passes a lazy
            // Select, which would otherwise be re-run on every read.
            this.installmentPeriods = installmentPeriods.ToList();
            this.correctionDocuments = correctionDocuments.ToList();
            this.isConfirmed = isConfirmed;
        }

        public BillingPlanId BillingPlanId { get; }

        public DocumentSide BillingPlanCreationDocumentSide => creationDocument.DocumentSide;

        /// <summary>
        /// Stored already: save with UpdateBillingPlan, not Create.
        /// </summary>
        public bool IsPersisted { get; private set; }

        /// <summary>
        /// The flag is one-way; nothing in the class sets it back to false.
        /// </summary>
        public void SetAsPersisted() => IsPersisted = true;

        /// <summary>
        /// With replaceExisting, a correction of the same document record is replaced.
        /// </summary>
        public void AddAndSetValueOfCorrectionDocumentWithoutValidation(BillingPlanCorrectionDocument correction, bool replaceExisting)
        {
            // A correction is matched on parent document, year and record id together, so a
            // correction for record 2 of document 10 in year 1 replaces only earlier ones with all
            // three values equal.
            if (replaceExisting)
            {
                correctionDocuments.RemoveAll(x => x.ParentDocumentId == correction.ParentDocumentId && x.DocumentYearId == correction.DocumentYearId && x.DocumentRecordId == correction.DocumentRecordId);
            }
            // Without replaceExisting, a correction for the same record is appended beside the
            // earlier ones.
            correctionDocuments.Add(correction);
        }

        /// <summary>
        /// The snapshot gets new lists, so adding to them leaves the plan unchanged, but the
        /// document and period objects are shared.
        /// </summary>
        public SimpleBillingPlanSnapshot GetSimpleSnapshot()
            => new SimpleBillingPlanSnapshot(BillingPlanId, creationDocument, correctionDocuments.ToList(), installmentPeriods.ToList(), isConfirmed);

        /// <summary>
        /// The snapshot carries no IsPersisted, so the restored plan reports false until
        /// SetAsPersisted is called.
        /// </summary>
        public static BillingPlan RestoreFromSimpleBillingPlanSnapshot(SimpleBillingPlanSnapshot s)
            => new BillingPlan(s.BillingPlanBillingPlanId, s.BillingPlanCreationDocument, s.InstallmentPeriods, s.CorrectionDocuments, s.IsConfirmed);

        public class SimpleBillingPlanSnapshot
        {
            /// <summary>
            /// Unlike the plan's constructor, the snapshot keeps the lists it is given without
            /// copying them.
            /// </summary>
            public SimpleBillingPlanSnapshot(BillingPlanId billingPlanId, BillingPlanCreationDocument creationDocument, IList<BillingPlanCorrectionDocument> correctionDocuments, IList<BillingPlanInstallmentPeriod> installmentPeriods, bool isConfirmed)
            {
                BillingPlanBillingPlanId = billingPlanId;
                BillingPlanCreationDocument = creationDocument;
                CorrectionDocuments = correctionDocuments;
                InstallmentPeriods = installmentPeriods;
                IsConfirmed = isConfirmed;
            }

            public BillingPlanId BillingPlanBillingPlanId { get; }
            public BillingPlanCreationDocument BillingPlanCreationDocument { get; }
            public IList<BillingPlanCorrectionDocument> CorrectionDocuments { get; }
            public IList<BillingPlanInstallmentPeriod> InstallmentPeriods { get; }
            public bool IsConfirmed { get; }
        }
    }
}
