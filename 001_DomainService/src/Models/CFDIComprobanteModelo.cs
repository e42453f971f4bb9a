/*
 * Keeps the store's record of CONTPAQi invoicing in its database, each method running SQL from
 * ConsultaFacturas through BaseDatos.consultar. registrarDocumentoContpaqi inserts an element's
 * document only when no row exists, then copies the stored serie, folio, ids and flags onto the
 * Documento. The actualizar methods change single columns of that row by its idDocumentoContpaqi,
 * so they need that id filled first. guardarSeccionFactura stores a section and then its product
 * lines. The writing methods catch every exception and return null; the two public reading methods
 * let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Contpaqi;
using Common.Entities;
using Common.Querys;
using Common.Views;

namespace Domain.Models
{
    /// <summary>
    /// The CONTPAQi configuration, and each element's invoice document with its sections, as the
    /// store's database keeps them.
    /// </summary>
    public class CFDIComprobanteModelo
    {
        private ConsultaFacturas consultaFacturas = new ConsultaFacturas();

        /// <summary>
        /// The active configuration of that sistema (the tipo column) and branch whose maquina is
        /// the given machine, or null.
        /// </summary>
        public ConfiguracionContpaqi obtenerConfiguracionContpaqi(string sistema, string maquina, long idSucursal)
        {
            // The query filters only by tipo and branch; the machine is matched here in memory
            // with exact, case-sensitive equality, and the first matching row is used if several
            // share it. A NULL maquina column reads as an empty string.
            var fila = BaseDatos.consultar(consultaFacturas.obtenerConfiguracionContpaqi().ToString(), ("@tipo", sistema), ("@idSucursal", idSucursal))
                .Rows.Cast<DataRow>().FirstOrDefault(x => Convert.ToString(x["maquina"]) == maquina);
            if (fila == null)
            {
                return null;
            }
            // NULL text columns become empty strings, but a NULL sistemaOrigen or idEmpresaContpaq
            // makes Convert.ToInt32 throw, and nothing here catches it.
            return new ConfiguracionContpaqi
            {
                SdkRutaEjecutables = Convert.ToString(fila["SdkRutaEjecutables"]),
                SdkSistema = Convert.ToString(fila["SdkSistema"]),
                SdkUsuario = Convert.ToString(fila["SdkUsuario"]),
                SdkClave = Convert.ToString(fila["SdkClave"]),
                SdkRutaEmpresa = Convert.ToString(fila["SdkRutaEmpresa"]),
                SdkRutaReporte = Convert.ToString(fila["SdkRutaReporte"]),
                SdkRutaComprobantes = Convert.ToString(fila["SdkRutaComprobantes"]),
                sistemaOrigen = Convert.ToInt32(fila["sistemaOrigen"]),
                codigoConcepto = Convert.ToString(fila["codigoConcepto"]),
                serie = Convert.ToString(fila["serie"]),
                passwordEmisor = Convert.ToString(fila["passwordEmisor"]),
                idEmpresaContpaq = Convert.ToInt32(fila["idEmpresaContpaq"])
            };
        }

        /// <summary>
        /// Records the element's document the first time, with the next folio of its serie; later
        /// calls find that row. The documento comes back with the serie, folio, ids and flags as
        /// stored, or null on failure.
        /// </summary>
        public Documento registrarDocumentoContpaqi(Documento documento)
        {
            try
            {
                // Looking up first makes repeated calls for the same element reuse its row and
                // folio instead of inserting a second row.
                var fila = obtenerDocumentoContpaqi(documento);
                if (fila == null)
                {
                    // The insert sends no folio or id, as those exist only once the database has
                    // written the row; a null datosFiscales throws here and ends in the catch.
                    BaseDatos.consultar(consultaFacturas.registrarDocumentoContpaqi().ToString(),
                        ("@elemento", (int)documento.elemento), ("@idElemento", documento.idElemento), ("@serie", documento.serie),
                        ("@codigoConcepto", documento.codigoConcepto), ("@idSucursal", documento.idSucursal),
                        ("@idEmpresaContpaq", documento.idEmpresaContpaq), ("@rutaDocumentos", documento.rutaDocumentos),
                        ("@idDatosFiscales", documento.datosFiscales.idDatosFiscales), ("@formaPago", documento.formaPago),
                        ("@metodoPago", documento.metodoPago), ("@regimenFiscal", documento.regimenFiscal), ("@usoCfdi", documento.usoCfdi),
                        ("@razonSocialGenerica", documento.razonSocialGenerica), ("@observaciones", documento.observaciones),
                        ("@monto", documento.monto));
                    // Re-reads to get the generated values; if the row is still not found, fila is
                    // null, the next line throws and the catch returns null.
                    fila = obtenerDocumentoContpaqi(documento);
                }
                documento.idDocumentoContpaqi = Convert.ToInt64(fila["idDocumentoContpaqi"]);
                documento.serie = Convert.ToString(fila["serie"]);
                documento.folio = Convert.ToInt32(fila["folio"]);
                // idDocumento stays NULL until actualizarDocumentoContpaqi stores one, and NULL is
                // read as 0.
                documento.idDocumento = fila["idDocumento"] == DBNull.Value ? 0 : Convert.ToInt32(fila["idDocumento"]);
                documento.timbrado = Convert.ToInt32(fila["timbrado"]) == 1;
                documento.documentosGenerados = Convert.ToInt32(fila["documentosGenerados"]) == 1;
                return documento;
            }
            catch (Exception)
            {
                // Every failure gives null, but fields assigned before the failing line keep their
                // new values on the caller's object, e.g. idDocumentoContpaqi and serie when folio
                // fails to convert.
                return null;
            }
        }

        private DataRow obtenerDocumentoContpaqi(Documento documento)
        {
            // Fetches every row for the idElemento and keeps the first whose elemento column
            // matches, so a ticket and a remision with the same id stay apart.
            return BaseDatos.consultar(consultaFacturas.obtenerDocumentoControlFactura().ToString(), ("@idElemento", documento.idElemento))
                .Rows.Cast<DataRow>().FirstOrDefault(x => Convert.ToInt32(x["elemento"]) == (int)documento.elemento);
        }

        public Documento actualizarDatosGenericosContpaqi(Documento documento)
        {
            return actualizarDocumento(documento, ("razonSocialGenerica", documento.razonSocialGenerica));
        }

        public Documento actualizarDocumentoContpaqi(Documento documento)
        {
            return actualizarDocumento(documento, ("idDocumento", documento.idDocumento));
        }

        public Documento actualizarTimbradoDocumentoContpaqi(Documento documento)
        {
            // fechaTimbrado takes this machine's local clock on every call, including calls where
            // timbrado is false.
            return actualizarDocumento(documento, ("timbrado", documento.timbrado ? 1 : 0), ("fechaTimbrado", DateTime.Now));
        }

        public Documento actualizarGeneracionDocumentosContpaqi(Documento documento)
        {
            return actualizarDocumento(documento, ("documentosGenerados", documento.documentosGenerados ? 1 : 0));
        }

        public Documento actualizarMensajeDocumentoContpaqi(Documento documento)
        {
            return actualizarDocumento(documento, ("mensaje", documento.mensaje));
        }

        private Documento actualizarDocumento(Documento documento, params (string campo, object valor)[] campos)
        {
            try
            {
                // The column names go to ConsultaFacturas.actualizarDocumentoContpaqi, and the
                // same names prefixed with @ bind the values, with @idDocumentoContpaqi added last
                // to pick the row. Example: timbrado and fechaTimbrado yield @timbrado,
                // @fechaTimbrado and @idDocumentoContpaqi.
                BaseDatos.consultar(consultaFacturas.actualizarDocumentoContpaqi(campos.Select(x => x.campo).ToArray()).ToString(),
                    campos.Select(x => ("@" + x.campo, x.valor)).Concat(new[] { ("@idDocumentoContpaqi", (object)documento.idDocumentoContpaqi) }).ToArray());
                // Success means only that no exception occurred; an id that matches no row still
                // returns the documento, which this method never changes.
                return documento;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stores the section and its product lines; returns it with its id, or null.
        /// </summary>
        public SeccionFactura guardarSeccionFactura(SeccionFactura seccionFactura)
        {
            try
            {
                // The new id is read from the first cell of the statement's first result row; no
                // row makes Rows[0] throw, and the catch returns null.
                seccionFactura.idSeccionFactura = Convert.ToInt64(BaseDatos.consultar(consultaFacturas.guardarSeccionFactura().ToString(),
                    ("@elemento", (int)seccionFactura.elemento), ("@idElemento", seccionFactura.idElemento),
                    ("@numeroSeccion", seccionFactura.numeroSeccion), ("@serie", seccionFactura.serie), ("@folio", seccionFactura.folio),
                    ("@monto", seccionFactura.monto), ("@timbrado", seccionFactura.timbrado)).Rows[0][0]);
                // Each line is a separate statement on its own connection, so if one fails, or
                // productos is null, the section and earlier lines stay stored while the method
                // returns null.
                foreach (var producto in seccionFactura.productos)
                {
                    BaseDatos.consultar(consultaFacturas.guardarProductoSeccionFactura().ToString(),
                        ("@idSeccionFactura", seccionFactura.idSeccionFactura), ("@idProducto", producto.idProducto),
                        ("@cantidad", producto.cantidad), ("@precio", producto.precio),
                        ("@numeroSeccion", seccionFactura.numeroSeccion), ("@idElemento", seccionFactura.idElemento));
                }
                return seccionFactura;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The store's data of the products whose codes, as SQL literals, are handed in.
        /// </summary>
        public List<ProductosNoExistentesSqlDTO> obtenerProductosNoExistentes(List<string> productos)
        {
            // The codes are joined with commas into the text handed to the builder, so each must
            // already be a quoted SQL literal, e.g. 'A1' and 'B''2' become the single string
            // 'A1','B''2'.
            return BaseDatos.consultar(consultaFacturas.obtenerProductosNoExistentes(string.Join(",", productos)).ToString())
                .Rows.Cast<DataRow>().Select(x => new ProductosNoExistentesSqlDTO
                {
                    codigoInterno = Convert.ToString(x["codigoInterno"]),
                    descripcion = Convert.ToString(x["descripcion"]),
                    codigoFiscal = Convert.ToString(x["codigoFiscal"]),
                    unidad = Convert.ToString(x["unidad"])
                }).ToList();
        }
    }
}
