/*
 * Starts the application. If the configuration file is missing, it shows the options dialog and
 * quits on cancel. It then connects to the database, shows the MDI main window with its menu and
 * status bar hidden, and asks for a login. The message loop runs only after a successful login.
 * Static fields hold the shared connections and session values, such as strConn1, which
 * Senhas.RetornaSenhas uses.
 */
using NorsaLor;
using NorsaLor.Forms;
using NorsaLor.Models;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;

namespace NorsaLor
{
    static class Program
    {
        public static string vNOMEUsuario = string.Empty;
        public static string vTokenUsuario = string.Empty;
        public static SqlConnection strConn1 = new SqlConnection();
        public static SqlConnection strConn2 = new SqlConnection();

        //Pastas de Registros
        public static string vPastaLOG = Application.StartupPath + @"\Log";

        public static Boolean FinalizarSistema = false;

        //Caminhos dos arquivos de configurações do Gestão SSExportações 
        public static readonly string ArquivoConfigExportacoes = Application.StartupPath + "\\Config.ini";

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Setup runs only when the file named by Funcoes.ArquivoConfigDorveTro is missing.
            if (!File.Exists(Funcoes.ArquivoConfigDorveTro))
            {
                using (FormOptions configs = new FormOptions())
                {
                    if (configs.ShowDialog() != DialogResult.OK)
                        return;
                }
            }

            if (!Funcoes.conectaBanco())
                return;

            MdiHome mdi = new MdiHome();
            // The menu and status bar are hidden once the window is first displayed.
            mdi.Shown += (s, e) =>
            {
                mdi.menuStrip.Visible = false;
                mdi.statusBar.Visible = false;
            };
            // The main window is shown before the modal login, so the login appears over it.
            // Application.Run later uses this same instance.
            mdi.Show();

            using (global::Forms.FrmLogin login = new global::Forms.FrmLogin())
            {
                if (login.ShowDialog() != DialogResult.OK)
                {
                    // A cancelled login exits before Application.Run, so the main window never
                    // gets a message loop.
                    Application.Exit();
                    return;
                }
            }

            Application.Run(mdi);

        }
    }
}
