/*
 * Runs the main reader window: each tool strip button forwards its click to a ReaderController,
 * and the controller drives the form back through its view methods, such as loading, printing,
 * moving between pages and zooming. Every load goes through Mostrar and AbrirDocumento, which turn
 * an FDF or XFDF into the PDF it names, filled with its field values; MergeDocument uses the same
 * loading to write a file without a window. The viewer control holds the document and the current
 * page. Each page move clamps the page number and then re-enables the buttons to match.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using AlnoLor.Controller;
using static AlnoLor.Controller.ReaderController;
using Amyuni.PDFCreator;

namespace AlnoLor {
	/// <summary>
	/// Main window: a tool strip with the controller's actions over the PDFCreator control.
	/// </summary>
	public class FormReader : Form, AlnoLor.View.IReaderView {
		/// <summary>
		/// Assigned at the end of the constructor; the button delegates read it only when clicked,
		/// so they can be built before it exists.
		/// </summary>
		private ReaderController _controller;
		private PDFCreator _visor = new PDFCreator();
		private ToolStrip _barra = new ToolStrip();
		/// <summary>
		/// Kept so that RefrescarOpcionesDisponibles can narrow the four page-move buttons after
		/// enabling the whole bar.
		/// </summary>
		private ToolStripItem _primera, _anterior, _siguiente, _ultima;
		/// <summary>
		/// Path of the PDF actually shown, which for an FDF or XFDF is the resolved PDF and not the
		/// data file; it stays empty until the first load.
		/// </summary>
		private string _pathPDFActual = String.Empty;

		// --------------------------------------------------------------------------------
		public FormReader() {
			Text = "AlnoLor";
			ClientSize = new Size(800, 600);
			_visor.Dock = DockStyle.Fill;
			Controls.Add(_visor);
			_barra.LayoutStyle = ToolStripLayoutStyle.Flow;
			// The tool strip docks to the top by default, and since it is added after the filled
			// viewer, it is laid out first, so the viewer fills only the space below it.
			Controls.Add(_barra);

			// Abrir must stay the first item, because RefrescarOpcionesDisponibles keeps Items[0]
			// enabled even when there is no document.
			Boton("Abrir", delegate { _controller.AccionAbrirPDF(); });
			// Passes the viewer's live document, so values filled in from an FDF or XFDF are part
			// of what gets saved.
			Boton("Guardar como", delegate { _controller.AccionGuardarComo(_visor.Document, PathPDFActual); });
			Boton("Imprimir", delegate { _controller.AccionImprimir(true); });
			Boton("Imprimir directamente", delegate { _controller.AccionImprimir(false); });
			Boton("Enviar por email", delegate { _controller.AccionEnviarPorEmail(); });
			_primera = Boton("Primera página", delegate { _controller.AccionNavegar(DestinoNavegacion.PrimeraPagina); });
			_anterior = Boton("Página anterior", delegate { _controller.AccionNavegar(DestinoNavegacion.PaginaAnterior); });
			_siguiente = Boton("Página siguiente", delegate { _controller.AccionNavegar(DestinoNavegacion.PaginaSiguiente); });
			_ultima = Boton("Última página", delegate { _controller.AccionNavegar(DestinoNavegacion.UltimaPagina); });
			Boton("Ir a página", delegate { _controller.AccionNavegarA(); });
			Boton("Ajustar a página", delegate { _controller.AccionAjustar(AjusteDocumento.Pagina); });
			Boton("Ajustar al ancho", delegate { _controller.AccionAjustar(AjusteDocumento.Ancho); });
			Boton("Ajustar al alto", delegate { _controller.AccionAjustar(AjusteDocumento.Alto); });

			// Created last, with this form as its view, once every button and the viewer exist.
			_controller = new ReaderController(this);
		}
		// --------------------------------------------------------------------------------
		public FormReader(string path) : this() {
			// Runs after the chained constructor, so the viewer, the buttons and the controller
			// already exist.
			Mostrar(path);
		}
		// --------------------------------------------------------------------------------
		private ToolStripItem Boton(string texto, EventHandler accion) {
			// Items.Add with a click handler creates a button for it; the item is returned so the
			// page buttons can be kept.
			return _barra.Items.Add(texto, null, accion);
		}
		// --------------------------------------------------------------------------------
		// An FDF or XFDF gives its PDF, relative to its own folder, with its field values.
		private static IacDocument AbrirDocumento(string path, out string pathPDF) {
			// The extension is compared upper-cased, so ".fdf" also matches; any other extension
			// is opened as a PDF with no fields.
			string extension = Path.GetExtension(path).ToUpper();
			var campos = new System.Collections.Generic.Dictionary<string, string>();
			pathPDF = path;
			if (extension == ".FDF") {
				pathPDF = GetPDFFromFDF(path);
				campos = GetCamposFromFDF(path);
			} else if (extension == ".XFDF") {
				pathPDF = GetPDFFromXFDF(path);
				campos = GetCamposFromXFDF(path);
			}
			// Path.Combine returns the second path when it is absolute; a relative one is resolved
			// against the data file's folder, e.g. /tmp/x/datos.fdf naming form.pdf gives
			// /tmp/x/form.pdf.
			pathPDF = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), pathPDF);

			IacDocument documento = new IacDocument(pathPDF);
			// Fields are applied one by one; a name the form lacks is skipped by SetFieldValue.
			foreach (var campo in campos) {
				documento.SetFieldValue(campo.Key, campo.Value);
			}
			return documento;
		}
		// --------------------------------------------------------------------------------
		private void Mostrar(string path) {
			string pathPDF;
			// Setting Document resets the viewer to page 1.
			_visor.Document = AbrirDocumento(path, out pathPDF);
			_pathPDFActual = pathPDF;
			Text = "AlnoLor - " + Path.GetFileName(_pathPDFActual);
			// Goes through IrAPagina so the button states match the new document.
			IrAPrimeraPagina();
		}
		// --------------------------------------------------------------------------------
		// Writes the source, loaded as the viewer would, to the target without a window.
		public static void MergeDocument(string pathOrigen, string pathDestino) {
			string pathPDF;
			IacDocument documento = AbrirDocumento(pathOrigen, out pathPDF);
			// File.Create overwrites any existing target.
			using (FileStream destino = File.Create(pathDestino)) {
				documento.Save(destino);
			}
		}
		// --------------------------------------------------------------------------------
		public string PathPDFActual {
			get { return _pathPDFActual; }
		}
		// --------------------------------------------------------------------------------
		public void CargarPDF(string pathPDF) {
			Mostrar(pathPDF);
		}
		// --------------------------------------------------------------------------------
		public void CargarFDF(string pathFDF) {
			Mostrar(pathFDF);
		}
		// --------------------------------------------------------------------------------
		public void CargarXFDF(string pathXFDF) {
			Mostrar(pathXFDF);
		}
		// --------------------------------------------------------------------------------
		public void RefrescarOpcionesDisponibles() {
			// Everything but Abrir needs a document; the page moves also need somewhere to go.
			foreach (ToolStripItem boton in _barra.Items) {
				boton.Enabled = _visor.Document != null || boton == _barra.Items[0];
			}
			// Chained assignment: both buttons take _primera's state from the loop, which is true
			// only when a document is loaded, and also need a page before this one; e.g. on page 1
			// of 3, Primera and Anterior go off while Siguiente and Última stay on, since 1 < 3.
			_primera.Enabled = _anterior.Enabled = _primera.Enabled && _visor.CurrentPage > 1;
			_siguiente.Enabled = _ultima.Enabled = _siguiente.Enabled && _visor.CurrentPage < ObtenerNumeroPaginas();
		}
		// --------------------------------------------------------------------------------
		public void Imprimir(bool mostrarConfiguracion) {
			using (PrintDocument impresion = new PrintDocument()) {
				// The handler captures this counter and reads it on every PrintPage event; it
				// restarts at 1 for each call.
				int pagina = 1;
				// Printer units are hundredths of an inch, and a point is 1/72 inch.
				impresion.PrintPage += delegate(object sender, PrintPageEventArgs e) {
					_visor.DrawPage(e.Graphics, pagina, 100f / 72);
					// Pre-increment: after page 1 of 2 the counter is 2 and 2 <= 2 asks for more;
					// after page 2 it is 3, which ends the job.
					e.HasMorePages = ++pagina <= ObtenerNumeroPaginas();
				};

				if (mostrarConfiguracion) {
					using (PrintDialog dialogo = new PrintDialog()) {
						dialogo.Document = impresion;
						if (dialogo.ShowDialog() != DialogResult.OK) {
							// A cancelled print dialog returns without printing, and the using
							// block still disposes the PrintDocument.
							return;
						}
					}
				}
				impresion.Print();
			}
		}
		// --------------------------------------------------------------------------------
		public int ObtenerNumeroPaginas() {
			// Returns 0 with no document, so IrAPagina clamps to page 1.
			return _visor.Document == null ? 0 : _visor.Document.PageCount;
		}
		// --------------------------------------------------------------------------------
		public void IrAPrimeraPagina() {
			IrAPagina(1);
		}
		// --------------------------------------------------------------------------------
		public void IrAPaginaAnterior() {
			IrAPagina(_visor.CurrentPage - 1);
		}
		// --------------------------------------------------------------------------------
		public void IrAPaginaSiguiente() {
			IrAPagina(_visor.CurrentPage + 1);
		}
		// --------------------------------------------------------------------------------
		public void IrAUltimaPagina() {
			IrAPagina(ObtenerNumeroPaginas());
		}
		// --------------------------------------------------------------------------------
		public void IrAPagina(int numeroPagina) {
			// Clamps into 1..page count, e.g. 5 in a 3-page document gives 3 and 0 gives 1.
			_visor.CurrentPage = Math.Max(1, Math.Min(numeroPagina, ObtenerNumeroPaginas()));
			// The controller refreshes only after Abrir.
			RefrescarOpcionesDisponibles();
		}
		// --------------------------------------------------------------------------------
		public void AjustarAPagina() {
			Ajustar(true, true);
		}
		// --------------------------------------------------------------------------------
		public void AjustarAAncho() {
			Ajustar(true, false);
		}
		// --------------------------------------------------------------------------------
		public void AjustarAAlto() {
			Ajustar(false, true);
		}
		// --------------------------------------------------------------------------------
		private void Ajustar(bool ancho, bool alto) {
			// Needs a loaded document; the page size is in points and Zoom is pixels per point.
			SizeF pagina = _visor.Document.PageSize(_visor.CurrentPage);
			float zoomAncho = _visor.ClientSize.Width / pagina.Width;
			float zoomAlto = _visor.ClientSize.Height / pagina.Height;
			// E.g. a 600x400 viewer over a 595x842-point page gives a width zoom of about 1.008
			// and a height zoom of about 0.475; fitting the whole page takes the smaller, 0.475.
			_visor.Zoom = ancho && alto ? Math.Min(zoomAncho, zoomAlto) : ancho ? zoomAncho : zoomAlto;
		}
	}
}
