/*
 * Runs the SQL text built by the Common.Querys classes against the MariaDB test database and
 * checks the rows that come back. Each test seeds rows, either with literal inserts or with the
 * builders' own insert statements, then calls a builder's ToString() and passes it to
 * Bd.consultar. Bd.consultar binds every @name in the text from the property of that name on the
 * anonymous object, or NULL. Some builders take C# arguments (flags, ids, lists) that change the
 * text itself, while others leave values to be bound at run time. Every table is emptied before
 * each test, and the assembly disables parallel runs, so tests share one database without seeing
 * each other's rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Entities;
using Common.Querys;
using Common.ValueObjects;
using Xunit;

/// <summary>
/// The SQL builders of Common.Querys, run on MariaDB with their parameters bound.
/// </summary>
public class ConsultasTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so these builders are never shared between tests.
    /// </summary>
    private readonly ConsultaProducto producto = new ConsultaProducto();
    private readonly ConsultaFacturas facturas = new ConsultaFacturas();

    /// <summary>
    /// Runs before every test. Emptying all tables lets each test insert rows with fixed ids
    /// without key collisions.
    /// </summary>
    public ConsultasTests()
    {
        Bd.limpiar();
    }

    private static List<object> columna(DataTable filas, string nombre)
    {
        return filas.Rows.Cast<DataRow>().Select(x => x[nombre]).ToList();
    }

    [Fact]
    public void RegistrosDeProducto()
    {
        // Stores a product-wide stock of 3. The next line stores 4 for branch 5.
        Bd.consultar(producto.guardarProducto().ToString(), new { idProducto = 1L, codigoInterno = "A1", codigoBarra = "750", descripcion = "MARTILLO", precioVenta = 10.0, precioCompra = 6.0, existencia = 3.0, peso = 1.0, estatus = 1 });
        Bd.consultar(producto.guardarProductoSucursal().ToString(), new { idProducto = 1L, idSucursal = 5L, existencia = 4.0, estatus = 1 });
        // Read for branch 5, this gives existencia 4.0 rather than 3, so this read takes stock
        // from the branch row.
        var fila = Bd.consultar(producto.obtenerProductoPorId().ToString(), new { idProducto = 1L, idSucursal = 5L }).Rows[0];
        Assert.Equal(("A1", 4.0), ((string)fila["codigoInterno"], (double)fila["existencia"]));

        // From the internet the stock and reorder fields keep their values; otherwise they change.
        Bd.consultar(producto.actualizarProducto(true).ToString(), new { idProducto = 1L, codigoInterno = "A1", codigoBarra = "750", descripcion = "MARTILLO GRANDE", existencia = 99.0, estatus = 1, peso = 2.0 });
        // The stock is still 3 from guardarProducto, not the 99 that was passed, while the
        // description did change.
        Assert.Equal("MARTILLO GRANDE|3", Bd.valor("select concat(descripcion,'|',existencia) from producto"));
        Bd.consultar(producto.actualizarProducto(false).ToString(), new { idProducto = 1L, codigoInterno = "A1", codigoBarra = "750", descripcion = "MARTILLO", existencia = 7.0, estatus = 1, peso = 2.0 });
        Assert.Equal("MARTILLO|7", Bd.valor("select concat(descripcion,'|',existencia) from producto"));

        // The branch row now holds stock 8 and a capacity of 20, and both are read back through
        // the same per-branch lookup.
        Bd.consultar(producto.actualizarProductoSucursal().ToString(), new { idProducto = 1L, idSucursal = 5L, existencia = 8.0, estatus = 1, capacidadMaxima = 20.0 });
        fila = Bd.consultar(producto.obtenerProductoPorId().ToString(), new { idProducto = 1L, idSucursal = 5L }).Rows[0];
        Assert.Equal((8.0, 20.0), ((double)fila["existencia"], (double)fila["capacidadMaxima"]));

        // The purchase price of 7 is replaced by 8 on the next line, and precioVenta keeps 12,
        // which gives "12|8|4.5".
        Bd.consultar(producto.actualizarPrecioProducto().ToString(), new { idProducto = 1L, precioVenta = 12.0, precioCompra = 7.0 });
        Bd.consultar(producto.actualizarPrecioCompraProducto().ToString(), new { idProducto = 1L, precioCompra = 8.0 });
        Bd.consultar(producto.actualizarPesoProducto().ToString(), new { idProducto = 1L, peso = 4.5 });
        Assert.Equal("12|8|4.5", Bd.valor("select concat(precioVenta,'|',precioCompra,'|',peso) from producto"));

        // true searches by codigoInterno and false by codigoBarra. Looking for "A1" as a barcode
        // finds nothing, so false does not also match the internal code.
        Assert.Single(Bd.consultar(producto.buscarCodigoInternoBarra(true).ToString(), new { codigoInterno = "A1" }).Rows);
        Assert.Single(Bd.consultar(producto.buscarCodigoInternoBarra(false).ToString(), new { codigoBarra = "750" }).Rows);
        Assert.Empty(Bd.consultar(producto.buscarCodigoInternoBarra(false).ToString(), new { codigoBarra = "A1" }).Rows);
    }

    [Fact]
    public void CatalogoYExistencias()
    {
        Bd.consultar("insert into ubicacion values (1,'P1','PASILLO')");
        // Product 3 has estatus 0, so it must not appear in the catalog.
        Bd.consultar("insert into producto (idProducto,codigoInterno,descripcion,estatus,productoReferencia) values (1,'A1','MARTILLO',1,1),(2,'B2','CLAVO',1,2),(3,'C3','BAJA',0,3)");
        // Product 2 has negative stock in branch 5. Product 1 has a row in branch 6 that must not
        // affect branch 5 results.
        Bd.consultar("insert into productosucursal (idProducto,idSucursal,existencia,idUbicacion) values (1,5,3,1),(2,5,-2,1),(3,5,1,1),(1,6,9,1)");
        // Product 1 has a promotion that is valid today. Product 2's promotion expired long ago.
        Bd.consultar("insert into promocion (productoBase,estatus,inicioVigencia,finVigencia) values (1,1,curdate()-interval 1 day,curdate()+interval 1 day),(2,1,'2000-01-01','2000-12-31')");
        Bd.consultar("insert into comentarioproducto (idComentarioProducto,idProducto,comentario) values (1,2,'FRAGIL')");
        Bd.consultar("insert into paquete values (10,'PQ','KIT')");

        var catalogo = Bd.consultar(producto.obtenerCatalogoProducto().ToString(), new { idSucursal = 5L });
        // The inactive product is left out, and package KIT comes through as a row whose
        // description is prefixed with "PAQ-".
        Assert.Equal(new object[] { "CLAVO", "MARTILLO", "PAQ-KIT" }, columna(catalogo, "descripcion"));
        // The expired promotion gives "", the current one gives "SI", and the package row gives
        // "NO".
        Assert.Equal(new object[] { "", "SI", "NO" }, columna(catalogo, "tienePromo"));
        Assert.Equal(new object[] { "SI", "", "" }, columna(catalogo, "tieneComentarios"));
        // The location shows as its code in brackets, a dash, then its name.
        Assert.Equal("[P1]-PASILLO", catalogo.Rows[1]["zona"]);
        Assert.Equal(1, Convert.ToInt32(catalogo.Rows[2]["esPaquete"]));

        // Only B2 has stock below zero in branch 5.
        Assert.Equal(new object[] { "B2" }, columna(Bd.consultar(producto.inventarioNegativo().ToString(), new { idSucursal = 5L }), "codigoInterno"));
        // This returns the branch 5 stock of 3, not branch 6's 9. A branch with no row (7) returns
        // no rows at all.
        Assert.Equal(3.0, Bd.consultar(producto.existenciaProductoVenta().ToString(), new { idProducto = 1L, idSucursal = 5L }).Rows[0]["existencia"]);
        Assert.Empty(Bd.consultar(producto.existenciaProductoVenta().ToString(), new { idProducto = 1L, idSucursal = 7L }).Rows);
    }

    [Fact]
    public void ComentariosDeProducto()
    {
        Bd.consultar(producto.guardarComentarioProducto().ToString(), new { idComentarioProducto = 4L, idProducto = 1L, comentario = "FRAGIL" });
        Bd.consultar(producto.guardarComentarioProducto().ToString(), new { idComentarioProducto = 5L, idProducto = 1L, comentario = "PESADO" });
        Bd.consultar(producto.eliminarComentarioProducto().ToString(), new { idComentarioProducto = 4L });
        Assert.Equal(new object[] { "PESADO" }, columna(Bd.consultar("select comentario from comentarioproducto"), "comentario"));
    }

    [Fact]
    public void EntregasPendientes()
    {
        // Remissions 100 and 101 belong to branch 5, and 102 to branch 6.
        Bd.consultar("insert into remision (idRemision,consecutivo,idSucursal,entrega) values (1,100,5,'2025-09-01'),(2,101,5,'2025-09-01'),(3,102,6,'2025-09-01')");
        // Remission 2 (consecutivo 101) is the only branch 5 remission whose flujoremision row has
        // 4 instead of 1.
        Bd.consultar("insert into flujoremision values (1,1,1),(2,1,4),(3,1,1)");
        Bd.consultar("insert into productoremision values (1,7,2),(1,7,3),(2,7,1),(3,7,1),(1,8,1)");
        Bd.consultar("insert into traspaso values (1,200,5,'2025-09-01')");
        Bd.consultar("insert into flujotraspaso values (1,2,0)");
        Bd.consultar("insert into productotraspaso values (1,7,4)");

        var remisiones = Bd.consultar(producto.entregasPendientes(7).ToString(), new { idSucursal = 5L });
        // Product 7 gives one row for branch 5: remission 100 with cantidad 5, the sum of its two
        // lines of 2 and 3. Remission 101 is not included.
        Assert.Equal((100L, 5.0), ((long)remisiones.Rows.Cast<DataRow>().Single()["consecutivo"], (double)remisiones.Rows[0]["cantidad"]));
        // Without a product argument the same branch gives two rows, against one when filtered to
        // product 7.
        Assert.Equal(2, Bd.consultar(producto.entregasPendientes().ToString(), new { idSucursal = 5L }).Rows.Count);
        // The consecutivo of remissions comes back prefixed "R-" and that of transfers "T-", so
        // transfer 200 appears next to remission 100.
        Assert.Equal(new object[] { "R-100", "T-200" }, columna(Bd.consultar(producto.entregasPendientesFrentes(7).ToString(), new { idSucursal = 5L }), "consecutivo"));

        // Here only idProducto is supplied, so any @idSucursal in the text binds NULL. The rows
        // come back with cantidad 5 and then 1.
        Assert.Equal(new object[] { 5.0, 1.0 }, columna(Bd.consultar(producto.entregasPendientes2(7).ToString(), new { idProducto = 7L }), "cantidad"));
        // The insertar column holds tuple text in which @idSucursal stays as literal text.
        Assert.Contains("(7,100,1,5,1,@idSucursal)", columna(Bd.consultar(producto.entregasPendientes2().ToString()), "insertar"));
        // The branch 6 remission 102 is included here, and the rows come back in the order
        // transfer, 102, 100.
        Assert.Equal(new object[] { "T-200", "R-102", "R-100" }, columna(Bd.consultar(producto.entregasPendientes3(7).ToString(), new { idProducto = 7L }), "consecutivo"));
        // In this variant the second value of the tuple is the prefixed consecutivo "R-100"
        // instead of the number.
        Assert.Contains("(7,R-100,1,5,1,@idSucursal)", columna(Bd.consultar(producto.entregasPendientes3().ToString()), "insertar"));
    }

    [Fact]
    public void Proveedores()
    {
        var proveedor = new ConsultaProveedor();
        // Type 'F' rows carry three name parts, and type 'M' rows carry only the first.
        Bd.consultar("insert into persona values (1,'F','JUAN','PEREZ','LOPEZ'),(2,'M','ACME',null,null),(3,'M','BAJA',null,null)");
        Bd.consultar("insert into proveedor (idProveedor,idPersona,estatus,areaProveedor,modoContacto) values (1,1,1,0,1),(2,2,1,2,9),(3,3,0,0,0)");

        // Inactive supplier 3 is left out. An 'F' person's name is its three parts joined by
        // spaces, and the list comes back with ACME first.
        var lista = Bd.consultar(proveedor.listaProveedor().ToString());
        Assert.Equal(new object[] { "ACME", "JUAN PEREZ LOPEZ" }, columna(lista, "proveedor"));
        Assert.Equal(new object[] { 2, 0 }, columna(lista, "areaProveedor"));
        var exportar = Bd.consultar(proveedor.listaProveedor(true).ToString());
        Assert.Equal(new object[] { "TALLER", "FERRETERIA" }, columna(exportar, "areaProveedor"));
        // The contact mode 9 becomes an empty string, while 1 becomes PORTAL.
        Assert.Equal(new object[] { "", "PORTAL" }, columna(exportar, "modoContacto"));

        Bd.consultar(proveedor.actualizarProveedor().ToString(), new { idProveedor = 1L, telefono = "555", estatus = 1, diasEntrega = 3, formaPago = "01" });
        Assert.Equal("555|3|01", Bd.valor("select concat(telefono,'|',diasEntrega,'|',formaPago) from proveedor where idProveedor=1"));

        // Product 2's idProveedor is 2, yet it appears for supplier 1 through the
        // proveedorproducto row.
        Bd.consultar("insert into producto (idProducto,codigoInterno,descripcion,idProveedor,productoReferencia) values (1,'A1','MARTILLO',1,1),(2,'B2','CLAVO',2,2)");
        Bd.consultar("insert into proveedorproducto values (1,2)");
        Bd.consultar("insert into productosucursal (idProducto,idSucursal,existencia) values (1,5,3),(2,5,4),(2,6,1)");
        // Product 2 also has a branch 6 row, and filtering to branch 5 keeps it to a single row.
        var productos = Bd.consultar(proveedor.productosProveedor().ToString(), new { idProveedor = 1L, idSucursal = 5L });
        Assert.Equal(new object[] { "A1", "B2" }, columna(productos, "codigoInterno").OrderBy(x => x).ToList());
        // Every row shows the name of the queried supplier, JUAN PEREZ LOPEZ, even for the product
        // whose own supplier is ACME.
        Assert.All(columna(productos, "proveedor"), x => Assert.Equal("JUAN PEREZ LOPEZ", x));
    }

    [Fact]
    public void FacturasDeProveedor()
    {
        var pagos = new ConsultaPagoLiquidacion();
        Bd.consultar("insert into persona values (1,'F','JUAN','PEREZ','LOPEZ'),(2,'F','ANA','RUIZ','DIAZ')");
        Bd.consultar("insert into proveedor (idProveedor,idPersona,estatus) values (1,1,1),(2,2,1)");
        Bd.consultar("insert into pagoliquidacion (idPagoLiquidacion,idProveedor,factura,importe,condicionesPago,fechaFactura,estatusFactura,fechaCreacion) values " +
            "(1,1,'F-1',100,30,'2026-01-01',0,'2026-01-05'),(2,2,'F-2',50,0,'2026-02-01',1,'2026-02-10')");
        Bd.consultar("insert into producto (idProducto,codigoInterno,descripcion) values (1,'A1','MARTILLO')");
        Bd.consultar("insert into productopagoliquidacion values (1,1,1,2,5,5,0)");

        // Only F-1 falls in January. Its dias value is positive.
        var porFechas = Bd.consultar(pagos.listadoFaturas(new ReporteDTO { estatusPagoLiquidacion = EstatusPagoLiquidacion.TODAS }).ToString(), new { fechaInicio = "2026-01-01", fechaFin = "2026-01-31" });
        Assert.Equal(new object[] { "F-1" }, columna(porFechas, "factura"));
        Assert.True(Convert.ToInt32(porFechas.Rows[0]["dias"]) > 0);
        // When a number is set in the DTO, the search is by invoice. No dates are passed, so any
        // date parameter in that text binds NULL.
        Assert.Equal(new object[] { "F-2" }, columna(Bd.consultar(pagos.listadoFaturas(new ReporteDTO { numeroFacturaPagoLiquidacion = "F-2", estatusPagoLiquidacion = EstatusPagoLiquidacion.TODAS }).ToString(), new { factura = "F-2" }), "factura"));
        var rango = new { fechaInicio = "2026-01-01", fechaFin = "2026-12-31" };
        // F-2 is stored with estatusFactura 1 and matches PAGADA for supplier 2. The next line
        // shows PENDIENTE matches nothing for that supplier.
        Assert.Equal(new object[] { "F-2" }, columna(Bd.consultar(pagos.listadoFaturas(new ReporteDTO { estatusPagoLiquidacion = EstatusPagoLiquidacion.PAGADA, idProveedor = 2 }).ToString(), rango), "factura"));
        Assert.Empty(Bd.consultar(pagos.listadoFaturas(new ReporteDTO { estatusPagoLiquidacion = EstatusPagoLiquidacion.PENDIENTE, idProveedor = 2 }).ToString(), rango).Rows);

        // The supplier description is the person's full joined name.
        Assert.Equal("JUAN PEREZ LOPEZ", Bd.consultar(pagos.buscarPagoLiquidacionPorId().ToString(), new { idPagoLiquidacion = 1L }).Rows[0]["descripcionProveedor"]);
        var productos = Bd.consultar(pagos.buscarProductosPagoLiquidacion().ToString(), new { idPagoLiquidacion = 1L });
        // The single product line of payment 1 comes back with importe 10.0.
        Assert.Equal(("A1", 10.0), ((string)productos.Rows[0]["codigoInterno"], (double)productos.Rows[0]["importe"]));

        // The update changes invoice number, amount and status together, which the next line reads
        // back as "F-1B|90|1".
        Bd.consultar(pagos.actualizarPagoLiquidacion().ToString(), new { idPagoLiquidacion = 1L, factura = "F-1B", importe = 90.0, estatusFactura = 1 });
        Assert.Equal("F-1B|90|1", Bd.valor("select concat(factura,'|',importe,'|',estatusFactura) from pagoliquidacion where idPagoLiquidacion=1"));
    }

    [Fact]
    public void ElementosFacturados()
    {
        // Remission 10 has its own invoice; remission 20 and ticket 30 share consolidated invoice 50.
        Bd.consultar("insert into datosfiscales (idDatosFiscales,idCliente,correo) values (3,8,'a@b.mx')");
        // Remission 10 has its own document. The document for consolidated invoice 50 is stored
        // with elemento -1.
        Bd.consultar("insert into contpaqidocumento (elemento,idElemento,serie,folio,timbrado,idDatosFiscales,codigoConcepto) values (1,10,'A',1,1,3,'4'),(-1,50,'C',2,1,3,'4')");
        Bd.consultar("insert into elementofactura (idElementoConsolidado,idElemento,tipoElemento,esPrincipal) values (50,20,1,1),(50,30,0,0)");
        Bd.consultar("insert into remision (idRemision,consecutivo,total) values (20,120,80)");
        Bd.consultar("insert into ticket (idTicket,consecutivo,monto) values (30,130,20)");
        Bd.consultar("insert into producto (idProducto,codigoInterno,descripcion) values (1,'A1','MARTILLO')");
        Bd.consultar("insert into seccionfactura (idSeccionFactura,idElemento,numeroSeccion,serie,folio) values (1,10,1,'A','1')");
        Bd.consultar("insert into productoseccionfactura (idSeccionFactura,idProducto,cantidad,precio) values (1,1,2,5)");

        // For an element with its own stamped document, consolidado is 0 and the folio is that
        // document's (1).
        var propia = Bd.consultar(facturas.validarElementoExistenteTimbrado().ToString(), new { idElemento = 10L, tipoElemento = 1 });
        Assert.Equal((0, 1), (Convert.ToInt32(propia.Rows[0]["consolidado"]), Convert.ToInt32(propia.Rows[0]["folio"])));
        // Remission 20 has no document of its own, so it resolves to the consolidated invoice 50
        // with serie C.
        var consolidada = Bd.consultar(facturas.validarElementoExistenteTimbrado().ToString(), new { idElemento = 20L, tipoElemento = 1 });
        Assert.Equal(("C", 50L), ((string)consolidada.Rows.Cast<DataRow>().Single()["serie"], (long)consolidada.Rows[0]["idElementoConsolidado"]));

        // The text has a {0} slot, and string.Format puts the consolidated id 50 there. That
        // yields both elements, 20 and 30.
        Assert.Equal(2, Bd.consultar(string.Format(facturas.obtenerElementosFactura().ToString(), 50)).Rows.Count);
        Assert.Equal("A", Bd.consultar(facturas.obtenerSeccionesFactura(10).ToString()).Rows[0]["serie"]);
        Assert.Equal("A1", Bd.consultar(facturas.obtenerProductosSeccionesFactura(1).ToString()).Rows[0]["codigoInterno"]);

        // Remission 20's voucher is the consolidated document, and its email comes from fiscal
        // data 3.
        var comprobante = Bd.consultar(facturas.comprobanteElementoReporte().ToString(), new { idElemento = 20L, elemento = 1 });
        Assert.Equal(("C", "a@b.mx"), ((string)comprobante.Rows.Cast<DataRow>().Single()["serie"], (string)comprobante.Rows[0]["correo"]));
        Assert.Single(Bd.consultar(facturas.validarExistenciaFactura(false).ToString(), new { idElemento = 20L, elemento = 1 }).Rows);
        Assert.Equal(2, Bd.consultar(facturas.validarExistenciaFactura(true).ToString(), new { idElemento = 50L, elemento = -1 }).Rows.Count);

        // The consolidated id is passed as -50. The result is sorted because its row order is not
        // fixed.
        var elementos = Bd.consultar(facturas.consultaElementosFactura().ToString(), new { idElementoConsolidado = -50L });
        Assert.Equal(new object[] { "REMISION|120|80", "TICKET|130|20" },
            elementos.Rows.Cast<DataRow>().Select(x => $"{x["tipoElemento"]}|{x["consecutivoElemento"]}|{x["monto"]}").OrderBy(x => x).ToArray());

        Bd.consultar("insert into formapago values (1,'01'),(2,'03')");
        // Element 20 is paid with form 01 directly. Element 90 is paid with 01 and is linked to
        // ticket 30 by the next insert. Element 40 is paid with 03.
        Bd.consultar("insert into pago (elemento,idElemento,idFormaPago) values (1,20,1),(2,90,1),(0,40,2)");
        Bd.consultar("insert into pagoconsolidado values (90,30)");
        // Of ids 20, 30 and 40, only 20 and 30 match form 01. Ticket 30 matches only through the
        // consolidated payment.
        var formas = Bd.consultar(facturas.validarFormaPago(new List<string> { "20", "30", "40" }).ToString(), new { formaPago = "01" });
        Assert.Equal(new object[] { 20L, 30L }, columna(formas, "idElemento").OrderBy(x => x).ToList());
    }

    [Fact]
    public void ControlDeFactura()
    {
        Bd.consultar(facturas.guardarcontrolFactura().ToString(), new { idControlFactura = 7L, tipoElemento = 1, codigoFacturacion = "CF-7", esCuttingTools = 0 });
        var elementos = new List<ControlFacturaElemento>
        {
            new ControlFacturaElemento { idElemento = 20, folio = "O'Brien\\1", fechaElemento = new DateTime(2026, 1, 2, 3, 4, 5), tipoElemento = TipoElemento.REMISION, codigoFacturacion = "CF-7", esPrincipal = 1, monto = 80.5 },
            new ControlFacturaElemento { idElemento = 30, folio = "T-30", fechaElemento = new DateTime(2026, 1, 3), tipoElemento = TipoElemento.TICKET, codigoFacturacion = "CF-7", monto = 20 }
        };
        Bd.consultar(facturas.guardarcontrolFacturaElemento(elementos).ToString(), new { idControlFactura = 7L });

        // With (false, true) the lookup is by the control id bound as idElemento. With (true,
        // false) the lookup from element 30 finds control 7.
        Assert.Equal("CF-7", Bd.consultar(facturas.obtenerControlFactura(false, true).ToString(), new { idElemento = 7L }).Rows[0]["codigoFacturacion"]);
        Assert.Equal(7L, Bd.consultar(facturas.obtenerControlFactura(true, false).ToString(), new { idElemento = 30L }).Rows[0]["idControlFactura"]);
        var guardados = Bd.consultar(facturas.obtenerControlFactura(false, false).ToString(), new { idControlFactura = 7L });
        Assert.Equal(new object[] { "O'Brien\\1", "T-30" }, columna(guardados, "folio"));
        Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), guardados.Rows[0]["fechaElemento"]);
        Assert.Equal(new object[] { 80.5, 20.0 }, columna(guardados, "monto"));

        Bd.consultar("insert into contpaqidocumento (elemento,idElemento,serie,folio,timbrado) values (1,20,'A',3,1)");
        // The stamp flag comes back as the string "1".
        Assert.Equal("1", Bd.consultar(facturas.obtenerDocumentoControlFactura().ToString(), new { idElemento = 20L }).Rows[0]["timbrado"]);
        Bd.consultar("insert into seccionfactura (idSeccionFactura,idElemento,numeroSeccion) values (2,20,2),(1,20,1)");
        // Sections were inserted as 2 then 1 but come back ordered 1, 2.
        Assert.Equal(new object[] { 1, 2 }, columna(Bd.consultar(facturas.obtenerSeccionesFacturaDocumentoControlFactura().ToString(), new { idElemento = 20L }), "numeroSeccion"));

        Bd.consultar("insert into unidad values (1,'H87')");
        Bd.consultar("insert into producto (idProducto,codigoInterno,descripcion,codigoFiscal,idUnidad,estatus) values (1,'A1','MARTILLO','27111602',1,1),(2,'B2','BAJA','1',1,0)");
        Bd.consultar("insert into productoseccionfactura (idSeccionFactura,idProducto,cantidad,precio) values (1,1,2,5)");
        Assert.Equal("A1", Bd.consultar(facturas.obtenerSeccionesFacturaDocumentoControlFacturaProductos().ToString(), new { idSeccionFactura = 1L }).Rows[0]["codigoInterno"]);
        // With true, codigoInterno comes back empty and productoReferencia as 1.
        var cuttingTools = Bd.consultar(facturas.obtenerSeccionesFacturaDocumentoControlFacturaProductos(true).ToString(), new { idSeccionFactura = 1L }).Rows[0];
        Assert.Equal(("", 1L), ((string)cuttingTools["codigoInterno"], (long)cuttingTools["productoReferencia"]));

        // The codes are passed as a text list that is already quoted. Only the active A1 comes
        // back, with unit H87; inactive B2 and unknown ZZ are missing.
        var noExistentes = Bd.consultar(facturas.obtenerProductosNoExistentes("'A1','B2','ZZ'").ToString());
        Assert.Equal(("A1", "H87"), ((string)noExistentes.Rows.Cast<DataRow>().Single()["codigoInterno"], (string)noExistentes.Rows[0]["unidad"]));

        Bd.consultar("insert into contpaqiconfiguracion (tipo,idSucursal,estatus,serie) values ('PV',5,1,'A'),('PV',5,0,'B'),('PV',6,1,'C')");
        // Only the active configuration of that type and branch is returned, so B (inactive) and C
        // (branch 6) are left out.
        Assert.Equal(new object[] { "A" }, columna(Bd.consultar(facturas.obtenerConfiguracionContpaqi().ToString(), new { tipo = "PV", idSucursal = 5L }), "serie"));
    }

    [Fact]
    public void ProductosDeLaEmpresaContpaqi()
    {
        Bd.consultar("insert into comercialproductos (CIDPRODUCTO,CCODIGOPRODUCTO,CNOMBREPRODUCTO,CDESCRIPCIONPRODUCTO) values (1,'BR-1','BROCA','ACERO'),(2,'AB-2','ABOCINADOR','')");
        // With true the catalog is read from comercialproductos, sorted by product name.
        Assert.Equal(new object[] { "ABOCINADOR", "BROCA" }, columna(Bd.consultar(producto.obtenerCatalogoProducto(true).ToString()), "descripcion"));
        // For a comercialproductos item, codigoBarra carries the product code and
        // productoReferencia carries its id.
        var venta = Bd.consultar(producto.productoVentaFacturaSql().ToString(), new { codigoInterno = "BR-1" }).Rows.Cast<DataRow>().Single();
        Assert.Equal(("BR-1", 1), ((string)venta["codigoBarra"], Convert.ToInt32(venta["productoReferencia"])));
        // The id is passed as the string "2" and selects AB-2.
        Assert.Equal(new object[] { "AB-2" }, columna(Bd.consultar(facturas.obtenerProductosProductosSqlFacturas("2").ToString()), "codigoInterno"));
    }
}
