/*
 * Lists marker definitions from FK.AMXTFK for four groups, one method each. The queries differ
 * only in the super value (110, 101, 200 or 100); each keeps rows with subtyp above 0, maps subtyp
 * to Id and kod to Name, and opens its own context.
 */
namespace Sage.PL.FK.Api.DAL.Repositories
{
    using Sage.PL.FK.Api.BusinessLayer.Entities;
    using Sage.PL.FK.Api.Interfaces;
    using Sage.PL.FK.Api.Interfaces.Repositories;
    using System.Collections.Generic;
    using System.Linq;

    public class MarkerRepository: IMarkerRepository
    {
        public List<Marker> GetAllContractorMarkers()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                // Active is true when the bit with value 128 in flag is set; IIF yields 0 or 1 and
                // CONVERT to BIT lets it map to a bool.
                return context.Database.SqlQuery<Marker>("SELECT CONVERT(INT, [subtyp]) as 'Id', [kod] as 'Name', CONVERT(BIT, IIF(([flag] & 128) = 0, 0, 1)) as 'Active' FROM [FK].[AMXTFK] WHERE[super] = 110 AND [subtyp] > 0").ToList();
            }
        }

        public List<Marker> GetAllRegisterMarkers()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database.SqlQuery<Marker>("SELECT CONVERT(INT, [subtyp]) as 'Id', [kod] as 'Name', CONVERT(BIT, IIF(([flag] & 128) = 0, 0, 1)) as 'Active' FROM [FK].[AMXTFK] WHERE[super] = 101 AND [subtyp] > 0").ToList();
            }
        }

        public List<Marker> GetAllSettlementMarkers()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database.SqlQuery<Marker>("SELECT CONVERT(INT, [subtyp]) as 'Id', [kod] as 'Name', CONVERT(BIT, IIF(([flag] & 128) = 0, 0, 1)) as 'Active' FROM [FK].[AMXTFK] WHERE[super] = 200 AND [subtyp] > 0").ToList();
            }
        }

        public List<Marker> GetAllDocumentMarkers()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database.SqlQuery<Marker>("SELECT CONVERT(INT, [subtyp]) as 'Id', [kod] as 'Name', CONVERT(BIT, IIF(([flag] & 128) = 0, 0, 1)) as 'Active' FROM [FK].[AMXTFK] WHERE[super] = 100 AND [subtyp] > 0").ToList();
            }
        }
    }
}
