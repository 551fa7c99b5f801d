/*
 * Empty subclass of the common WorkingContext that gives contractor queries a type of their own.
 */
namespace Sage.PL.FK.Api.Interfaces.Repositories.Contractors
{
    public class WorkingContext : Sage.PL.Common.Application.WorkingContext
    {
    }
}
