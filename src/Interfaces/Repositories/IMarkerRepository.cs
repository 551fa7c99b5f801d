/*
 * Returns the marker lists for contractors, registers, settlements and documents, one method per
 * kind.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IMarkerRepository
    {
        List<Marker> GetAllContractorMarkers();
        List<Marker> GetAllRegisterMarkers();
        List<Marker> GetAllSettlementMarkers();
        List<Marker> GetAllDocumentMarkers();
    }
}
