/*
 * Tells whether any return is recorded against an element, by kind and id: true as soon as the
 * query yields one row.
 */
using Common.Querys;
using Common.ValueObjects;

namespace Domain.Models
{
    public class DevolucionModelo
    {
        private ConsultaDevolucion consultaDevolucion = new ConsultaDevolucion();

        public bool existeDevolucion(ElementoDevolucion elemento, long idElemento)
        {
            return BaseDatos.consultar(consultaDevolucion.existeDevolucion().ToString(),
                ("@elemento", (int)elemento), ("@idElemento", idElemento)).Rows.Count > 0;
        }
    }
}
