/*
 * Declaration kinds, each with display text in a System.ComponentModel Description attribute. Real
 * kinds use 101 to 103, while 998 and 999 stand for unknown and undefined.
 */
using System.ComponentModel;

namespace Sage.PL.FK.Api.BusinessLayer.Enums
{
    public enum DeclarationType
    {
        [Description("JPK")]
        Declaration_IJPK = 101,
        [Description("CIT-8")]
        Declaration_CIT8 = 102,
        [Description("CIT-10")]
        Declaration_CIT10 = 103,
        [Description("Nieznana")]
        Unknown = 998,
        [Description("Nieokreślona")]
        UNDEFINED = 999
    }
}
