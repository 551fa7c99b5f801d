/*
 * Account tree columns, Synt and five level numbers, each paired with a name, inherited by
 * creation and preview rows.
 */
namespace Sage.PL.FK.Api.DAL.Repositories.BillingPlanDal.DBO
{
    public abstract class BillingPlanTreeDocBase
    {
        public int Synt { get; set; }
        public int Lvl1 { get; set; }
        public int Lvl2 { get; set; }
        public int Lvl3 { get; set; }
        public int Lvl4 { get; set; }
        public int Lvl5 { get; set; }
        public string SyntName { get; set; }
        public string NameLvl1 { get; set; }
        public string NameLvl2 { get; set; }
        public string NameLvl3 { get; set; }
        public string NameLvl4 { get; set; }
        public string NameLvl5 { get; set; }
    }
}
