/*
 * Each method runs one query through BaseDatos.consultar, with SQL from ConsultaFacturas, and
 * turns the rows into a list of codes or a small DTO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Querys;
using Common.Views;

namespace Domain.Models
{
    /// <summary>
    /// Reads the CONTPAQi company's tables, to check what the SDK was given.
    /// </summary>
    public class ReporteSqlModelo
    {
        private ConsultaFacturas consultaFacturas = new ConsultaFacturas();

        /// <summary>
        /// Takes the codes as SQL literals ('AB''C') and returns, unquoted, those that the company
        /// lacks.
        /// </summary>
        public List<string> validarProductosExistentes(List<string> productos, long idSucursal)
        {
            // Strips the outer quotes and undoubles inner ones, so 'AB''C' becomes AB'C; a code
            // shorter than two characters makes Substring throw.
            var codigos = productos.Select(x => x.Substring(1, x.Length - 2).Replace("''", "'")).ToList();
            // The count goes to the builder and the codes bind as @codigo0, @codigo1 and so on;
            // the first column of each returned row is taken as an existing code.
            var existentes = BaseDatos.consultar(consultaFacturas.obtenerProductosExistentesComercial(codigos.Count).ToString(),
                codigos.Select((codigo, i) => ("@codigo" + i, (object)codigo)).ToArray()).Rows.Cast<DataRow>().Select(x => Convert.ToString(x[0])).ToList();
            // The comparison is exact and case-sensitive, and a code given twice appears twice in
            // the result.
            return codigos.Where(x => !existentes.Contains(x)).ToList();
        }

        public ValidacionFacturaMontosDTO validacionTotales(string serie, string folio, long idSucursal)
        {
            // Rows[0] throws when the query returns no row.
            var fila = BaseDatos.consultar(consultaFacturas.validacionTotalesComercial().ToString(), ("@serie", serie), ("@folio", folio)).Rows[0];
            return new ValidacionFacturaMontosDTO { cuantosProductos = Convert.ToInt32(fila["cuantosProductos"]) };
        }

        public ValidacionTimbradoDTO validarTimbradoDocumento(string serie, int folio, long idSucursal)
        {
            var fila = BaseDatos.consultar(consultaFacturas.validarTimbradoDocumentoComercial().ToString(), ("@serie", serie), ("@folio", folio))
                .Rows.Cast<DataRow>().FirstOrDefault();
            // No matching row gives null rather than a DTO.
            if (fila == null)
            {
                return null;
            }
            return new ValidacionTimbradoDTO
            {
                CESTADO = Convert.ToInt32(fila["CESTADO"]),
                CIMPRESO = Convert.ToInt32(fila["CIMPRESO"]),
                CIDDOCUMENTO = Convert.ToInt32(fila["CIDDOCUMENTO"])
            };
        }
    }
}
