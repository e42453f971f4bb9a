/*
 * Writes one audit row per call, binding user, description and detail as parameters, while the
 * database's now() supplies the time.
 */
using Common.Querys;

namespace Domain.Models
{
    public class AuditoriaModelo
    {
        private ConsultaAuditoria consultaAuditoria = new ConsultaAuditoria();

        public void guardar(string usuario, string descripcion, string detalle)
        {
            BaseDatos.consultar(consultaAuditoria.guardar().ToString(),
                ("@usuario", usuario), ("@descripcion", descripcion), ("@detalle", detalle));
        }
    }
}
