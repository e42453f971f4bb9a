-- Data of the example (example/): a CONTPAQi configuration of sistema PV and branch 1 for this
-- machine, and its company in the SDK stand-in's tables, with a unit and an invoice concept.
INSERT INTO contpaqiconfiguracion (SdkRutaEjecutables,SdkSistema,SdkUsuario,SdkClave,SdkRutaEmpresa,SdkRutaReporte,
  SdkRutaComprobantes,sistemaOrigen,codigoConcepto,serie,passwordEmisor,maquina,idSucursal,tipo,sistema,estatus,idEmpresaContpaq)
VALUES ('/tmp','CONTPAQ I COMERCIAL','SUPERVISOR','','/tmp/empresa_ejemplo','/tmp/empresa_ejemplo/factura.rdl',
  '/tmp/empresa_ejemplo',205,'4','A','',@@hostname,1,'PV','PV',1,1);
INSERT INTO comercialempresas (CNOMBREEMPRESA,CRUTADATOS) VALUES ('FERRETERIA EJEMPLO','/tmp/empresa_ejemplo');
INSERT INTO comercialunidades (CNOMBREUNIDAD) VALUES ('H87');
INSERT INTO comercialconceptos (CCODIGOCONCEPTO,CNOMBRECONCEPTO,CIDDOCUMENTODE) VALUES ('4','FACTURA',4);
