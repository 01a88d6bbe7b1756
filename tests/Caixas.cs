/*
 * Lets tests run forms that show message boxes, with no one there to answer them. Caixas polls the
 * open forms on a WinForms timer, records each box's text and closes the box. Tela reaches private
 * fields and event handlers by name through reflection. A test creates Caixas before the form,
 * then reads Ultima after a click to check the last message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace NorsaLor.Tests
{
    /// <summary>
    /// Answers the program's message boxes while a test runs: keeps each text and answers yes/no
    /// questions with Resposta and the others with OK.
    /// </summary>
    public sealed class Caixas : IDisposable
    {
        /// <summary>
        /// The message box window type is looked up by name, and its private text and button fields
        /// are read below.
        /// </summary>
        private static readonly Type tipoCaixa = typeof(Form).Assembly.GetType("System.Windows.Forms.MessageBox+MessageBoxForm");
        /// <summary>
        /// This timer ticks from the message loop, and a modal box runs its own loop, so boxes
        /// shown inside a handler are still answered.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };
        public readonly List<string> Textos = new List<string>();
        public DialogResult Resposta = DialogResult.Yes;

        public Caixas()
        {
            timer.Tick += (s, e) =>
            {
                // ToList copies the matches first, because closing a box changes
                // Application.OpenForms while the loop runs.
                foreach (Form caixa in Application.OpenForms.Cast<Form>().Where(f => f.GetType() == tipoCaixa && f.Visible).ToList())
                {
                    Textos.Add((string)tipoCaixa.GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caixa));
                    var botoes = (MessageBoxButtons)tipoCaixa.GetField("msgbox_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(caixa);
                    // Setting DialogResult closes the modal box; yes/no questions get Resposta,
                    // which is Yes unless a test changes it.
                    caixa.DialogResult = botoes == MessageBoxButtons.YesNo ? Resposta : DialogResult.OK;
                }
            };
            timer.Start();
        }

        /// <summary>
        /// Null when no box has appeared.
        /// </summary>
        public string Ultima => Textos.LastOrDefault();

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    /// <summary>
    /// Reaches a form's controls and handlers as the designer wired them.
    /// </summary>
    public static class Tela
    {
        /// <summary>
        /// A misspelled name makes GetField return null, and the call then throws.
        /// </summary>
        public static T Campo<T>(object form, string nome) =>
            (T)form.GetType().GetField(nome, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Handlers get a null sender and empty EventArgs.
        /// </summary>
        public static void Clicar(object form, string metodo) =>
            form.GetType().GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
    }
}
