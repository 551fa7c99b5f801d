/*
 * A correction to a plan's cost, tied to one record of a parent document in a year. The
 * constructor is private and every property is init-only, so New is the only way to build one
 * outside the class. A correction's values cannot change afterwards.
 */
using System;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel.Utils;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class BillingPlanCorrectionDocument : BillingPlanDocument
    {
        private BillingPlanCorrectionDocument()
        {
        }

        public static BillingPlanCorrectionDocument New(int parentDocumentId, int recordId, short yearId, Money cost, DocumentSide side, DocumentAccount account, DateTime date, string description)
            => new BillingPlanCorrectionDocument { ParentDocumentId = parentDocumentId, DocumentRecordId = recordId, DocumentYearId = yearId, Cost = cost, DocumentSide = side, DocumentAccount = account, MonthAndYear = date, Description = description };
    }
}
