/*
 * Stand-in for the CONTPAQi Comercial SDK (see ComercialSdk.cs): the company tables in MariaDB,
 * reached through the connection string "ferreteria" of the app's config file, and the record
 * of one table that the SDK has positioned.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace ContpaqiSdkComercial
{
    internal static class BaseDatos
    {
        /// <summary>
        /// Runs one or more statements whose values are bound as @p0, @p1, ... and returns the rows
        /// of the first result set.
        /// </summary>
        public static DataTable Consultar(string sql, params object[] valores)
        {
            using (var conexion = new MySqlConnection(ConfigurationManager.ConnectionStrings["ferreteria"].ConnectionString))
            using (var comando = new MySqlCommand(sql, conexion))
            {
                for (int i = 0; i < valores.Length; i++)
                {
                    comando.Parameters.AddWithValue("@p" + i, valores[i]);
                }
                var filas = new DataTable();
                new MySqlDataAdapter(comando).Fill(filas);
                return filas;
            }
        }
    }

    /// <summary>
    /// The record of one table that the last search or insert positioned (id 0 when none), and the
    /// fields set on it since fEdita*, which fGuarda* stores.
    /// </summary>
    internal class Registro
    {
        private readonly string tabla;
        private readonly string llave;
        public int id;
        public Dictionary<string, object> edicion;

        public Registro(string tabla, string llave)
        {
            this.tabla = tabla;
            this.llave = llave;
        }

        public int Buscar(string condicion, params object[] valores)
        {
            if (ComercialSdk.empresa == null)
            {
                return ComercialSdk.SIN_EMPRESA;
            }
            var filas = BaseDatos.Consultar($"select {llave} from {tabla} where {condicion} order by {llave} limit 1", valores);
            edicion = null;
            id = filas.Rows.Count > 0 ? Convert.ToInt32(filas.Rows[0][0]) : 0;
            return id > 0 ? 0 : ComercialSdk.NO_ENCONTRADO;
        }

        public int Alta(string columnas, params object[] valores)
        {
            if (ComercialSdk.empresa == null)
            {
                return ComercialSdk.SIN_EMPRESA;
            }
            var parametros = string.Join(",", valores.Select((valor, i) => "@p" + i));
            var filas = BaseDatos.Consultar($"insert into {tabla} ({columnas}) values ({parametros}); select last_insert_id()", valores);
            edicion = null;
            id = Convert.ToInt32(filas.Rows[0][0]);
            return 0;
        }

        /// <summary>
        /// The positioned record as stored now, or null when there is none.
        /// </summary>
        public DataRow Fila()
        {
            var filas = BaseDatos.Consultar($"select * from {tabla} where {llave}=@p0", id);
            return filas.Rows.Count > 0 ? filas.Rows[0] : null;
        }

        public int Leer(string campo, System.Text.StringBuilder valor, int largo)
        {
            var fila = Fila();
            if (fila == null)
            {
                return ComercialSdk.SIN_REGISTRO;
            }
            if (!fila.Table.Columns.Contains(campo))
            {
                return ComercialSdk.CAMPO_INVALIDO;
            }
            return ComercialSdk.Escribir(valor, fila[campo], largo);
        }

        public int Editar()
        {
            if (Fila() == null)
            {
                return ComercialSdk.SIN_REGISTRO;
            }
            edicion = new Dictionary<string, object>();
            return 0;
        }

        public int SetDato(string campo, string valor)
        {
            if (edicion == null)
            {
                return ComercialSdk.SIN_EDICION;
            }
            var fila = Fila();
            if (fila == null || !fila.Table.Columns.Contains(campo))
            {
                return ComercialSdk.CAMPO_INVALIDO;
            }
            edicion[fila.Table.Columns[campo].ColumnName] = valor;
            return 0;
        }

        public int Guardar()
        {
            if (edicion == null)
            {
                return ComercialSdk.SIN_EDICION;
            }
            if (edicion.Count > 0)
            {
                var campos = string.Join(",", edicion.Keys.Select((campo, i) => campo + "=@p" + (i + 1)));
                BaseDatos.Consultar($"update {tabla} set {campos} where {llave}=@p0", new object[] { id }.Concat(edicion.Values).ToArray());
            }
            edicion = null;
            return 0;
        }
    }
}
