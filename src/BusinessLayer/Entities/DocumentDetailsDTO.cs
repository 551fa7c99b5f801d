/*
 * Identifies a posted document by its document and year ids. It also holds the shortcut, evidence
 * number, name and document date.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class DocumentDetailsDTO
    {
        public int DocumentId { get; set; }
        public int YearId { get; set; }
        public string DocumentShortcut { get; set; }
        public int DocumentEvidenceNumber { get; set; }
        public string DocumentName { get; set; }
        public System.DateTime DocumentDate { get; set; }
    }
}
