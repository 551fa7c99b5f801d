/*
 * Looks up declaration patterns: all of them, the pattern id for a type and period string, and a
 * field's type or DTO within a pattern. It also maps an index to a DeclarationType;
 * ConvertDeclarationField converts a field number according to toSave.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;
using Sage.PL.FK.Api.BusinessLayer.Enums;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IDeclarationPatternsRepository
    {
        IEnumerable<DeclarationPatternDTO> GetAll();
        int DeclarationPatternIdForPeriod(DeclarationType declarationType, string period);
        DeclarationFieldType GetDeclarationFieldType(int DeclarationPatternId, int fieldNo);
        int ConvertDeclarationField(int fieldNo, bool toSave);
        DeclarationPatternFieldDTO GetDeclarationField(int DeclarationPatternId, int fieldNo);
        DeclarationType GetDeclarationType(int idx);
    }
}
