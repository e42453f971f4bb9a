/*
 * Builds the parameterized insert for the audit table; the time comes from the database server's
 * now(), not from the caller.
 */
using System.Text;
using Common.Objetos;

namespace Common.Querys
{
    public class ConsultaAuditoria
    {
        public StringBuilder guardar()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("insert into {0}(usuario,descripcion,detalle,fecha) values ", Tablas.AUDITORIA));
            sb.Append("(@usuario,@descripcion,@detalle,now())");
            return sb;
        }
    }
}
