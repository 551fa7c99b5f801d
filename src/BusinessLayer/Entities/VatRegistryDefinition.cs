/*
 * A VAT registry definition: id, name, kind, type and a conditional flag.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Entities
{
    public class VatRegistryDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int RegistryKind { get; set; }
        public int RegistryType { get; set; }
        public bool Conditional { get; set; }
    }
}
