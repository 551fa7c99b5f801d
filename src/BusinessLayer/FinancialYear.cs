/*
 * A financial year: id, name, begin and end dates, length, status and closed period. Program reads
 * year 1, seeded with length 12.
 */
using System;

namespace Sage.PL.FK.Api.BusinessLayer
{
    public class FinancialYear
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime BeginDate { get; set; }
        public DateTime EndDate { get; set; }
        public int Length { get; set; }
        public int Status { get; set; }
        public short ClosedPeriod { get; set; }
    }
}
