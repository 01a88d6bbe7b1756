/*
 * Shows each string of the given list as one row of a window-filling ListBox. The items are copied
 * at construction, so later changes to the list do not appear.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace NorsaLor.Forms
{
    /// <summary>
    /// Lista as inconsistências encontradas por uma exportação.
    /// </summary>
    public class FormErros : Form
    {
        private ListBox lstErros;

        public FormErros(List<string> erros)
        {
            InitializeComponent();
            lstErros.Items.AddRange(erros.ToArray());
        }

        private void InitializeComponent()
        {
            lstErros = new ListBox();
            SuspendLayout();
            // 
            // lstErros
            // 
            lstErros.Dock = DockStyle.Fill;
            lstErros.HorizontalScrollbar = true;
            lstErros.Name = "lstErros";
            // 
            // FormErros
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(640, 400);
            Controls.Add(lstErros);
            Name = "FormErros";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Inconsistências da exportação";
            ResumeLayout(false);
        }
    }
}
