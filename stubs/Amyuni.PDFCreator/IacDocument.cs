// Stand-in for the Amyuni PDF Creator document: it opens, fills and saves a PDF through PDFsharp.
using System.Drawing;
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Amyuni.PDFCreator {
	public class IacDocument {
		private PdfDocument _documento;
		// --------------------------------------------------------------------------------
		public IacDocument(string path) {
			_documento = PdfReader.Open(path, PdfDocumentOpenMode.Modify);
		}
		// --------------------------------------------------------------------------------
		public int PageCount {
			get { return _documento.PageCount; }
		}
		// --------------------------------------------------------------------------------
		// Size in points of a one-based page.
		public SizeF PageSize(int page) {
			PdfPage pagina = _documento.Pages[page - 1];
			return new SizeF((float)pagina.Width.Point, (float)pagina.Height.Point);
		}
		// --------------------------------------------------------------------------------
		// Sets the field's /V and asks the reader to draw its appearance; a field the form lacks is skipped.
		public void SetFieldValue(string name, string value) {
			// The form's /Fields are walked as dictionaries: PDFsharp's field classes need fonts.
			PdfArray campos = _documento.AcroForm?.Elements.GetArray("/Fields");
			for (int i = 0; campos != null && i < campos.Elements.Count; i++) {
				PdfDictionary campo = campos.Elements.GetDictionary(i);
				if (campo.Elements.GetString("/T") == name) {
					campo.Elements.SetString("/V", value);
					_documento.AcroForm.Elements.SetBoolean("/NeedAppearances", true);
				}
			}
		}
		// --------------------------------------------------------------------------------
		public void Save(Stream stream) {
			// PDFsharp saves a document only once, so the saved copy is opened for the next save.
			MemoryStream copia = new MemoryStream();
			_documento.Save(copia, false);
			copia.WriteTo(stream);
			_documento = PdfReader.Open(copia, PdfDocumentOpenMode.Modify);
		}
	}
}
