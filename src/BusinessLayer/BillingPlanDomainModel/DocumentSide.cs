/*
 * Wraps one DocumentSideEnum value, set in the constructor and never changed.
 */
namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class DocumentSide
    {
        public DocumentSide(DocumentSideEnum documentSideValue) => DocumentSideValue = documentSideValue;

        public DocumentSideEnum DocumentSideValue { get; }
    }
}
