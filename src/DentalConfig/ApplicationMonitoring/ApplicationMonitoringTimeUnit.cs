/*
 * Two enums: time units for monitoring values, where 0 auto-detects by keyword, and two statistics
 * keyword styles.
 */
namespace DentalConfig.ApplicationMonitoring {
    public enum ApplicationMonitoringTimeUnit {
        AutoDetectByKeyword=0,
        Seconds=1,
        DeciSeconds=2,
        MilliSeconds=3
    }

    public enum StatisticsKeywordStyle {
        SecondsDotToken=0,
        SecondsUnderscoreKeyDotToken=1
    }
}
