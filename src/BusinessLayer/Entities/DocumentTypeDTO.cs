/*
 * A document type: id, code, value, template and type; Program bills with code "PK".
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class DocumentTypeDTO
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Value { get; set; }
        public int DocumentTemplate { get; set; }
        public int DocumentType { get; set; }
    }
}
