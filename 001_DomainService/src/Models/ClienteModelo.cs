/*
 * Sets the regimen fiscal and CFDI use of one fiscal-data row by id; nothing is returned, so an id
 * matching no row passes unnoticed.
 */
using Common.Querys;

namespace Domain.Models
{
    public class ClienteModelo
    {
        private ConsultaCliente consultaCliente = new ConsultaCliente();

        public void actualizarRegimenFiscal(long idDatosFiscales, string regimenFiscal, string usoCfdi)
        {
            BaseDatos.consultar(consultaCliente.actualizarRegimenFiscal().ToString(),
                ("@idDatosFiscales", idDatosFiscales), ("@regimenFiscal", regimenFiscal), ("@usoCfdi", usoCfdi));
        }
    }
}
