/*
 * Renumbers a year's documents within a date range and returns a status DTO. It also loads one
 * document's details by id and year.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IDocumentRepository
    {
        RenumberStatusDTO RenumberDocuments(int yearId, DateTime from, DateTime to, string shortcut, int nextNumber, string signature, int all, int sort);
        DocumentDetailsDTO GetDocumentDetailsByID(int documentId, int yearId);
    }
}
