using System.Configuration;
using System.Data;
using MySqlConnector;

namespace Domain.Models
{
    /// <summary>
    /// Runs the SQL of Common.Querys on the store's database, named "ferreteria" in the
    /// connectionStrings of the app's config file.
    /// </summary>
    internal static class BaseDatos
    {
        public static DataTable consultar(string sql, params (string nombre, object valor)[] parametros)
        {
            using (var conexion = new MySqlConnection(ConfigurationManager.ConnectionStrings["ferreteria"].ConnectionString))
            using (var comando = new MySqlCommand(sql, conexion))
            {
                foreach (var parametro in parametros)
                {
                    comando.Parameters.AddWithValue(parametro.nombre, parametro.valor);
                }
                var filas = new DataTable();
                new MySqlDataAdapter(comando).Fill(filas);
                return filas;
            }
        }
    }
}
