using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.FK.Api.BusinessLayer.BillingPlanDomainModel
{
    public class DocumentAccount
    {
        private readonly int[] parts;

        public DocumentAccount(int[] parts)
        {
            this.parts = (int[])parts.Clone();
        }

        /// <summary>
        /// Takes the text form: synthetic number and up to five levels, e.g. "201-1-2".
        /// </summary>
        public DocumentAccount(string number)
        {
            parts = number.Split('-').Select(int.Parse).ToArray();
        }

        /// <summary>
        /// Levels joined with "-", trailing zero levels dropped, synthetic part padded to three
        /// digits: { 5, 1, 2, 0, 0, 0 } gives "005-1-2".
        /// </summary>
        public string Number => string.Join("-", parts.Take(Math.Max(1, Array.FindLastIndex(parts, x => x != 0) + 1))
            .Select((x, i) => i == 0 ? x.ToString("D3") : x.ToString()));

        public IEnumerable<int> ParseToCreationRecordsNumber() => (int[])parts.Clone();
    }
}
