/*
 * Builds the select of return ids for one element kind and id; DevolucionModelo only counts the
 * rows it gives.
 */
using System.Text;
using Common.Objetos;

namespace Common.Querys
{
    public class ConsultaDevolucion
    {
        public StringBuilder existeDevolucion()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("select idDevolucion from {0} ", Tablas.DEVOLUCION));
            sb.Append("where elemento=@elemento ");
            sb.Append("and idElemento=@idElemento ");
            return sb;
        }
    }
}
