using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    /// <summary>
    /// Janela de espera mostrada enquanto uma tarefa roda (conexão com o banco, gravação das configurações).
    /// </summary>
    public class FrmProgresso : Form
    {
        private Label lblMensagem;
        private ProgressBar barra;

        public FrmProgresso()
        {
            InitializeComponent();
        }

        public FrmProgresso(string titulo) : this()
        {
            Text = titulo;
        }

        /// <summary>
        /// Mostra a mensagem já na criação: quem usa este construtor faz o trabalho dentro do using,
        /// sem chamar ExecutarTarefa.
        /// </summary>
        public FrmProgresso(string mensagem, int maximo, int valor, ProgressBarStyle estilo) : this()
        {
            lblMensagem.Text = mensagem;
            barra.Style = estilo;
            barra.Maximum = maximo;
            barra.Value = valor;
            Show();
            Refresh();
        }

        /// <summary>
        /// Inicia a tarefa, mostra a mensagem enquanto ela roda e só volta quando termina. Um erro da
        /// tarefa chega a quem chamou.
        /// </summary>
        public void ExecutarTarefa(Task tarefa, string mensagem)
        {
            lblMensagem.Text = mensagem;
            Show();
            Refresh();
            try
            {
                tarefa.Start();
                tarefa.Wait();
            }
            catch (AggregateException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            finally
            {
                Hide();
            }
        }

        private void InitializeComponent()
        {
            lblMensagem = new Label();
            barra = new ProgressBar();
            SuspendLayout();
            // 
            // lblMensagem
            // 
            lblMensagem.Location = new Point(12, 9);
            lblMensagem.Name = "lblMensagem";
            lblMensagem.Size = new Size(360, 20);
            lblMensagem.Text = "Aguarde...";
            // 
            // barra
            // 
            barra.Location = new Point(12, 34);
            barra.Name = "barra";
            barra.Size = new Size(360, 18);
            barra.Style = ProgressBarStyle.Marquee;
            // 
            // FrmProgresso
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(384, 64);
            ControlBox = false;
            Controls.Add(lblMensagem);
            Controls.Add(barra);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "FrmProgresso";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Aguarde";
            TopMost = true;
            ResumeLayout(false);
        }
    }
}
