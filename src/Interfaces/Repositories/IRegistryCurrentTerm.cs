/*
 * Gives the current year and the current period as integers.
 */
namespace Sage.PL.FK.Api.Interfaces.Repositories
{
    public interface IRegistryCurrentTerm
    {
        int GetCurrentYear();
        int GetCurrentPeriod();
    }
}
