/*
 * Numbering templates: by year is 0, by month is 1.
 */
namespace Sage.PL.FK.Api.BusinessLayer.Enums
{
    public enum NumberingTemplateType
    {
        byYear = 0,
        byMonth = 1
    }
}
