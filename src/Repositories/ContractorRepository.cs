/*
 * Serves contractor lookups from two sources. A four-entry in-memory list held per instance backs
 * the list, queryable, by-id and name methods. The remaining lookups run raw SQL through a
 * short-lived FkApiDbContext. These SQL methods append a WHERE clause to one of two base queries:
 * one joins regular contractors with their elements, and one reads incidental contractors for a
 * given year. The selected columns map onto Contractor by their aliases.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities;
using Sage.PL.FK.Api.Interfaces.Repositories.Contractors;
using Sage.PL.Common.SQL.DAL.Factories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace Sage.PL.FK.Api.DAL.Repositories
{
    public class ContractorRepository : IContractorRepository
    {
        /// <summary>
        /// The list is not static, so each repository instance starts from its own copy of the four
        /// contractors.
        /// </summary>
        private readonly List<Contractor> _contractorsList = new List<Contractor>
    {
        new Contractor
            {
                Id = 1,
                Name = "Contractor1", 
                EvidenceNumber = "456554346", 
                Shortcut = "ctr1", 
                Town = "Olsztyn" ,
                DefaultPriceType = 65,
                IsGrossPrice = true
            },
        new Contractor
            {
                Id = 2,
                Name = "Contractor2", 
                EvidenceNumber = "345345435", 
                Shortcut = "ctr2", 
                Town = "Ostróda",
                DefaultPriceType = 66,
                IsGrossPrice = false
                
            },
        new Contractor
            {
                Id = 3,
                Name = "Contractor3", 
                EvidenceNumber = "564565463", 
                Shortcut = "ctr3", 
                Town = "Warszawa",
                DefaultPriceType = 67,
                IsGrossPrice = false
                
            },
        new Contractor
            {
                Id = 4,
                Name = "Contractor4", 
                EvidenceNumber = "175963428",
                Shortcut = "ctr4", 
                Town = "Sosnowiec",
                DefaultPriceType = 68,
                IsGrossPrice = true
                
            }
    };

        /// <summary>
        /// TOP(10) is applied after the join, so these lookups return at most ten contractors. The
        /// column aliases must match Contractor property names for SqlQuery to fill them.
        /// </summary>
        private const string baseSql =
            @"SELECT TOP(10)
            c.Id,
            e.Position,
            c.Name,
            c.NIP AS EvidenceNumber
            FROM SSCommon.STContractors c
            INNER JOIN SSCommon.STElements e
            ON c.MainElement = e.Guid";

        /// <summary>
        /// Incidental contractors come from a separate table. IsIncidental is selected as a
        /// constant true, so rows from here can be told apart from regular ones.
        /// </summary>
        private const string incBaseSql =
            @"SELECT TOP(10)
            id AS Id,
            nip AS EvidenceNumber,
            nazwa AS Name,
            CAST(1 AS bit) AS IsIncidental
            FROM [FK].[khjednokrotni]";

        public List<Contractor> GetAllContractors()
        {
            return _contractorsList;
        }

        /// <summary>
        /// The context argument is not used; the queryable runs in memory over the list.
        /// </summary>
        public IQueryable<Contractor> GetContractorsQueryable(Interfaces.Repositories.Contractors.WorkingContext context)
        {
            return _contractorsList.AsQueryable();
        }

        public Contractor GetById(int id)
        {
            // First throws InvalidOperationException when no entry has the id, unlike
            // GetContractorName, which returns null.
            return _contractorsList.First(x => x.Id == id);
        }

        public string GetContractorName(int id)
        {
            return _contractorsList.Where(x => x.Id == id).Select(x => x.Name).FirstOrDefault();
        }

        public void ShowContarctorPreview(int? contractorId, bool editable)
        {
            throw new NotImplementedException();
        }

        public Contractor GetContractor(int id)
        {
            using (var context = new FkApiDbContext())
            {
                // FirstOrDefault returns null when no contractor has the id. It runs inside the
                // using block, before the context is disposed.
                return context.Database.SqlQuery<Contractor>(String.Format("{0} WHERE c.Id = @id", baseSql),
                                                             new SqlParameter("id", id)).FirstOrDefault();
            }
        }

        public Contractor GetIncidentalContractor(int id, short yearId)
        {
            using (var context = new FkApiDbContext())
            {
                // Both the id and the year must match; otherwise the method returns null.
                return context.Database.SqlQuery<Contractor>(String.Format("{0} WHERE id = @id AND rokId = @yearId", incBaseSql),
                                                             new SqlParameter("id", id),
                                                             new SqlParameter("yearId", yearId)).FirstOrDefault();
            }
        }

        // Depracated
        public int GetIDFkById(int id)
        {
            // Always returns 0, whatever the id.
            return 0;
        }

        public Contractor GetContractorByPosition(int position)
        {
            using (var context = new FkApiDbContext())
            {
                // Position is stored on the joined element row, hence the e. prefix.
                return context.Database.SqlQuery<Contractor>(String.Format("{0} WHERE e.Position = @position", baseSql),
                                                             new SqlParameter("position", position)).FirstOrDefault();
            }
        }

        public IEnumerable<Contractor> GetContractorsByNip(string nip)
        {
            using (var context = new FkApiDbContext())
            {
                // Dashes are stripped from the stored NIP before a substring match. For nip 1234
                // the pattern is %1234%, which matches a stored 12-34-567 because it becomes
                // 1234567.
                return context.Database.SqlQuery<Contractor>(string.Format("{0} WHERE REPLACE(NIP, '-', '') LIKE @nip", baseSql),
                                                             new SqlParameter("nip", "%" + nip + "%")).ToList();
            }
        }

        public IEnumerable<Contractor> GetIncidentalContractorsByNip(string nip, short yearId)
        {
            using (var context = new FkApiDbContext())
            {
                // Uses the same dash-stripped substring match as GetContractorsByNip, limited to
                // one year and to at most ten rows.
                return context.Database.SqlQuery<Contractor>(string.Format("{0} WHERE REPLACE(nip, '-', '') LIKE @nip AND rokId = @yearId", incBaseSql),
                                                             new SqlParameter("nip", "%" + nip + "%"),
                                                             new SqlParameter("yearId", yearId)).ToList();
            }
        }
    }
}
