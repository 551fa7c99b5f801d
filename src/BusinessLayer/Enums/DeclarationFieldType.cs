/*
 * Declaration field types; Unknown is -1, and the others run from 0 to 2.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Enums
{
    public enum DeclarationFieldType
    {
        Unknown = -1,
        Number = 0,
        Text = 1,
        Date = 2
    }
}
