/*
 * Holds a double amount, a date and a description.
 */
using System;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanDataDbo
    {
        public double Amount { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
    }
}
