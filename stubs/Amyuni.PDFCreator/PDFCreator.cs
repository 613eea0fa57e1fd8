// Stand-in for the Amyuni PDF Creator viewer control. It renders no PDF content: the shown page
// is drawn as a white sheet in that page's proportions at the zoom, with its page number.
using System.Drawing;
using System.Windows.Forms;

namespace Amyuni.PDFCreator {
	public class PDFCreator : Control {
		private IacDocument _document;
		private int _currentPage = 1;
		private float _zoom = 1;
		// --------------------------------------------------------------------------------
		public IacDocument Document {
			get { return _document; }
			set { _document = value; _currentPage = 1; Invalidate(); }
		}
		// --------------------------------------------------------------------------------
		// One-based number of the shown page.
		public int CurrentPage {
			get { return _currentPage; }
			set { _currentPage = value; Invalidate(); }
		}
		// --------------------------------------------------------------------------------
		// Pixels per point.
		public float Zoom {
			get { return _zoom; }
			set { _zoom = value; Invalidate(); }
		}
		// --------------------------------------------------------------------------------
		// Draws a one-based page at the origin of the graphics, scaled by zoom units per point.
		public void DrawPage(Graphics graphics, int page, float zoom) {
			SizeF tamano = _document.PageSize(page);
			graphics.FillRectangle(Brushes.White, 0, 0, tamano.Width * zoom, tamano.Height * zoom);
			graphics.DrawString(page.ToString(), Font, Brushes.Black, 10, 10);
		}
		// --------------------------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if (_document != null) {
				DrawPage(e.Graphics, _currentPage, _zoom);
			}
		}
	}
}
