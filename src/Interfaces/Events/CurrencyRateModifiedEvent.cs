/*
 * Carries the ids of exchange rates that were added, modified and deleted. The constructor keeps
 * the sequences as passed, so a lazy query is re-run on each enumeration.
 */
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces.Events
{
    public class CurrencyRateModifiedEvent
    {
        public CurrencyRateModifiedEvent(IEnumerable<int> added, IEnumerable<int> modified, IEnumerable<int> deleted)
        {
            Added = added;
            Modified = modified;
            Deleted = deleted;
        }

        public IEnumerable<int> Added { get; }
        public IEnumerable<int> Modified { get; }
        public IEnumerable<int> Deleted { get; }
    }
}
