/*
 * Reads contractors as a full list, as a query for a WorkingContext, by id, position or NIP, and
 * reads incidental contractors for a year id. It also returns a name or an IDFk for an id and
 * opens a preview.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.FK.Api.Interfaces.Repositories.Contractors
{
    public interface IContractorRepository
    {
        List<Contractor> GetAllContractors();
        IQueryable<Contractor> GetContractorsQueryable(WorkingContext context);
        Contractor GetById(int id);
        string GetContractorName(int id);
        void ShowContarctorPreview(int? contractorId, bool editable);
        Contractor GetContractor(int id);
        Contractor GetIncidentalContractor(int id, short yearId);
        int GetIDFkById(int id);
        Contractor GetContractorByPosition(int position);
        IEnumerable<Contractor> GetContractorsByNip(string nip);
        IEnumerable<Contractor> GetIncidentalContractorsByNip(string nip, short yearId);
    }
}
