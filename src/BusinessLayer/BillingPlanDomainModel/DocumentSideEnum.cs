namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    /// <summary>
    /// Stored as strona: 1 debit (Wn), 0 credit (Ma); the names of one side are aliases.
    /// </summary>
    public enum DocumentSideEnum
    {
        Credit = 0,
        CREDIT = Credit,
        Have = Credit,
        HaveSide = Credit,
        Debit = 1,
        DEBIT = Debit,
        Due = Debit,
        DueSide = Debit
    }
}
