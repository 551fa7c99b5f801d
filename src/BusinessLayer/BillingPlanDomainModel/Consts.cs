namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public static class Consts
    {
        public const int DueSide = (int)DocumentSideEnum.DueSide;
        public const int HaveSide = (int)DocumentSideEnum.HaveSide;

        /// <summary>
        /// zapisRownolegly markers: a settling 4xx record paired with automatic entries, an
        /// automatic entry, an on-demand entry. Negative, so never a record id.
        /// </summary>
        public const int ParallelAutomaticCreationRecordId = -1;
        public const int ParallelAutomaticRecordId = -2;
        public const int ParallelOnDemandRecordId = -3;

        public static bool Is4xxAccountNumber(string synt) => synt != null && synt.Length == 3 && synt[0] == '4';
    }
}
