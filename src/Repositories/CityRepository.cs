/*
 * In-memory city store seeded with three entries and shared by every instance through a static
 * list, with lookup, upsert and delete keyed on Id.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Interfaces.Repositories.Contractors;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class CityRepository : ICityRepository
    {
        static readonly List<City> Cities = new List<City>() {
            new City(){Guid=System.Guid.Empty,Id=1,IsActive=true,Position=0,Shortcut="Olsztyn",Title="Olsztyn"}
            ,new City(){Guid=System.Guid.Empty,Id=2,IsActive=true,Position=0,Shortcut="Klewki",Title="Klewki"}
            ,new City(){Guid=System.Guid.Empty,Id=3,IsActive=true,Position=0,Shortcut="Wąchock",Title="Wąchock"}
        };

        public City GetById(int id)
        {
            // First throws InvalidOperationException when no city has the id.
            return Cities.First(x => x.Id == id);
        }

        public List<City> GetAll()
        {
            // Returns the shared list itself, so callers see later changes, and any change they
            // make alters the store.
            return Cities;
        }

        public void Save(City city)
        {
            // Upsert by Id: saving Id 2 replaces the second entry, while saving Id 4 appends a
            // fourth.
            int index = Cities.FindIndex(x => x.Id == city.Id);
            if (index >= 0)
                Cities[index] = city;
            else
                Cities.Add(city);
        }

        public void Remove(City city)
        {
            RemoveByID(city.Id);
        }


        public void RemoveByID(int Id)
        {
            // Removes every entry with the id, and does nothing when none match.
            Cities.RemoveAll(x => x.Id == Id);
        }
    }
}
