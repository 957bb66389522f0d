namespace DentalConfig {
    /// <summary>
    /// Handed to <see cref="ISelfTest.SelfTestRunScenario"/> for each scenario of a self-test run;
    /// the host creates it and the scenario hands it back with its result.
    /// </summary>
    public sealed class SelfTestDataToken {
    }
}
