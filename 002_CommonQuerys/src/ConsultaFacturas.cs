/*
 * Builds SQL text for invoicing, covering local document, section and control tables and the
 * accounting system's commercial tables. Each method only returns the text in a StringBuilder, so
 * the caller must execute it and bind every @parameter it names. Table names come from Tablas
 * constants. Some methods embed ids or caller-built lists directly in the text, while others leave
 * placeholders. Some calls must be paired: guardarcontrolFactura inserts the header whose
 * @idControlFactura every row from guardarcontrolFacturaElemento reuses, and guardarSeccionFactura
 * yields the new section id that guardarProductoSeccionFactura expects as @idSeccionFactura.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Common.Entities;
using Common.Objetos;

namespace Common.Querys
{
    public class ConsultaFacturas
    {
        /***
         * Validar si la factura o consolidada existe
         */
        public StringBuilder validarElementoExistenteTimbrado()
        {
            var sb = new StringBuilder();
            // The first branch finds the element's own document, reports consolidado 0 and repeats
            // idElemento as its own idElementoConsolidado, so both branches return the same
            // columns.
            sb.Append("select idElemento, serie, folio, timbrado, 0 as consolidado, idElemento as idElementoConsolidado ");
            sb.Append(string.Format("from {0} ",Tablas.CONTPAQI_DOCUMENTO));
            sb.Append("where idElemento=@idElemento ");
            sb.Append("and elemento=@tipoElemento ");

            // union all keeps every row, so an element that has both its own document and a
            // consolidated one yields two rows, told apart by the consolidado column.
            sb.Append("union all ");

            sb.Append("select A.idElemento, B.serie, B.folio, B.timbrado, 1 as consolidado, A.idElementoConsolidado ");
            sb.Append(string.Format("from {0} A ",Tablas.CFDI_ELEMENTO_FACTURA));
            // Only consolidated documents, stored with elemento -1, are joined here. serie, folio
            // and timbrado come from that consolidated document B, while idElemento stays the
            // member's.
            sb.Append(string.Format("inner join {0} B on (A.idElementoConsolidado=B.idElemento and elemento=-1) ",Tablas.CONTPAQI_DOCUMENTO));
            sb.Append("where A.idElemento=@idElemento ");
            sb.Append("and A.tipoElemento=@tipoElemento ");

            return sb;
        }

        /**
         * Obtener los elementos de la factura consolidada
         */
        public StringBuilder obtenerElementosFactura()
        {
            var sb = new StringBuilder();
            sb.Append("select idElementoFactura, idElementoConsolidado, idElemento, fechaElemento, tipoElemento, esPrincipal ");
            sb.Append(string.Format("from {0} ",Tablas.CFDI_ELEMENTO_FACTURA));
            // The {0} is appended literally rather than formatted, so the caller must substitute
            // the consolidated id into the text before running it.
            sb.Append("where idElementoConsolidado={0} ");

            return sb;
        }

        /**
         * obtengo las secciones del elemento almacenado en la db
         */
        public StringBuilder obtenerSeccionesFactura(long idElemento)
        {
            var sb = new StringBuilder();
            sb.Append("select idSeccionFactura, elemento, idElemento, numeroSeccion, serie, folio, monto, idDocumentoContpaq, timbrado, ");
            sb.Append("fechaCreacion, usuarioCreacion ");
            sb.Append(string.Format("from {0} ",Tablas.CFDI_SECCION_FACTURA));
            // The long id is formatted straight into the text, so this query binds no parameters.
            sb.Append(string.Format("where idElemento={0} ",idElemento));

            return sb;
        }

        /**
         * Obtengo los productos de las seccion previamente seleccionadas o almacenadas en la 
         * generación de las facturas por secciones
         */
        public StringBuilder obtenerProductosSeccionesFactura(long idSeccionFactura)
        {
            var sb = new StringBuilder();

            sb.Append("select A.idProductoSeccionFactura, A.idSeccionFactura, A.idProducto, A.cantidad, A.precio, A.iva, A.total, A.numeroSeccion, ");
            // The constant considerar = 1 marks every returned product row as included.
            sb.Append("B.codigoInterno,B.descripcion,B.productoReferencia,B.cantidadVenta, 1 as considerar ");
            sb.Append(string.Format("from {0} A ",Tablas.CFDI_PRODUCTO_SECCION_FACTURA));
            sb.Append(string.Format("inner join {0} B on (A.idProducto=B.idProducto) ",Tablas.PRODUCTO));
            sb.Append(string.Format("where A.idSeccionFactura={0} ", idSeccionFactura));

            return sb;
        }

        /**
         * Obtengo el documento relacionado al elemento seleccionado, en este caso
         * podria ser una factura general o consolidada
         */
        public StringBuilder comprobanteElementoReporte()
        {
            var sb = new StringBuilder();

            sb.Append("select \t* from ( ");
            // The inner query resolves consolidations. A document with members in B gives one row
            // per member, carrying the member's id, date and type, and ifnull falls back to the
            // document's own values when no member row joins. For example, document 50
            // consolidating members 7 and 9 yields rows with idElemento 7 and 9, so a lookup by
            // @idElemento = 7 finds document 50.
            sb.Append("select\tA.idDocumentoContpaqi, ifnull(B.idElemento,A.idElemento) as idElemento, ");
            sb.Append("DATE_FORMAT(ifnull(B.fechaElemento,A.fechaElemento),'%Y-%m-%d') as fechaElemento, A.timbrado, ");
            // A generic email on the document overrides the client's email, and stored '*#*'
            // separators become ';' between addresses.
            sb.Append("A.serie,A.folio,A.rutaDocumentos,A.numeroSeccion,A.monto, ifnull(B.tipoElemento,A.elemento) as elemento,C.idCliente,replace(ifnull(A.correoGenerico,C.correo),'*#*',';') as correo ");
            sb.Append(string.Format("from {0} A ", Tablas.CONTPAQI_DOCUMENTO));
            sb.Append(string.Format("left\tjoin {0} B on (A.idElemento=B.idElementoConsolidado) ", Tablas.CFDI_ELEMENTO_FACTURA));
            sb.Append(string.Format("inner\tjoin {0} C on (A.idDatosFiscales=C.idDatosFiscales) ", Tablas.DATOS_FISCALES));
            sb.Append(")A ");
            // The filters sit outside the subquery, so they compare against the resolved member id
            // and type rather than the document's own.
            sb.Append("where \tA.idElemento=@idElemento ");
            sb.Append("and \tA.elemento=@elemento ");
            // Only stamped documents (timbrado = 1) are returned.
            sb.Append("and \tA.timbrado=1 ");

            return sb;
        }

        /***
         * Obtener si existe una facturacion, esto da igual que sea
         * una remision consolidada u normal 
         */
        public StringBuilder validarExistenciaFactura(bool esConsolidado)
        {
            var sb = new StringBuilder();

            sb.Append("select \t* from\t( ");
            // This uses the same member resolution as comprobanteElementoReporte, and also exposes
            // the document's own elemento and idElemento as tipoElemento and
            // idElementoConsolidado.
            sb.Append("select\tA.idDocumentoContpaqi, ifnull(B.idElemento,A.idElemento) as idElemento,A.timbrado, A.serie,A.folio,ifnull(B.tipoElemento,A.elemento) as elemento, ");
            sb.Append("A.codigoConcepto,A.elemento as tipoElemento, A.idElemento as idElementoConsolidado ");
            sb.Append(string.Format("from \t{0} A ", Tablas.CONTPAQI_DOCUMENTO));
            sb.Append(string.Format("left\tjoin {0} B on (A.idElemento=B.idElementoConsolidado) ", Tablas.CFDI_ELEMENTO_FACTURA));
            sb.Append(") A ");
            // The clause where 1=1 lets either branch below start with "and".
            sb.Append("where 1=1 ");
            // When esConsolidado is true the match is on the document's own id and type. Otherwise
            // it is on the resolved member id and type, so a member of a consolidation still finds
            // the consolidated document.
            if (esConsolidado)
            {
                sb.Append("and A.idElementoConsolidado=@idElemento ");
                sb.Append("and A.tipoElemento=@elemento ");
            }
            else
            {
                sb.Append("and A.idElemento=@idElemento ");
                sb.Append("and A.elemento=@elemento ");
            }

            return sb;
        }

        public StringBuilder consultaElementosFactura()
        {
            var sb = new StringBuilder();

            // Stored element ids may be negative, so abs normalizes them both for output and for
            // the joins.
            sb.Append("select \tabs(A.idElemento) as idElemento, ");
            // Type 0 is labelled TICKET and every other value REMISION.
            sb.Append("(case A.tipoElemento when 0 then 'TICKET' else 'REMISION' end ) as tipoElemento, ");
            sb.Append("ifnull(B.consecutivo,C.consecutivo) as consecutivoElemento, ");
            sb.Append("ifnull(B.fechaCreacion,C.fechaCreacion) as fechaElemento, ");
            sb.Append("ifnull(B.total,C.monto) as monto ");
            sb.Append(string.Format("from \telementofactura A ", Tablas.CFDI_ELEMENTO_FACTURA));
            // The join conditions check tipoElemento, so at most one of remision B or ticket C
            // matches each row, and the ifnull pairs below pick whichever did.
            sb.Append("left\tjoin remision B on (A.tipoElemento = 1 and abs(A.idElemento)=B.idRemision) ");
            sb.Append("left\tjoin ticket C on (A.tipoElemento = 0 and abs(A.idElemento)=C.idTicket) ");
            // abs on the parameter lets a negative consolidated id match too.
            sb.Append("where \tidElementoConsolidado=abs(@idElementoConsolidado) ");

            return sb;
        }

        /***
         * obtengo la configuracion del contpaqi
         */
        public StringBuilder obtenerConfiguracionContpaqi()
        {
            var sb = new StringBuilder();

            sb.Append("select idConfiguracionContpaq, SdkRutaEjecutables, SdkSistema, SdkUsuario, SdkClave, SdkRutaEmpresa, SdkRutaReporte, ");
            sb.Append("SdkRutaComprobantes,sistemaOrigen,codigoConcepto,serie,passwordEmisor,maquina,idSucursal,tipo,sistema,url, ");
            sb.Append("estatus,idEmpresaContpaq ");
            sb.Append(string.Format("from {0} ", Tablas.CONTPAQI_CONFIGURACION));
            sb.Append("where tipo=@tipo ");
            sb.Append("and idSucursal=@idSucursal ");
            // Only the active configuration (estatus = 1) for the given tipo and branch is read.
            sb.Append("and estatus=1 ");

            return sb;
        }

        public StringBuilder validarFormaPago(List<string> validacionElementos)
        {
            var sb = new StringBuilder();
            // The items are joined with commas into the in (...) lists, so each item must already
            // be valid SQL literal text and the list must not be empty.
            var elementos = string.Join(",", validacionElementos);

            sb.Append("select A.elemento,A.idElemento,A.idFormaPago,B.formaPago ");
            sb.Append("from ( ");
            sb.Append(string.Format("select elemento,idElemento,idFormaPago from {0} ", Tablas.PAGO));
            sb.Append("where idElemento in (" + elementos + ") ");
            // The second branch expands consolidated payments (elemento 2) to their member
            // elements through PAGO_CONSOLIDADO. union then drops rows duplicated between the two
            // branches.
            sb.Append("union ");
            sb.Append(string.Format("select A.elemento,B.idElemento,A.idFormaPago from {0} A ", Tablas.PAGO));
            sb.Append(string.Format("inner\tjoin {0} B on (A.idElemento=B.idPagoConsolidado) ", Tablas.PAGO_CONSOLIDADO));
            sb.Append("where A.elemento=2 ");
            sb.Append("and B.idElemento in (" + elementos + "))A ");
            // Each payment's idFormaPago is mapped to the CFDI payment form through
            // formaPagoRelacion. Only elements paid with @formaPago are returned.
            sb.Append(string.Format("inner\tjoin {0} B on (A.idFormaPago=B.formaPagoRelacion) ", Tablas.CFDI_FORMA_PAGO));
            sb.Append("where \tB.formaPago=@formaPago ");

            return sb;
        }

        public StringBuilder guardarcontrolFactura()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("insert into {0}(idControlFactura,tipoElemento,fechaCreacion,usuarioCreacion,codigoFacturacion,esCuttingTools) values ", Tablas.CONTROL_FACTURA));
            // The header id comes from the caller as @idControlFactura rather than being generated
            // here, and fechaCreacion is set by the server's now().
            sb.Append("(@idControlFactura,@tipoElemento,now(),@usuarioCreacion,@codigoFacturacion,@esCuttingTools)");
            return sb;
        }

        public StringBuilder guardarcontrolFacturaElemento(List<ControlFacturaElemento> elementos)
        {
            var valoresElementos = new List<string>();
            var sb = new StringBuilder();

            // One multi-row insert is built. The list must hold at least one element, or nothing
            // follows "values".
            sb.Append(string.Format("insert into {0}(idControlFactura,idElemento,folio,fechaElemento,tipoElemento,codigoFacturacion,esPrincipal,monto) values ", Tablas.CONTROL_FACTURA_ELEMENTO));

            foreach (var item in elementos)
            {
                // Every row shares the bound @idControlFactura, while the other values are
                // embedded. Text is passed through escaparTexto, the date is written as yyyy-MM-dd
                // HH:mm:ss, and tipoElemento is cast to its integer value.
                valoresElementos.Add(string.Format("(@idControlFactura,{0},'{1}','{2:yyyy-MM-dd HH:mm:ss}',{3},'{4}',{5},{6})",
                item.idElemento, escaparTexto(item.folio), item.fechaElemento, (int)item.tipoElemento, escaparTexto(item.codigoFacturacion), item.esPrincipal, item.monto));
            }

            sb.Append(string.Join(",", valoresElementos));
            sb.Append(";");
            return sb;
        }

        private static string escaparTexto(object valor)
        {
            // Backslashes and single quotes are doubled for embedding inside '...' literals. For
            // example, O'Brien\A becomes O''Brien\\A. A null value converts to an empty string.
            return Convert.ToString(valor).Replace("\\", "\\\\").Replace("'", "''");
        }

        public StringBuilder obtenerControlFactura(bool controlFactura, bool esLibre)
        {
            var sb = new StringBuilder();

            // esLibre takes precedence and reads the header directly, binding the header id
            // through @idElemento.
            if (esLibre)
            {
                sb.Append("select A.idControlFactura,A.tipoElemento as tipoElementoControl,A.fechaCreacion,A.usuarioCreacion, A.codigoFacturacion,A.esCuttingTools ");
                sb.Append(string.Format("from {0} A ", Tablas.CONTROL_FACTURA));
                sb.Append("where A.idControlFactura=@idElemento ");
            }
            else
            {
                // controlFactura finds the header through an element that belongs to it. Otherwise
                // the element rows of @idControlFactura are returned.
                if (controlFactura)
                {
                    sb.Append("select A.idControlFactura,A.tipoElemento as tipoElementoControl,A.fechaCreacion,A.usuarioCreacion,A.codigoFacturacion,A.esCuttingTools ");
                    sb.Append(string.Format("from {0} A ", Tablas.CONTROL_FACTURA));
                    sb.Append(string.Format("inner join {0} B on (A.idControlFactura=B.idControlFactura) ", Tablas.CONTROL_FACTURA_ELEMENTO));
                    sb.Append("where B.idElemento=@idElemento ");
                }
                else
                {
                    sb.Append("select idControlFacturaElemento, idControlFactura, idElemento, folio, fechaElemento, tipoElemento, codigoFacturacion, esPrincipal, monto ");
                    sb.Append(string.Format("from {0} ", Tablas.CONTROL_FACTURA_ELEMENTO));
                    sb.Append("where idControlFactura=@idControlFactura ");
                }
            }
            return sb;
        }

        public StringBuilder obtenerDocumentoControlFactura()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("select idDocumentoContpaqi, elemento, idElemento, serie, folio, codigoConcepto, idSucursal, idDocumento, " ,Tablas.CONTPAQI_DOCUMENTO));
            // timbrado is cast to char so it comes back as text.
            sb.Append("fechaCreacion, usuarioCreacion, fechaModificacion, usuarioModificacion, cast(timbrado as char) as timbrado, fechaTimbrado, ");
            sb.Append("usuarioTimbrado, moneda, formaPago, metodoPago, regimenFiscal, usoCfdi, documentosGenerados, idEmpresaContpaq, ");
            sb.Append("rutaDocumentos, idDatosFiscales, consecutivoElemento, razonSocialGenerica, correoGenerico, ");
            sb.Append("mensaje, observaciones, seccionada, numeroSeccion, idSeccionFactura, monto, sucursalElemento, fechaElemento, seccionadaLibre, nuevoProceso ");
            sb.Append(string.Format("from {0} ",Tablas.CONTPAQI_DOCUMENTO ));
            sb.Append("where idElemento=@idElemento ");

            return sb;
        }

        public StringBuilder obtenerSeccionesFacturaDocumentoControlFactura()
        {
            var sb = new StringBuilder();

            sb.Append("select idSeccionFactura, elemento, idElemento, numeroSeccion, serie, folio, monto, idDocumentoContpaq, timbrado, ");
            sb.Append("fechaCreacion, usuarioCreacion ");
            sb.Append(string.Format("from {0} ", Tablas.CFDI_SECCION_FACTURA));
            sb.Append("where idElemento=@idElemento ");
            // Sections are ordered by numeroSeccion so that they come back in section sequence.
            sb.Append("order by numeroSeccion ");

            return sb;
        }

        public StringBuilder obtenerSeccionesFacturaDocumentoControlFacturaProductos(bool isCuttingTools = false)
        {
            var sb = new StringBuilder();

            // The cutting-tools branch skips the PRODUCTO join. It fills the same columns with
            // constants instead: empty code and description, cantidadVenta 0, and
            // productoReferencia equal to idProducto. Callers therefore see one column set from
            // either branch.
            if (isCuttingTools)
            {
                sb.Append("select idProductoSeccionFactura, idSeccionFactura, idProducto, cantidad, precio, iva, total, numeroSeccion, 1 as considerar, idElemento,0 as cantidadVenta,idProducto as productoReferencia, ");
                sb.Append("'' as codigoInterno, '' as descripcion ");
                sb.Append(string.Format("from {0} A ", Tablas.CFDI_PRODUCTO_SECCION_FACTURA));
                sb.Append("where A.idSeccionFactura=@idSeccionFactura ");
                sb.Append("order by A.idProductoSeccionFactura ");
            }
            else
            {
                sb.Append("select A.idProductoSeccionFactura, A.idSeccionFactura, A.idProducto, A.cantidad, A.precio, A.iva, A.total, A.numeroSeccion, ");
                sb.Append("B.codigoInterno,B.descripcion,B.productoReferencia,B.cantidadVenta, 1 as considerar, A.idElemento ");
                sb.Append(string.Format("from {0} A ", Tablas.CFDI_PRODUCTO_SECCION_FACTURA));
                sb.Append(string.Format("inner join {0} B on (A.idProducto=B.idProducto) ", Tablas.PRODUCTO));
                sb.Append("where A.idSeccionFactura=@idSeccionFactura ");
                sb.Append("order by A.idProductoSeccionFactura ");
            }

            return sb;
        }

        public StringBuilder obtenerProductosNoExistentes(string productos) {

            var sb = new StringBuilder();

            // productos is inserted as a ready-made comma-separated list. Only active products
            // (estatus = 1) that have a unit in CFDI_UNIDAD are returned.
            sb.Append("select A.codigoInterno, A.descripcion, A.codigoFiscal, B.unidad ");
            sb.Append(string.Format("from {0} A ",Tablas.PRODUCTO));
            sb.Append(string.Format("inner\tjoin {0} B on (A.idUnidad=B.idUnidad) ", Tablas.CFDI_UNIDAD));
            sb.Append("where A.codigoInterno in ("+ productos + ") ");
            sb.Append("and A.estatus=1 ");

            return sb;
        }

        public StringBuilder obtenerProductosProductosSqlFacturas(string productos)
        {

            var sb = new StringBuilder();

            // This reads product ids, codes and names from the commercial system's product table
            // for a caller-built id list.
            sb.Append("select CIDPRODUCTO as idProducto, CCODIGOPRODUCTO as codigoInterno,CNOMBREPRODUCTO as descripcion ");
            sb.Append(string.Format("from {0} ", Tablas.COMERCIAL_PRODUCTOS));
            sb.Append("where CIDPRODUCTO in (" + productos + ") ");

            return sb;
        }

        public StringBuilder registrarDocumentoContpaqi()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("insert into {0}(elemento,idElemento,serie,folio,codigoConcepto,idSucursal,idEmpresaContpaq,rutaDocumentos,idDatosFiscales, ", Tablas.CONTPAQI_DOCUMENTO));
            sb.Append("formaPago,metodoPago,regimenFiscal,usoCfdi,razonSocialGenerica,observaciones,monto,timbrado,documentosGenerados,fechaCreacion) ");
            // insert ... select computes the next folio for the serie as its current maximum plus
            // one, for example 41 becomes 42, and 1 when the serie has no rows yet. timbrado and
            // documentosGenerados start at 0.
            sb.Append("select @elemento,@idElemento,@serie,ifnull(max(folio),0)+1,@codigoConcepto,@idSucursal,@idEmpresaContpaq,@rutaDocumentos,@idDatosFiscales, ");
            sb.Append("@formaPago,@metodoPago,@regimenFiscal,@usoCfdi,@razonSocialGenerica,@observaciones,@monto,0,0,now() ");
            sb.Append(string.Format("from {0} where serie=@serie ", Tablas.CONTPAQI_DOCUMENTO));

            return sb;
        }

        /***
         * Cada campo se asigna desde el parametro de su mismo nombre
         */
        public StringBuilder actualizarDocumentoContpaqi(params string[] campos)
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("update {0} set ", Tablas.CONTPAQI_DOCUMENTO));
            // For example, ("timbrado", "mensaje") yields "timbrado=@timbrado, mensaje=@mensaje,
            // fechaModificacion=now()". At least one field is needed so that the text after set
            // does not begin with a comma.
            sb.Append(string.Join(", ", campos.Select(campo => campo + "=@" + campo)));
            sb.Append(", fechaModificacion=now() ");
            sb.Append("where idDocumentoContpaqi=@idDocumentoContpaqi ");

            return sb;
        }

        public StringBuilder guardarSeccionFactura()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("insert into {0}(elemento,idElemento,numeroSeccion,serie,folio,monto,timbrado,fechaCreacion) values ", Tablas.CFDI_SECCION_FACTURA));
            sb.Append("(@elemento,@idElemento,@numeroSeccion,@serie,@folio,@monto,@timbrado,now()); ");
            // The new section id is returned by the same batch, so the caller reads a scalar
            // result. The batch must run on the connection that did the insert.
            sb.Append("select last_insert_id() ");

            return sb;
        }

        public StringBuilder guardarProductoSeccionFactura()
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("insert into {0}(idSeccionFactura,idProducto,cantidad,precio,total,numeroSeccion,idElemento) values ", Tablas.CFDI_PRODUCTO_SECCION_FACTURA));
            // total is computed in SQL as cantidad * precio. iva is not set by this insert.
            sb.Append("(@idSeccionFactura,@idProducto,@cantidad,@precio,@cantidad*@precio,@numeroSeccion,@idElemento)");

            return sb;
        }

        /***
         * Codigos de la empresa de contpaqi, uno por parametro @codigo0, @codigo1, ...
         */
        public StringBuilder obtenerProductosExistentesComercial(int cuantos)
        {
            var sb = new StringBuilder();

            sb.Append(string.Format("select CCODIGOPRODUCTO from {0} ", Tablas.COMERCIAL_PRODUCTOS));
            // One placeholder is made per code. For example, cuantos = 3 gives in
            // (@codigo0,@codigo1,@codigo2), which the caller must bind. cuantos must be at least
            // 1.
            sb.Append("where CCODIGOPRODUCTO in (" + string.Join(",", Enumerable.Range(0, cuantos).Select(x => "@codigo" + x)) + ") ");

            return sb;
        }

        public StringBuilder validacionTotalesComercial()
        {
            var sb = new StringBuilder();

            // This counts the movement rows of the commercial document with that serie and folio,
            // and gives 0 when none exist.
            sb.Append("select count(B.CIDMOVIMIENTO) as cuantosProductos ");
            sb.Append(string.Format("from {0} A ", Tablas.COMERCIAL_DOCUMENTOS));
            sb.Append(string.Format("inner join {0} B on (A.CIDDOCUMENTO=B.CIDDOCUMENTO) ", Tablas.COMERCIAL_MOVIMIENTOS));
            sb.Append("where A.CSERIEDOCUMENTO=@serie ");
            sb.Append("and A.CFOLIO=@folio ");

            return sb;
        }

        public StringBuilder validarTimbradoDocumentoComercial()
        {
            var sb = new StringBuilder();

            // This returns the commercial document's state, printed flag and id for that serie and
            // folio.
            sb.Append(string.Format("select CESTADO, CIMPRESO, CIDDOCUMENTO from {0} ", Tablas.COMERCIAL_DOCUMENTOS));
            sb.Append("where CSERIEDOCUMENTO=@serie ");
            sb.Append("and CFOLIO=@folio ");

            return sb;
        }

    }
}
