/*
 * Builds the WHERE clause for document queries as SQL text with named parameters, so values are
 * never written into the text. Queries are immutable: WithIds and WithOwners return new instances
 * that keep the other filter, starting from the shared All. ToSql appends its parameters to the
 * caller's list and returns the condition.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared.Databases;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    /// <summary>
    /// Documents of one type, optionally narrowed to some ids and some owners.
    /// </summary>
    public class DocumentQuery
    {
        /// <summary>
        /// Null filters mean no restriction on ids or owners; one shared instance works because no
        /// method changes it.
        /// </summary>
        public static readonly DocumentQuery All = new DocumentQuery(null, null);

        private readonly string[] _ids;
        private readonly string[] _owners;

        private DocumentQuery(string[] ids, string[] owners)
        {
            _ids = ids;
            _owners = owners;
        }

        /// <summary>
        /// Replaces any earlier id filter instead of merging with it.
        /// </summary>
        public DocumentQuery WithIds(params string[] ids)
        {
            return new DocumentQuery(ids, _owners);
        }

        public DocumentQuery WithOwner(string owner)
        {
            return WithOwners(new[] { owner });
        }

        public DocumentQuery WithOwners(string[] owners)
        {
            return new DocumentQuery(_ids, owners);
        }

        internal string ToSql(string documentType, List<DbQueryParameter> parameters)
        {
            parameters.Add(DbQueryParameter.Create("DocumentType", documentType));
            // Example: documentType "X", ids ["a", "b"] and null owners give "DocumentType =
            // @DocumentType and Id in (@Id0, @Id1)", and three parameters are added.
            return "DocumentType = @DocumentType" + In("Id", _ids, parameters) + In("Owner", _owners, parameters);
        }

        private static string In(string column, string[] values, List<DbQueryParameter> parameters)
        {
            // A null filter adds neither a clause nor parameters.
            if (values == null)
            {
                return "";
            }

            var names = values.Select((value, i) =>
            {
                // Names join the column and the value's index, so Id and Owner parameters don't
                // collide. The ToArray below forces this lazy Select, so the parameters are in the
                // list before the clause is returned.
                parameters.Add(DbQueryParameter.Create(column + i, value));
                return "@" + column + i;
            }).ToArray();
            return $" and {column} in ({string.Join(", ", names)})";
        }
    }
}
