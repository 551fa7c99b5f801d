/*
 * Loads billing-plan creation document rows for a fiscal year through raw SQL and turns them into
 * a flat list of DocumentRecord entries that encodes an account tree. The three query methods each
 * run a query, filter the rows and pass them to MapToDocumentRecordsTree. CreateSubNodes then
 * recurses over the static selectors list, grouping by one account level per call. A nonzero level
 * value becomes an account node followed by its subtree, while a zero value ends the branch with
 * document records under the current parent. Each public method opens and disposes its own
 * RmkDbContext.
 */
using Sage.PL.FK.Api.BusinessLayer.Entities.RMK;
using Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel;
using Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO;
using Sage.PL.FK.Api.Interfaces.Repositories.BillingPlanDal;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal
{
  public class BillingPlanCreationRecordsRepository : IBillingPlanCreationRecordsRepository
  {
    /// <summary>
    /// Account levels from the synthetic account down to level 5, each read as a number and a name.
    /// The list index is the recursion depth in CreateSubNodes.
    /// </summary>
    private static readonly List<(Func<BillingPlanTreeDocBase, int> number, Func<BillingPlanTreeDocBase, string> name)>
      selectors = new List<(Func<BillingPlanTreeDocBase, int> number, Func<BillingPlanTreeDocBase, string> name)>
        {
          (x => x.Synt, x => x.SyntName),
          (x => x.Lvl1, x => x.NameLvl1),
          (x => x.Lvl2, x => x.NameLvl2),
          (x => x.Lvl3, x => x.NameLvl3),
          (x => x.Lvl4, x => x.NameLvl4),
          (x => x.Lvl5, x => x.NameLvl5)
        };

    public IEnumerable<DocumentRecord> GetAllForYear(short yearId)
    {
      using RmkDbContext context = new();
      // The year is formatted into the SQL text and also checked again on the returned rows.
      // Sorting by Synt and then Lvl1 to Lvl5 fixes the order of the nodes, because GroupBy keeps
      // groups in the order they first appear.
      List<BillingPlanCreationDocDbo> dbos = context.BillingPlanCreationDocDbos.SqlQuery(
        string.Format(SqlResources.BillingPlanCreationDocs, yearId)).AsNoTracking()
        .Where(x => x.DocumentYearId == yearId)
        .OrderBy(x => x.Synt)
        .ThenBy(x => x.Lvl1)
        .ThenBy(x => x.Lvl2)
        .ThenBy(x => x.Lvl3)
        .ThenBy(x => x.Lvl4)
        .ThenBy(x => x.Lvl5)
        .ToList();
      return MapToDocumentRecordsTree(dbos);
    }

    public bool? CanShowAllAccounts(short yearId)
    {
      using RmkDbContext context = new();
      BillingPlanCreationShowAllAccountsDbo result = context.BillingPlanCreationShowAllAccountsDbos.SqlQuery(string.Format(SqlResources.BillingPlanCreationShowAllAccounts, yearId)).FirstOrDefault();
      // Null when the query returns no row; otherwise the row's Allow value.
      return result?.Allow;
    }

    public IEnumerable<DocumentRecord> GetAllWithAcountsForYear(short yearId, bool allowDictionary)
    {
      using RmkDbContext context = new();
      // allowDictionary enters the SQL through string.Format, so it appears as the text of
      // bool.ToString.
      List<BillingPlanCreationDocWithAccountDbo> dbos = context.BillingPlanCreationDocWithAccountDbos.SqlQuery(string.Format(SqlResources.BillingPlanCreationDocsWithAccounts, yearId, allowDictionary)).AsNoTracking()
        .Where(x => x.DocumentYearId == yearId)
        .OrderBy(x => x.Synt)
        .ThenBy(x => x.Lvl1)
        .ThenBy(x => x.Lvl2)
        .ThenBy(x => x.Lvl3)
        .ThenBy(x => x.Lvl4)
        .ThenBy(x => x.Lvl5)
        .ToList();
      return MapToDocumentRecordsTree(dbos);
    }

    public IEnumerable<DocumentRecord> GetCorrectionRecordsFor(IEnumerable<int> documentPosition, int recordId, short yearId)
    {
      int[] positions = documentPosition.ToArray();
      // Pads the position with zeros to six levels, or cuts off anything past six. For example,
      // [201, 3] becomes [201, 3, 0, 0, 0, 0], so only rows whose deeper levels are all zero
      // match.
      Array.Resize(ref positions, 6);
      int synt = positions[0];
      int lvl1 = positions[1];
      int lvl2 = positions[2];
      int lvl3 = positions[3];
      int lvl4 = positions[4];
      int lvl5 = positions[5];
      using RmkDbContext context = new();
      // Finds the other rows on exactly this account position, leaving out the record given by
      // recordId.
      List<BillingPlanCreationDocDbo> dbos = context.BillingPlanCreationDocDbos.SqlQuery(
        string.Format(SqlResources.BillingPlanCreationDocs, yearId)).AsNoTracking()
        .Where(x => x.DocumentYearId == yearId && x.Id != recordId && x.Synt == synt &&
                    x.Lvl1 == lvl1 && x.Lvl2 == lvl2 && x.Lvl3 == lvl3 && x.Lvl4 == lvl4 &&
                    x.Lvl5 == lvl5).ToList();
      return MapToDocumentRecordsTree(dbos);
    }

    /// <summary>
    /// Starts the recursion at the root, with no parent number and the first selector.
    /// </summary>
    IEnumerable<DocumentRecord> MapToDocumentRecordsTree<T>(List<T> input)
      where T : BillingPlanCreationDocBase
    {
      return CreateSubNodes(input);
    }

    private static List<DocumentRecord> CreateSubNodes<T>(IEnumerable<T> input, string parentNumber = null, int selectorIndex = 0)
      where T : BillingPlanTreeDocBase
    {
      List<DocumentRecord> result = new();
      if (!input.Any())
      {
        return result;
      }

      // The runtime type of the first row decides which mapper is used for every row at this
      // depth.
      Type baseType = input.First().GetType();
      // All six levels are used up, so every level was nonzero. The remaining rows become document
      // records under parentNumber.
      if (selectorIndex >= selectors.Count)
      {
        IEnumerable<DocumentRecord> values = null;
        if (baseType == typeof(BillingPlanCreationDocWithAccountDbo) ||
            baseType == typeof(BillingPlanCreationDocDbo))
        {
          foreach (IGrouping<int, BillingPlanTreeDocBase> valueGroup in
            input.GroupBy(selectors[selectors.Count - 1].number))
          {
            if (baseType == typeof(BillingPlanCreationDocDbo))
            {
              values = valueGroup.Select(x => MapCreationDocumentRecordFromDbo(parentNumber, (BillingPlanCreationDocDbo)x));
            }

            if (baseType == typeof(BillingPlanCreationDocWithAccountDbo))
            {
              // Rows with Id 0 produce no document record.
              values = valueGroup.Cast<BillingPlanCreationDocWithAccountDbo>()
                .Where(x => x.Id != 0)
                .Select(x => MapCreationDocumentRecordFromDbo(parentNumber, x));
            }
            result.AddRange(values);
          }
        }
      }
      else
      {
        foreach (IGrouping<int, BillingPlanTreeDocBase> tree in
          input.GroupBy(selectors[selectorIndex].number))
        {
          BillingPlanTreeDocBase item = tree.First();
          // A level value of 0 means there is no deeper account. The rows in this group become
          // documents of the parent account.
          if (selectors[selectorIndex].number(item) == 0)
          {
            IEnumerable<DocumentRecord> values = null;
            if (baseType == typeof(BillingPlanCreationDocDbo))
            {
              values = tree.Select(x => MapCreationDocumentRecordFromDbo(parentNumber, (BillingPlanCreationDocDbo)x));
            }

            if (baseType == typeof(BillingPlanCreationDocWithAccountDbo))
            {
              values = tree.Cast<BillingPlanCreationDocWithAccountDbo>()
                .Where(x => x.Id != 0)
                .Select(x => MapCreationDocumentRecordFromDbo(parentNumber, x));
            }
            result.AddRange(values);
          }
          else
          {
            // Only the top level is padded to three digits. For example, Synt 1, Lvl1 5 and Lvl2
            // 12 give the full numbers "001", "001-5" and "001-5-12".
            string accountNumber = string.IsNullOrEmpty(parentNumber) ? selectors[selectorIndex].number(item).ToString("D3") : $"{selectors[selectorIndex].number(item)}";
            result.Add(new()
            {
              AccountFullNumber = string.IsNullOrEmpty(parentNumber) ? accountNumber : $"{parentNumber}-{accountNumber}",
              AccountNumber = accountNumber,
              ParentAccountNumber = parentNumber,
              AccountName = selectors[selectorIndex].name(item)
            });
            // Adds the subtree right after its node, so the output list is a depth-first walk of
            // the tree.
            result.AddRange(CreateSubNodes(tree, string.IsNullOrEmpty(parentNumber) ? accountNumber : $"{parentNumber}-{accountNumber}", selectorIndex + 1));
          }
        }
      }

      return result;
    }

    private static DocumentRecord MapCreationDocumentRecordFromDbo(string parentNumber, BillingPlanCreationDocWithAccountDbo x)
    {
      // A new GUID serves as the full number of a document row, so it never matches an account
      // number. The casts need DocumentId, RecordId and Amount to have values. A DocumentSite of 0
      // maps to Credit, and any other value maps to Debit.
      DocumentRecord result = new()
      {
        AccountFullNumber = Guid.NewGuid().ToString(),
        ParentAccountNumber = parentNumber,
        RecordDescription = x.DocumentDescription,
        DocumentId = (int)x.DocumentId,
        RecordId = (int)x.RecordId,
        DocumentYearId = x.DocumentYearId,
        Amount = (decimal)x.Amount!,
        Side = new DocumentSide(x.DocumentSite == 0
          ? DocumentSideEnum.Credit
          : DocumentSideEnum.Debit),
        EvidenceNumber = string.Format("{0} {1}", x.EvidenceNumberPrefix, x.EvidenceNumber),
        DocumentDate = x.DocumentDate,
        DocumentNumber = x.DocumentName,
        Id = x.Id
      };
      return result;
    }

    /// <summary>
    /// Same mapping for rows without account data, with the identifiers read directly.
    /// </summary>
    private static DocumentRecord MapCreationDocumentRecordFromDbo(string parentNumber, BillingPlanCreationDocDbo x)
    {
      DocumentRecord result = new()
      {
        AccountFullNumber = Guid.NewGuid().ToString(),
        ParentAccountNumber = parentNumber,
        RecordDescription = x.DocumentDescription,
        DocumentId = x.DocumentId,
        RecordId = x.RecordId,
        DocumentYearId = x.DocumentYearId,
        Amount = (decimal)x.Amount,
        Side = new DocumentSide(x.DocumentSite == 0
          ? DocumentSideEnum.Credit
          : DocumentSideEnum.Debit),
        EvidenceNumber = string.Format("{0} {1}", x.EvidenceNumberPrefix, x.EvidenceNumber),
        DocumentDate = x.DocumentDate,
        DocumentNumber = x.DocumentName,
        Id = x.Id
      };
      return result;
    }
  }
}
