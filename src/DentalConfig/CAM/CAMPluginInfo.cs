using System;

namespace DentalConfig.CAM
{
    /// <summary>
    /// Plugin information - product name, file name, version
    /// </summary>
    public class CAMPluginInfo
    {
        /// <summary>
        /// Plugin name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Path to plugin .dll
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Version of plugin
        /// </summary>
        public Version AssemblyVersion { get; set; }

        /// <summary>
        /// Plugin name
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Display text is the name alone, without FileName or AssemblyVersion. The result is
            // null while Name is unset.
            return Name;
        }
    }
}
