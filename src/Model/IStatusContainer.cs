/*
 * Contract for entities that report their current EntityStatus.
 */
namespace CALRIBEX.LANVARO.Model
{
    public interface IStatusContainer
    {
        EntityStatus GetStatus();
    }
}
