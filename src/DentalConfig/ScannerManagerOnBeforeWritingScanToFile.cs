/*
 * Raised with the plugin name, target file and object before a scan is written.
 */
namespace DentalConfig
{
  public delegate void ScannerManagerOnBeforeWritingScanToFile(string pluginName, string fileName, object ViewerObjectToWrite);
}
