/*
 * A declaration pattern: its id, type, name, the pattern text and its begin date.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class DeclarationPatternDTO
    {
        public int PatternId { get; set; }
        public int DeclarationType { get; set; }
        public string Name { get; set; }
        public string Pattern { get; set; }
        public System.DateTime BeginDate { get; set; }
    }
}
