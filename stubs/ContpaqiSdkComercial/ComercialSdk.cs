/*
 * Stand-in for the CONTPAQi Comercial SDK, a Windows DLL of the host program that can't be had
 * here. It holds only the calls and struct fields that FacturaService uses and keeps each company's
 * records in the MariaDB tables of comercial.sql: every company shares those tables. A call
 * returns 0 on success or a code that fError turns into text; fLeeDato* write the field into the
 * caller's buffer in place of what it held.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ContpaqiSdkComercial
{
    public struct tProducto
    {
        public string cCodigoProducto;
        public string cNombreProducto;
        public string cCodigoUnidadBase;
        public int cControlExistencia;
        public int cTipoProducto;
        public string cFechaAltaProducto;
    }

    public struct tCteProv
    {
        public string cCodigoCliente;
        public string cRazonSocial;
        public string cRFC;
        public string cNombreMoneda;
        public int cTipoCliente;
    }

    public struct tDireccion
    {
        public string cCodCteProv;
        public int cTipoCatalogo;
        public int cTipoDireccion;
        public string cPais;
        public string cCodigoPostal;
        public string cEstado;
        public string cCiudad;
        public string cColonia;
        public string cNombreCalle;
        public string cNumeroExterior;
        public string cNumeroInterior;
        public string cEmail;
    }

    public struct tDocumento
    {
        public string aCodConcepto;
        public string aSerie;
        public double aFolio;
        public string aFecha;
        public string aCodigoCteProv;
        public int aSistemaOrigen;
        public int aNumMoneda;
        public double aTipoCambio;
    }

    public struct tMovimiento
    {
        public string aCodProdSer;
        public string aCodAlmacen;
        public double aUnidades;
        public double aPrecio;
    }

    public static class ComercialSdk
    {
        internal const int SIN_EMPRESA = 1, FIN_LISTA = 2, NO_ENCONTRADO = 3, SIN_REGISTRO = 4, CAMPO_INVALIDO = 5,
            SIN_EDICION = 6, SISTEMA_DESCONOCIDO = 7, EMPRESA_DESCONOCIDA = 8, UNIDAD_INEXISTENTE = 9,
            PRODUCTO_INEXISTENTE = 10, CLIENTE_INEXISTENTE = 11, CONCEPTO_INEXISTENTE = 12, DOCUMENTO_EXISTENTE = 13,
            DOCUMENTO_NO_TIMBRADO = 14, DOCUMENTO_TIMBRADO = 130102;
        private static readonly Dictionary<int, string> errores = new Dictionary<int, string>
        {
            { SIN_EMPRESA, "No hay una empresa abierta" },
            { FIN_LISTA, "No hay más registros" },
            { NO_ENCONTRADO, "El registro no existe" },
            { SIN_REGISTRO, "No hay un registro posicionado" },
            { CAMPO_INVALIDO, "El campo no existe" },
            { SIN_EDICION, "El registro no está en edición" },
            { SISTEMA_DESCONOCIDO, "El sistema no existe" },
            { EMPRESA_DESCONOCIDA, "La ruta no es de una empresa" },
            { UNIDAD_INEXISTENTE, "La unidad no existe en la empresa" },
            { PRODUCTO_INEXISTENTE, "El producto no existe en la empresa" },
            { CLIENTE_INEXISTENTE, "El cliente no existe en la empresa" },
            { CONCEPTO_INEXISTENTE, "El concepto no existe en la empresa" },
            { DOCUMENTO_EXISTENTE, "Ya existe un documento con ese concepto, serie y folio" },
            { DOCUMENTO_NO_TIMBRADO, "El documento no está timbrado" },
            { DOCUMENTO_TIMBRADO, "El documento está timbrado" },
        };
        /// <summary>The only system name that fSetNombrePAQ knows.</summary>
        private const string SISTEMA = "CONTPAQ I COMERCIAL";
        /// <summary>CESTADO of a stamped document: the value that EstadoFacturacion.TIMBRADO names.</summary>
        private const int TIMBRADO = 2;

        /// <summary>Path of the open company, null when none is open.</summary>
        internal static string empresa;
        private static readonly Registro producto = new Registro("comercialproductos", "CIDPRODUCTO");
        private static readonly Registro unidad = new Registro("comercialunidades", "CIDUNIDAD");
        private static readonly Registro cliente = new Registro("comercialclientes", "CIDCLIENTEPROVEEDOR");
        private static readonly Registro direccion = new Registro("comercialdirecciones", "CIDDIRECCION");
        private static readonly Registro documento = new Registro("comercialdocumentos", "CIDDOCUMENTO");
        private static readonly Registro movimiento = new Registro("comercialmovimientos", "CIDMOVIMIENTO");
        private static DataTable empresas, conceptos;
        private static int posEmpresa, posConcepto;

        internal static int Escribir(StringBuilder buffer, object valor, int largo)
        {
            var texto = Convert.ToString(valor);
            buffer.Clear().Append(texto.Length > largo ? texto.Substring(0, largo) : texto);
            return 0;
        }

        public static void fError(int codigo, StringBuilder mensaje, int largo)
        {
            Escribir(mensaje, errores.TryGetValue(codigo, out var texto) ? texto : "Error " + codigo, largo);
        }

        /// <summary>The sign-in of the host program: it checks nothing.</summary>
        public static void fInicioSesionSDK(string usuario, string clave)
        {
        }

        public static int fSetNombrePAQ(string sistema)
        {
            return sistema == SISTEMA ? 0 : SISTEMA_DESCONOCIDO;
        }

        public static int fAbreEmpresa(string ruta)
        {
            if (BaseDatos.Consultar("select CIDEMPRESA from comercialempresas where CRUTADATOS=@p0", ruta).Rows.Count == 0)
            {
                return EMPRESA_DESCONOCIDA;
            }
            empresa = ruta;
            return 0;
        }

        public static int fCierraEmpresa()
        {
            empresa = null;
            foreach (var registro in new[] { producto, unidad, cliente, direccion, documento, movimiento })
            {
                registro.id = 0;
                registro.edicion = null;
            }
            return 0;
        }

        public static void fTerminaSDK()
        {
            fCierraEmpresa();
        }

        public static void fDesbloqueaDocumento()
        {
            documento.edicion = null;
        }

        public static int fPosPrimerEmpresa(ref int idEmpresa, StringBuilder nombre, StringBuilder ruta)
        {
            empresas = BaseDatos.Consultar("select * from comercialempresas order by CIDEMPRESA");
            posEmpresa = -1;
            return fPosSiguienteEmpresa(ref idEmpresa, nombre, ruta);
        }

        public static int fPosSiguienteEmpresa(ref int idEmpresa, StringBuilder nombre, StringBuilder ruta)
        {
            if (empresas == null || ++posEmpresa >= empresas.Rows.Count)
            {
                return FIN_LISTA;
            }
            var fila = empresas.Rows[posEmpresa];
            idEmpresa = Convert.ToInt32(fila["CIDEMPRESA"]);
            Escribir(nombre, fila["CNOMBREEMPRESA"], 255);
            return Escribir(ruta, fila["CRUTADATOS"], 255);
        }

        public static int fPosPrimerConceptoDocto()
        {
            conceptos = BaseDatos.Consultar("select * from comercialconceptos order by CIDCONCEPTODOCUMENTO");
            posConcepto = 0;
            return empresa == null ? SIN_EMPRESA : conceptos.Rows.Count > 0 ? 0 : FIN_LISTA;
        }

        public static int fPosSiguienteConceptoDocto()
        {
            posConcepto++;
            return conceptos != null && posConcepto < conceptos.Rows.Count ? 0 : FIN_LISTA;
        }

        /// <summary>Past the last concept, or with no company open, every field reads empty.</summary>
        public static int fLeeDatoConceptoDocto(string campo, StringBuilder valor, int largo)
        {
            if (empresa == null || conceptos == null || posConcepto >= conceptos.Rows.Count)
            {
                Escribir(valor, "", largo);
                return FIN_LISTA;
            }
            if (!conceptos.Columns.Contains(campo))
            {
                return CAMPO_INVALIDO;
            }
            return Escribir(valor, conceptos.Rows[posConcepto][campo], largo);
        }

        public static int fBuscaUnidad(string codigo)
        {
            return unidad.Buscar("CNOMBREUNIDAD=@p0", codigo);
        }

        public static int fLeeDatoUnidad(string campo, StringBuilder valor, int largo)
        {
            return unidad.Leer(campo, valor, largo);
        }

        public static int fBuscaProducto(string codigo)
        {
            return producto.Buscar("CCODIGOPRODUCTO=@p0", codigo);
        }

        public static int fAltaProducto(ref int idProducto, ref tProducto datos)
        {
            var resultado = fBuscaUnidad(datos.cCodigoUnidadBase);
            if (resultado != 0)
            {
                return resultado == NO_ENCONTRADO ? UNIDAD_INEXISTENTE : resultado;
            }
            resultado = producto.Alta("CCODIGOPRODUCTO,CNOMBREPRODUCTO,CIDUNIDADBASE,CCONTROLEXISTENCIA,CTIPOPRODUCTO,CFECHAALTAPRODUCTO",
                datos.cCodigoProducto, datos.cNombreProducto, unidad.id, datos.cControlExistencia, datos.cTipoProducto, datos.cFechaAltaProducto);
            idProducto = producto.id;
            return resultado;
        }

        public static int fLeeDatoProducto(string campo, StringBuilder valor, int largo)
        {
            return producto.Leer(campo, valor, largo);
        }

        public static int fEditaProducto()
        {
            return producto.Editar();
        }

        public static int fSetDatoProducto(string campo, string valor)
        {
            return producto.SetDato(campo, valor);
        }

        public static int fGuardaProducto()
        {
            return producto.Guardar();
        }

        public static int fBuscaCteProv(string codigo)
        {
            return cliente.Buscar("CCODIGOCLIENTE=@p0", codigo);
        }

        public static int fAltaCteProv(ref int idCliente, ref tCteProv datos)
        {
            var resultado = cliente.Alta("CCODIGOCLIENTE,CRAZONSOCIAL,CRFC,CNOMBREMONEDA,CTIPOCLIENTE",
                datos.cCodigoCliente, datos.cRazonSocial, datos.cRFC, datos.cNombreMoneda, datos.cTipoCliente);
            idCliente = cliente.id;
            return resultado;
        }

        public static int fEditaCteProv()
        {
            return cliente.Editar();
        }

        public static int fSetDatoCteProv(string campo, string valor)
        {
            return cliente.SetDato(campo, valor);
        }

        public static int fGuardaCteProv()
        {
            return cliente.Guardar();
        }

        /// <summary>
        /// Positions an address of the client with that code; every address of the client counts,
        /// whatever the type argument.
        /// </summary>
        public static int fBuscaDireccionCteProv(string codigoCliente, int tipo)
        {
            return direccion.Buscar("CIDCATALOGO=(select CIDCLIENTEPROVEEDOR from comercialclientes where CCODIGOCLIENTE=@p0)", codigoCliente);
        }

        /// <summary>
        /// Adds an address to the client whose code is cCodCteProv; it positions that client.
        /// </summary>
        public static int fAltaDireccion(ref int idDireccion, ref tDireccion datos)
        {
            var resultado = fBuscaCteProv(datos.cCodCteProv);
            if (resultado != 0)
            {
                return resultado == NO_ENCONTRADO ? CLIENTE_INEXISTENTE : resultado;
            }
            resultado = direccion.Alta("CIDCATALOGO,CTIPOCATALOGO,CTIPODIRECCION,CPAIS,CCODIGOPOSTAL,CESTADO,CCIUDAD,CCOLONIA,CNOMBRECALLE,CNUMEROEXTERIOR,CNUMEROINTERIOR,CEMAIL",
                cliente.id, datos.cTipoCatalogo, datos.cTipoDireccion, datos.cPais, datos.cCodigoPostal, datos.cEstado, datos.cCiudad,
                datos.cColonia, datos.cNombreCalle, datos.cNumeroExterior, datos.cNumeroInterior, datos.cEmail);
            idDireccion = direccion.id;
            return resultado;
        }

        public static int fEditaDireccion()
        {
            return direccion.Editar();
        }

        public static int fSetDatoDireccion(string campo, string valor)
        {
            return direccion.SetDato(campo, valor);
        }

        public static int fGuardaDireccion()
        {
            return direccion.Guardar();
        }

        public static int fBuscarDocumento(string codigoConcepto, string serie, string folio)
        {
            return documento.Buscar("CCODIGOCONCEPTO=@p0 and CSERIEDOCUMENTO=@p1 and CFOLIO=@p2", codigoConcepto, serie, double.Parse(folio));
        }

        public static int fAltaDocumento(ref int idDocumento, ref tDocumento datos)
        {
            if (BaseDatos.Consultar("select 1 from comercialconceptos where CCODIGOCONCEPTO=@p0", datos.aCodConcepto).Rows.Count == 0)
            {
                return CONCEPTO_INEXISTENTE;
            }
            var resultado = fBuscaCteProv(datos.aCodigoCteProv);
            if (resultado != 0)
            {
                return resultado == NO_ENCONTRADO ? CLIENTE_INEXISTENTE : resultado;
            }
            if (fBuscarDocumento(datos.aCodConcepto, datos.aSerie, datos.aFolio.ToString()) == 0)
            {
                return DOCUMENTO_EXISTENTE;
            }
            var datosCliente = cliente.Fila();
            resultado = documento.Alta("CCODIGOCONCEPTO,CSERIEDOCUMENTO,CFOLIO,CFECHA,CIDCLIENTEPROVEEDOR,CRAZONSOCIAL,CRFC,CSISTEMAORIGEN,CNUMMONEDA,CTIPOCAMBIO",
                datos.aCodConcepto, datos.aSerie, datos.aFolio, datos.aFecha, cliente.id, datosCliente["CRAZONSOCIAL"], datosCliente["CRFC"],
                datos.aSistemaOrigen, datos.aNumMoneda, datos.aTipoCambio);
            idDocumento = documento.id;
            return resultado;
        }

        public static int fEditarDocumento()
        {
            return documento.Editar();
        }

        public static int fSetDatoDocumento(string campo, string valor)
        {
            return documento.SetDato(campo, valor);
        }

        public static int fGuardaDocumento()
        {
            return documento.Guardar();
        }

        public static int fLeeDatoDocumento(string campo, StringBuilder valor, int largo)
        {
            return documento.Leer(campo, valor, largo);
        }

        /// <summary>Adds a movement and sets the document's CTOTAL to the sum of units times price.</summary>
        public static int fAltaMovimiento(int idDocumento, ref int idMovimiento, ref tMovimiento datos)
        {
            var resultado = fBuscaProducto(datos.aCodProdSer);
            if (resultado != 0)
            {
                return resultado == NO_ENCONTRADO ? PRODUCTO_INEXISTENTE : resultado;
            }
            if (BaseDatos.Consultar("select 1 from comercialdocumentos where CIDDOCUMENTO=@p0", idDocumento).Rows.Count == 0)
            {
                return NO_ENCONTRADO;
            }
            movimiento.Alta("CIDDOCUMENTO,CIDPRODUCTO,CCODIGOALMACEN,CUNIDADES,CPRECIO", idDocumento, producto.id, datos.aCodAlmacen, datos.aUnidades, datos.aPrecio);
            BaseDatos.Consultar("update comercialdocumentos set CTOTAL=(select sum(CUNIDADES*CPRECIO) from comercialmovimientos where CIDDOCUMENTO=@p0) where CIDDOCUMENTO=@p0", idDocumento);
            idMovimiento = movimiento.id;
            return 0;
        }

        public static int fBorraDocumento()
        {
            var fila = documento.Fila();
            if (fila == null)
            {
                return SIN_REGISTRO;
            }
            if (Convert.ToInt32(fila["CESTADO"]) == TIMBRADO)
            {
                return DOCUMENTO_TIMBRADO;
            }
            BaseDatos.Consultar("delete from comercialmovimientos where CIDDOCUMENTO=@p0; delete from comercialdocumentos where CIDDOCUMENTO=@p0", documento.id);
            documento.id = 0;
            return 0;
        }

        public static int fCancelaDocumento()
        {
            if (documento.Fila() == null)
            {
                return SIN_REGISTRO;
            }
            BaseDatos.Consultar("update comercialdocumentos set CCANCELADO=1 where CIDDOCUMENTO=@p0", documento.id);
            return 0;
        }

        /// <summary>Stamps the document: its CESTADO becomes TIMBRADO. A stamped one is refused.</summary>
        public static int fEmitirDocumento(string codigoConcepto, string serie, double folio, string password, string archivo)
        {
            // The password and archivo arguments are ignored and CESTADO is simply set, whereas
            // the real SDK stamps the CFDI through its certification service with the issuer's
            // password.
            var resultado = fBuscarDocumento(codigoConcepto, serie, folio.ToString());
            if (resultado != 0)
            {
                return resultado;
            }
            if (Convert.ToInt32(documento.Fila()["CESTADO"]) == TIMBRADO)
            {
                return DOCUMENTO_TIMBRADO;
            }
            BaseDatos.Consultar("update comercialdocumentos set CESTADO=@p1 where CIDDOCUMENTO=@p0", documento.id, TIMBRADO);
            return 0;
        }

        /// <summary>
        /// Writes a stamped document as {company}\XML_SDK\{serie}{folio}.xml (format 0), with its
        /// fields and movements, or .pdf (format 1), a placeholder naming it, and sets CIMPRESO.
        /// </summary>
        public static int fEntregEnDiscoXML(string codigoConcepto, string serie, double folio, int formato, string rutaReporte)
        {
            // rutaReporte is ignored here, whereas the real SDK lays out the PDF with the report
            // template found at that path.
            var resultado = fBuscarDocumento(codigoConcepto, serie, folio.ToString());
            if (resultado != 0)
            {
                return resultado;
            }
            var fila = documento.Fila();
            if (Convert.ToInt32(fila["CESTADO"]) != TIMBRADO)
            {
                return DOCUMENTO_NO_TIMBRADO;
            }
            var carpeta = Directory.CreateDirectory(Path.Combine(empresa, "XML_SDK")).FullName;
            var archivo = Path.Combine(carpeta, serie + (long)folio + (formato == 0 ? ".xml" : ".pdf"));
            if (formato == 0)
            {
                var movimientos = BaseDatos.Consultar("select * from comercialmovimientos where CIDDOCUMENTO=@p0", documento.id);
                new XElement("Documento", Atributos(fila), movimientos.Rows.Cast<DataRow>().Select(m => new XElement("Movimiento", Atributos(m)))).Save(archivo);
            }
            else
            {
                File.WriteAllText(archivo, $"Documento {codigoConcepto} {serie}-{(long)folio}");
            }
            BaseDatos.Consultar("update comercialdocumentos set CIMPRESO=1 where CIDDOCUMENTO=@p0", documento.id);
            return 0;
        }

        private static IEnumerable<XAttribute> Atributos(DataRow fila)
        {
            return fila.Table.Columns.Cast<DataColumn>().Select(columna => new XAttribute(columna.ColumnName, Convert.ToString(fila[columna])));
        }
    }
}
