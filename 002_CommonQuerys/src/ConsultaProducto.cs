/*
 * Builds parameterized SQL text for products and their per-branch rows. Each method returns a new
 * StringBuilder holding one statement whose @-named parameters the caller binds before running it.
 * No method runs anything or shares state, and table names come from Objetos.Tablas. Product-wide
 * data sits in PRODUCTO and per-branch stock, location and reorder data in PRODUCTO_SUCURSAL,
 * keyed by idProducto plus idSucursal, as obtenerProductoPorId shows by joining the two. The
 * catalog and stock reports read stock through productoReferencia, so a product shows the branch
 * row of the product it references.
 */
using System.Linq;
using System.Text;

namespace Common.Querys
{
    /// <summary>
    /// No member reads or writes a field, so any instance can build any statement in any order.
    /// </summary>
    public class ConsultaProducto
    {

        public StringBuilder actualizarProducto(bool vieneDeActualizacionInternet)
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("update {0} ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append("set codigoBarra=@codigoBarra, ");
            sqlOutPut.Append("codigoInterno=@codigoInterno, ");
            sqlOutPut.Append("descripcion=@descripcion, ");
            sqlOutPut.Append("descripcion2=@descripcion2, ");
            sqlOutPut.Append("precioVenta=@precioVenta, ");
            sqlOutPut.Append("precioCompra=@precioCompra, ");
            sqlOutPut.Append("cantidadVenta=@cantidadVenta, ");
            sqlOutPut.Append("idLinea=@idLinea, ");
            sqlOutPut.Append("idSublinea=@idSublinea, ");
            sqlOutPut.Append("idMarca=@idMarca, ");
            sqlOutPut.Append("idProveedor=@idProveedor, ");
            sqlOutPut.Append("reorden=@reorden, ");
            sqlOutPut.Append("productoReferencia=@productoReferencia, ");
            sqlOutPut.Append("codigoCompuesto=@codigoCompuesto, ");
            // Every assignment appended here ends in a comma and a space, and only the closing
            // peso assignment has none. A new column must therefore be added before peso, or the
            // SET list loses its separator.
            if (!vieneDeActualizacionInternet)
            {
                sqlOutPut.Append("existencia=@existencia, ");
                sqlOutPut.Append("idUbicacion=@idUbicacion, ");

                sqlOutPut.Append("diasEntregaProveedor=@diasEntregaProveedor, ");
                sqlOutPut.Append("diasSeguridad=@diasSeguridad, ");
                sqlOutPut.Append("cicloRevision=@cicloRevision, ");
                sqlOutPut.Append("minimo=@minimo, ");
                sqlOutPut.Append("maximo=@maximo, ");
                sqlOutPut.Append("clasificacion=@clasificacion, ");
                sqlOutPut.Append("promedioVentaDiario=@promedioVentaDiario, ");
                sqlOutPut.Append("restriccionCompra=@restriccionCompra, ");
                sqlOutPut.Append("idDisponibilidadProducto=@idDisponibilidadProducto, ");
                sqlOutPut.Append("disponibleEnSucursal=@disponibleEnSucursal, ");
                sqlOutPut.Append("esPropio=@esPropio, ");
                sqlOutPut.Append("esEstacionario=@esEstacionario, ");
            }
            sqlOutPut.Append("idUnidadCompra=@idUnidadCompra, ");
            sqlOutPut.Append("codigoFiscal=@codigoFiscal, ");
            sqlOutPut.Append("idUnidadMedida=@idUnidadMedida, ");
            sqlOutPut.Append("porcentajePrecio=@porcentajePrecio, ");
            sqlOutPut.Append("aplicaIva=@aplicaIva, ");
            sqlOutPut.Append("estatus=@estatus, ");
            sqlOutPut.Append("fechaModificacion=@fechaModificacion, ");
            sqlOutPut.Append("usuarioModificacion=@usuarioModificacion, ");
            sqlOutPut.Append("idUnidad=@idUnidad, ");
            sqlOutPut.Append("objImpuesto=@objImpuesto, ");
            sqlOutPut.Append("impuesto=@impuesto, ");
            sqlOutPut.Append("tipoFactor=@tipoFactor, ");
            sqlOutPut.Append("tasaCuota=@tasaCuota, ");
            // peso closes the SET list, and its trailing space keeps it apart from the where that
            // follows.
            sqlOutPut.Append("peso=@peso ");

            sqlOutPut.Append("where idProducto=@idProducto");

            return sqlOutPut;
        }

        public StringBuilder actualizarProductoSucursal()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("update {0} ", Objetos.Tablas.PRODUCTO_SUCURSAL));
            sqlOutPut.Append("set reorden=@reorden, ");
            sqlOutPut.Append("existencia=@existencia, ");
            sqlOutPut.Append("idUbicacion=@idUbicacion, ");
            sqlOutPut.Append("estatus=@estatus, ");
            sqlOutPut.Append("fechaModificacion=@fechaModificacion, ");
            sqlOutPut.Append("multiplo=@multiplo, ");
            sqlOutPut.Append("capacidadMaxima=@capacidadMaxima ");

            sqlOutPut.Append("where idProducto=@idProducto ");
            sqlOutPut.Append("and idSucursal=@idSucursal");

            return sqlOutPut;
        }

        public StringBuilder obtenerProductoPorId()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append("select A.idProducto, A.codigoInterno, A.codigoBarra, A.descripcion, A.descripcion2, A.precioVenta, A.precioCompra, A.cantidadVenta, A.idLinea, A.idSublinea, A.idMarca, A.idProveedor, ");
            sqlOutPut.Append("A.productoReferencia, A.codigoCompuesto, A.diasEntregaProveedor, A.diasSeguridad, A.cicloRevision, A.minimo, A.maximo, B.clasificacion, A.promedioVentaDiario, A.restriccionCompra, A.idUnidadCompra, ");
            sqlOutPut.Append("A.idDisponibilidadProducto, A.codigoFiscal, A.idUnidadMedida, A.porcentajePrecio, A.disponibleEnSucursal, A.esPropio, A.esEstacionario, A.aplicaIva, A.usuarioCreacion, A.fechaCreacion, A.fechaModificacion, A.usuarioModificacion, ");
            sqlOutPut.Append("B.idSucursal, B.reorden, B.existencia, B.idUbicacion, B.estatus, B.fechaModificacion,A.idUnidad,A.objImpuesto,A.impuesto,A.tipoFactor,A.tasaCuota,A.peso, ");
            sqlOutPut.Append("B.multiplo, B.capacidadMaxima ");
            sqlOutPut.Append(string.Format("from {0} A ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append(string.Format("inner join {0} B on (A.idProducto=B.idProducto)", Objetos.Tablas.PRODUCTO_SUCURSAL));
            sqlOutPut.Append("where A.idProducto=@idProducto ");
            sqlOutPut.Append("and B.idSucursal=@idSucursal");
            return sqlOutPut;
        }

        /// <summary>
        /// INSERT for a product's row in one branch. The (idProducto, idSucursal) pair written here
        /// is what actualizarProductoSucursal, obtenerProductoPorId and existenciaProductoVenta
        /// match on.
        /// </summary>
        public StringBuilder guardarProductoSucursal()
        {

            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("insert into {0} (idProducto,idSucursal,reorden,existencia,idUbicacion,clasificacion,estatus,fechaModificacion,promedioVentaDiario,multiplo,capacidadMaxima) values ", Objetos.Tablas.PRODUCTO_SUCURSAL));
            sqlOutPut.Append("(@idProducto,@idSucursal,@reorden,@existencia,@idUbicacion,@clasificacion,@estatus,@fechaModificacion,@promedioVentaDiario,@multiplo,@capacidadMaxima)");

            return sqlOutPut;
        }

        /// <summary>
        /// INSERT for the product-wide row. The column list and the VALUES list pair up by
        /// position, so a column added to one must be added at the same place in the other.
        /// idProducto is written explicitly, so the caller supplies it.
        /// </summary>
        public StringBuilder guardarProducto()
        {

            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("insert into {0} (idProducto,codigoInterno,codigoBarra,descripcion,descripcion2,precioVenta,precioCompra,cantidadVenta,idLinea,idSublinea,idMarca,idProveedor,reorden,existencia,idUbicacion,productoReferencia,codigoCompuesto,diasEntregaProveedor,diasSeguridad,cicloRevision,minimo,maximo,clasificacion,promedioVentaDiario,restriccionCompra,idUnidadCompra,idDisponibilidadProducto,codigoFiscal,idUnidadMedida,porcentajePrecio,disponibleEnSucursal,esPropio,esEstacionario,aplicaIva,estatus,usuarioCreacion,fechaCreacion,fechaModificacion,usuarioModificacion,idUnidad,objImpuesto,impuesto,tipoFactor,tasaCuota,peso) values ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append("(@idProducto,@codigoInterno,@codigoBarra,@descripcion,@descripcion2,@precioVenta,@precioCompra,@cantidadVenta,@idLinea,@idSublinea,@idMarca,@idProveedor,@reorden,@existencia,@idUbicacion,@productoReferencia,@codigoCompuesto,@diasEntregaProveedor,@diasSeguridad,@cicloRevision,@minimo,@maximo,@clasificacion,@promedioVentaDiario,@restriccionCompra,@idUnidadCompra,@idDisponibilidadProducto,@codigoFiscal,@idUnidadMedida,@porcentajePrecio,@disponibleEnSucursal,@esPropio,@esEstacionario,@aplicaIva,@estatus,@usuarioCreacion,@fechaCreacion,@fechaModificacion,@usuarioModificacion,@idUnidad,@objImpuesto,@impuesto,@tipoFactor,@tasaCuota,@peso)");

            return sqlOutPut;
        }

        /// <summary>
        /// Rewrites both sale and purchase price along with the modification audit fields, leaving
        /// every other product column as stored.
        /// </summary>
        public StringBuilder actualizarPrecioProducto()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("update {0} ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append("set precioVenta=@precioVenta, ");
            sqlOutPut.Append("precioCompra=@precioCompra, ");
            sqlOutPut.Append("fechaModificacion=@fechaModificacion, ");
            sqlOutPut.Append("usuarioModificacion=@usuarioModificacion ");
            sqlOutPut.Append("where idProducto=@idProducto");

            return sqlOutPut;
        }

        /// <summary>
        /// Changes only the purchase price and audit fields. precioVenta keeps its value, unlike in
        /// actualizarPrecioProducto.
        /// </summary>
        public StringBuilder actualizarPrecioCompraProducto()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("update {0} ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append("set precioCompra=@precioCompra, ");
            sqlOutPut.Append("fechaModificacion=@fechaModificacion, ");
            sqlOutPut.Append("usuarioModificacion=@usuarioModificacion ");
            sqlOutPut.Append("where idProducto=@idProducto");

            return sqlOutPut;
        }
        /// <summary>
        /// Finds active products (estatus=1) that already use a code. It checks codigoInterno when
        /// validarCodigoInterno is true and codigoBarra otherwise, so only the matching parameter
        /// is used. The stored value is trimmed before comparing, so a stored ' A1 ' matches 'A1',
        /// but the parameter is compared as given. An empty result means no active product holds
        /// that code.
        /// </summary>
        public StringBuilder buscarCodigoInternoBarra(bool validarCodigoInterno)
        {
            StringBuilder sqlOutPut = new StringBuilder();
            if (validarCodigoInterno)
            {
                sqlOutPut.Append(string.Format("select idProducto from {0} where trim(codigoInterno)=@codigoInterno and estatus=1", Objetos.Tablas.PRODUCTO));
            }
            else
            {
                sqlOutPut.Append(string.Format("select idProducto from {0} where trim(codigoBarra)=@codigoBarra and estatus=1", Objetos.Tablas.PRODUCTO));
            }
            return sqlOutPut;
        }

        /// <summary>
        /// Builds the product list for a branch. With esCuttingTools, rows come from
        /// COMERCIAL_PRODUCTOS under the same thirteen column names, with constants for the fields
        /// that table lacks (precioVenta 1, existencia 1, empty zona, no promo, comments or package
        /// flag). Otherwise the list joins the store's own tables and appends packages.
        /// </summary>
        public StringBuilder obtenerCatalogoProducto(bool esCuttingTools = false)
        {
            StringBuilder sqlOutPut = new StringBuilder();
            if (esCuttingTools)
            {
                sqlOutPut.Append("select\tCIDPRODUCTO as idProducto,CCODIGOPRODUCTO as codigoInterno, CNOMBREPRODUCTO as descripcion, CDESCRIPCIONPRODUCTO as descripcion2, 1 as precioVenta, ");
                sqlOutPut.Append("0 as precioCompra, 1 as existencia, '' as zona, 0 as tienePromo, 0 as esPaquete, 0 as tieneComentarios, '' as fechaModificacion, 0 as peso ");
                sqlOutPut.Append(string.Format("from\t{0} ", Objetos.Tablas.COMERCIAL_PRODUCTOS));
                sqlOutPut.Append("where\tCIDPRODUCTO > 0 ");
                sqlOutPut.Append("order\tby CNOMBREPRODUCTO ");
            }
            else
            {
                // The flags come back as text. tienePromo and tieneComentarios are 'SI' when the
                // left-joined count row exists and '' otherwise. fechaModificacion is returned as
                // a day/month/year string rather than a date.
                sqlOutPut.Append("select \tA.idProducto,A.codigoInterno,A.descripcion,A.descripcion2,A.precioVenta,A.precioCompra,B.existencia,concat('[',C.claveUbicacion,']-',C.descripcion) as zona, (case when D.tienePromo is null then '' else 'SI' end) as tienePromo, 0 as esPaquete, (case when E.tieneComentarios is null then '' else 'SI' end) as tieneComentarios,DATE_FORMAT(A.fechaModificacion,'%d/%m/%Y') as fechaModificacion, A.peso ");
                // Derived table A keeps active products whose productoReferencia points at an
                // active product outside the two excluded ids. distinct drops repeated rows the
                // inner join could yield.
                sqlOutPut.Append("from \t(select distinct A.idProducto,A.codigoInterno,A.descripcion,A.descripcion2,A.precioVenta,A.precioCompra,B.productoReferencia,A.fechaModificacion,A.peso ");
                sqlOutPut.Append(string.Format("from \t{0} A ", Objetos.Tablas.PRODUCTO));
                sqlOutPut.Append(string.Format("inner\tjoin (select distinct idProducto,productoReferencia from {0} where estatus=1 and idProducto not in (202018020514103786,202018020514101253)) B on (A.productoReferencia=B.idProducto) ", Objetos.Tablas.PRODUCTO));
                sqlOutPut.Append("where \tA.estatus=1 ) A ");
                // Stock and zona come from the referenced product's branch row, so products
                // sharing a productoReferencia show the same existencia and zona. Products with no
                // branch row, or whose idUbicacion has no UBICACION match, are dropped by these
                // inner joins.
                sqlOutPut.Append(string.Format("inner\tjoin {0} B on (A.productoReferencia=B.idProducto) ", Objetos.Tablas.PRODUCTO_SUCURSAL));
                sqlOutPut.Append(string.Format("inner\tjoin {0} C on (B.idUbicacion=C.idUbicacion) ", Objetos.Tablas.UBICACION));
                sqlOutPut.Append("left\tjoin ( ");
                // D counts, per productoBase, the promotions with estatus 0 or 1 whose validity
                // range contains today. Today is compared as 'YYYY-MM-DD' text from
                // DATE_FORMAT(now()).
                sqlOutPut.Append("select \tcount(0) as tienePromo, ");
                sqlOutPut.Append("productoBase as idProducto ");
                sqlOutPut.Append(string.Format("from \t{0} ", Objetos.Tablas.PROMOCION));
                sqlOutPut.Append("where \testatus in (0,1) ");
                sqlOutPut.Append("and \tDATE_FORMAT(now(),'%Y-%m-%d') between inicioVigencia and finVigencia ");
                sqlOutPut.Append("group\tby productoBase ");
                sqlOutPut.Append(") D on (A.idProducto=D.idProducto) ");
                sqlOutPut.Append("left\tjoin ( ");
                // E counts comments per product. Only whether a row exists matters, through the
                // case expression in the outer select.
                sqlOutPut.Append("select\tcount(0) as tieneComentarios, ");
                sqlOutPut.Append("idProducto ");
                sqlOutPut.Append(string.Format("from \t{0} ", Objetos.Tablas.COMENTARIO_PRODUCTO));
                sqlOutPut.Append("group\tby idProducto ");
                sqlOutPut.Append(") E on (A.idProducto=E.idProducto) ");
                // @idSucursal is the only parameter of this branch of the method and must be
                // bound.
                sqlOutPut.Append("where\tB.idSucursal=@idSucursal ");

                // UNION ALL appends every PAQUETE row, without any branch filter, in the same
                // thirteen-column order. idPaquete fills idProducto, the description gains a
                // 'PAQ-' prefix, and prices and stock are 0. zona is 'N/A', tienePromo is 'NO' and
                // esPaquete is 1, which is the one column that tells packages from products.
                sqlOutPut.Append(" union all ");
                sqlOutPut.Append(" select \tidPaquete,codigo,concat('PAQ-',descripcion),descripcion,0,0, 0,'N/A','NO',1,'','' as fechaModificacion, 0 as peso ");
                sqlOutPut.Append(string.Format(" from {0} ", Objetos.Tablas.PAQUETE));
                // This ORDER BY sorts the whole union by the result's descripcion column, so
                // packages interleave with products by name, their 'PAQ-' prefix included.
                sqlOutPut.Append("order \tby descripcion ");
            }

            return sqlOutPut;
        }

        public StringBuilder inventarioNegativo()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append("select \tA.codigoInterno,A.descripcion,B.existencia,concat('[',C.claveUbicacion,']-',C.descripcion) as zona ");
            sqlOutPut.Append("from \t(select distinct A.idProducto,A.codigoInterno,A.descripcion,A.descripcion2,A.precioVenta,A.precioCompra,B.productoReferencia,A.fechaModificacion ");
            sqlOutPut.Append(string.Format("from \t{0} A ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append(string.Format("inner\tjoin (select distinct idProducto,productoReferencia from {0} where estatus=1) B on (A.productoReferencia=B.idProducto) ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append("where \tA.estatus=1 ) A ");
            sqlOutPut.Append(string.Format("inner\tjoin {0} B on (A.productoReferencia=B.idProducto) ", Objetos.Tablas.PRODUCTO_SUCURSAL));
            sqlOutPut.Append(string.Format("inner\tjoin {0} C on (B.idUbicacion=C.idUbicacion) ", Objetos.Tablas.UBICACION));
            sqlOutPut.Append("where\tB.idSucursal=@idSucursal ");
            sqlOutPut.Append("and\t    B.existencia <= 0 ");
            sqlOutPut.Append("order \tby descripcion ");
            return sqlOutPut;
        }

        /// <summary>
        /// INSERT of one product comment. The caller supplies idComentarioProducto, the key
        /// eliminarComentarioProducto deletes by. Each row here makes tieneComentarios show 'SI' in
        /// obtenerCatalogoProducto.
        /// </summary>
        public StringBuilder guardarComentarioProducto()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("insert into {0} (idComentarioProducto,idProducto,comentario,fechaCreacion,usuarioCreacion) values ", Objetos.Tablas.COMENTARIO_PRODUCTO));
            sqlOutPut.Append("(@idComentarioProducto,@idProducto,@comentario,@fechaCreacion,@usuarioCreacion)");
            return sqlOutPut;
        }

        public StringBuilder eliminarComentarioProducto()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("delete from {0} where idComentarioProducto=@idComentarioProducto ", Objetos.Tablas.COMENTARIO_PRODUCTO));
            return sqlOutPut;
        }

        /// <summary>
        /// Updates only peso. fechaModificacion and usuarioModificacion stay as they were, unlike
        /// in the price updates.
        /// </summary>
        public StringBuilder actualizarPesoProducto()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("update {0} ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append("set peso=@peso ");
            sqlOutPut.Append("where idProducto=@idProducto");

            return sqlOutPut;
        }

        public StringBuilder entregasPendientes2(long idProducto = 0)
        {
            StringBuilder sqlOutPut = new StringBuilder();

            if (idProducto > 0)
            {
                sqlOutPut.Append("select C.idProducto, A.consecutivo, B.numeroViaje, sum(C.cantidad) as cantidad, B.estatus ");

            }
            else
            {
                // ANY_VALUE takes a B.estatus from each group without adding it to the GROUP BY,
                // and the sum is cast to char so it can be concatenated.
                sqlOutPut.Append("select concat('(',C.idProducto,',',A.consecutivo,',',B.numeroViaje,',',(cast(sum(C.cantidad) as char)),',',ANY_VALUE(B.estatus),',@idSucursal)') as insertar ");
            }
            sqlOutPut.Append(string.Format("from {0} A ", Objetos.Tablas.REMISION));
            sqlOutPut.Append(string.Format("inner join {0} B on (A.idRemision=B.idRemision) ", Objetos.Tablas.FLUJO_REMISION));
            sqlOutPut.Append(string.Format("inner join {0} C on (A.idRemision=C.idRemision and C.idProducto not in (202018020514106307,202018020514106592,202018020514109970,202019020514109970)) ", Objetos.Tablas.PRODUCTO_REMISION));
            sqlOutPut.Append("where 1=1 ");
            if (idProducto > 0)
            {
                sqlOutPut.Append("and C.idProducto=@idProducto ");
            }
            sqlOutPut.Append("and B.estatus in (0,1,2,3) ");
            sqlOutPut.Append("and A.entrega>='2025-08-12' ");
            // Grouping by A.idRemision keeps two remissions apart even when other fields match.
            // The ordering uses ANY_VALUE(C.cantidad), one line's quantity per group rather than
            // the summed total.
            sqlOutPut.Append("group by A.idRemision,B.numeroViaje,C.idProducto ");
            sqlOutPut.Append("order by ANY_VALUE(C.cantidad) desc ");
            return sqlOutPut;
        }

        /// <summary>
        /// Same idea as entregasPendientes2, but it covers both remissions and transfers. The inner
        /// union tags consecutivo with 'R-' for remissions and 'T-' for transfers. Transfers are
        /// filtered on fechaCreacion instead of entrega. Table names in this method are written
        /// literally rather than taken from Objetos.Tablas.
        /// </summary>
        public StringBuilder entregasPendientes3(long idProducto = 0)
        {
            StringBuilder sqlOutPut = new StringBuilder();

            if (idProducto > 0)
            {
                sqlOutPut.Append("select idProducto, consecutivo, numeroViaje, cantidad, estatus ");
            }
            else
            {
                sqlOutPut.Append("select concat('(',idProducto,',',consecutivo,',',numeroViaje,',',(cast(cantidad as char)),',',estatus,',@idSucursal)') as insertar ");
            }
            sqlOutPut.Append("from ( ");
            // Each half of the union groups by document, trip and product, so cantidad is already
            // summed per group before the outer select reads it.
            sqlOutPut.Append("select\tC.idProducto, concat('R-',A.consecutivo) as consecutivo, B.numeroViaje, sum(C.cantidad) as cantidad, B.estatus ");
            sqlOutPut.Append("from \tremision A ");
            sqlOutPut.Append("inner \tjoin flujoremision B on (A.idRemision=B.idRemision) ");
            sqlOutPut.Append("inner \tjoin productoremision C on (A.idRemision=C.idRemision and C.idProducto not in (202018020514106307,202018020514106592,202018020514109970,202019020514109970)) ");
            sqlOutPut.Append("where \t1=1 ");
            if (idProducto > 0)
            {
                sqlOutPut.Append("and \tC.idProducto=@idProducto ");
            }
            sqlOutPut.Append("and \tB.estatus in (0,1,2,3) ");
            sqlOutPut.Append("and \tA.entrega>='2025-08-12' ");
            sqlOutPut.Append("group \tby A.idRemision,B.numeroViaje,C.idProducto ");
            sqlOutPut.Append("union \tall ");
            sqlOutPut.Append("select\tC.idProducto, concat('T-',A.consecutivo) as consecutivo, B.numeroViaje, sum(C.cantidad) as cantidad, B.estatus ");
            sqlOutPut.Append("from \ttraspaso A ");
            sqlOutPut.Append("inner \tjoin flujotraspaso B on (A.idTraspaso=B.idTraspaso) ");
            sqlOutPut.Append("inner \tjoin productotraspaso C on (A.idTraspaso=C.idTraspaso and C.idProducto not in (202018020514106307,202018020514106592,202018020514109970,202019020514109970)) ");
            sqlOutPut.Append("where \t1=1 ");
            if (idProducto > 0)
            {
                sqlOutPut.Append("and \tC.idProducto=@idProducto ");
            }
            sqlOutPut.Append("and \tB.estatus in (0,1,2,3) ");
            sqlOutPut.Append("and \tA.fechaCreacion>='2025-08-12' ");
            sqlOutPut.Append("group \tby A.idTraspaso,B.numeroViaje,C.idProducto) A ");
            // consecutivo is text here, so the descending sort puts 'T-' rows before 'R-' rows and
            // compares digits as characters ('R-9' comes before 'R-10'). Trips then sort
            // ascending.
            sqlOutPut.Append("order \tby ANY_VALUE(consecutivo) desc , ANY_VALUE(numeroViaje) asc");
            return sqlOutPut;
        }

        public StringBuilder entregasPendientes(long idProducto = 0)
        {
            StringBuilder sqlOutPut = new StringBuilder();

            sqlOutPut.Append(string.Format("call accionesEntregasPendientes(0,{0},@idSucursal); ", idProducto));

            return sqlOutPut;
        }

        public StringBuilder entregasPendientesFrentes(long idProducto = 0)
        {
            StringBuilder sqlOutPut = new StringBuilder();

            sqlOutPut.Append(string.Format("call accionesEntregasPendientes(1,{0},@idSucursal); ", idProducto));

            return sqlOutPut;
        }

        /// <summary>
        /// Reads one product's stock in one branch. No row comes back when the product has no row
        /// for that branch.
        /// </summary>
        public StringBuilder existenciaProductoVenta()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append("select idProducto,existencia ");
            sqlOutPut.Append(string.Format("from {0} ", Objetos.Tablas.PRODUCTO_SUCURSAL));
            sqlOutPut.Append("where idProducto=@idProducto ");
            sqlOutPut.Append("and idSucursal=@idSucursal ");
            return sqlOutPut;
        }
        /// <summary>
        /// Finds a product in COMERCIAL_PRODUCTOS by its code and returns it under the store's
        /// column names. The code fills both codigoInterno and codigoBarra, and the product's own
        /// id serves as productoReferencia. Price, stock, quantity and weight are constants, so
        /// callers can handle it like a product from the store's tables.
        /// </summary>
        public StringBuilder productoVentaFacturaSql()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append("select\tCIDPRODUCTO as idProducto, CCODIGOPRODUCTO as codigoInterno, CCODIGOPRODUCTO as codigoBarra, CNOMBREPRODUCTO as descripcion, ");
            sqlOutPut.Append("1 as precioVenta, 1 as existencia, CIDPRODUCTO as productoReferencia, 1 as cantidadVenta, 1 as precioCompra, 0 as peso ");
            sqlOutPut.Append(string.Format("from {0} ", Objetos.Tablas.COMERCIAL_PRODUCTOS));
            sqlOutPut.Append("where CCODIGOPRODUCTO=@codigoInterno ");

            return sqlOutPut;
        }
    }
}
