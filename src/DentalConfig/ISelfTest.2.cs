using welnodor;
using System.Threading.Tasks;

namespace DentalConfig
{
    /// <summary>
    /// Implement this interface to create a selftest scenario.
    /// </summary>
    public interface ISelfTest
    {
        /// <summary>
        /// Place implementation here. This function is called per scenario as an object is created.
        /// </summary>
        /// <returns>
        /// Return the data of your scenario here to inspect at the end of the test run.
        /// Return null to indicate an error.
        /// </returns>
        Task<object> SelfTestRunScenario (SelfTestDataToken selfTestDataToken);
    }
}
