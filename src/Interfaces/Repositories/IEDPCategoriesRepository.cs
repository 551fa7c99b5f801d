/*
 * Converts integer category values to the EDPCategory enum and to DeclarationType and back, and
 * lists the categories as key–value pairs.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;
using Sage.PL.FK.Api.BusinessLayer.Enums;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IEDPCategoriesRepository
    {
        List<KeyValueDTO> GetAllEDPExceptionCategory();
        DeclarationType GetDeclarationTypeCategory(int value);
        Enums.EDPCategory GetEDPCategoryFromValue(int value);
        int GetCategoryFromDeclarationType(DeclarationType type);
    }
}
