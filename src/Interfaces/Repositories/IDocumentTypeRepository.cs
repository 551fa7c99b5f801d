/*
 * Reads a year's document types (all, active, or active simple ones) and a user's type strings.
 * Per shortcut, it returns the numbering template and the next number within a date range.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using System.Collections.Generic;
using Sage.PL.FK.Api.BusinessLayer.Enums;
using System;

namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IDocumentTypeRepository
    {
        List<DocumentTypeDTO> GetAllDocumentType(int year);
        List<DocumentTypeDTO> GetActiveDocumentType(int year);
        List<DocumentTypeDTO> GetActiveSimpleDocumentType(int year);
        List<string> GetDocumentTypeForUserId(int userId);
        NumberingTemplateType GetNumberingTemplateType(int year, string shortcut);
        int GetNextDocumentNumber(int year, string shortcut, DateTime from, DateTime to);
    }
}
