/*
 * Categories with display labels in Description attributes; the values are explicit and jump from
 * 3 to 11, so integer casts cannot assume a contiguous range.
 */
using System.ComponentModel;

namespace Sage.PL.FK.Api.Interfaces.Enums
{
    public enum EDPCategory
    {
        [Description("Rejestry VAT")]
        Registry = 1,
        [Description("Dokumenty")]
        Document = 2,
        [Description("Rozrachunki")]
        Settlement = 3,
        [Description("Deklaracje")]
        Declaration = 11
    }
}
