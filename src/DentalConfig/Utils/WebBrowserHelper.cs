/*
 * Opens links and builds hyperlink text. OpenURL hands a URL to ProcessFactory and shows failures
 * in a message box. AddTextBeforeAndHyperlink splits text around a placeholder into inlines whose
 * link routes back to OpenURL, and the what's-new helpers take their URL from a service resolved
 * through the dependency locator.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using DentalConfig.Ioc;
using DentalConfig.Services;

namespace DentalConfig.Utils {
	public class WebBrowserHelper {
		public static void OpenURL(string url) {
			if (!string.IsNullOrEmpty(url)) {
				try {
					ProcessFactory.Start(url);
				} catch (Win32Exception noBrowser) {
					// Only a Win32Exception with this error code is shown; others of that type
					// produce no message.
					if (noBrowser.ErrorCode == -2147467259) {
						SolverenMessageBox.Show(noBrowser.Message);
					}
				} catch (Exception other) {
					SolverenMessageBox.Show(other.Message);
				}
			}
		}

		public static string AddTextBeforeAndHyperlink(string text, string replaceTextSource, string replaceTextTarget, string uri, List<Inline> inlines) {

			int position = text.IndexOf(replaceTextSource);
			inlines.Add(new Run(text.Substring(0, position))); //add text before link
			// Everything after the placeholder is returned; for "see X now" with placeholder X,
			// "see " becomes a run and " now" is returned.
			text = text.Substring(position + replaceTextSource.Length);

			string uriLink = uri;
			Hyperlink hl = new Hyperlink() { NavigateUri = new Uri(uriLink) };
			hl.SetResourceReference(FrameworkContentElement.StyleProperty, "MaterialDesignBody1Hyperlink");
			hl.SetResourceReference(TextBlock.FontSizeProperty, "ContentFontSize");
			// Navigation requests go through OpenURL with the captured link, so its error handling
			// applies.
			hl.RequestNavigate += (sender, e) => {
				WebBrowserHelper.OpenURL(uriLink);
			};
			hl.Inlines.Add(replaceTextTarget);

			inlines.Add(hl);

			return text;
		}

		public static bool IsWhatsNewURLValid() {
			IWhatsNewURLService service = Ioc.DependencyLocator.GetDependency<IWhatsNewURLService>();
			return service.IsWhatsNewURLValid();
		}

		public static void OpenWhatsNewURL() {
			IWhatsNewURLService service = Ioc.DependencyLocator.GetDependency<IWhatsNewURLService>();
			// With no valid URL, a session event is recorded and nothing is opened.
			if (!service.IsWhatsNewURLValid()) {
				ErrorReporting.AddSessionEvent("WebBrowserHelper.OpenWhatsNewURL.NoValidURLFound");
			} else {
				WebBrowserHelper.OpenURL(service.GetWhatsNewURL());
			}
		}

	}
}
