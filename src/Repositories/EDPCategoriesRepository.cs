/*
 * Builds one list of id and name pairs from the DeclarationType and EDPCategory enums, and maps
 * such ids back to enums. Declaration ids are shifted by a fixed offset so they stay above EDP
 * category ids in the shared id space. GetDeclarationTypeCategory, GetEDPCategoryFromValue and
 * GetCategoryFromDeclarationType decode or encode that shift. The class keeps no state beyond its
 * two constants.
 */
using Sage.PL.Common.Tools;
using Sage.PL.FK.Api.DAL;
using Sage.PL.FK.Api.Interfaces.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using Sage.PL.FK.Api.Interfaces.DTO;
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.BusinessLayer.Enums;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class EDPCategoriesRepository: IEDPCategoriesRepository
    {
        /// <summary>
        /// Added to each DeclarationType value to form its list id; for example, declaration value
        /// 5 becomes id 1005.
        /// </summary>
        private readonly int declaratrionOffset = 1000;
        /// <summary>
        /// Declaration values at or above this limit are left out, except Declaration_IJPK,
        /// Declaration_CIT8 and Declaration_CIT10.
        /// </summary>
        private readonly int mainDeclarationLimit = 100;

        public List<KeyValueDTO> GetAllEDPExceptionCategory()
        {
            var declarationDTOs = new List<KeyValueDTO>();
            foreach (int select in Enum.GetValues(typeof(BusinessLayer.Enums.DeclarationType)))
            {
                if (select >= mainDeclarationLimit && select != (int)DeclarationType.Declaration_IJPK && select != (int)DeclarationType.Declaration_CIT8 && select != (int)DeclarationType.Declaration_CIT10)
                {
                    continue;
                }
                declarationDTOs.Add(new KeyValueDTO() { Id = select + declaratrionOffset, Name = ((DeclarationType)Enum.ToObject(typeof(DeclarationType), select)).GetDescription() });
            }

            // Declarations are sorted by name on their own, then the separately sorted EDP
            // categories are appended, so the combined list is ordered in two blocks rather than
            // as a whole.
            var dtoSortedByName = declarationDTOs.OrderBy(x => x.Name).ToList();


            var edpDTOs = new List<KeyValueDTO>();
            foreach (int select in Enum.GetValues(typeof(Interfaces.Enums.EDPCategory)))
            {

                // The generic Declaration category is skipped because each declaration type
                // already appears with its own offset id.
                if (select == (int)Interfaces.Enums.EDPCategory.Declaration)
                {
                    continue; //DECLARATION CATEGORY SHOULD BE PROCESSED BY SEPERATE MENHOD
                }
                edpDTOs.Add(new KeyValueDTO() { Id = select, Name = ((Interfaces.Enums.EDPCategory)Enum.ToObject(typeof(Interfaces.Enums.EDPCategory), select)).GetDescription() });
            }

            var sortedEDPDtos = edpDTOs.OrderBy(x => x.Name).ToList();

            dtoSortedByName.AddRange(sortedEDPDtos.ToList());

            return dtoSortedByName;
        }

        public DeclarationType GetDeclarationTypeCategory(int value)
        {

            // The test is strict, so exactly 1000 maps to Unknown; for example, 1005 becomes
            // (DeclarationType)5, and the enum cast does not check that 5 is defined.
            if (value > declaratrionOffset)
            {
                value -= declaratrionOffset;
                return (DeclarationType)value;
            }
            return DeclarationType.Unknown;
        }

        public Interfaces.Enums.EDPCategory GetEDPCategoryFromValue(int value)
        {
            //don't need to worry declaration ids because everything above declaratrionOffset should be declarations, thus we just process them as such.
            if (value > declaratrionOffset)
            {
                return Interfaces.Enums.EDPCategory.Declaration;
            }
            // Values up to and including 1000 are cast directly, with no check that the value is a
            // defined EDPCategory.
            return (Interfaces.Enums.EDPCategory) value;
        }

        public int GetCategoryFromDeclarationType(DeclarationType type)
        {
            // Unknown maps to 0 instead of to 1000 plus its enum value.
            if(type == DeclarationType.Unknown)
            {
                return 0;
            }
            return (int)type + declaratrionOffset;
        }
    }
}
