-- The store's tables, as the SQL builders of 002_CommonQuerys and the models of 001_DomainService
-- read and write them.

CREATE TABLE producto (
  idProducto BIGINT PRIMARY KEY, codigoInterno VARCHAR(50), codigoBarra VARCHAR(50),
  descripcion VARCHAR(255), descripcion2 VARCHAR(255), precioVenta DOUBLE, precioCompra DOUBLE,
  cantidadVenta DOUBLE, idLinea BIGINT, idSublinea BIGINT, idMarca BIGINT, idProveedor BIGINT,
  reorden DOUBLE, existencia DOUBLE, idUbicacion BIGINT, productoReferencia BIGINT,
  codigoCompuesto VARCHAR(50), diasEntregaProveedor INT, diasSeguridad INT, cicloRevision INT,
  minimo DOUBLE, maximo DOUBLE, clasificacion VARCHAR(10), promedioVentaDiario DOUBLE,
  restriccionCompra INT, idUnidadCompra BIGINT, idDisponibilidadProducto BIGINT,
  codigoFiscal VARCHAR(20), idUnidadMedida BIGINT, porcentajePrecio DOUBLE,
  disponibleEnSucursal INT, esPropio INT, esEstacionario INT, aplicaIva INT, estatus INT,
  usuarioCreacion BIGINT, fechaCreacion DATETIME, fechaModificacion DATETIME,
  usuarioModificacion BIGINT, idUnidad BIGINT, objImpuesto VARCHAR(10), impuesto VARCHAR(10),
  tipoFactor VARCHAR(10), tasaCuota DOUBLE, peso DOUBLE
);
CREATE TABLE productosucursal (
  idProducto BIGINT, idSucursal BIGINT, reorden DOUBLE, existencia DOUBLE, idUbicacion BIGINT,
  clasificacion VARCHAR(10), estatus INT, fechaModificacion DATETIME, promedioVentaDiario DOUBLE,
  multiplo DOUBLE, capacidadMaxima DOUBLE, PRIMARY KEY (idProducto, idSucursal)
);
CREATE TABLE ubicacion (idUbicacion BIGINT PRIMARY KEY, claveUbicacion VARCHAR(20), descripcion VARCHAR(255));
CREATE TABLE promocion (
  idPromocion BIGINT AUTO_INCREMENT PRIMARY KEY, productoBase BIGINT, estatus INT,
  inicioVigencia VARCHAR(10), finVigencia VARCHAR(10)
);
CREATE TABLE comentarioproducto (
  idComentarioProducto BIGINT PRIMARY KEY, idProducto BIGINT, comentario VARCHAR(500),
  fechaCreacion DATETIME, usuarioCreacion BIGINT
);
CREATE TABLE paquete (idPaquete BIGINT PRIMARY KEY, codigo VARCHAR(50), descripcion VARCHAR(255));
CREATE TABLE unidad (idUnidad BIGINT PRIMARY KEY, unidad VARCHAR(20));

CREATE TABLE remision (
  idRemision BIGINT PRIMARY KEY, consecutivo BIGINT, idSucursal BIGINT, entrega DATE,
  fechaCreacion DATETIME, total DOUBLE
);
CREATE TABLE flujoremision (idRemision BIGINT, numeroViaje INT, estatus INT);
CREATE TABLE productoremision (idRemision BIGINT, idProducto BIGINT, cantidad DOUBLE);
CREATE TABLE traspaso (idTraspaso BIGINT PRIMARY KEY, consecutivo BIGINT, idSucursal BIGINT, fechaCreacion DATETIME);
CREATE TABLE flujotraspaso (idTraspaso BIGINT, numeroViaje INT, estatus INT);
CREATE TABLE productotraspaso (idTraspaso BIGINT, idProducto BIGINT, cantidad DOUBLE);
CREATE TABLE ticket (idTicket BIGINT PRIMARY KEY, consecutivo BIGINT, fechaCreacion DATETIME, monto DOUBLE);
CREATE TABLE devolucion (idDevolucion BIGINT AUTO_INCREMENT PRIMARY KEY, elemento INT, idElemento BIGINT);

CREATE TABLE persona (
  idPersona BIGINT PRIMARY KEY, tipoPersona CHAR(1), nombre VARCHAR(255),
  apellidoPaterno VARCHAR(100), apellidoMaterno VARCHAR(100)
);
CREATE TABLE proveedor (
  idProveedor BIGINT PRIMARY KEY, idPersona BIGINT, telefono VARCHAR(30), telefono2 VARCHAR(30),
  observaciones VARCHAR(500), contacto VARCHAR(255), fax VARCHAR(30), condicion VARCHAR(100),
  correo VARCHAR(255), contactoCompra VARCHAR(255), contactoPago VARCHAR(255),
  metodoEnvio VARCHAR(100), estatus INT, fechaModificacion DATETIME, usuarioModificacion BIGINT,
  diasEntrega INT, areaProveedor INT, modoContacto INT, metodoSurtido VARCHAR(100), formaPago VARCHAR(100)
);
CREATE TABLE proveedorproducto (idProveedor BIGINT, idProducto BIGINT);
CREATE TABLE pagoliquidacion (
  idPagoLiquidacion BIGINT PRIMARY KEY, idProveedor BIGINT, factura VARCHAR(50), importe DOUBLE,
  condicionesPago INT, fechaFactura DATE, fechaRevision DATE, fechaVencimiento DATE,
  observaciones VARCHAR(500), estatus INT, origen INT, fechaPago DATE, idSucursal BIGINT,
  estatusFactura INT, usuarioCreacion BIGINT, fechaCreacion DATETIME, fechaModificacion DATETIME,
  usuarioModificacion BIGINT
);
CREATE TABLE productopagoliquidacion (
  idProductoPagoLiquidacion BIGINT PRIMARY KEY, idPagoLiquidacion BIGINT, idProducto BIGINT,
  cantidad DOUBLE, precio DOUBLE, precioDescuento DOUBLE, descuento DOUBLE
);

CREATE TABLE pago (idPago BIGINT AUTO_INCREMENT PRIMARY KEY, elemento INT, idElemento BIGINT, idFormaPago BIGINT);
CREATE TABLE pagoconsolidado (idPagoConsolidado BIGINT, idElemento BIGINT);
CREATE TABLE formapago (formaPagoRelacion BIGINT PRIMARY KEY, formaPago VARCHAR(10));
CREATE TABLE datosfiscales (
  idDatosFiscales BIGINT PRIMARY KEY, idCliente BIGINT, correo VARCHAR(255),
  regimenFiscal VARCHAR(10), usoCfdi VARCHAR(10)
);
CREATE TABLE contpaqiconfiguracion (
  idConfiguracionContpaq BIGINT AUTO_INCREMENT PRIMARY KEY, SdkRutaEjecutables VARCHAR(255),
  SdkSistema VARCHAR(100), SdkUsuario VARCHAR(100), SdkClave VARCHAR(100), SdkRutaEmpresa VARCHAR(255),
  SdkRutaReporte VARCHAR(255), SdkRutaComprobantes VARCHAR(255), sistemaOrigen INT,
  codigoConcepto VARCHAR(30), serie VARCHAR(10), passwordEmisor VARCHAR(100), maquina VARCHAR(100),
  idSucursal BIGINT, tipo VARCHAR(50), sistema VARCHAR(50), url VARCHAR(255), estatus INT,
  idEmpresaContpaq INT
);
CREATE TABLE contpaqidocumento (
  idDocumentoContpaqi BIGINT AUTO_INCREMENT PRIMARY KEY, elemento INT, idElemento BIGINT,
  serie VARCHAR(10), folio INT, codigoConcepto VARCHAR(30), idSucursal BIGINT, idDocumento INT,
  fechaCreacion DATETIME, usuarioCreacion BIGINT, fechaModificacion DATETIME,
  usuarioModificacion BIGINT, timbrado INT DEFAULT 0, fechaTimbrado DATETIME, usuarioTimbrado BIGINT,
  moneda VARCHAR(10), formaPago VARCHAR(10), metodoPago VARCHAR(10), regimenFiscal VARCHAR(10),
  usoCfdi VARCHAR(10), documentosGenerados INT DEFAULT 0, idEmpresaContpaq INT,
  rutaDocumentos VARCHAR(255), idDatosFiscales BIGINT, consecutivoElemento BIGINT,
  razonSocialGenerica VARCHAR(255), correoGenerico VARCHAR(500), mensaje TEXT,
  observaciones VARCHAR(500), seccionada INT, numeroSeccion INT, idSeccionFactura BIGINT,
  monto DOUBLE, sucursalElemento BIGINT, fechaElemento DATETIME, seccionadaLibre INT, nuevoProceso INT
);
CREATE TABLE elementofactura (
  idElementoFactura BIGINT AUTO_INCREMENT PRIMARY KEY, idElementoConsolidado BIGINT,
  idElemento BIGINT, fechaElemento DATETIME, tipoElemento INT, esPrincipal INT
);
CREATE TABLE seccionfactura (
  idSeccionFactura BIGINT AUTO_INCREMENT PRIMARY KEY, elemento INT, idElemento BIGINT,
  numeroSeccion INT, serie VARCHAR(10), folio VARCHAR(20), monto DOUBLE, idDocumentoContpaq INT,
  timbrado INT, fechaCreacion DATETIME, usuarioCreacion BIGINT
);
CREATE TABLE productoseccionfactura (
  idProductoSeccionFactura BIGINT AUTO_INCREMENT PRIMARY KEY, idSeccionFactura BIGINT,
  idProducto BIGINT, cantidad DOUBLE, precio DOUBLE, iva DOUBLE, total DOUBLE, numeroSeccion INT,
  idElemento BIGINT
);
CREATE TABLE controlfactura (
  idControlFactura BIGINT PRIMARY KEY, tipoElemento INT, fechaCreacion DATETIME,
  usuarioCreacion BIGINT, codigoFacturacion VARCHAR(50), esCuttingTools INT
);
CREATE TABLE controlfacturaelemento (
  idControlFacturaElemento BIGINT AUTO_INCREMENT PRIMARY KEY, idControlFactura BIGINT,
  idElemento BIGINT, folio VARCHAR(20), fechaElemento DATETIME, tipoElemento INT,
  codigoFacturacion VARCHAR(50), esPrincipal INT, monto DOUBLE
);
CREATE TABLE auditoria (
  idAuditoria BIGINT AUTO_INCREMENT PRIMARY KEY, usuario VARCHAR(100), descripcion TEXT,
  detalle TEXT, fecha DATETIME
);

-- Pending deliveries in one branch, for one product or, with 0, for all.
-- accion 0 (entregasPendientes): remissions still in estatus 0 to 3.
-- accion 1 (entregasPendientesFrentes): remissions and transfers, their consecutivo tagged R- and T-.
DELIMITER //
CREATE PROCEDURE accionesEntregasPendientes(IN pAccion INT, IN pIdProducto BIGINT, IN pIdSucursal BIGINT)
BEGIN
  IF pAccion = 0 THEN
    SELECT C.idProducto, A.consecutivo, B.numeroViaje, sum(C.cantidad) AS cantidad, B.estatus
    FROM remision A
    INNER JOIN flujoremision B ON (A.idRemision=B.idRemision)
    INNER JOIN productoremision C ON (A.idRemision=C.idRemision)
    WHERE (pIdProducto = 0 OR C.idProducto = pIdProducto) AND A.idSucursal = pIdSucursal AND B.estatus IN (0,1,2,3)
    GROUP BY A.idRemision, B.numeroViaje, C.idProducto
    ORDER BY A.consecutivo, B.numeroViaje;
  ELSE
    SELECT C.idProducto, concat('R-',A.consecutivo) AS consecutivo, B.numeroViaje, sum(C.cantidad) AS cantidad, B.estatus
    FROM remision A
    INNER JOIN flujoremision B ON (A.idRemision=B.idRemision)
    INNER JOIN productoremision C ON (A.idRemision=C.idRemision)
    WHERE (pIdProducto = 0 OR C.idProducto = pIdProducto) AND A.idSucursal = pIdSucursal AND B.estatus IN (0,1,2,3)
    GROUP BY A.idRemision, B.numeroViaje, C.idProducto
    UNION ALL
    SELECT C.idProducto, concat('T-',A.consecutivo), B.numeroViaje, sum(C.cantidad), B.estatus
    FROM traspaso A
    INNER JOIN flujotraspaso B ON (A.idTraspaso=B.idTraspaso)
    INNER JOIN productotraspaso C ON (A.idTraspaso=C.idTraspaso)
    WHERE (pIdProducto = 0 OR C.idProducto = pIdProducto) AND A.idSucursal = pIdSucursal AND B.estatus IN (0,1,2,3)
    GROUP BY A.idTraspaso, B.numeroViaje, C.idProducto
    ORDER BY consecutivo, numeroViaje;
  END IF;
END //
DELIMITER ;
