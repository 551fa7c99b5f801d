/*
 * Reads, sums, counts, removes and saves exception rows. GetSummaryFor, GetRegistriesCountFor and
 * Remove(string) take a subquery string, and GetAll<T> returns a query of DTOs.
 */
using Sage.PL.FK.Api.Interfaces.DTO;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IEDPExceptionsRepository
    {
        EDPExceptionDTO Get(int id);
        int GetSettlementDocument(int rokId, int dokId);
        SummaryDTO GetSummaryFor(string subquery);
        int GetRegistriesCountFor(string subquery);
        IQueryable<EDPExceptionDTO> GetAll<T>();
        void Remove(int id);
        void Remove(string subquery);
        void Save(EDPExceptionDTO item);
        void Save(IList<EDPExceptionDTO> edpExceptions);
    }
}
