/*
 * Exposes each mapped entity class as a DbSet for querying and saving. AppUserController and
 * Global.asax both look up Acceso by usuario through it. Global.asax opens a fresh instance per
 * request inside a using block, so its connection is released when the claims are built. The
 * static constructor runs once per AppDomain, before the first instance, so its initializer
 * setting applies to every context created afterwards.
 */
using System.Data.Entity;
using Indicadores.Models.Catalogos;
using Indicadores.Models.PDM;
using Indicadores.Models.SistemaPostgreSql;
using Indicadores.Models.Tablas;

namespace Indicadores.Models
{
    /// <summary>
    /// The application's EF6 context over PostgreSQL (connection string "DefaultConnection");
    /// the schema comes from db/schema.sql, so the context never creates or migrates it.
    /// </summary>
    public class ApplicationDbConext : DbContext
    {
        static ApplicationDbConext()
        {
            // With a null initializer, EF skips its first-use check of the model against the
            // database. A model that differs from the tables then shows up only when a query or a
            // save fails.
            Database.SetInitializer<ApplicationDbConext>(null);
        }

        /// <summary>
        /// The "name=" form makes EF require a DefaultConnection entry in the configuration file
        /// and fail without one, instead of reading the text as a database name.
        /// </summary>
        public ApplicationDbConext() : base("name=DefaultConnection")
        {
        }

        public DbSet<Acceso> Acceso { get; set; }
        public DbSet<Arbol> Arbol { get; set; }
        public DbSet<ArbolDet> ArbolDet { get; set; }
        public DbSet<ArbolObjetivo> ArbolObjetivo { get; set; }
        public DbSet<Bitacora> Bitacora { get; set; }
        public DbSet<Calendario> Calendario { get; set; }
        public DbSet<CatCategoria> CatCategorias { get; set; }
        public DbSet<CatDimension> CatDimensions { get; set; }
        public DbSet<CatDirecciones> CatDirecciones { get; set; }
        public DbSet<CatEje> CatEjes { get; set; }
        public DbSet<CatFrecuenciaMed> CatFrecuenciaMeds { get; set; }
        public DbSet<CatGasto> CatGasto { get; set; }
        public DbSet<CatMetodoCal> CatMetodoCal { get; set; }
        public DbSet<CatNivObjetiv> CatNivObjetiv { get; set; }
        public DbSet<CatObj_Estrat> CatObj_Estrat { get; set; }
        public DbSet<CatProgPres> CatProgPres { get; set; }
        public DbSet<CatSecretarias> CatSecretarias { get; set; }
        public DbSet<CatSentidoInd> CatSentidoInd { get; set; }
        public DbSet<CatTipoIndicador> CatTipoIndicador { get; set; }
        public DbSet<DetActividad> DetActividad { get; set; }
        public DbSet<DetalleCalendario> DetalleCalendario { get; set; }
        public DbSet<DetSubCausa> DetSubCausa { get; set; }
        public DbSet<detalleindicador> detalleindicadors { get; set; }
        public DbSet<Ficha> Ficha { get; set; }
        public DbSet<Parametros> Parametros { get; set; }
        public DbSet<Permiso> Permisoes { get; set; }
        public DbSet<Tb_Htmls> Tb_Htmls { get; set; }
        public DbSet<Tb_Indicador> Tb_Indicador { get; set; }
        public DbSet<TbComentario> TbComentario { get; set; }
    }
}
