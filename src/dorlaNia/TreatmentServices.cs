/*
 * Reads a Treatment from an XML file with a shared serializer and stamps the path on the result;
 * the message of any failure is kept in the static LastError before the exception is rethrown.
 */
namespace dorlaNia
{
    using DentalConfig;
    using dorlaNia.Model;
    using System;
    using System.IO;
    using System.Xml.Serialization;

    public class TreatmentServices
    {
        #region add

        public static string LastError { get; set; }

        public static Treatment LoadTreatmentFromFile(string fileName)
        {
            if (fileName == null) { throw new ArgumentNullException(ConfigBase.Translation["ArgumentNullException"]); }
            if (fileName == "") { throw new ArgumentException(ConfigBase.Translation["ArgumentException"]); }

            // Cleared per call, so after a successful load it holds an empty string.
            LastError = "";
            XmlSerializer xser = ConfigBase.GetXmlSerializer(typeof(Treatment));
            Treatment ret = null;
            try
            {
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    ret = (Treatment)xser.Deserialize(fs);
                }
                ret.FullFileName = fileName;
            }
            catch (Exception ex)
            {
                LastError = ex.Message;
                // A bare throw keeps the original stack trace.
                throw;
            }
            return ret;
        }
        #endregion
    }
}
