/*
 * Creation-document row whose document id, record id and amount are non-nullable.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanCreationDocDbo : BillingPlanCreationDocBase
    {
        public int DocumentId { get; set; }
        public int RecordId { get; set; }
        public double Amount { get; set; }
    }
}
