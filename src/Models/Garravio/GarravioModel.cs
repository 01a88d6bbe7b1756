namespace NorsaLor.Models.Garravio
{
    /// <summary>
    /// One journal entry line of the Garravio sheet. Every field is text, formatted before assignment.
    /// </summary>
    public class GarravioModel
    {
        public string Data { get; set; }
        public string Debito { get; set; }
        public string Credito { get; set; }
        public string Valor { get; set; }
        public string CodHistoricoPadrao { get; set; }
        public string Historico { get; set; }
        public string Fixo { get; set; }
    }
}
