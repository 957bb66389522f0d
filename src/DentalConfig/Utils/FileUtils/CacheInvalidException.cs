namespace DentalConfig.Utils.FileUtils
{
    public class CacheInvalidException : System.Exception
    {
        /// <summary>
        /// Gets or sets the configuration that is valid or NULL, if the configuration cannot be repaired
        /// 
        /// This enables the cache engine to start caching and to store the results inside the whatever
        /// was indicated by the application configuration.
        /// </summary>
        public object ValidConfig { get; set; }

        public CacheInvalidException(object validConfig) : base()
        {
            ValidConfig = validConfig;
        }

        /// <summary>
        /// Leaves ValidConfig null, which marks a cache that cannot be repaired.
        /// </summary>
        public CacheInvalidException(string message) : base(message)
        {
            ValidConfig = null;
        }
    }
}
