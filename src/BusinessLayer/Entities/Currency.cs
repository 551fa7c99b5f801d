/*
 * A currency dictionary entry with an id, a symbol and a name.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class Currency
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Name { get; set; }
    }
}
