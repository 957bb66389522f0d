/*
 * An immutable snapshot of a project and scene environment with a status and a UTC timestamp,
 * identified by a process-wide sequential Id and a GUID string. A new snapshot either takes a
 * fresh Id and GUID or, when given an earlier environment, copies both so it continues that one.
 */
using System.Globalization;
using System.Threading;

namespace DentalConfig
{
    public class SolverenNotificationEnvironment
    {
        /// <summary>
        /// Shared by all instances. The first fresh Id is 1, and continuations do not advance the
        /// counter.
        /// </summary>
        private static int idCounter;

        public readonly int Id;
        public readonly string NotificationEnvGuid;
        public readonly SolverenNotificationEnvironmentStatus EnvironmentStatus;
        public readonly string ProjectName;
        public readonly System.DateTime TimeStampUtc;
        public readonly string SceneName;

        public SolverenNotificationEnvironment(
            SolverenNotificationEnvironmentStatus environmentStatus,
            string projectName,
            string sceneName,
            System.DateTime timeStampUtc,
            SolverenNotificationEnvironment IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis = null)
        {
            if (IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis == null)
            {
                // Interlocked gives concurrent constructions distinct Ids.
                Id = Interlocked.Increment(ref idCounter);
                NotificationEnvGuid = System.Guid.NewGuid().ToString();
            }
            else
            {
                Id = IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis.Id;
                NotificationEnvGuid = IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis.NotificationEnvGuid;
            }

            this.EnvironmentStatus = environmentStatus;
            this.ProjectName = projectName;
            this.SceneName = sceneName;
            this.TimeStampUtc = timeStampUtc;
        }

        /// <summary>
        /// True for SomethingIsLoaded or SomethingIsStillLoading and false otherwise; it never
        /// yields null.
        /// </summary>
        public bool? IsProjectLoadedOrLoading
            => EnvironmentStatus == SolverenNotificationEnvironmentStatus.SomethingIsLoaded ||
               EnvironmentStatus == SolverenNotificationEnvironmentStatus.SomethingIsStillLoading;

        /// <summary>
        /// The most recently issued fresh Id, or 0 before any has been issued.
        /// </summary>
        public static int LastSolverenNotificationEnvironmentId => idCounter;

        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "SolverenNotificationEnvironment(Id={0}, Status={1}, ProjectName={2}, SceneName={3}, TimeStampUtc={4}, NEGuid={5})",
                this.Id,
                this.EnvironmentStatus,
                this.ProjectName,
                this.SceneName,
                this.TimeStampUtc,
                this.NotificationEnvGuid);
        }
    }
}
