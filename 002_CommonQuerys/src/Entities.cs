/*
 * Data carried between the host, the service and the models; no type here has logic. Documento is
 * the central one: CFDIComprobanteModelo inserts it by elemento and idElemento, then fills
 * idDocumentoContpaqi, serie, folio, idDocumento, timbrado and documentosGenerados from the stored
 * row. SeccionFactura and ControlFactura group an invoice's sections with their products.
 */
using System;
using System.Collections.Generic;
using Common.Catalogs;
using Common.Contpaqi;
using Common.ValueObjects;

namespace Common.Entities
{
    public class Producto
    {
        public string codigoInterno { get; set; }
        public string descripcion { get; set; }
        public string codigoFiscal { get; set; }
        public double cantidadVenta { get; set; }
        public double precioVenta { get; set; }
        public Unidad unidad { get; set; }
    }

    /// <summary>
    /// One product line of an invoice section.
    /// </summary>
    public class ProductoSeccionFactura
    {
        /// <summary>
        /// guardarSeccionFactura binds idProducto, cantidad and precio for each line; codigoInterno
        /// and descripcion are not stored by it.
        /// </summary>
        public long idProducto { get; set; }
        public string codigoInterno { get; set; }
        public string descripcion { get; set; }
        public double cantidad { get; set; }
        public double precio { get; set; }
    }

    public class DatosFiscales
    {
        public long idDatosFiscales { get; set; }
        public string nombreRazonSocial { get; set; }
        public string rfc { get; set; }
        public string regimenFiscal { get; set; }
        public string usoCfdi { get; set; }
        public string correo { get; set; }
        public string correo2 { get; set; }
        public string correo3 { get; set; }
        public string telefono { get; set; }
        public string codigoPostal { get; set; }
        public string colonia { get; set; }
        public string calle { get; set; }
        public string numeroExterior { get; set; }
        public string numeroInterior { get; set; }
        public Pais pais { get; set; }
        public Estado estado { get; set; }
        public Ciudad ciudad { get; set; }
        public Municipio municipio { get; set; }
    }

    public class Cliente
    {
        public DatosFiscales datosFiscales { get; set; }
    }

    /// <summary>
    /// The invoice of one sale element, as the service generates it and the contpaqi document
    /// table records it.
    /// </summary>
    public class Documento
    {
        /// <summary>
        /// 0 until registrarDocumentoContpaqi reads it back; every actualizar update of
        /// CFDIComprobanteModelo picks the row by this id.
        /// </summary>
        public long idDocumentoContpaqi { get; set; }
        /// <summary>
        /// Cast to int for the database, TICKET 0 and REMISION 1; together with idElemento it
        /// identifies the stored row.
        /// </summary>
        public TipoElemento elemento { get; set; }
        public long idElemento { get; set; }
        public long idSucursal { get; set; }
        public string serie { get; set; }
        /// <summary>
        /// Filled from the stored row; the insert does not send it.
        /// </summary>
        public int folio { get; set; }
        public string codigoConcepto { get; set; }
        public int idEmpresaContpaq { get; set; }
        public string rutaDocumentos { get; set; }
        /// <summary>
        /// 0 while the stored column is NULL.
        /// </summary>
        public int idDocumento { get; set; }
        /// <summary>
        /// Stored as 1 or 0, and read back as true only for 1.
        /// </summary>
        public bool timbrado { get; set; }
        public bool documentosGenerados { get; set; }
        public bool elementoCancelado { get; set; }
        public bool elementoPagado { get; set; }
        public bool soloGuardar { get; set; }
        /// <summary>
        /// Must be set before registering, since its idDatosFiscales is bound in the insert; null
        /// there makes registrarDocumentoContpaqi return null.
        /// </summary>
        public DatosFiscales datosFiscales { get; set; }
        public string razonSocialGenerica { get; set; }
        public string formaPago { get; set; }
        public string metodoPago { get; set; }
        public string regimenFiscal { get; set; }
        public string usoCfdi { get; set; }
        public string observaciones { get; set; }
        public string mensaje { get; set; }
        public double monto { get; set; }
        public List<Producto> productos { get; set; }
        public List<string> productosValidar { get; set; }
    }

    public class SeccionFactura
    {
        public long idSeccionFactura { get; set; }
        public TipoElemento elemento { get; set; }
        public long idElemento { get; set; }
        public int numeroSeccion { get; set; }
        public string serie { get; set; }
        /// <summary>
        /// A string bound as given into the section insert, while Documento.folio is an int read
        /// from the database.
        /// </summary>
        public string folio { get; set; }
        public double monto { get; set; }
        public int timbrado { get; set; }
        public bool exito { get; set; }
        public string mensaje { get; set; }
        public string PdfBase64 { get; set; }
        public string XmlBase64 { get; set; }
        public Documento documento { get; set; }
        /// <summary>
        /// Each line is inserted with this section's generated idSeccionFactura; null makes
        /// guardarSeccionFactura return null after the section row is already stored.
        /// </summary>
        public List<ProductoSeccionFactura> productos { get; set; }
    }

    public class ControlFactura
    {
        public ProcesoControlFactura proceso { get; set; }
        public bool omitirMensajes { get; set; }
        public bool esCuttingTools { get; set; }
        public ConfiguracionContpaqi configuracion { get; set; }
        public DatosFiscales datosFiscales { get; set; }
        public List<SeccionFactura> secciones { get; set; }
    }

    public class ControlFacturaElemento
    {
        public long idElemento { get; set; }
        public string folio { get; set; }
        public DateTime fechaElemento { get; set; }
        public TipoElemento tipoElemento { get; set; }
        public string codigoFacturacion { get; set; }
        public int esPrincipal { get; set; }
        public double monto { get; set; }
    }

    /// <summary>
    /// Filters of the supplier invoice list.
    /// </summary>
    public class ReporteDTO
    {
        public string numeroFacturaPagoLiquidacion { get; set; }
        public EstatusPagoLiquidacion estatusPagoLiquidacion { get; set; }
        public long idProveedor { get; set; }
    }
}
