/*
 * Builds SQL text for supplier invoice settlements: a filtered listing, a lookup by id, the
 * settlement's product lines and an update. Each method returns a StringBuilder and leaves
 * execution and @parameter binding to the caller. The supplier name is derived from PERSONA: for
 * tipoPersona 'F' it is nombre followed by both surnames, and otherwise it is nombre alone.
 */
using System.Text;
using Common.Entities;
using Common.Objetos;
using Common.ValueObjects;

namespace Common.Querys
{
    public class ConsultaPagoLiquidacion
    {
        public StringBuilder listadoFaturas(ReporteDTO reporteDTO)
        {
            var sb = new StringBuilder();

            sb.Append("select \tA.idPagoLiquidacion, case C.tipoPersona when 'F' then concat(C.nombre,' ', C.apellidoPaterno, ' ', C.apellidoMaterno) else C.nombre end as descripcionProveedor, ");
            sb.Append("A.factura, A.importe, A.condicionesPago, A.fechaFactura, A.fechaRevision, A.fechaVencimiento, ");
            sb.Append("A.observaciones, A.estatus, A.estatusFactura, A.fechaPago, ");
            // dias counts the days since the due date (fechaFactura plus condicionesPago days) for
            // invoices with estatusFactura 0. For example, an invoice dated 40 days ago on 30-day
            // terms gives 10, and one on 60-day terms gives -20. Every other status gives 0.
            sb.Append("(case when A.estatusFactura = 0 then DATEDIFF(now(),DATE_ADD(A.fechaFactura,INTERVAL A.condicionesPago DAY)) else 0 end ) dias ");
            sb.Append(string.Format("from \t{0} A ",Tablas.PAGO_LIQUIDACION));
            sb.Append(string.Format("inner\tjoin {0} B on (A.idProveedor=B.idProveedor) ",Tablas.PROVEEDOR));
            sb.Append(string.Format("inner\tjoin {0} C on (B.idPersona=C.idPersona) ",Tablas.PERSONA));
            sb.Append("where 1=1 ");
            // Without an invoice number the list is limited by creation date, formatted as
            // yyyy-MM-dd and compared inclusively with @fechaInicio and @fechaFin. With a number,
            // only @factura is matched and no date range applies.
            if (reporteDTO.numeroFacturaPagoLiquidacion == null)
            {
                sb.Append("and DATE_FORMAT(A.fechaCreacion,'%Y-%m-%d') between @fechaInicio and @fechaFin ");
            }
            else
            {
                sb.Append("and factura=@factura ");
            }

            // TODAS adds no status filter. Any other status embeds its integer value.
            if (reporteDTO.estatusPagoLiquidacion != EstatusPagoLiquidacion.TODAS)
            {
                sb.Append(string.Format("and estatusFactura = {0} ", (int)reporteDTO.estatusPagoLiquidacion));
            }

            // An idProveedor of 0 or less leaves the list open to every supplier.
            if(reporteDTO.idProveedor > 0)
            {
                sb.Append(string.Format("and A.idProveedor = {0} ", reporteDTO.idProveedor));
            }

            return sb;
        }

        public StringBuilder buscarPagoLiquidacionPorId()
        {
            var sb = new StringBuilder();

            sb.Append("select\tA.idPagoLiquidacion,A.idProveedor,A.factura,A.importe,A.condicionesPago,A.fechaFactura,A.fechaRevision,A.fechaVencimiento, ");
            sb.Append("A.observaciones,A.estatus,A.origen,A.fechaPago,A.idSucursal,A.estatusFactura," );
            sb.Append("A.usuarioCreacion,A.fechaCreacion,A.fechaModificacion, ");
            sb.Append("A.usuarioModificacion, ");
            sb.Append("case C.tipoPersona when 'F' then concat(C.nombre,' ', C.apellidoPaterno, ' ', C.apellidoMaterno) else C.nombre end as descripcionProveedor ");
            sb.Append(string.Format("from \t{0} A ", Tablas.PAGO_LIQUIDACION));
            sb.Append(string.Format("inner\tjoin {0} B on (A.idProveedor=B.idProveedor) ", Tablas.PROVEEDOR));
            sb.Append(string.Format("inner\tjoin {0} C on (B.idPersona=C.idPersona) ", Tablas.PERSONA));
            sb.Append("where \tA.idPagoLiquidacion = @idPagoLiquidacion ");


            return sb;
        }

        public StringBuilder buscarProductosPagoLiquidacion()
        {
            var sb = new StringBuilder();

            sb.Append("select \tA.idProductoPagoLiquidacion,A.idPagoLiquidacion,A.idProducto,A.cantidad,A.precio,A.precioDescuento, ");
            // importe is computed as cantidad * precio and does not use precioDescuento or
            // descuento.
            sb.Append("A.descuento,(A.cantidad*A.precio) as importe,B.codigoInterno,B.descripcion,B.cantidadVenta,B.productoReferencia ");
            sb.Append(string.Format("from \t{0} A ", Tablas.PRODUCTO_PAGO_LIQUIDACION));
            sb.Append(string.Format("inner\tjoin {0} B on (A.idProducto=B.idProducto) ", Tablas.PRODUCTO));
            sb.Append("where \tA.idPagoLiquidacion = @idPagoLiquidacion ");

            return sb;
        }

        /// <summary>
        /// Every editable column is overwritten, so the caller must bind all of them.
        /// fechaModificacion is taken from a parameter rather than the server clock.
        /// </summary>
        public StringBuilder actualizarPagoLiquidacion()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("update {0} ", Tablas.PAGO_LIQUIDACION));
            sb.Append("set  factura = @factura, ");
            sb.Append("importe = @importe, ");
            sb.Append("condicionesPago = @condicionesPago, ");
            sb.Append("fechaFactura = @fechaFactura, ");
            sb.Append("fechaRevision = @fechaRevision, ");
            sb.Append("fechaVencimiento = @fechaVencimiento, ");
            sb.Append("observaciones = @observaciones, ");
            sb.Append("fechaPago = @fechaPago, ");
            sb.Append("estatusFactura = @estatusFactura, ");
            sb.Append("fechaModificacion = @fechaModificacion, ");
            sb.Append("usuarioModificacion = @usuarioModificacion ");
            sb.Append("where idPagoLiquidacion = @idPagoLiquidacion ");

            return sb;
        }
    }
}
