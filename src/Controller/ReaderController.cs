/*
 * Handles the reader window's commands and hands the display work to an IReaderView. It shows file
 * dialogs, saves copies, sends mail through a native DLL, and routes navigation and zoom choices
 * to the matching view calls. The view is given once in the constructor. Each instance remembers
 * the last open and save folders; until one is set, dialogs start in a shell folder chosen by the
 * Ubiquity key in sppg.config next to the executable. Static helpers read the target PDF path and
 * field values from FDF and XFDF files, and check for or install native components at startup.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using System.Text.RegularExpressions;

using Amyuni.PDFCreator;

namespace AlnoLor.Controller {
	public class ReaderController {
		// --------------------------------------------------------------------------------
		// Signaturas de llamadas a DLLs
		// --------------------------------------------------------------------------------
		// Enviar email con el PDF
		[DllImport("CorreoSMTP.dll")]		
		private static extern int SendMail(string dataFileName, int showConfigDialog, int showUserInterface, string sendTo, string SendToCC, string sendToCCO, string subject, string body, string attachments);

		// Comprobar propiedad en fichero de configuracion
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		private static extern uint GetPrivateProfileString(
					string lpAppName,
					string lpKeyName,
					string lpDefault,
					StringBuilder lpReturnedString,
					uint nSize,
					string lpFileName);
		// --------------------------------------------------------------------------------
		private AlnoLor.View.IReaderView _view;

		/// <summary>
		/// Folder of the last file written by AccionGuardarComo. It stays empty until the first
		/// successful save, so the save dialog falls back to GetDefaultDirectory.
		/// </summary>
		private string lastSaveDirectory = String.Empty;
		/// <summary>
		/// Folder of the last PDF, FDF or XFDF opened. It is not updated when the user picks a file
		/// with any other extension.
		/// </summary>
		private string lastOpenDirectory = String.Empty;

		// --------------------------------------------------------------------------------
		public enum AjusteDocumento {
			Pagina,
			Ancho,
			Alto
		}
		// --------------------------------------------------------------------------------
		public enum DestinoNavegacion {
			PrimeraPagina,
			PaginaAnterior,
			PaginaSiguiente,
			UltimaPagina
		}
		// --------------------------------------------------------------------------------
		public ReaderController(AlnoLor.View.IReaderView view) {
			// Options are refreshed at once, so the view enables its commands for its initial
			// state.
			_view = view;
			_view.RefrescarOpcionesDisponibles();
		}
		// --------------------------------------------------------------------------------
		private static string GetDefaultDirectory() {
			// Both return values are shell namespace paths (a '::' prefix plus a class id) rather
			// than disk folders, and they are used only as the file dialogs' InitialDirectory.
			if (EntornoUbicuidad()) {
				//Mis PCs
				return @"::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
			} else {
				//Mis documentos de usuario
				return @"::{450D8FBA-AD25-11D0-98A8-0800361B1103}";
			}
		}
		// --------------------------------------------------------------------------------
		public void AccionAbrirPDF() {
			using (OpenFileDialog ofd = new OpenFileDialog()) {
				ofd.Filter = "Archivos PDF|*.pdf|Archivos FDF|*.fdf|Archivos XFDF|*.xfdf|Todos los ficheros|*.*";
				if (String.IsNullOrEmpty(lastOpenDirectory)) {
					ofd.InitialDirectory = GetDefaultDirectory();
				} else {
					ofd.InitialDirectory = lastOpenDirectory;
				}

				// The DialogResult is ignored. A cancelled dialog leaves FileName empty, and the
				// next check treats that as no choice.
				ofd.ShowDialog();

				if (!String.IsNullOrEmpty(ofd.FileName)) {
					// The extension is upper-cased, so both 'a.Pdf' and 'A.PDF' reach CargarPDF. A
					// name with no extension gives an empty string and gets the warning.
					string extension = Path.GetExtension(ofd.FileName).ToUpper();
					if (extension == ".PDF") {
						lastOpenDirectory = Path.GetDirectoryName(ofd.FileName);
						
						// Carga los datos en la vista
						_view.CargarPDF(ofd.FileName);
					} else {
						if (extension == ".FDF") {
							lastOpenDirectory = Path.GetDirectoryName(ofd.FileName);

							_view.CargarFDF(ofd.FileName);
						} else {
							if (extension == ".XFDF") {
								lastOpenDirectory = Path.GetDirectoryName(ofd.FileName);

								_view.CargarXFDF(ofd.FileName);
							} else {
								MessageBox.Show("Debe seleccionar un formato válido para poder visualizarlo", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
							}
						}
					}
				}
			}
			
			// Refrescamos la vista
			_view.RefrescarOpcionesDisponibles();	
		}
		// --------------------------------------------------------------------------------
		private static bool EntornoUbicuidad() {
			// The result is true only when sppg.config exists and its [Configuration] Ubiquity
			// value parses as a nonzero integer. For example, '1' or '-3' gives true, while '0',
			// 'yes' or a missing key gives false.
			bool result = false;

			string ficheroConfiguracion = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "sppg.config");
			if (File.Exists(ficheroConfiguracion)) {
				// Buffer capacity and nSize are both 10, so the API cuts longer values to 9
				// characters plus the terminator before parsing.
				StringBuilder valor = new StringBuilder(10);
				GetPrivateProfileString("Configuration", "Ubiquity", "", valor, 10, ficheroConfiguracion);
				string stringValue = valor.ToString().Trim();
				try {
					int numero;
					result = !String.IsNullOrEmpty(stringValue) && Int32.TryParse(stringValue, out numero) && numero != 0;
				} catch { }
			}

			return result;
		}
		// --------------------------------------------------------------------------------
		public void AccionGuardarComo(IacDocument iacDocument, string currentFileName) {
			// A null document means there is nothing to save, so the user is warned and no dialog
			// opens.
			if (iacDocument == null) {
				MessageBox.Show("Debe cargar un fichero antes para poder guardarlo", "Atención", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			using (SaveFileDialog sfd = new SaveFileDialog()) {
				sfd.Filter = "Archivos PDF|*.pdf|Todos los ficheros|*.*";
				if (String.IsNullOrEmpty(lastSaveDirectory)) {
					sfd.InitialDirectory = GetDefaultDirectory();
				} else {
					sfd.InitialDirectory = lastSaveDirectory; 
				}

				sfd.ShowDialog();

				if (!String.IsNullOrEmpty(sfd.FileName)) {					
					// Both paths are trimmed and lower-cased before comparing, so 'C:\Doc.pdf' and
					// 'c:\doc.PDF' count as the same file and the save is refused.
					if (currentFileName.Trim().ToLower() != sfd.FileName.Trim().ToLower()) {
						// StreamWriter creates or truncates the target file. The document writes
						// straight to its BaseStream, and Close in finally releases the file even
						// if Save throws.
						StreamWriter streamWriter = new StreamWriter(sfd.FileName);
						try {
							iacDocument.Save(streamWriter.BaseStream);
							streamWriter.Flush();
						} finally {
							streamWriter.Close();
						}

						// This is reached only after a successful write; an exception from Save
						// leaves the method before this line.
						lastSaveDirectory = Path.GetDirectoryName(sfd.FileName);
					} else {
						MessageBox.Show("No se puede guardar una copia de un archivo sobre sí mismo.\n\nPor favor, seleccione otro nombre para la copia del archivo que va a realizar y vuelva a intentarlo.", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					}
				}
			}
		}
		// --------------------------------------------------------------------------------
		public void AccionImprimir(bool mostrarConfiguracion) {
			_view.Imprimir(mostrarConfiguracion);
		}
		// --------------------------------------------------------------------------------
		public void AccionEnviarPorEmail() {
			// The call passes empty recipients and body, the subject 'PDF', and the view's current
			// PDF path as the attachment. Both showConfigDialog and showUserInterface are passed
			// as 1.
			int status = SendMail(string.Empty, 1, 1, string.Empty, string.Empty, string.Empty, "PDF", string.Empty, _view.PathPDFActual);

			if (status != 0 && status != 1) { //status 1 es no error pues el usuario ha cancelado
				MessageBox.Show("Ha habido problemas con el envío del fichero por correo electrónico.\nPor favor, revise su configuración en inténtelo más tarde", "Advertencia", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}
		// --------------------------------------------------------------------------------
		public void AccionNavegar(DestinoNavegacion destinoNavegacion) {
			// Each enum value maps to exactly one view call. A value outside the enum matches no
			// case and does nothing.
			switch (destinoNavegacion) {
				case DestinoNavegacion.PaginaAnterior: {
					_view.IrAPaginaAnterior();
					break;
				}
				case DestinoNavegacion.PaginaSiguiente: {
					_view.IrAPaginaSiguiente();
					break;
				}
				case DestinoNavegacion.PrimeraPagina: {
					_view.IrAPrimeraPagina();
					break;
				}
				case DestinoNavegacion.UltimaPagina: {
					_view.IrAUltimaPagina();
					break;
				}
			}
		}
		// --------------------------------------------------------------------------------
		public void AccionNavegarA() {
			// Only a page number above 0 is passed on to the view; 0 or less leaves the view where
			// it is.
			int numeroPagina = ElegirPaginaDialog.Show(_view.ObtenerNumeroPaginas());

			if (numeroPagina > 0) {
				_view.IrAPagina(numeroPagina);
			}
		}
		// --------------------------------------------------------------------------------
		public void AccionAjustar(AjusteDocumento ajusteDocumento) {
			// This is the same one-to-one mapping as AccionNavegar, applied to the fit modes.
			switch (ajusteDocumento) {
				case AjusteDocumento.Alto: {
					_view.AjustarAAlto();
					break;
				}
				case AjusteDocumento.Ancho: {
					_view.AjustarAAncho();
					break;
				}
				case AjusteDocumento.Pagina: {
					_view.AjustarAPagina();
					break;
				}
			}
		}
		// --------------------------------------------------------------------------------
		public static string GetPDFFromFDF(String fdfFile) {
			// Regex.Unescape turns backslash escapes into plain characters before the scan. The
			// text is read with Encoding.Default, the system's ANSI code page.
			String data = Regex.Unescape(File.ReadAllText(fdfFile, Encoding.Default));

			String file = String.Empty;

			// Only the first '/F(' is used; with none, the empty string is returned.
			if (data.Contains("/F(")) {
				int index = data.IndexOf("/F(") + "/F(".Length;
				int abiertos = 1;
				int cerrados = 0;
				// Parentheses are counted so that nested pairs stay in the name. For
				// '/F(a(b).pdf)', abiertos goes to 2 at '(' and cerrados reaches 2 at the final
				// ')', which yields 'a(b).pdf'.
				while (abiertos != cerrados) {
					char c = data.Substring(index, 1)[0];
					if (c == '(') {
						abiertos++;
					} else {
						if (c == ')') {
							cerrados++;
						}
					}

					// The closing parenthesis that balances the count is left out of the result,
					// while inner ')' characters are kept.
					if (!(c == ')' && abiertos == cerrados)) {
						file += c;
					}

					index++;
				}
			}

			return file;
		}
		// --------------------------------------------------------------------------------
		public static string GetPDFFromXFDF(String xfdfFile) {
			string result = string.Empty;
				
			XmlDocument doc = new XmlDocument();
			// With no resolver, DTDs and other external references named in the file are not
			// fetched during Load.
			doc.XmlResolver = null;

			using (StreamReader reader = new StreamReader(xfdfFile)) {
				doc.Load(reader);
			}

			// The href of the first <f> element at any depth is used; if there is no <f> element,
			// the result stays empty.
			if (doc.GetElementsByTagName("f").Count > 0) {
				result = doc.GetElementsByTagName("f")[0].Attributes["href"].Value;
			}

			return result;
		}
		// --------------------------------------------------------------------------------
		public static Dictionary<string, string> GetCamposFromFDF(String fdfFile) {
			// Each "/T (nombre) /V (valor)" pair, read as GetPDFFromFDF reads the file.
			Dictionary<string, string> campos = new Dictionary<string, string>();
			String data = Regex.Unescape(File.ReadAllText(fdfFile, Encoding.Default));
			// Each name and value ends at its first ')'. For example, '/T (Nombre) /V (Ana)'
			// stores campos["Nombre"] = "Ana", and a later pair with the same name overwrites it.
			foreach (Match campo in Regex.Matches(data, @"/T\s*\(([^)]*)\)\s*/V\s*\(([^)]*)\)")) {
				campos[campo.Groups[1].Value] = campo.Groups[2].Value;
			}

			return campos;
		}
		// --------------------------------------------------------------------------------
		public static Dictionary<string, string> GetCamposFromXFDF(String xfdfFile) {
			Dictionary<string, string> campos = new Dictionary<string, string>();
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(xfdfFile);

			// GetElementsByTagName matches <field> at any depth, so nested fields are included as
			// well. InnerText joins all the text below each element, and a repeated name keeps the
			// last value.
			foreach (XmlElement campo in doc.GetElementsByTagName("field")) {
				campos[campo.GetAttribute("name")] = campo.InnerText;
			}

			return campos;
		}
		// --------------------------------------------------------------------------------
		public static void CheckComponentsInstalled() {
			// Creating the object is the whole check, so any load failure surfaces as an exception
			// here. Program treats a FileLoadException as the signal to run InstallVCRedist.
			new PDFCreator();
		}
		// --------------------------------------------------------------------------------
		public static void InstallVCRedist() {
			// The installer is looked for in a bin folder beside the executable; if it is absent,
			// nothing happens.
			string pathBin = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "bin");
			string vcRedistFullPath = Path.Combine(pathBin, "vcredist_x86.exe");

			if (File.Exists(vcRedistFullPath)) {
				// The installer gets the '/q' argument, and WaitForExit blocks so that startup
				// continues only after it ends.
				Process p = Process.Start(vcRedistFullPath, "/q");
				p.WaitForExit();
			}
		}
	}
}
