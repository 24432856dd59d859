/*
 * Marker interface of stored entities; Save and Delete extend it.
 */
namespace CALRIBEX.LANVARO.Model
{
    public interface IEntity
    {
    }
}
