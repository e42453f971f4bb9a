/*
 * Declares the service that drives the CONTPAQi SDK and the host display it reports to. A caller
 * sets sistema, idSucursal and opener before making calls, as the example Program does. The SDK
 * and company open and close methods return text, abrirSdkEmpresa and cerrarSdkEmpresa a bool, and
 * the invoicing operations a Respuesta.
 */
using System.Collections.Generic;
using System.Drawing;
using Common.Catalogs;
using Common.Contpaqi;
using Common.Entities;
using Common.Response;
using Common.Views;

namespace Common.Contracts
{
    /// <summary>
    /// The host's status display, told of each step of an invoicing operation.
    /// </summary>
    public interface IOpenerFacturas
    {
        /// <summary>
        /// colorFondo is a System.Drawing color for the status background; the example host drops
        /// it and only prints the text.
        /// </summary>
        void cambiarTextoEstatus(string texto, Color colorFondo);
        void modificarControl(bool habilitar);
        void validacionErrorEstadoInvalido(bool cambiar);
    }

    public interface IFacturaService
    {
        string sistema { get; set; }
        long idSucursal { get; set; }
        IOpenerFacturas opener { get; set; }
        Respuesta ValidarConexion();
        string buscarProducto(string codigo);
        string abrirSDK();
        string abrirSDK(ConfiguracionContpaqi configuracion);
        string abrirEmpresa();
        string abrirEmpresa(ConfiguracionContpaqi configuracion);
        string abrirEmpresa(string rutaEmpresa);
        string cerrarSDK();
        string cerrarEmpresa();
        bool abrirSdkEmpresa(ConfiguracionContpaqi configuracion);
        bool cerrarSdkEmpresa();
        string desbloqueaDocumento();
        Respuesta GuardarProducto(Producto producto);
        Respuesta GuardarCliente(Cliente cliente);
        Respuesta GenerarDocumento(Documento documento);
        Respuesta GenerarFormatos(Documento documento, bool esRegenerar);
        Respuesta GenerarFormatosControlFactura(Documento documento, bool esRegenerar);
        Respuesta CancelarDocumento(Documento documento);
        Respuesta facturarControlFactura(ControlFactura controlFactura, bool signalR = false);
        Respuesta GuardarDatosFiscalesControlFactura(ControlFactura controlFactura);
        string GuardarProductoNoExistente(ProductosNoExistentesSqlDTO producto);
        List<CatalogoEmpresasContpaq> listarEmpresas();
        List<CatalogoConceptosContpaq> listaConceptos();
        void actualizarMensajeDocumentoContpaqi(Documento documento);
        SeccionFactura guardarSeccionFactura(SeccionFactura seccionFactura);
    }
}
