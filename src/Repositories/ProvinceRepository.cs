/*
 * Returns the active province elements, those with ElementKindId 36 and Active = 1, from
 * SSCommon.STElements, mapped to Id, Name and Shortcut and ordered by Position descending.
 */
namespace Sage.PL.FK.Api.DAL.Repositories
{
    using Sage.PL.FK.Api.BusinessLayer.Entities;
    using Sage.PL.FK.Api.Interfaces.Repositories.Contractors;
    using System.Collections.Generic;
    using System.Linq;

    public class ProvinceRepository : IProvinceRepository
    {
        public List<Province> GetAll()
        {
            using (FkApiDbContext context = new FkApiDbContext())
            {
                return context.Database.SqlQuery<Province>("SELECT [ElementId] as Id ,[Title] as Name ,[Shortcut] as Shortcut FROM [SSCommon].[STElements] where ElementKindId = 36 and Active = 1 Order by Position DESC").ToList();
            }
        }
    }
}
