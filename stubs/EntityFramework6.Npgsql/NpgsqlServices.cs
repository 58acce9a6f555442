// Our own small stand-in for the EntityFramework6.Npgsql package (the registry here does not serve it):
// the EF6 provider services and provider manifest for PostgreSQL through Npgsql. Only what the app's
// code-first model and queries need: no DDL, migrations or schema discovery.
using System;
using System.Data.Common;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Xml;

namespace Npgsql
{
    /// <summary>
    /// Registered in the entityFramework section as
    /// <c>&lt;provider invariantName="Npgsql" type="Npgsql.NpgsqlServices, EntityFramework6.Npgsql" /&gt;</c>.
    /// </summary>
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        // One manifest serves every server version, so the token is fixed and needs no connection.
        protected override string GetDbProviderManifestToken(DbConnection connection) => NpgsqlProviderManifest.Token;

        /// <summary>
        /// The token argument is ignored and the single fixed manifest is returned. The package
        /// instead builds its manifest from the server version the token carries.
        /// </summary>
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => NpgsqlProviderManifest.Instance;

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            foreach (var parameter in commandTree.Parameters)
                command.Parameters.Add(new NpgsqlParameter(parameter.Key, SqlGenerator.ParameterType(manifest, parameter.Value)));
            command.CommandText = SqlGenerator.Generate(commandTree, manifest, command.Parameters);
            return CreateCommandDefinition(command);
        }
    }

    /// <summary>
    /// The store types of NpgsqlProviderManifest.xml and how the model's primitive types map onto them.
    /// </summary>
    sealed class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string Token = "PostgreSQL";
        public static readonly NpgsqlProviderManifest Instance = new NpgsqlProviderManifest();

        NpgsqlProviderManifest()
            : base(XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("NpgsqlProviderManifest.xml")))
        {
        }

        // Lets LINQ's list.Contains(x) reach the SQL generator as DbInExpression.
        public override bool SupportsInExpression() => true;

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var edmType = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (storeType.EdmType.Name)
            {
                case "varchar":
                    return MaxLength(storeType) is int length
                        ? TypeUsage.CreateStringTypeUsage(edmType, true, false, length)
                        : TypeUsage.CreateStringTypeUsage(edmType, true, false);
                case "text":
                    return TypeUsage.CreateStringTypeUsage(edmType, true, false);
                case "numeric":
                    return DecimalFacets(storeType) is (byte precision, byte scale)
                        ? TypeUsage.CreateDecimalTypeUsage(edmType, precision, scale)
                        : TypeUsage.CreateDecimalTypeUsage(edmType);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edmType);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    return MaxLength(edmType) is int length
                        ? TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["varchar"], true, false, length)
                        : TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
                case PrimitiveTypeKind.Decimal:
                    var numeric = StoreTypeNameToStorePrimitiveType["numeric"];
                    return DecimalFacets(edmType) is (byte precision, byte scale)
                        ? TypeUsage.CreateDecimalTypeUsage(numeric, precision, scale)
                        : TypeUsage.CreateDecimalTypeUsage(numeric);
            }
            // DateTimeOffset and Time have no entry here and throw NotSupportedException. The
            // package maps them to PostgreSQL timestamp-with-time-zone and time or interval types.
            var name = kind switch
            {
                PrimitiveTypeKind.Boolean => "bool",
                PrimitiveTypeKind.Byte or PrimitiveTypeKind.Int16 => "int2",
                PrimitiveTypeKind.Int32 => "int4",
                PrimitiveTypeKind.Int64 => "int8",
                PrimitiveTypeKind.Single => "float4",
                PrimitiveTypeKind.Double => "float8",
                PrimitiveTypeKind.DateTime => "timestamp",
                PrimitiveTypeKind.Binary => "bytea",
                PrimitiveTypeKind.Guid => "uuid",
                _ => throw new NotSupportedException($"No PostgreSQL store type for EDM type {kind}."),
            };
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }

        // Store schema definitions and mappings serve schema discovery (database-first tools) only.
        protected override XmlReader GetDbInformation(string informationType) =>
            throw new ProviderIncompatibleException($"{informationType} is not provided by this PostgreSQL provider.");

        static int? MaxLength(TypeUsage type) =>
            type.Facets.TryGetValue("MaxLength", false, out var facet) && !facet.IsUnbounded && facet.Value != null
                ? (int?)Convert.ToInt32(facet.Value) : null;

        static (byte, byte)? DecimalFacets(TypeUsage type) =>
            type.Facets.TryGetValue("Precision", false, out var precision) && precision.Value != null
            && type.Facets.TryGetValue("Scale", false, out var scale) && scale.Value != null
                ? ((byte)precision.Value, (byte)scale.Value) : ((byte, byte)?)null;
    }
}
