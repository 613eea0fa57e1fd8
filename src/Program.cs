/*
 * Starts the application: runs the component check, falling back to the bundled installer on
 * FileLoadException, then picks a mode from the arguments. One existing file opens in the reader
 * window; '/MERGE' or '-MERGE' with an existing source and a new target merges without a window;
 * anything else opens an empty reader.
 */
using System;
using System.Windows.Forms;
using System.IO;
using AlnoLor.Controller;

namespace AlnoLor {
	static class Program {
		/// <summary>
		/// Punto de entrada principal para la aplicación.
		/// </summary>
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			#region Inicializacion librerias
            try {
                ReaderController.CheckComponentsInstalled();
            } catch (FileLoadException) {
				ReaderController.InstallVCRedist();
			}
            #endregion Inicializacion librerias

			if (args.Length == 1 && File.Exists(args[0])) {
				Application.Run(new FormReader(args[0]));
			} else {
				if (args.Length == 3 && (args[0].ToUpper() == "/MERGE" || args[0].ToUpper() == "-MERGE") && File.Exists(args[1]) && !File.Exists(args[2])) {
					FormReader.MergeDocument(args[1], args[2]);
				} else {
					Application.Run(new FormReader());
				}
			}
		}
	}
}
