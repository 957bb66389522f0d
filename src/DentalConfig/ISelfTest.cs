/*
 * Runs a self-test scenario asynchronously and returns an object.
 */
using System.Threading.Tasks;

namespace DentalConfig {
    public interface ISelfTest {
        Task<object> SelfTestRunScenario(SelfTestDataToken selfTestDataToken);
    }
}
