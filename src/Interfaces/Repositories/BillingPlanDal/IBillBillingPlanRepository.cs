/*
 * Bills one installment period for a list of billing plans, with a billing name and a chosen
 * document type, and returns a BillBillingPlanResult.
 */
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using System;
using System.Collections.Generic;
using Sage.PL.FK.Api.BusinessLayer.Entities;

namespace Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal
{
    public interface IBillBillingPlanRepository
    {
        BillBillingPlanResult BillInstallmentPeriod(List<BillingPlanId> billingPlanIds, DateTime installmentPeriod, string billingName, DocumentTypeDTO selectedDocumentType);
    }
}
