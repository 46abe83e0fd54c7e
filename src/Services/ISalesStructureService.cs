/*
 * Sets the default sales structure from a territory id and asks whether commercial sales events
 * may be added.
 */
using System.Threading.Tasks;

namespace DravaRo.Client.Services
{
    public interface ISalesStructureService
    {
        Task SetDefaultSalesStructureAsync(int defaultTerritoryId);
        Task<bool> CheckIfUserCouldAddCommercialSalesEventsAsync();
    }
}
