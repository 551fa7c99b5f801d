/*
 * Checks the fixed list of EDP exception categories and the mapping between category values and
 * declaration types, with no database seeding.
 */
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Sage.PL.FK.Api.DAL.Repositories;
using System.Linq;
using Xunit;
using EDPCategory = Sage.PL.FK.Api.Interfaces.Enums.EDPCategory;

namespace Sage.PL.FK.Api.DAL.Tests
{
    public class EDPCategoriesRepositoryTests
    {
        private readonly EDPCategoriesRepository repository = new EDPCategoriesRepository();

        [Fact]
        public void AllCategories_ListDeclarationsByNameThenOtherCategoriesWithoutTheDeclarationOne()
        {
            var categories = repository.GetAllEDPExceptionCategory();

            // Declaration categories, ids 1101 to 1103, come first by name, so 'CIT-10' precedes
            // 'CIT-8' because '1' sorts before '8'. The other categories follow, also by name.
            Assert.Equal(new[] { "CIT-10", "CIT-8", "JPK", "Dokumenty", "Rejestry VAT", "Rozrachunki" }, categories.Select(x => x.Name));
            Assert.Equal(new[] { 1103, 1102, 1101, 2, 1, 3 }, categories.Select(x => x.Id));
        }

        [Fact]
        public void CategoryValues_AboveTheOffsetAreDeclarations()
        {
            // 1101 to 1103 are declarations: 1102 maps to CIT-8 and CIT-10 back to 1103. 3 is a
            // Settlement category with an Unknown declaration type, and Unknown maps to 0.
            Assert.Equal(DeclarationType.Declaration_CIT8, repository.GetDeclarationTypeCategory(1102));
            Assert.Equal(DeclarationType.Unknown, repository.GetDeclarationTypeCategory(3));
            Assert.Equal(EDPCategory.Declaration, repository.GetEDPCategoryFromValue(1101));
            Assert.Equal(EDPCategory.Settlement, repository.GetEDPCategoryFromValue(3));
            Assert.Equal(1103, repository.GetCategoryFromDeclarationType(DeclarationType.Declaration_CIT10));
            Assert.Equal(0, repository.GetCategoryFromDeclarationType(DeclarationType.Unknown));
        }
    }
}
