namespace NorsaLor.Models.Prosoft
{
    /// <summary>
    /// One journal entry line. Every field, the date and amount included, is held as text.
    /// Dates and values must therefore be formatted before assignment.
    /// </summary>
    public class ProsoftModel
    {
        public string CNPJEmpresa { get; set; }
        public string Data { get; set; }
        public string Debito { get; set; }
        public string Credito { get; set; }
        public string Valor { get; set; }
        public string NumeroDocumento { get; set; }
        public string Historico { get; set; }
        public string ContaResultados { get; set; }
        public string CNPJParticipante { get; set; }
    }
}
