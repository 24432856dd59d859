using System.Threading.Tasks;

namespace CALRIBEX.LANVARO.Workflow
{
    /// <summary>
    /// A unit of work the start runs on every poll.
    /// </summary>
    public interface IPackage
    {
        Task Apply();
    }
}
