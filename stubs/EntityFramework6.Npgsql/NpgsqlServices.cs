// Stand-in for EntityFramework6.Npgsql, the Entity Framework 6 provider for PostgreSQL, which no package
// registry here serves. It holds only what the queries and inserts of Service1.svc.cs need: it turns EF's
// command trees into PostgreSQL SQL and hands that to the real Npgsql ADO.NET provider.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Xml;

namespace Npgsql
{
    /// <summary>
    /// Turns Entity Framework command trees into PostgreSQL commands. CreateDbCommandDefinition
    /// first adds one parameter for each tree parameter. SqlWriter then writes the SQL text and
    /// appends further parameters for constants as it goes, so it has to run after the tree
    /// parameters are added.
    /// </summary>
    public class NpgsqlServices : DbProviderServices
    {
        public static readonly NpgsqlServices Instance = new NpgsqlServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return connection.ServerVersion;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new NpgsqlProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var command = new NpgsqlCommand();
            foreach (var parameter in commandTree.Parameters)
            {
                command.Parameters.Add(new NpgsqlParameter { ParameterName = parameter.Key, DbType = NpgsqlProviderManifest.DbTypeOf(parameter.Value) });
            }
            command.CommandText = new SqlWriter(command, providerManifest).Write(commandTree);
            return CreateCommandDefinition(command);
        }
    }

    class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public NpgsqlProviderManifest()
            : base(XmlReader.Create(typeof(NpgsqlProviderManifest).Assembly.GetManifestResourceStream("ProviderManifest.xml")))
        {
        }

        public static DbType DbTypeOf(TypeUsage type)
        {
            return (DbType)Enum.Parse(typeof(DbType), ((PrimitiveType)type.EdmType).PrimitiveTypeKind.ToString());
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            return TypeUsage.CreateDefaultTypeUsage(((PrimitiveType)storeType.EdmType).GetEdmPrimitiveType());
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            // Always throws here, whereas the published provider maps EDM types to PostgreSQL
            // store types.
            throw new NotSupportedException("GetStoreType");
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // Throws for every information type, unlike the published provider, which returns its
            // store schema XML.
            throw new NotSupportedException(informationType);
        }
    }

    // Writes each relational expression as a SELECT statement; a binding wraps it as a subquery named by its variable.
    class SqlWriter
    {
        readonly NpgsqlCommand command;
        readonly DbProviderManifest manifest;

        public SqlWriter(NpgsqlCommand command, DbProviderManifest manifest)
        {
            this.command = command;
            this.manifest = manifest;
        }

        public string Write(DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                return Select(query.Query);
            }
            var insert = (DbInsertCommandTree)tree;
            var set = ((DbScanExpression)insert.Target.Expression).Target;
            var clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
            return "INSERT INTO " + Table(set) + " AS " + Quote(insert.Target.VariableName)
                + " (" + string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)))
                + ") VALUES (" + string.Join(", ", clauses.Select(c => Scalar(c.Value))) + ")"
                + (insert.Returning == null ? "" : " RETURNING " + Columns(insert.Returning));
        }

        string Select(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    return "SELECT * FROM " + Table(((DbScanExpression)e).Target);
                case DbExpressionKind.Filter:
                    var filter = (DbFilterExpression)e;
                    return "SELECT * FROM " + From(filter.Input) + " WHERE " + Scalar(filter.Predicate);
                case DbExpressionKind.Project:
                    var project = (DbProjectExpression)e;
                    return "SELECT " + Columns(project.Projection) + " FROM " + From(project.Input);
                case DbExpressionKind.Sort:
                    var sort = (DbSortExpression)e;
                    return "SELECT * FROM " + From(sort.Input) + " ORDER BY "
                        + string.Join(", ", sort.SortOrder.Select(k => Scalar(k.Expression) + (k.Ascending ? "" : " DESC")));
                case DbExpressionKind.Limit:
                    var limit = (DbLimitExpression)e;
                    return Select(limit.Argument) + " LIMIT " + Scalar(limit.Limit);
            }
            // Only scan, filter, project, sort and limit are handled; other kinds such as joins
            // throw here, where the published provider translates them.
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        string Scalar(DbExpression e)
        {
            switch (e.ExpressionKind)
            {
                case DbExpressionKind.Property:
                    var property = (DbPropertyExpression)e;
                    return Scalar(property.Instance) + "." + Quote(property.Property.Name);
                case DbExpressionKind.VariableReference:
                    return Quote(((DbVariableReferenceExpression)e).VariableName);
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)e).ParameterName;
                case DbExpressionKind.Constant:
                    var name = "c" + command.Parameters.Count;
                    command.Parameters.Add(new NpgsqlParameter(name, ((DbConstantExpression)e).Value));
                    return "@" + name;
                case DbExpressionKind.Null:
                    return "NULL";
                case DbExpressionKind.Equals:
                    return Binary(e, " = ");
                case DbExpressionKind.And:
                    return Binary(e, " AND ");
                case DbExpressionKind.Or:
                    return Binary(e, " OR ");
                case DbExpressionKind.Not:
                    return "(NOT " + Scalar(((DbNotExpression)e).Argument) + ")";
                case DbExpressionKind.IsNull:
                    return "(" + Scalar(((DbIsNullExpression)e).Argument) + " IS NULL)";
                case DbExpressionKind.Cast:
                    var kind = ((PrimitiveType)e.ResultType.EdmType).PrimitiveTypeKind;
                    return "CAST(" + Scalar(((DbCastExpression)e).Argument) + " AS " + manifest.GetStoreTypes().First(t => t.PrimitiveTypeKind == kind).Name + ")";
            }
            throw new NotSupportedException(e.ExpressionKind.ToString());
        }

        string Binary(DbExpression e, string op)
        {
            var binary = (DbBinaryExpression)e;
            return "(" + Scalar(binary.Left) + op + Scalar(binary.Right) + ")";
        }

        string From(DbExpressionBinding binding)
        {
            return "(" + Select(binding.Expression) + ") AS " + Quote(binding.VariableName);
        }

        string Columns(DbExpression row)
        {
            var names = ((RowType)row.ResultType.EdmType).Properties;
            return string.Join(", ", ((DbNewInstanceExpression)row).Arguments.Select((a, i) => Scalar(a) + " AS " + Quote(names[i].Name)));
        }

        static string Table(EntitySetBase set)
        {
            return Quote(set.Schema) + "." + Quote(set.Table ?? set.Name);
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }
    }
}
