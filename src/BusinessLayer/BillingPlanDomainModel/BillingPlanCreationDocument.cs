/*
 * The document that starts a plan: the cost, side, account, month and description spread over its
 * installment periods. Built only through New; IsEmptyCreationDocument marks a plan whose ids are
 * 0, 0, 0.
 */
using System;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class BillingPlanCreationDocument : BillingPlanDocument
    {
        private BillingPlanCreationDocument()
        {
        }

        /// <summary>
        /// True for a plan without a creation document; its ids are then 0.
        /// </summary>
        public bool IsEmptyCreationDocument { get; private init; }

        /// <summary>
        /// New does not check that the ids match isEmpty. Program pairs 0, 0, 0 with true, in line
        /// with BillingPlanId for a Guid-keyed plan.
        /// </summary>
        public static BillingPlanCreationDocument New(int parentDocumentId, int recordId, short yearId, Money cost, DocumentSide side, DocumentAccount account, DateTime date, string description, bool isEmpty)
            => new BillingPlanCreationDocument { ParentDocumentId = parentDocumentId, DocumentRecordId = recordId, DocumentYearId = yearId, Cost = cost, DocumentSide = side, DocumentAccount = account, MonthAndYear = date, Description = description, IsEmptyCreationDocument = isEmpty };
    }
}
