namespace Common.Views
{
    /// <summary>
    /// A store product that the company lacks, as ConsultaFacturas.obtenerProductosNoExistentes
    /// reads it.
    /// </summary>
    public class ProductosNoExistentesSqlDTO
    {
        public string codigoInterno { get; set; }
        public string descripcion { get; set; }
        public string codigoFiscal { get; set; }
        public string unidad { get; set; }
    }

    public class ValidacionFacturaMontosDTO
    {
        public int cuantosProductos { get; set; }
    }

    public class ValidacionTimbradoDTO
    {
        public int CESTADO { get; set; }
        public int CIMPRESO { get; set; }
        public int CIDDOCUMENTO { get; set; }
    }
}
