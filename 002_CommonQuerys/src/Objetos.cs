/*
 * Table names that the SQL builders and the models write into their statements.
 */
namespace Common.Objetos
{
    /// <summary>
    /// These are const, so their values are compiled into each calling assembly, and a renamed
    /// table needs the callers rebuilt, not only this one.
    /// </summary>
    public static class Tablas
    {
        public const string PRODUCTO = "producto";
        public const string PRODUCTO_SUCURSAL = "productosucursal";
        public const string UBICACION = "ubicacion";
        public const string PROMOCION = "promocion";
        public const string COMENTARIO_PRODUCTO = "comentarioproducto";
        public const string PAQUETE = "paquete";
        public const string REMISION = "remision";
        public const string FLUJO_REMISION = "flujoremision";
        public const string PRODUCTO_REMISION = "productoremision";
        public const string PROVEEDOR = "proveedor";
        public const string PROVEEDOR_PRODUCTO = "proveedorproducto";
        public const string PERSONA = "persona";
        public const string PAGO_LIQUIDACION = "pagoliquidacion";
        public const string PRODUCTO_PAGO_LIQUIDACION = "productopagoliquidacion";
        public const string PAGO = "pago";
        public const string PAGO_CONSOLIDADO = "pagoconsolidado";
        /// <summary>
        /// Used by ConsultaCliente's update.
        /// </summary>
        public const string DATOS_FISCALES = "datosfiscales";
        /// <summary>
        /// Used by ConsultaDevolucion's select.
        /// </summary>
        public const string DEVOLUCION = "devolucion";
        /// <summary>
        /// Used by ConsultaAuditoria's insert.
        /// </summary>
        public const string AUDITORIA = "auditoria";
        public const string CONTPAQI_DOCUMENTO = "contpaqidocumento";
        public const string CONTPAQI_CONFIGURACION = "contpaqiconfiguracion";
        public const string CFDI_ELEMENTO_FACTURA = "elementofactura";
        public const string CFDI_SECCION_FACTURA = "seccionfactura";
        public const string CFDI_PRODUCTO_SECCION_FACTURA = "productoseccionfactura";
        public const string CFDI_FORMA_PAGO = "formapago";
        public const string CFDI_UNIDAD = "unidad";
        public const string CONTROL_FACTURA = "controlfactura";
        public const string CONTROL_FACTURA_ELEMENTO = "controlfacturaelemento";
        /// <summary>
        /// ComercialSdk writes these three table names as literals in its own SQL, so a change here
        /// does not reach it.
        /// </summary>
        public const string COMERCIAL_PRODUCTOS = "comercialproductos";
        public const string COMERCIAL_DOCUMENTOS = "comercialdocumentos";
        public const string COMERCIAL_MOVIMIENTOS = "comercialmovimientos";
    }
}
