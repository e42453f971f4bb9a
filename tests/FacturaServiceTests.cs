/*
 * Exercises FacturaService end to end against a database and a company folder on disk, and checks
 * its replies, rows and files. xUnit builds a new instance for each test, so the constructor runs
 * before every test. It clears the data, deletes the company folder and inserts one configuration
 * row, one company, two units and two concepts. Each test then calls service methods and asserts
 * on the Exito and Mensage replies, the rows queried through Bd, and the XML and PDF files written
 * under the company folder. The Estatus recorder keeps the status texts the service reports, in
 * the order they arrive.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Common.Catalogs;
using Common.Contpaqi;
using Common.Contracts;
using Common.Entities;
using Common.Querys;
using Common.ValueObjects;
using Domain.Models;
using Domain.Service;
using Xunit;

/// <summary>
/// FacturaService's jobs on MariaDB and the CONTPAQi SDK stand-in, for a company configured for
/// this machine, sistema "PV" and branch 5.
/// </summary>
public class FacturaServiceTests
{
    /// <summary>
    /// Records only the texts passed to cambiarTextoEstatus and drops the colour. The other two
    /// members do nothing, so EstatusLleganEnOrden can compare the exact sequence of status texts.
    /// </summary>
    private class Estatus : IOpenerFacturas
    {
        /// <summary>
        /// Starts empty for each test because every test gets its own instance. Texts are appended
        /// in call order.
        /// </summary>
        public readonly List<string> lineas = new List<string>();
        public void cambiarTextoEstatus(string texto, Color colorFondo) { lineas.Add(texto); }
        public void modificarControl(bool habilitar) { }
        public void validacionErrorEstadoInvalido(bool cambiar) { }
    }

    /// <summary>
    /// The constructor deletes this folder, and archivo builds the paths of the generated files
    /// inside it.
    /// </summary>
    private static readonly string empresa = Path.Combine(Path.GetTempPath(), "empresa_pruebas");
    /// <summary>
    /// Tests compare SdkRutaReporte against this path's directory followed by a backslash.
    /// </summary>
    private static readonly string reporte = Path.Combine(Path.GetTempPath(), "reportes", "factura.rdl");
    private readonly Estatus estatus = new Estatus();
    /// <summary>
    /// Created with sistema "PV" and idSucursal 5 so that it finds the configuration row inserted
    /// below. Setting sistema to "OTRO" makes that lookup fail, which gives "Los datos de
    /// configuración no se han cargado".
    /// </summary>
    private readonly FacturaService servicio;

    public FacturaServiceTests()
    {
        // Runs before the inserts below, which give each test the rows it builds on.
        Bd.limpiar();
        // The existence check is needed because Directory.Delete throws when the folder is
        // missing. The recursive delete removes files left by an earlier test.
        if (Directory.Exists(empresa))
        {
            Directory.Delete(empresa, true);
        }
        // The row's maquina, idSucursal and tipo match this machine, branch 5 and "PV", which are
        // the keys the service and obtenerConfiguracionContpaqi look up. Serie 'A' and concept '4'
        // are why the first document is A-1 and its files are A1.xml and A1.pdf.
        Bd.consultar("insert into contpaqiconfiguracion (SdkRutaEjecutables,SdkSistema,SdkUsuario,SdkClave,SdkRutaEmpresa,SdkRutaReporte,SdkRutaComprobantes," +
            "sistemaOrigen,codigoConcepto,serie,passwordEmisor,maquina,idSucursal,tipo,estatus,idEmpresaContpaq) values " +
            "(@ejecutables,'CONTPAQ I COMERCIAL','SUPERVISOR','',@empresa,@reporte,@ejecutables,205,'4','A','12345678a',@maquina,5,'PV',1,1)",
            new { ejecutables = Path.GetTempPath(), empresa, reporte, maquina = Environment.MachineName });
        // CRUTADATOS equals SdkRutaEmpresa, so the company can be opened. ValidarConexion fails
        // once the configured path no longer matches any company.
        Bd.consultar("insert into comercialempresas (CNOMBREEMPRESA,CRUTADATOS) values ('FERRETERIA',@empresa)", new { empresa });
        // Only H87 and KGM exist, so GuardarProducto with unit "XXX" is rejected.
        Bd.consultar("insert into comercialunidades (CNOMBREUNIDAD) values ('H87'),('KGM')");
        // Two concepts are inserted, but listaConceptos is expected to return only "4|FACTURA".
        Bd.consultar("insert into comercialconceptos (CCODIGOCONCEPTO,CNOMBRECONCEPTO,CIDDOCUMENTODE) values ('4','FACTURA',4),('5','DEVOLUCION',5)");
        servicio = new FacturaService { sistema = "PV", idSucursal = 5, opener = estatus };
    }

    /// <summary>
    /// Returns a new object on each call, so a test that edits it (GuardarCliente) leaves other
    /// calls untouched. idDatosFiscales 3 becomes client code '3'.
    /// </summary>
    private static DatosFiscales datosFiscales()
    {
        return new DatosFiscales
        {
            idDatosFiscales = 3, nombreRazonSocial = "JUAN PEREZ", rfc = "PEJJ800101AAA", regimenFiscal = "612", usoCfdi = "G03",
            correo = "juan@example.mx", telefono = "5551234", codigoPostal = "01000", colonia = "CENTRO", calle = "HIDALGO",
            numeroExterior = "10", pais = new Pais { descripcion = "MEXICO" }, estado = new Estado { descripcion = "CDMX" },
            ciudad = new Ciudad { descripcion = "CDMX" }, municipio = new Municipio { descripcion = "CUAUHTEMOC" }
        };
    }

    /// <summary>A paid remission of two products, 2 x 10 and 1 x 5.</summary>
    private static Documento remision(long idElemento = 10)
    {
        // monto 25 equals 2 × 10 + 1 × 5, which is the CTOTAL the stamped document carries.
        // Setting monto to 30 produces "Montos distintos". A different idElemento gives an
        // independent document.
        return new Documento
        {
            elemento = TipoElemento.REMISION, idElemento = idElemento, idSucursal = 5, elementoPagado = true, datosFiscales = datosFiscales(),
            formaPago = "01", metodoPago = "PUE", regimenFiscal = "612", usoCfdi = "G03", monto = 25,
            productos = new List<Producto>
            {
                new Producto { codigoInterno = "A1", descripcion = "MARTILLO", cantidadVenta = 2, precioVenta = 10 },
                new Producto { codigoInterno = "B2", descripcion = "CLAVO", cantidadVenta = 1, precioVenta = 5 }
            }
        };
    }

    /// <summary>
    /// monto is cantidad × precio, so seccion(7, "A1", 2, 10) has monto 20. The folio is kept both
    /// as a string and as an int.
    /// </summary>
    private static SeccionFactura seccion(int folio, string codigo, double cantidad, double precio)
    {
        return new SeccionFactura
        {
            serie = "A", folio = folio.ToString(),
            documento = new Documento
            {
                serie = "A", folio = folio, idSucursal = 5, datosFiscales = datosFiscales(), usoCfdi = "G03", regimenFiscal = "612",
                formaPago = "01", metodoPago = "PUE", monto = cantidad * precio
            },
            productos = new List<ProductoSeccionFactura> { new ProductoSeccionFactura { codigoInterno = codigo, descripcion = codigo, cantidad = cantidad, precio = precio } }
        };
    }

    /// <summary>
    /// Generated files are named serie plus folio, so document A-1 gives A1.xml and A1.pdf.
    /// </summary>
    private static string archivo(string nombre)
    {
        return Path.Combine(empresa, "XML_SDK", nombre);
    }

    /// <summary>
    /// Registers the two codes remision sells. Without them, generation cannot add its movements.
    /// </summary>
    private static void productosEnLaEmpresa()
    {
        Bd.consultar("insert into comercialproductos (CCODIGOPRODUCTO,CNOMBREPRODUCTO) values ('A1','MARTILLO'),('B2','CLAVO')");
    }

    [Fact]
    public void ValidarConexion()
    {
        // On success, each of the four SDK steps appears in brackets with an empty detail after
        // the arrow.
        Assert.Equal("[Abrir SKD --> ] - [Abrir EMPRESA --> ] - [Cerrar Empresa EMPRESA --> ] - [Cerrar SKD --> ] - ", servicio.ValidarConexion().Mensage);
        // Points the configuration at a path that is not a company, so the step that opens the
        // company reports the error.
        Bd.consultar("update contpaqiconfiguracion set SdkRutaEmpresa='/no/es/empresa'");
        Assert.Contains("[Abrir EMPRESA --> Error al abrir la Empresa La ruta no es de una empresa]", servicio.ValidarConexion().Mensage);
        servicio.sistema = "OTRO";
        Assert.Equal("Los datos de configuración no se han cargado", servicio.ValidarConexion().Mensage);
    }

    [Fact]
    public void GuardarProducto()
    {
        var producto = new Producto { codigoInterno = "A1", descripcion = "MARTILLO", codigoFiscal = "27111602", unidad = new Unidad { unidad = "H87" } };
        // The first save of code A1 inserts it.
        var respuesta = servicio.GuardarProducto(producto);
        Assert.Equal((1, "El producto se registró de manera correcta"), (respuesta.Exito, respuesta.Mensage));
        producto.descripcion = "MARTILLO GRANDE";
        producto.unidad.unidad = "KGM";
        // A save with an existing code updates that product. The query then returns one row with
        // the new name and unit, not a second product.
        Assert.Equal(1, servicio.GuardarProducto(producto).Exito);
        Assert.Equal("A1|MARTILLO GRANDE|KGM|27111602", Bd.valor("select group_concat(concat(CCODIGOPRODUCTO,'|',CNOMBREPRODUCTO,'|',CNOMBREUNIDAD,'|',CCLAVESAT)) " +
            "from comercialproductos inner join comercialunidades on (CIDUNIDADBASE=CIDUNIDAD)"));

        producto.codigoInterno = "C3";
        producto.unidad.unidad = "XXX";
        // A new code with an unknown unit fails with error 0001.
        respuesta = servicio.GuardarProducto(producto);
        Assert.Equal((0, "0001 - GP - Error al dar de alta el producto La unidad no existe en la empresa"), (respuesta.Exito, respuesta.Mensage));
        producto.codigoInterno = "A1";
        // An existing code with an unknown unit takes the update path and fails with error 0005.
        Assert.StartsWith("0005 - GP - Error al obtner la informacion de la unidad del producto", servicio.GuardarProducto(producto).Mensage);

        // An exception in the work step still closes the company.
        producto.unidad = null;
        // The NullReferenceException reaches the caller as Mensage text and is not thrown.
        Assert.Contains("Object reference", servicio.GuardarProducto(producto).Mensage);
        Assert.Equal("", servicio.buscarProducto("A1"));
    }

    [Fact]
    public void GuardarCliente()
    {
        var cliente = new Cliente { datosFiscales = datosFiscales() };
        var respuesta = servicio.GuardarCliente(cliente);
        Assert.Equal((1, "El cliente se registró de manera correcta"), (respuesta.Exito, respuesta.Mensage));
        Assert.Equal("HIDALGO|CUAUHTEMOC|5551234", Bd.valor("select group_concat(concat(CNOMBRECALLE,'|',CMUNICIPIO,'|',CTELEFONO1)) from comercialdirecciones"));

        cliente.datosFiscales.nombreRazonSocial = "JUAN PEREZ SA";
        cliente.datosFiscales.calle = "JUAREZ";
        cliente.datosFiscales.municipio.descripcion = "COYOACAN";
        Assert.Equal(1, servicio.GuardarCliente(cliente).Exito);
        Assert.Equal("JUAN PEREZ SA|PEJJ800101AAA|G03", Bd.valor("select group_concat(concat(CRAZONSOCIAL,'|',CRFC,'|',CUSOCFDI)) from comercialclientes where CCODIGOCLIENTE='3'"));
        Assert.Equal("JUAREZ|COYOACAN|5551234", Bd.valor("select group_concat(concat(CNOMBRECALLE,'|',CMUNICIPIO,'|',CTELEFONO1)) from comercialdirecciones"));
    }

    [Fact]
    public void GenerarDocumento()
    {
        productosEnLaEmpresa();
        // Stamps the document and writes its XML and PDF in one call.
        var respuesta = servicio.GenerarDocumento(remision());
        Assert.Equal((1, "Documento generado correctamente"), (respuesta.Exito, respuesta.Mensage));
        // Folio 1 is assigned because this is the first document in serie A. Both flags are stored
        // as 1.
        Assert.Equal("A|1|1|1", Bd.valor("select concat(serie,'|',folio,'|',timbrado,'|',documentosGenerados) from contpaqidocumento where idElemento=10"));
        // CESTADO 2 is the value GenerarDocumentoSeDetieneAntesDeTimbrar counts as stamped.
        Assert.Equal("2|1|25|PEJJ800101AAA", Bd.valor("select concat(CESTADO,'|',CIMPRESO,'|',CTOTAL,'|',CRFC) from comercialdocumentos where CSERIEDOCUMENTO='A' and CFOLIO=1"));
        var xml = File.ReadAllText(archivo("A1.xml"));
        Assert.Contains("CTOTAL=\"25\"", xml);
        // Splitting on "<Movimiento " yields one piece more than the number of occurrences. Two
        // products therefore give 2.
        Assert.Equal(2, xml.Split(new[] { "<Movimiento " }, StringSplitOptions.None).Length - 1);
        Assert.True(File.Exists(archivo("A1.pdf")));
        // Generation also copies the document's regime and CFDI use onto the company's client.
        Assert.Equal("612|G03", Bd.valor("select concat(CREGIMFISC,'|',CUSOCFDI) from comercialclientes"));
        // Exactly one audit row is written, with a description that starts with the RFC, serie and
        // folio.
        Assert.Equal(1L, Bd.valor("select count(*) from auditoria where descripcion like 'FACTURAS - RFC:PEJJ800101AAA,SERIE:A,FOLIO:1,%'"));
    }

    [Fact]
    public void GenerarDocumentoSeDetieneAntesDeTimbrar()
    {
        productosEnLaEmpresa();
        var documento = remision();
        documento.elementoCancelado = true;
        // The cancelled check comes before the paid check, in the same order as the statuses in
        // EstatusLleganEnOrden.
        Assert.Equal("Elemento Cancelado, no se puede continuar", servicio.GenerarDocumento(documento).Mensage);
        documento = remision();
        documento.elementoPagado = false;
        Assert.Equal("Elemento no pagado, no se puede continuar", servicio.GenerarDocumento(documento).Mensage);
        // A returns row for idElemento 11 blocks only remission 11.
        Bd.consultar("insert into devolucion (elemento,idElemento) values (1,11)");
        Assert.StartsWith("La remisión tiene una devolución", servicio.GenerarDocumento(remision(11)).Mensage);

        documento = remision(12);
        // The codes are quoted as SQL literals. A1 exists and ZZ does not, so Exito is 2 and ZZ is
        // listed.
        documento.productosValidar = new List<string> { "'A1'", "'ZZ'" };
        var respuesta = servicio.GenerarDocumento(documento);
        Assert.Equal((2, "=>Productos no existentes.\n   =>ZZ.\n"), (respuesta.Exito, respuesta.Mensage));
        documento = remision(13);
        documento.soloGuardar = true;
        // soloGuardar saves without stamping, returns Exito 2 and gives back the document with its
        // assigned folio, 2.
        respuesta = servicio.GenerarDocumento(documento);
        Assert.Equal((2, "Guardado correctamente", 2), (respuesta.Exito, respuesta.Mensage, ((Documento)respuesta.Data).folio));

        // A total that differs leaves the document unstamped; the next attempt replaces it.
        documento = remision(13);
        documento.monto = 30;
        // The system amount 30 and the company's computed 25 are both shown with two decimals.
        Assert.Equal("007.4 - Montos distintos SISTEMA:30.00, FACTURA:25.00", servicio.GenerarDocumento(documento).Mensage);
        Assert.Equal(0L, Bd.valor("select count(*) from comercialdocumentos where CESTADO=2"));
        Assert.Equal(1, servicio.GenerarDocumento(remision(13)).Exito);
        // One document with two movements and CESTADO 2 shows that the earlier unstamped document
        // was reused, not duplicated.
        Assert.Equal("1|2|2", Bd.valor("select concat(count(distinct D.CIDDOCUMENTO),'|',count(*),'|',max(CESTADO)) from comercialdocumentos D inner join comercialmovimientos M on (D.CIDDOCUMENTO=M.CIDDOCUMENTO)"));
        respuesta = servicio.GenerarDocumento(remision(13));
        // A third attempt on a stamped element is refused with Exito 2.
        Assert.Equal((2, "El elemento ya se encuentra timbrado, no es posible continuar."), (respuesta.Exito, respuesta.Mensage));

        // No configuration loaded and the returns check failing: the database's error is reported.
        servicio.sistema = "OTRO";
        // Renaming the table makes the returns query fail. The finally block restores it even when
        // the assertion fails, so later tests find the table.
        Bd.consultar("rename table devolucion to devolucion_fuera");
        try
        {
            Assert.Contains("devolucion' doesn't exist", servicio.GenerarDocumento(remision(14)).Mensage);
        }
        finally
        {
            Bd.consultar("rename table devolucion_fuera to devolucion");
        }
    }

    [Fact]
    public void GenerarFormatos()
    {
        productosEnLaEmpresa();
        servicio.GenerarDocumento(remision());
        // The PDF is removed, but documentosGenerados stays recorded.
        File.Delete(archivo("A1.pdf"));
        // With false, both methods go by the recorded flag, not by the file, and refuse.
        Assert.Equal("El elemento ya tiene los formatos generados, no es posible continuar.", servicio.GenerarFormatos(remision(), false).Mensage);
        Assert.Equal("El elemento ya tiene los formatos generados, no es posible continuar.", servicio.GenerarFormatosControlFactura(remision(), false).Mensage);
        // Both calls run with true. The tuple takes Exito from one and Mensage from the other, and
        // the PDF is written again.
        Assert.Equal((1, "Formatos generados correctamente"), (servicio.GenerarFormatos(remision(), true).Exito, servicio.GenerarFormatosControlFactura(remision(), true).Mensage));
        Assert.True(File.Exists(archivo("A1.pdf")));

        var documento = remision(20);
        documento.soloGuardar = true;
        // A document that was only saved has no stamp, so both format methods refuse it.
        servicio.GenerarDocumento(documento);
        Assert.Equal("El elemento no encuentra timbrado, no es posible continuar.", servicio.GenerarFormatos(remision(20), false).Mensage);
        Assert.Equal("El elemento no encuentra timbrado, no es posible continuar.", servicio.GenerarFormatosControlFactura(remision(20), false).Mensage);
    }

    [Fact]
    public void CancelarDocumento()
    {
        productosEnLaEmpresa();
        servicio.GenerarDocumento(remision());
        // The serie comes from the configuration ('A') and the folio from the argument, and the
        // document is marked with CCANCELADO 1.
        var respuesta = servicio.CancelarDocumento(new Documento { folio = 1 });
        Assert.Equal((1, "Documento cancelado correctamente"), (respuesta.Exito, respuesta.Mensage));
        Assert.Equal(1, Bd.valor("select CCANCELADO from comercialdocumentos where CSERIEDOCUMENTO='A' and CFOLIO=1"));
        respuesta = servicio.CancelarDocumento(new Documento { folio = 9 });
        // A folio with no document gives Exito 0, and the message names serie and folio as [A-9].
        Assert.Equal((0, "0001-X - Error al buscar el documento a cancelar [A-9] - El registro no existe"), (respuesta.Exito, respuesta.Mensage));
    }

    [Fact]
    public void FacturarControlFactura()
    {
        // B2 is only in the store's catalogue: it is registered in the company first.
        Bd.consultar("insert into comercialproductos (CCODIGOPRODUCTO,CNOMBREPRODUCTO) values ('A1','MARTILLO')");
        // Unit 1 and product B2 with its fiscal code let the service register B2 in the company
        // before invoicing.
        Bd.consultar("insert into unidad values (1,'H87')");
        Bd.consultar("insert into producto (idProducto,codigoInterno,descripcion,codigoFiscal,idUnidad,estatus) values (2,'B2','CLAVO','31161700',1,1)");
        // Two sections, folios 7 and 8, are each invoiced as a separate document.
        var control = new ControlFactura { proceso = ProcesoControlFactura.GENERAR_OTIMBRAR, secciones = new List<SeccionFactura> { seccion(7, "A1", 2, 10), seccion(8, "B2", 3, 5) } };
        var respuesta = servicio.facturarControlFactura(control);
        Assert.Equal((1, "Proceso terminado correctamente"), (respuesta.Exito, respuesta.Mensage));
        Assert.Equal("CLAVO|31161700", Bd.valor("select concat(CNOMBREPRODUCTO,'|',CCLAVESAT) from comercialproductos where CCODIGOPRODUCTO='B2'"));
        // Two documents whose lowest CESTADO is 2 means both were stamped.
        Assert.Equal("2|2", Bd.valor("select concat(count(*),'|',min(CESTADO)) from comercialdocumentos"));
        Assert.All(control.secciones, x =>
        {
            Assert.True(x.exito && x.documento.timbrado && x.documento.documentosGenerados);
            // PdfBase64 carries exactly the bytes of the PDF on disk. The XML is also copied to a
            // second location whose folder name ends in the system "PV".
            Assert.Equal(File.ReadAllBytes(archivo("A" + x.folio + ".pdf")), Convert.FromBase64String(x.PdfBase64));
            Assert.Equal(File.ReadAllBytes(archivo("A" + x.folio + ".xml")), File.ReadAllBytes("/servidor.example/premium/cfdiPV/A" + x.folio + ".xml"));
        });

        // A section whose stamp is known only to the company is found stamped and its files made again.
        control.secciones.ForEach(x => { x.documento.timbrado = false; x.documento.documentosGenerados = false; });
        File.Delete(archivo("A7.pdf"));
        Assert.Equal(1, servicio.facturarControlFactura(control).Exito);
        Assert.True(control.secciones.All(x => x.documento.timbrado && x.documento.documentosGenerados) && File.Exists(archivo("A7.pdf")));

        control.proceso = ProcesoControlFactura.SOLO_GENERAR_FORMATOS;
        File.Delete(archivo("A8.xml"));
        // SOLO_GENERAR_FORMATOS recreates the deleted XML. The document count stays at 2, so no
        // new document is created.
        Assert.Equal(1, servicio.facturarControlFactura(control).Exito);
        Assert.True(File.Exists(archivo("A8.xml")));
        Assert.Equal(2L, Bd.valor("select count(*) from comercialdocumentos"));

        // With omitirMensajes, a failed section does not mark the next ones as failed.
        control = new ControlFactura { proceso = ProcesoControlFactura.GENERAR_OTIMBRAR, omitirMensajes = true, secciones = new List<SeccionFactura> { seccion(9, "A1", 1, 10), seccion(10, "A1", 1, 10) } };
        // Only the first section's amount disagrees with its product total (99 against 10).
        control.secciones[0].documento.monto = 99;
        Assert.Equal(0, servicio.facturarControlFactura(control).Exito);
        // The overall Exito is 0, yet the second section still succeeds.
        Assert.Equal(new[] { false, true }, control.secciones.Select(x => x.exito));
    }

    [Fact]
    public void FacturarControlFacturaConSignalR()
    {
        // The paths here are deliberately wrong, to show what the service overwrites.
        var configuracion = new ConfiguracionContpaqi
        {
            SdkRutaEjecutables = "/no/existe", SdkRutaComprobantes = "/no/existe", SdkRutaReporte = "/otro/plantilla.rdl",
            SdkSistema = "CONTPAQ I COMERCIAL", SdkRutaEmpresa = empresa, serie = "A", codigoConcepto = "4"
        };
        var control = new ControlFactura { proceso = ProcesoControlFactura.SOLO_GENERAR_FORMATOS, secciones = new List<SeccionFactura>(), configuracion = configuracion };
        // An empty section list still gives Exito 1 when the second argument is true.
        Assert.Equal(1, servicio.facturarControlFactura(control, true).Exito);
        // SdkRutaEjecutables becomes the temp path, and SdkRutaReporte becomes reporte's
        // directory, a literal backslash and the given file name, so "/otro/plantilla.rdl" ends as
        // that directory plus "\plantilla.rdl".
        Assert.Equal((Path.GetTempPath(), Path.GetDirectoryName(reporte) + "\\plantilla.rdl"), (configuracion.SdkRutaEjecutables, configuracion.SdkRutaReporte));
    }

    [Fact]
    public void GuardarDatosFiscalesControlFactura()
    {
        // Reads the row the constructor inserted, using the same keys.
        var configuracion = new CFDIComprobanteModelo().obtenerConfiguracionContpaqi("PV", Environment.MachineName, 5);
        // With no report path, the service fills in reporte's directory followed by a backslash.
        configuracion.SdkRutaReporte = null;
        var control = new ControlFactura { configuracion = configuracion, datosFiscales = datosFiscales() };
        var respuesta = servicio.GuardarDatosFiscalesControlFactura(control);
        // Data is the same ControlFactura instance that was passed in.
        Assert.Equal((1, "El cliente se registró de manera correcta", control), (respuesta.Exito, respuesta.Mensage, respuesta.Data));
        // The join shows the saved client and its address linked by id.
        Assert.Equal("JUAN PEREZ|HIDALGO", Bd.valor("select concat(CRAZONSOCIAL,'|',CNOMBRECALLE) from comercialclientes inner join comercialdirecciones on (CIDCATALOGO=CIDCLIENTEPROVEEDOR)"));
        Assert.Equal(Path.GetDirectoryName(reporte) + "\\", configuracion.SdkRutaReporte);
    }

    [Fact]
    public void CatalogosDeLaEmpresa()
    {
        // A second company row; listarEmpresas returns both names in insertion order.
        Bd.consultar("insert into comercialempresas (CNOMBREEMPRESA,CRUTADATOS) values ('SUCURSAL','/otra/empresa')");
        Bd.consultar("insert into comercialproductos (CCODIGOPRODUCTO,CNOMBREPRODUCTO) values ('A1','MARTILLO')");
        var configuracion = new CFDIComprobanteModelo().obtenerConfiguracionContpaqi("PV", Environment.MachineName, 5);
        // The catalogue calls below need the company open.
        Assert.True(servicio.abrirSdkEmpresa(configuracion));
        Assert.Equal(new[] { "FERRETERIA", "SUCURSAL" }, servicio.listarEmpresas().Select(x => x.empresa));
        Assert.Equal(new[] { "4|FACTURA" }, servicio.listaConceptos().Select(x => x.codigoConcepto + "|" + x.descripcionConcepto));
        // An unknown code gives an empty string, not an error.
        Assert.Equal(("MARTILLO", ""), (servicio.buscarProducto("A1"), servicio.buscarProducto("ZZ")));
        Assert.True(servicio.cerrarSdkEmpresa());
        // After closing, even an existing code gives an empty string.
        Assert.Equal("", servicio.buscarProducto("A1"));
        configuracion.SdkRutaEmpresa = "/no/es/empresa";
        // A path that is not a company makes opening return false. cerrarSDK then closes the SDK
        // itself.
        Assert.False(servicio.abrirSdkEmpresa(configuracion));
        servicio.cerrarSDK();
    }

    [Fact]
    public void MensajeYSeccionesDeFactura()
    {
        var documento = remision();
        documento.soloGuardar = true;
        // The cast recovers the saved document, including its folio, so its message can be
        // updated.
        documento = (Documento)servicio.GenerarDocumento(documento).Data;
        documento.mensaje = "REVISAR";
        servicio.actualizarMensajeDocumentoContpaqi(documento);
        var consulta = new ConsultaFacturas();
        // The message is read back through the same query the service uses, keyed by idElemento
        // 10.
        Assert.Equal("REVISAR", Bd.consultar(consulta.obtenerDocumentoControlFactura().ToString(), new { idElemento = 10L }).Rows[0]["mensaje"]);

        // The section's product refers to idProducto 1, so the product query can join it back to
        // code A1.
        Bd.consultar("insert into producto (idProducto,codigoInterno,descripcion) values (1,'A1','MARTILLO')");
        var seccionFactura = servicio.guardarSeccionFactura(new SeccionFactura
        {
            elemento = TipoElemento.REMISION, idElemento = 10, numeroSeccion = 1, serie = "A", folio = "1", monto = 20,
            productos = new List<ProductoSeccionFactura> { new ProductoSeccionFactura { idProducto = 1, cantidad = 2, precio = 10 } }
        });
        Assert.Equal("A", Bd.consultar(consulta.obtenerSeccionesFacturaDocumentoControlFactura().ToString(), new { idElemento = 10L }).Rows[0]["serie"]);
        var producto = Bd.consultar(consulta.obtenerSeccionesFacturaDocumentoControlFacturaProductos().ToString(), new { seccionFactura.idSeccionFactura }).Rows[0];
        // The total is 20, which is cantidad 2 × precio 10.
        Assert.Equal(("A1", 20.0), ((string)producto["codigoInterno"], (double)producto["total"]));
    }

    [Fact]
    public void EstatusLleganEnOrden()
    {
        var documento = remision();
        documento.elementoPagado = false;
        servicio.GenerarDocumento(documento);
        // An unpaid remission stops after "Validando pagos", so exactly these three texts arrive,
        // in this order.
        Assert.Equal(new[] { "Inicializando SDK", "Validando cancelación", "Validando pagos" }, estatus.lineas);
    }
}
