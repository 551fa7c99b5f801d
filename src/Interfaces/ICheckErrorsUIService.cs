/*
 * Takes fatal and ordinary error lists and a title, and returns whether work may continue.
 */
using System.Collections.Generic;

namespace Sage.PL.FK.Api.Interfaces
{
    public interface ICheckErrorsUIService
    {
        bool AllowContinue(List<string> fatalErrors, List<string> errors, string title);
    }
}
