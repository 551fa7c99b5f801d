/*
 * An exception type that adds no members of its own to Exception.
 */
using System;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class BusinessException : Exception
    {
    }
}
