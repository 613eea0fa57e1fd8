/*
 * xUnit tests that build a FormReader over a generated PDF, click toolbar items by their text and
 * check the viewer state or the files produced. Modal dialogs opened by a click are answered by a
 * timer scheduled before that click. Some tests rely on the environment: the print test needs a
 * printer that writes PDFs under HOME/PDF, the email test needs an outbox folder, and the merge
 * test needs a form.pdf in the working directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AlnoLor.Controller;
using Amyuni.PDFCreator;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace AlnoLor.Tests {
	/// <summary>
	/// Each job through FormReader as Program.cs creates it, over files in a folder of its own.
	/// </summary>
	public class FormReaderTests {
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own random folder.
		/// </summary>
		private string _carpeta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		// --------------------------------------------------------------------------------
		private string Ruta(string nombre) {
			return Path.Combine(_carpeta, nombre);
		}
		// --------------------------------------------------------------------------------
		private string Pdf(int paginas) {
			// Pages use PDFsharp's default size, which the zoom test takes as 595 by 842 points.
			PdfDocument documento = new PdfDocument();
			for (int i = 0; i < paginas; i++) {
				documento.AddPage();
			}
			// The file is always named doc.pdf, so each test builds one document.
			documento.Save(Ruta("doc.pdf"));
			return Ruta("doc.pdf");
		}
		// --------------------------------------------------------------------------------
		private static ToolStripItem Boton(FormReader form, string texto) {
			// Single throws unless exactly one item has this text, so a renamed button fails the
			// test.
			return form.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Single(i => i.Text == texto);
		}
		// --------------------------------------------------------------------------------
		// Answers the next modal dialog once it is open.
		private static void Responder(Action<Form> respuesta) {
			// A Windows Forms timer ticks on the UI thread, and it keeps ticking inside
			// ShowDialog's modal loop; it must be started before the click that blocks in that
			// loop.
			System.Windows.Forms.Timer temporizador = new System.Windows.Forms.Timer { Interval = 200 };
			temporizador.Tick += delegate {
				// Picks the most recently opened modal form; the timer stops after the first one
				// found.
				Form dialogo = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
				if (dialogo != null) {
					temporizador.Stop();
					respuesta(dialogo);
				}
			};
			temporizador.Start();
		}
		// --------------------------------------------------------------------------------
		[Fact]
		public void NavegaYHabilitaLosComandos() {
			// A form with no document enables only Abrir.
			Assert.Equal(new[] { "Abrir" }, new FormReader().Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>().Where(i => i.Enabled).Select(i => i.Text));

			FormReader form = new FormReader(Pdf(3));
			// Optionally clicks a command, then checks the viewer's page and the enabled state of
			// the four page-move buttons.
			Action<string, int, bool, bool> comprobar = (comando, pagina, atras, adelante) => {
				if (comando == "Ir a página") {
					Responder(d => { d.Controls.OfType<NumericUpDown>().Single().Value = pagina; d.AcceptButton.PerformClick(); });
				}
				if (comando != null) {
					Boton(form, comando).PerformClick();
				}
				Assert.Equal(pagina, form.Controls.OfType<PDFCreator>().Single().CurrentPage);
				Assert.Equal(new[] { atras, atras, adelante, adelante }, new[] { "Primera página", "Página anterior", "Página siguiente", "Última página" }.Select(t => Boton(form, t).Enabled));
			};
			// A null command checks the state right after loading: page 1 of 3.
			comprobar(null, 1, false, true);
			comprobar("Página siguiente", 2, true, true);
			comprobar("Última página", 3, true, false);
			comprobar("Ir a página", 2, true, true);
			comprobar("Primera página", 1, false, true);
		}
		// --------------------------------------------------------------------------------
		[Fact]
		public void CadaAjusteCambiaElZoom() {
			FormReader form = new FormReader(Pdf(1));
			PDFCreator visor = form.Controls.OfType<PDFCreator>().Single();
			// The expected zooms come from the viewer's own client size and are compared to three
			// decimals.
			float ancho = visor.ClientSize.Width / 595f, alto = visor.ClientSize.Height / 842f;

			Boton(form, "Ajustar al ancho").PerformClick();
			Assert.Equal(ancho, visor.Zoom, 3);
			Boton(form, "Ajustar al alto").PerformClick();
			Assert.Equal(alto, visor.Zoom, 3);
			Boton(form, "Ajustar a página").PerformClick();
			Assert.Equal(Math.Min(ancho, alto), visor.Zoom, 3);
		}
		// --------------------------------------------------------------------------------
		[Fact]
		public void GuardaUnaCopia() {
			string copia = Ruta("copia.pdf");
			FormReader form = new FormReader(Pdf(2));
			// Types the target path into the dialog's first editable combo box and accepts.
			Responder(d => { d.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = copia; d.AcceptButton.PerformClick(); });
			Boton(form, "Guardar como").PerformClick();

			Assert.Equal(2, PdfReader.Open(copia).PageCount);
		}
		// --------------------------------------------------------------------------------
		[Fact]
		public void ImprimeCadaPaginaEnLaImpresora() {
			// Files already in the folder are recorded so that only the new job counts.
			string carpeta = Directory.CreateDirectory(Environment.GetEnvironmentVariable("HOME") + "/PDF").FullName;
			string[] antes = Directory.GetFiles(carpeta);
			Boton(new FormReader(Pdf(2)), "Imprimir directamente").PerformClick();

			// The printer writes the job as a PDF; wait for it at most a minute.
			for (int i = 0; ; i++) {
				Thread.Sleep(500);
				try {
					// The filter swallows failures while i < 120, retrying every 500 ms; the 121st
					// failure propagates, which is about a minute.
					Assert.Equal(2, PdfReader.Open(Directory.GetFiles(carpeta).Except(antes).Single()).PageCount);
					return;
				} catch (Exception) when (i < 120) {
				}
			}
		}
		// --------------------------------------------------------------------------------
		[Fact]
		public void EnviaElPDFAdjunto() {
			string pdf = Pdf(1);
			string bandeja = Directory.CreateDirectory(Ruta("bandeja")).FullName;
			// The sent message is expected to appear as a file in the folder this variable names.
			Environment.SetEnvironmentVariable("CORREOSMTP_OUTBOX", bandeja);
			Boton(new FormReader(pdf), "Enviar por email").PerformClick();

			string correo = File.ReadAllText(Directory.GetFiles(bandeja).Single());
			Assert.Contains("\nSubject: PDF\n", correo);
			// The attachment is the text after the first blank line following "filename="; once
			// the "--parte--" boundary is removed, it must decode from base64 to the PDF's exact
			// bytes.
			string adjunto = correo.Substring(correo.IndexOf("\n\n", correo.IndexOf("filename=")));
			Assert.Equal(File.ReadAllBytes(pdf), Convert.FromBase64String(adjunto.Replace("--parte--", "")));
		}
		// --------------------------------------------------------------------------------
		[Fact]
		public void MergeRellenaElFormularioDeUnFDFYDeUnXFDF() {
			File.Copy("form.pdf", Ruta("form.pdf"));
			// Both data files name form.pdf relative to their own folder and give the field
			// nombre, Juan in the FDF and Ana in the XFDF.
			File.WriteAllText(Ruta("datos.fdf"), "<< /FDF << /F(form.pdf) /Fields [ << /T (nombre) /V (Juan) >> ] >> >>");
			File.WriteAllText(Ruta("datos.xfdf"), "<xfdf><f href=\"form.pdf\"/><fields><field name=\"nombre\"><value>Ana</value></field></fields></xfdf>");

			foreach (string[] caso in new[] { new[] { "datos.fdf", "Juan" }, new[] { "datos.xfdf", "Ana" } }) {
				string salida = Ruta(caso[1] + ".pdf");
				FormReader.MergeDocument(Ruta(caso[0]), salida);

				PdfDictionary formulario = PdfReader.Open(salida).AcroForm;
				Assert.Equal(caso[1], formulario.Elements.GetArray("/Fields").Elements.GetDictionary(0).Elements.GetString("/V"));
				Assert.True(formulario.Elements.GetBoolean("/NeedAppearances"));
			}
		}
		// --------------------------------------------------------------------------------
		[Fact]
		public void GetPDFFromFDFCuentaLosParentesisAnidados() {
			// A name with nested parentheses must come back whole, and a file with no /F gives an
			// empty string.
			File.WriteAllText(Ruta("a.fdf"), "/F(a(b).pdf)");
			File.WriteAllText(Ruta("b.fdf"), "/Fields []");

			Assert.Equal("a(b).pdf", ReaderController.GetPDFFromFDF(Ruta("a.fdf")));
			Assert.Equal("", ReaderController.GetPDFFromFDF(Ruta("b.fdf")));
		}
	}
}
