/*
 * Builds the update of one fiscal-data row's regimenFiscal and usoCfdi, matched by
 * idDatosFiscales; all three values arrive as parameters that ClienteModelo binds.
 */
using System.Text;
using Common.Objetos;

namespace Common.Querys
{
    public class ConsultaCliente
    {
        public StringBuilder actualizarRegimenFiscal()
        {
            var sb = new StringBuilder();
            sb.Append(string.Format("update {0} ", Tablas.DATOS_FISCALES));
            sb.Append("set regimenFiscal=@regimenFiscal, ");
            sb.Append("usoCfdi=@usoCfdi ");
            sb.Append("where idDatosFiscales=@idDatosFiscales ");
            return sb;
        }
    }
}
