/*
 * A field of a declaration pattern: its id, owning pattern, number, type, attribute and macro.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class DeclarationPatternFieldDTO
    {
        public int Id { get; set; }
        public int DeclarationPatternId { get; set; }
        public int Number { get; set; }
        public int Type { get; set; }
        public string Attribute { get; set; }
        public string Macro { get; set; }
    }
}
