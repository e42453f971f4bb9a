namespace Common.Response
{
    /// <summary>
    /// Result of a service operation: Exito 1 on success, Mensage for the user and Data for the
    /// object worked on.
    /// </summary>
    public class Respuesta
    {
        public int Exito { get; set; }
        public string Mensage { get; set; }
        public object Data { get; set; }
    }
}
