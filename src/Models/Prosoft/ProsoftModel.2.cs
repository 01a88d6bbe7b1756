namespace NorsaLor.Models.Prosoft
{
    /// <summary>
    /// Every field is a string, so formatting of dates and values has to be done before assignment.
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
