/*
 * Supplies the fixed A to D choices as id and name pairs 1 to 4, building a new list on each call
 * so that a caller changing it affects no other caller.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Interfaces.Repositories;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class ABCDTypeRepository : IABCDTypeRepository
    {
        public List<KeyValueDTO> GetAllABCDType()
        {
            return new List<KeyValueDTO>()
            {
                new KeyValueDTO(){Id = 1, Name="A"},
                new KeyValueDTO(){Id = 2, Name="B"},
                new KeyValueDTO(){Id = 3, Name="C"},
                new KeyValueDTO(){Id = 4, Name="D"}
            };
        }
    }
}
