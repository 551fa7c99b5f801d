/*
 * Same row shape, but the document id, record id and amount may be null.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanCreationDocWithAccountDbo : BillingPlanCreationDocBase
    {
        public int? DocumentId { get; set; }
        public int? RecordId { get; set; }
        public double? Amount { get; set; }
    }
}
