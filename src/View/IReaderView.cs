namespace AlnoLor.View {
	/// <summary>
	/// Operations the controller needs from the window; the controller never touches controls
	/// directly.
	/// </summary>
	public interface IReaderView {
		// --------------------------------------------------------------------------------
		// Propiedades
		// --------------------------------------------------------------------------------
		string PathPDFActual { get; }
		// --------------------------------------------------------------------------------
		// Metodos
		// --------------------------------------------------------------------------------
		// Carga
		void CargarPDF(string pathPDF);
		/// <summary>
		/// Takes the form-data path; the view resolves the PDF it points to.
		/// </summary>
		void CargarFDF(string pathFDF);
		void CargarXFDF(string pathXFDF);
		// Refresco de opciones
		/// <summary>
		/// Called after any user action that may change which commands are available.
		/// </summary>
		void RefrescarOpcionesDisponibles();
		// Impresion
		void Imprimir(bool mostrarConfiguracion);
		// Navegacion
		int ObtenerNumeroPaginas();
		void IrAPrimeraPagina();
		void IrAPaginaAnterior();
		void IrAPaginaSiguiente();
		void IrAUltimaPagina();
		/// <summary>
		/// The page number is one-based; the controller only passes values greater than zero.
		/// </summary>
		void IrAPagina(int numeroPagina);
		void AjustarAPagina();
		void AjustarAAncho();
		void AjustarAAlto();
	}
}
