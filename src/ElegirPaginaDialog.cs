using System.Drawing;
using System.Windows.Forms;

namespace AlnoLor {
	/// <summary>
	/// Modal dialog to choose a page from 1 to the document's page count.
	/// </summary>
	public class ElegirPaginaDialog : Form {
		private NumericUpDown _pagina = new NumericUpDown();

		// --------------------------------------------------------------------------------
		private ElegirPaginaDialog(int numeroPaginas) {
			Text = "Ir a página";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new Size(200, 75);
			_pagina.SetBounds(10, 10, 180, 20);
			_pagina.Minimum = 1;
			_pagina.Maximum = numeroPaginas;

			Button aceptar = new Button { Text = "Aceptar", DialogResult = DialogResult.OK, Location = new Point(10, 42) };
			Button cancelar = new Button { Text = "Cancelar", DialogResult = DialogResult.Cancel, Location = new Point(115, 42) };
			AcceptButton = aceptar;
			CancelButton = cancelar;
			Controls.AddRange(new Control[] { _pagina, aceptar, cancelar });
		}
		// --------------------------------------------------------------------------------
		/// <summary>
		/// Returns the chosen page, or 0 when the dialog is cancelled.
		/// </summary>
		public static int Show(int numeroPaginas) {
			using (ElegirPaginaDialog dialogo = new ElegirPaginaDialog(numeroPaginas)) {
				return dialogo.ShowDialog() == DialogResult.OK ? (int)dialogo._pagina.Value : 0;
			}
		}
	}
}
