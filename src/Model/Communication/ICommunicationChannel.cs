/*
 * Marker interface for communication channels; it declares no members.
 */
namespace CALRIBEX.LANVARO.Model.Communication
{
    public interface ICommunicationChannel
    {
    }
}
