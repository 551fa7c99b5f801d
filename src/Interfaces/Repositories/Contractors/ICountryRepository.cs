/*
 * Lists all countries or finds a single one by its name.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories.Contractors
{
    public interface ICountryRepository
    {
        List<Country> GetAll();
        Country GetByName(string name);
    }
}
