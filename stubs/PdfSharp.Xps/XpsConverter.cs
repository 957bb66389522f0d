// Stand-in for the PdfSharp.Xps package (not served here). Holds only XpsConverter.Convert, which
// PDFReportWriter and SeltanorPdfPrinter call. Rendering XPS content is a renderer's work and is
// not rebuilt: this writes, with PDFsharp, a PDF with one blank page of the right size for each
// fixed page of the XPS document, so that the callers' next steps (drawing the page as a form,
// handing the file on) run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
	public static class XpsConverter
	{
		/// <summary>
		/// Writes pdfFilename with one page per fixed page of the docIndex-th fixed document of the
		/// XPS package xpsFilename. XPS sizes are in 1/96 inch and become PDF points (1/72 inch).
		/// </summary>
		public static void Convert(string xpsFilename, string pdfFilename, int docIndex)
		{
			var pageSizes = new List<(double Width, double Height)>();
			using (ZipArchive package = ZipFile.OpenRead(xpsFilename)) {
				// The package relationships name the start part: the fixed document sequence, or a
				// single fixed document.
				string startPart = Relationships(package, "/")
					.First(r => r.Type.EndsWith("/fixedrepresentation", StringComparison.OrdinalIgnoreCase)).Target;
				XElement start = LoadPart(package, startPart);
				string documentPart = startPart;
				XElement document = start;
				if (start.Name.LocalName == "FixedDocumentSequence") {
					string[] documents = Children(start, "DocumentReference").Select(r => ResolvePart(startPart, (string)r.Attribute("Source"))).ToArray();
					if (docIndex < 0 || docIndex >= documents.Length) {
						throw new ArgumentOutOfRangeException(nameof(docIndex), docIndex, "The XPS document holds " + documents.Length + " fixed document(s).");
					}
					documentPart = documents[docIndex];
					document = LoadPart(package, documentPart);
				}

				foreach (XElement pageContent in Children(document, "PageContent")) {
					// The FixedPage part states the page size; PageContent's Width/Height are a
					// hint that stands in where the part cannot be read.
					string pagePart = ResolvePart(documentPart, (string)pageContent.Attribute("Source"));
					XElement fixedPage = FindEntry(package, pagePart) != null ? LoadPart(package, pagePart) : pageContent;
					pageSizes.Add((Length(fixedPage, "Width") ?? Length(pageContent, "Width").Value,
						Length(fixedPage, "Height") ?? Length(pageContent, "Height").Value));
				}
			}

			using (var pdf = new PdfDocument()) {
				foreach ((double width, double height) in pageSizes) {
					PdfPage page = pdf.AddPage();
					page.Width = XUnit.FromPresentation(width);
					page.Height = XUnit.FromPresentation(height);
				}
				pdf.Save(pdfFilename);
			}
		}

		private static IEnumerable<XElement> Children(XElement parent, string localName)
		{
			return parent.Elements().Where(e => e.Name.LocalName == localName);
		}

		private static double? Length(XElement element, string attribute)
		{
			string value = (string)element.Attribute(attribute);
			return value == null ? null : double.Parse(value, CultureInfo.InvariantCulture);
		}

		/// <summary>The relationships of a part, read from its _rels/NAME.rels part; targets are resolved to part names.</summary>
		private static IEnumerable<(string Type, string Target)> Relationships(ZipArchive package, string part)
		{
			int slash = part.LastIndexOf('/');
			string relsPart = part.Substring(0, slash + 1) + "_rels/" + part.Substring(slash + 1) + ".rels";
			return Children(LoadPart(package, relsPart), "Relationship")
				.Select(r => ((string)r.Attribute("Type"), ResolvePart(part, (string)r.Attribute("Target"))));
		}

		/// <summary>Resolves a part reference, absolute or relative to the referring part, to an absolute part name.</summary>
		private static string ResolvePart(string fromPart, string reference)
		{
			var baseUri = new Uri("http://package" + fromPart);
			return Uri.UnescapeDataString(new Uri(baseUri, reference).AbsolutePath);
		}

		/// <summary>Part names are case-insensitive and stored without the leading slash, percent-encoded.</summary>
		private static ZipArchiveEntry FindEntry(ZipArchive package, string part)
		{
			string name = part.TrimStart('/');
			return package.Entries.FirstOrDefault(e => string.Equals(Uri.UnescapeDataString(e.FullName), name, StringComparison.OrdinalIgnoreCase));
		}

		private static XElement LoadPart(ZipArchive package, string part)
		{
			ZipArchiveEntry entry = FindEntry(package, part) ?? throw new FileNotFoundException("The XPS package has no part " + part + ".", part);
			using (Stream stream = entry.Open()) {
				return XDocument.Load(stream).Root;
			}
		}
	}
}
