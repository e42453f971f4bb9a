namespace Common.Contpaqi
{
    /// <summary>
    /// Row of the configuration table that ties a sistema, machine and branch to a company.
    /// </summary>
    public class ConfiguracionContpaqi
    {
        public string SdkRutaEjecutables { get; set; }
        public string SdkSistema { get; set; }
        public string SdkUsuario { get; set; }
        public string SdkClave { get; set; }
        public string SdkRutaEmpresa { get; set; }
        public string SdkRutaReporte { get; set; }
        public string SdkRutaComprobantes { get; set; }
        public int sistemaOrigen { get; set; }
        public string codigoConcepto { get; set; }
        public string serie { get; set; }
        public string passwordEmisor { get; set; }
        public int idEmpresaContpaq { get; set; }
    }

    /// <summary>
    /// CESTADO of a company document.
    /// </summary>
    public enum EstadoFacturacion
    {
        TIMBRADO = 2
    }

    public enum ProcesoControlFactura
    {
        GENERAR_OTIMBRAR,
        SOLO_GENERAR_FORMATOS
    }
}
