/*
 * Reads declaration patterns and their fields with raw SQL through FkApiDbContext, mapping rows to
 * DTOs by column alias. Field lookups first pass the caller's field number through
 * ConvertDeclarationField to get the number as stored in nrpola. Each method opens and disposes
 * its own context. Lookups that find no row return 0, -1 or DeclarationType.UNDEFINED instead of
 * throwing.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.BusinessLayer.Enums;
using Sage.PL.FK.Api.Dal;
using Sage.PL.FK.Api.Interfaces.Repositories;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    /// <summary>
    /// Repozytorium deklaracji podatkowych
    /// </summary>
    public class DeclarationPatternsRepository : IDeclarationPatternsRepository
    {
        /// <summary>
        /// The aliases must match DeclarationPatternDTO property names, because SqlQuery maps
        /// columns by name; CONVERT to INT makes the id column fit an int property. Callers append
        /// WHERE and ORDER BY clauses to this text.
        /// </summary>
        private const string patternSql =
             @"SELECT
             CONVERT(INT, idx) AS PatternId
            ,typDekl AS DeclarationType
            ,nazwa AS Name
            ,wzor AS Pattern
            ,poczatek AS BeginDate
            FROM FK.DEKL";

        /// <summary>
        /// The same mapping rule applies for DeclarationPatternFieldDTO; callers append a WHERE
        /// clause.
        /// </summary>
        private const string fieldSql =
            @"SELECT 
            CONVERT(INT, id) AS Id
           ,IdDekl AS DeclarationPatternId
           ,nrpola AS Number
           ,typ AS Type
           ,atrybut AS Attribute
           ,makro AS Macro
           FROM fk.POLADEKL";

        /// <summary>
        /// Pobranie wszystkich wzorów deklaracji
        /// </summary>
        /// <returns>Lista wzorów deklaracji</returns>
        public IEnumerable<DeclarationPatternDTO> GetAll()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database.SqlQuery<DeclarationPatternDTO>(patternSql).ToList();
            }
        }

        
        /// <summary>
        /// Pobranie ID wzoru deklaracji dla podanego argumentu daty okresu = atrybut POCZATEK musi być mniejszy, ale najwyżej 
        /// najbliższy przekazanemu okresowi
        /// </summary>
        /// <param name="declarationType">Typ deklaracji</param>
        /// <param name="period">Okres deklaracji</param>
        /// <returns>Wartość pola IDX w aktualnym wzorze deklaracji na podstawie okresu</returns>
        public int DeclarationPatternIdForPeriod(DeclarationType declarationType, string period)
        {
            if (string.IsNullOrWhiteSpace(period))
                return 0;

            using (FkApiDbContext context = new FkApiDbContext())
            {
                // The period is expected as year and month joined by a dash. The dash is removed
                // and 01 appended, and style 112 parses the resulting yyyymmdd text as the first
                // day of that month. Sorting by start date descending makes FirstOrDefault pick
                // the latest pattern starting on or before that day.
                string sql = patternSql + $" WHERE typDekl={(int)declarationType} AND poczatek <= CONVERT(datetime, concat(replace(@period, '-', ''),'01'), 112) ORDER BY typDekl, poczatek DESC";
                DeclarationPatternDTO item = context.Database.SqlQuery<DeclarationPatternDTO>(sql, new SqlParameter("period", period)).FirstOrDefault();
                return item != null ? item.PatternId : 0;
            }
        }

        /// <summary>
        /// Pobranie typu pola deklaracji
        /// </summary>
        /// <param name="DeclarationPatternId">Id wzoru deklaracji</param>
        /// <param name="fieldNo">Numer pola w wzorze deklaracji</param>
        /// <returns>Typ pola deklaracji</returns>
        public DeclarationFieldType GetDeclarationFieldType(int DeclarationPatternId, int fieldNo)
        {
            var no = ConvertDeclarationField(fieldNo, true);
            using (FkApiDbContext context = new FkApiDbContext())
            {
                var item = context.Database.SqlQuery<DeclarationPatternFieldDTO>(fieldSql + $" WHERE IdDekl={DeclarationPatternId} AND nrpola={no}").FirstOrDefault();
                // When no field matches, -1 is cast to DeclarationFieldType.
                return (DeclarationFieldType)(item == null ? -1 : item.Type);
            }
        }

        private static int minFieldoNoDEKL = 1000;
        private static int minFieldoNoEXTDEKL = 5000; // zakres dla EXTDEKL

        /// <summary>
        /// When saving, numbers above 1000 pass through and smaller ones become fieldNo*10+1000, so
        /// field 25 is stored as 1250. When reading, numbers above 5000 or not divisible by 10 pass
        /// through; the others are reversed, so 1250 gives (1250-1000)/10 = 25. Zero or negative
        /// input gives 0 in both directions.
        /// </summary>
        public int ConvertDeclarationField(int fieldNo, bool toSave)
        {
            if (fieldNo <= 0)
                return 0;
            if (toSave)
            {
                // zapis
                return fieldNo > minFieldoNoDEKL 
                    ? fieldNo 
                    : (fieldNo * 10) + minFieldoNoDEKL;
            }
            // odczyt
            return (fieldNo > minFieldoNoEXTDEKL) || (fieldNo % 10 > 0)
                ? fieldNo
                : (fieldNo - minFieldoNoDEKL) / 10;
        }

        /// <summary>
        /// Pobranie pola deklaracji
        /// </summary>
        /// <param name="DeclarationPatternId">Id wzoru deklaracji</param>
        /// <param name="fieldNo">Numer pola w wzorze deklaracji</param>
        /// <returns>Pole deklaracji</returns>
        public DeclarationPatternFieldDTO GetDeclarationField(int DeclarationPatternId, int fieldNo)
        {
            var no = ConvertDeclarationField(fieldNo, true);
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database.SqlQuery<DeclarationPatternFieldDTO>(fieldSql + $" WHERE IdDekl={DeclarationPatternId} AND nrpola={no}").FirstOrDefault();
            }
        }

        public DeclarationType GetDeclarationType(int idx)
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Returns DeclarationType.UNDEFINED when no pattern has that idx.
                var item = context.Database.SqlQuery<DeclarationPatternDTO>(patternSql + $" WHERE idx={idx}").FirstOrDefault();
                return item != null ? (DeclarationType)item.DeclarationType : DeclarationType.UNDEFINED;
            }
        }

    }
}
