/*
 * Preview row keyed by an int Id; its dokTworz identifiers are nullable, so a row may lack them.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public class BillingPlanPreviewDocDbo : BillingPlanPreviewDocBase
    {
        public int Id { get; set; }
        public string DocumentDescription { get; set; }
        public string Evidence { get; set; }
        public string DocShortcut { get; set; }
        public string DucumentName { get; set; }
        public int? dokTworzId { get; set; }
        public short? dokTworzRokId { get; set; }
        public int? zapisTworzIdDlaRozliczen { get; set; }
    }
}
