using DentalConfig;
using PdfSharp;
using System.Collections.Generic;
using System.Printing;
using System.Windows;

namespace DentalGUIHelper.Reporting
{
    /// <summary>
    /// Konfiguration für SolverenReport.
    /// Übergibt alle grundsätzlichen Eigenschäfte an die einzelnen Berichte,
    /// z. B. PageSize (Standard A4), PageOrientation (Standard portrait), 
    /// Art der Header + Footer u.s.w.
    /// </summary>
    public class SolverenDocumentConfig
    {
        #region returns ref instlce

        /// <summary>
        /// Defaults to A4 portrait with 20 unit margins unless set.
        /// </summary>
        private PageSize _pageSize = PageSize.A4;
        /// <summary>
        /// Gibt die Papiergröße an.
        /// </summary>
        public PageSize PageSize
        {
            get => _pageSize;
            set
            {
                _pageSize = value;
            }
        }

        private System.Printing.PageOrientation _pageOrientation = System.Printing.PageOrientation.Portrait;
        /// <summary>
        /// Gibt die Papier-Ausrichtung an.
        /// </summary>
        public System.Printing.PageOrientation PageOrientation
        {
            get => _pageOrientation;
            set => _pageOrientation = value;
        }
        /// <summary>
        /// Ein Objekt, was nur auf der ersten Seite benutzt wird, z. B. Briefkopf
        /// </summary>
        public FrameworkElement FirstPageHeader { get; set; }
        /// <summary>
        /// Ein Header, welches auf allen nachfolgenden Seiten angezeigt wird.
        /// </summary>
        public FrameworkElement PageHeader { get; set; }
        /// <summary>
        /// Gibt an, ob FirstPageHeader auch auf allen nachfolgenden Seiten angezeigt wird.
        /// </summary>
        public bool UseSameHeaderForAllPages { get; set; }
        /// <summary>
        /// Ein Footer, welches nur auf der ersten Seite benutzt wird, z. B. Briefkopf
        /// </summary>
        public FrameworkElement FirstPageFooter { get; set; }
        /// <summary>
        /// Ein Footer, welches auf allen nachfolgenden Seiten angezeigt wird.
        /// </summary>
        public FrameworkElement PageFooter { get; set; }
        /// <summary>
        /// Gibt an, ob FirstPageFooter auch auf allen nachfolgenden Seiten angezeigt wird.
        /// </summary>
        public bool UseSameFooterForAllPages { get; set; }
        /// <summary>
        /// Der Name des Dokuments.
        /// </summary>
        public string DocumentName { get; set; }

        /// <summary>
        /// Die Ränder der Seiten, ist möglich, dies am Anfang einmalig in alle Header+Footer anzupassen
        /// </summary>
        private System.Windows.Thickness _pageMargins = new Thickness(20);
        /// <summary>
        /// Margins reduce the content area and are also applied as padding around every page's
        /// content.
        /// </summary>
        public Thickness PageMargins { get => _pageMargins; set => _pageMargins = value; }
        /// <summary>
        /// Wenn der Wert auf true gesetzt ist, wird für jeden erstellten Page-Content eine .xaml-Datei in dem unter 
        /// "DebugOutputDirectory" angegebenen Verzeichnis generiert.
        /// Man kann die .xaml-Dateien dann öffnen, und das Layout im Designer korrigieren.
        /// </summary>
        public bool DebugOutput { get; set; }
        /// <summary>
        /// Absoluter Pfad für den Debug-Output
        /// </summary>
        public string DebugOutputDirectory { get; set; }

        #endregion
        #region parameters
        /// <summary>
        /// Values for $p{name} placeholders; keys are case-sensitive and a later AddParam
        /// overwrites the earlier value.
        /// </summary>
        private Dictionary<string, object> Params = new Dictionary<string, object>();
        /// <summary>
        /// Stores the parameter value under the key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void AddParam(string key, object value) => Params[key] = value;
        /// <summary>
        /// Returns instance of the parameter and might be not just a string
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public object GetParam(string key) => Params[key];
        /// <summary>
        /// Returns success and out value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetParam(string key, out object value) => Params.TryGetValue(key, out value);
        #endregion
    }
}
