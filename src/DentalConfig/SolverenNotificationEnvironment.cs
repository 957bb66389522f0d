using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace DentalConfig
{
    /// <summary>
    /// Immutable snapshot of the project/scene context at the time a notification was sent.
    /// Each instance receives an auto-incremented <see cref="Id"/> and a <see cref="NotificationEnvGuid"/>,
    /// both taken over from an earlier environment when it is continued.
    /// </summary>
    public class SolverenNotificationEnvironment
    {
        /// <summary>
        /// Shared by all instances. The first new environment gets Id 1, and
        /// LastSolverenNotificationEnvironmentId is 0 before any is created.
        /// </summary>
        private static int idCounter;
        public readonly int Id;
        public readonly string NotificationEnvGuid;
        public readonly SolverenNotificationEnvironmentStatus EnvironmentStatus;
        public readonly string ProjectName;
        public readonly DateTime TimeStampUtc;
        public readonly string SceneName;

        public SolverenNotificationEnvironment(SolverenNotificationEnvironmentStatus environmentStatus
            , string projectName
            , string sceneName
            , DateTime timeStampUtc
            , SolverenNotificationEnvironment IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis = null)
        {
            if (IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis == null)
            {
                // Interlocked gives concurrent constructions distinct Ids.
                this.Id = Interlocked.Increment(ref idCounter);
                this.NotificationEnvGuid = Guid.NewGuid().ToString();
            }
            else
            {
                // A continuation copies the Id and Guid without advancing the counter, so several
                // instances can share one Id.
                this.Id = IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis.Id;
                this.NotificationEnvGuid = IsContinuationOfThisEnvironemntToReUseIDAndGuidOfThis.NotificationEnvGuid;
            }

            this.EnvironmentStatus = environmentStatus;
            this.ProjectName = projectName;
            this.SceneName = sceneName;
            this.TimeStampUtc = timeStampUtc;
        }

        /// <summary>
        /// Gets a value indicating whether a project is loaded or still loading.
        /// </summary> 
        public bool? IsProjectLoadedOrLoading
        {
            get
            {
                return this.EnvironmentStatus ==
                       SolverenNotificationEnvironmentStatus.SomethingIsLoaded
                       || this.EnvironmentStatus ==
                       SolverenNotificationEnvironmentStatus.SomethingIsStillLoading;
            }
        }

        /// <summary>The last auto-assigned <see cref="Id"/> counter value.</summary>
        public static int LastSolverenNotificationEnvironmentId
        {
            get { return idCounter; }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Invariant culture keeps the timestamp format the same regardless of the user's
            // locale.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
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
