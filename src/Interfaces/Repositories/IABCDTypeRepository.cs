/*
 * Returns all ABCD types as a list of key–value pairs.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IABCDTypeRepository
    {
        List<KeyValueDTO> GetAllABCDType();
    }
}
