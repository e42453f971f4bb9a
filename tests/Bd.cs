using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The test database: every @name of a statement is bound from the property of that name of
/// valores, or NULL.
/// </summary>
static class Bd
{
    public static DataTable consultar(string sql, object valores = null)
    {
        using (var conexion = new MySqlConnection(ConfigurationManager.ConnectionStrings["ferreteria"].ConnectionString))
        using (var comando = new MySqlCommand(sql, conexion))
        {
            foreach (var nombre in Regex.Matches(sql, @"@(\w+)").Cast<Match>().Select(x => x.Groups[1].Value).Distinct())
            {
                comando.Parameters.AddWithValue("@" + nombre, valores?.GetType().GetProperty(nombre)?.GetValue(valores) ?? DBNull.Value);
            }
            var filas = new DataTable();
            new MySqlDataAdapter(comando).Fill(filas);
            return filas;
        }
    }

    public static object valor(string sql, object valores = null)
    {
        return consultar(sql, valores).Rows[0][0];
    }

    /// <summary>Empties every table, so each test starts from its own rows.</summary>
    public static void limpiar()
    {
        var tablas = consultar("select table_name from information_schema.tables where table_schema=database()");
        consultar(string.Join(";", tablas.Rows.Cast<DataRow>().Select(x => "delete from " + x[0])));
    }
}
