/*
 * Contract for entities that can be archived and report whether they are.
 */
namespace CALRIBEX.LANVARO.Model
{
    public interface IArchivableEntity
    {
        void Archive();

        bool IsArchived();
    }
}
