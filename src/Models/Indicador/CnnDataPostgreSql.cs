/*
 * Reads a sheet's calendar from PostgreSQL. It calls the stored procedure sp_getcalendario with a
 * sheet id and maps each returned row by column position into a getcalendario object. The
 * connection is a public field shared by every call on the instance; each call reloads its string
 * from the DefaultConnection configuration entry, opens it, reads all rows and closes it.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Npgsql;

namespace Indicadores.Models.Indicador
{
    public class CnnDataPostgreSql
    {
        /// <summary>
        /// Shared state: two overlapping calls on one instance would reach Open on a connection
        /// that is already open.
        /// </summary>
        public NpgsqlConnection cn = new NpgsqlConnection();
        public List<getcalendario> Sp_GetCalendario(int ficha)
        {
            List<getcalendario> datos = new List<getcalendario>();
            // Assigned before Open on each call. Npgsql only accepts a new connection string while
            // the connection is closed.
            cn.ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString;
            
            NpgsqlCommand comm = new NpgsqlCommand();
            comm.CommandText = "sp_getcalendario";
            comm.Parameters.AddWithValue("@ficha", ficha);
            // StoredProcedure makes the command call sp_getcalendario by name with the @ficha
            // parameter rather than run CommandText as SQL.
            comm.CommandType = CommandType.StoredProcedure;

            comm.Connection = cn;
            cn.Open();
            NpgsqlDataReader dr = comm.ExecuteReader();
            while (dr.Read())
            {
                getcalendario data = new getcalendario();
                // Columns are read by position 0 to 27, so the procedure must keep this exact
                // column order. int.Parse here and on column 10 throws FormatException when the
                // value is NULL, because DBNull.ToString() gives an empty string.
                data.idficha = int.Parse(dr[0].ToString());
                // String columns go through ToString, so a database NULL arrives as an empty
                // string, not null.
                data.nombindi = dr[1].ToString();
                data.eje = dr[2].ToString();
                data.objetivo = dr[3].ToString();
                data.progmpresup = dr[4].ToString();
                data.unidadmedida = dr[5].ToString();
                data.metainstitu =  dr[6].ToString();
                data.unidadmedidavalor =  dr[7].ToString();
                data.metavalor =   dr[8].ToString();
                data.valor =   dr[9].ToString();
                data.anio =   int.Parse(dr[10].ToString());
                data.verde =  dr[11].ToString();
                data.amarillo =   dr[12].ToString(); 
                data.rojo =   dr[13].ToString();
                data.enero =  dr[14].ToString(); 
                data.febrero =   dr[15].ToString(); 
                data.marzo =   dr[16].ToString();
                data.abril =  dr[17].ToString(); 
                data.mayo =   dr[18].ToString(); 
                data.junio =   dr[19].ToString();
                data.julio =   dr[20].ToString(); 
                data.agosto =  dr[21].ToString(); 
                data.septiembre =   dr[22].ToString();
                data.octubre =  dr[23].ToString(); 
                data.noviembre =  dr[24].ToString(); 
                data.diciembre =  dr[25].ToString();
                data.montosoli =  dr[26].ToString(); 
                // The calendar id is kept as text in getcalendario, not parsed.
                data.idcalendario =  dr[27].ToString(); 
               

                datos.Add(data);
            }
               
            cn.Close();
            // Empty list when the procedure returns no rows for the sheet.
            return datos;
        }
    }
}
