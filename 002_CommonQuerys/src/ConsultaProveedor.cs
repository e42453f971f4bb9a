/*
 * Builds SQL text for suppliers: the list of active suppliers, the UPDATE for one supplier's
 * details, and a supplier's products with stock in one branch. Supplier names are read from the
 * linked PERSONA row. Each method returns a new StringBuilder whose @ parameters the caller binds.
 */
using System.Linq;
using System.Text;

namespace Common.Querys
{
    public class ConsultaProveedor
    {
        /// <summary>
        /// Lists active suppliers. For tipoPersona 'F' the name joins nombre and both surnames with
        /// spaces; otherwise nombre alone is used. With exportar, areaProveedor and modoContacto
        /// become text labels (modoContacto 1 gives 'PORTAL', an unlisted code gives ''). Without
        /// it, their raw numbers are returned.
        /// </summary>
        public StringBuilder listaProveedor(bool exportar = false)
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append("select A.idProveedor, ");
            sqlOutPut.Append("case B.tipoPersona ");
            sqlOutPut.Append("when 'F' then ");
            sqlOutPut.Append("concat(B.nombre, ' ', B.apellidoPaterno, ' ', B.apellidoMaterno) ");
            sqlOutPut.Append("else ");
            sqlOutPut.Append("B.nombre ");
            sqlOutPut.Append("end as proveedor, ");
            sqlOutPut.Append("A.telefono, A.contacto, A.condicion, A.correo, A.idPersona ");
            if (exportar)
            {
                sqlOutPut.Append(", (case A.areaProveedor when -2 then 'TODAS' when -1 then 'NINGUNA' when 0 then 'FERRETERIA' when 1 then 'CONSTRUCCION' when 2 then 'TALLER' else '' end) as areaProveedor ");
                sqlOutPut.Append(", (case A.modoContacto when -2 then 'TODOS' when -1 then 'NINGUNO' when 0 then 'WHATSAPP' when 1 then 'PORTAL' when 2 then 'LLAMADA' else '' end) as modoContacto ");
            }
            else
            {
                sqlOutPut.Append(", A.areaProveedor, A.modoContacto ");
            }
            sqlOutPut.Append(string.Format("from {0} A ", Objetos.Tablas.PROVEEDOR));
            sqlOutPut.Append(string.Format("inner join {0} B on A.idPersona=B.idPersona ", Objetos.Tablas.PERSONA));
            sqlOutPut.Append("where A.estatus=1 ");
            // order by 2 sorts by column position, currently the proveedor name, so a column added
            // before it changes the sort.
            sqlOutPut.Append("order by 2 ");
            return sqlOutPut;
        }

        public StringBuilder actualizarProveedor()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append(string.Format("update {0} ", Objetos.Tablas.PROVEEDOR));
            sqlOutPut.Append("set telefono = @telefono, ");
            sqlOutPut.Append("telefono2 = @telefono2, ");
            sqlOutPut.Append("observaciones = @observaciones, ");
            sqlOutPut.Append("contacto = @contacto, ");
            sqlOutPut.Append("fax = @fax, ");
            sqlOutPut.Append("condicion = @condicion, ");
            sqlOutPut.Append("correo = @correo, ");
            sqlOutPut.Append("contactoCompra = @contactoCompra, ");
            sqlOutPut.Append("contactoPago = @contactoPago, ");
            sqlOutPut.Append("metodoEnvio = @metodoEnvio, ");
            sqlOutPut.Append("estatus = @estatus, ");
            sqlOutPut.Append("fechaModificacion = @fechaModificacion, ");
            sqlOutPut.Append("usuarioModificacion = @usuarioModificacion, ");
            sqlOutPut.Append("diasEntrega = @diasEntrega, ");
            sqlOutPut.Append("areaProveedor = @areaProveedor, ");
            sqlOutPut.Append("modoContacto = @modoContacto, ");
            sqlOutPut.Append("metodoSurtido = @metodoSurtido, ");
            sqlOutPut.Append("formaPago = @formaPago ");
            sqlOutPut.Append("where idProveedor= @idProveedor");
            return sqlOutPut;
        }

        public StringBuilder productosProveedor()
        {
            StringBuilder sqlOutPut = new StringBuilder();
            sqlOutPut.Append("select\tA.idProducto, B.codigoInterno, B.descripcion, A.idProveedor, ");
            sqlOutPut.Append("case D.tipoPersona when 'F' then concat(D.nombre,' ',D.apellidoPaterno,' ',D.apellidoMaterno) else D.nombre end as proveedor, E.existencia ");
            sqlOutPut.Append("from \t( ");
            sqlOutPut.Append("select\tidProducto,idProveedor ");
            sqlOutPut.Append(string.Format("from \t{0} ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append("where \tidProveedor = @idProveedor ");
            sqlOutPut.Append("union ");
            sqlOutPut.Append("select \tidProducto,idProveedor ");
            sqlOutPut.Append(string.Format("from \t{0} ", Objetos.Tablas.PROVEEDOR_PRODUCTO));
            sqlOutPut.Append("where \tidProveedor = @idProveedor) A ");
            sqlOutPut.Append(string.Format("inner\tjoin {0} B on (A.idProducto=B.idProducto)  ", Objetos.Tablas.PRODUCTO));
            sqlOutPut.Append(string.Format("inner\tjoin {0} C on (A.idProveedor=C.idProveedor)  ", Objetos.Tablas.PROVEEDOR));
            sqlOutPut.Append(string.Format("inner\tjoin {0} D on (C.idPersona=D.idPersona)  ", Objetos.Tablas.PERSONA));
            sqlOutPut.Append(string.Format("inner\tjoin {0} E on (B.productoReferencia=E.idProducto and idSucursal=@idSucursal);  ", Objetos.Tablas.PRODUCTO_SUCURSAL));
            return sqlOutPut;
        }
    }
}
