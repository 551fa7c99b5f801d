/*
 * Create, read, save and remove operations for City; removal works by entity or by integer id.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories.Contractors
{
    public interface ICityRepository
    {
        City GetById(int id);
        List<City> GetAll();
        void Save(City city);
        void Remove(City city);
        void RemoveByID(int Id);
    }
}
