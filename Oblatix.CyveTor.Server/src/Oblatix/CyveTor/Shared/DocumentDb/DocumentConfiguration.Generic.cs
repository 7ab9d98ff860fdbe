/*
 * Collects, through fluent setters, the getters that DocumentDatabase uses to fill the Id, Key,
 * Owner and Timestamp columns, plus the read-back actions that copy stored metadata into a
 * document. Serialize writes camel-cased JSON without null properties and strips the properties
 * named in DoNotSerialize. Deserialize parses the JSON, runs the read-backs in the order their
 * setters were called, and finally passes the document through the metadata callback. Whatever
 * that callback returns is what callers get.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Shared.DocumentDb
{
    /// <summary>
    /// How documents of type T map to the Document table. Without SetId or SetComputedId every
    /// document of the type has id "0" (a single document); SetId with the default value (0) lets
    /// the database number a new document. The metadata properties set without writeOnly get the
    /// stored values back on every read and write.
    /// </summary>
    public class DocumentConfiguration<T>
    {
        /// <summary>
        /// Shared by all configurations of T; property names become camelCase and nulls are left
        /// out, and DoNotSerialize converts names the same way so Remove finds them.
        /// </summary>
        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        });

        private readonly List<string> _doNotSerialize = new List<string>();
        private readonly List<Action<T, DocumentMetadata>> _readBack = new List<Action<T, DocumentMetadata>>();
        /// <summary>
        /// By default the document is returned unchanged.
        /// </summary>
        private Func<T, DocumentMetadata, T> _updateDocumentMetadata = (a, m) => a;

        internal string DocumentType { get; private set; }
        /// <summary>
        /// The default id "0" is never null, so CreateAsync never numbers such a type, and updates
        /// and deletes always target that one row.
        /// </summary>
        internal Func<T, string> GetId { get; private set; } = a => "0";
        internal Func<T, string> GetKey { get; private set; } = a => null;
        internal Func<T, string> GetOwner { get; private set; } = a => null;
        internal Func<T, string> GetTimestamp { get; private set; } = a => null;
        /// <summary>
        /// Stays null unless SetComputedTimestamp is called; DocumentDatabase calls it only when
        /// GetTimestamp returned a value, which the default getter never does.
        /// </summary>
        internal Func<string, string> NextTimestamp { get; private set; }

        public DocumentConfiguration<T> SetDocumentType(string documentType)
        {
            DocumentType = documentType;
            return this;
        }

        public DocumentConfiguration<T> SetId<TValue>(Expression<Func<T, TValue>> id, bool writeOnly)
        {
            var getId = id.Compile();
            GetId = a =>
            {
                var value = getId(a);
                // The default of TValue maps to null, which CreateAsync reads as "number this
                // document": an int id of 0 gives null, and 12 gives "12".
                return EqualityComparer<TValue>.Default.Equals(value, default) ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            };
            // Reading m.Id back gives a newly created document the id the database assigned.
            return ReadBack(id, writeOnly, m => m.Id);
        }

        /// <summary>
        /// There is no read-back here, so a computed id is never written into the document.
        /// </summary>
        public DocumentConfiguration<T> SetComputedId(Func<T, string> id)
        {
            GetId = id;
            return this;
        }

        public DocumentConfiguration<T> SetKey<TValue>(Expression<Func<T, TValue>> key, bool writeOnly)
        {
            GetKey = ToStringGetter(key);
            // Unlike SetId, ToStringGetter keeps default values, so only a null key means "none".
            return ReadBack(key, writeOnly, m => m.Key);
        }

        public DocumentConfiguration<T> SetOwner<TValue>(Expression<Func<T, TValue>> owner, bool writeOnly)
        {
            GetOwner = ToStringGetter(owner);
            return ReadBack(owner, writeOnly, m => m.Owner);
        }

        /// <summary>
        /// Updates and deletes then act only while the stored timestamp is the document's; the
        /// next timestamp is computed from it.
        /// </summary>
        public DocumentConfiguration<T> SetComputedTimestamp(Func<T, string> timestamp, Func<string, string> nextTimestamp)
        {
            GetTimestamp = timestamp;
            NextTimestamp = nextTimestamp;
            return this;
        }

        /// <summary>
        /// The stored time is always the time of the write.
        /// </summary>
        public DocumentConfiguration<T> SetUpdatedUtcTime(Expression<Func<T, DateTime>> updatedUtcTime, bool writeOnly)
        {
            // No getter is stored, because the column is always filled with the write time; this
            // only adds the read-back.
            return ReadBack(updatedUtcTime, writeOnly, m => m.UpdatedUtcTime);
        }

        public DocumentConfiguration<T> DoNotSerialize<TValue>(Expression<Func<T, TValue>> property)
        {
            // The body must be a direct member access such as a => a.Name, or the cast throws
            // InvalidCastException.
            _doNotSerialize.Add(new CamelCaseNamingStrategy().GetPropertyName(((MemberExpression)property.Body).Member.Name, false));
            return this;
        }

        public DocumentConfiguration<T> SetUpdateDocumentMetadata(Func<T, DocumentMetadata, T> updateDocumentMetadata)
        {
            _updateDocumentMetadata = updateDocumentMetadata;
            return this;
        }

        internal string Serialize(T document)
        {
            // Converting to a JObject first lets properties be removed by name before the text is
            // produced.
            var content = JObject.FromObject(document, Serializer);
            foreach (var name in _doNotSerialize)
            {
                content.Remove(name);
            }
            // Formatting.None stores the JSON on one line without indentation.
            return content.ToString(Formatting.None);
        }

        internal T Deserialize(string content, DocumentMetadata metadata)
        {
            var document = Serializer.Deserialize<T>(new JsonTextReader(new StringReader(content)));
            foreach (var readBack in _readBack)
            {
                readBack(document, metadata);
            }
            // The callback runs after the read-backs and may return another instance, which then
            // replaces the document.
            return _updateDocumentMetadata(document, metadata);
        }

        private DocumentConfiguration<T> ReadBack<TValue>(Expression<Func<T, TValue>> property, bool writeOnly, Func<DocumentMetadata, object> value)
        {
            if (!writeOnly)
            {
                // The member must be a property; a field makes this cast throw
                // InvalidCastException.
                var propertyInfo = (PropertyInfo)((MemberExpression)property.Body).Member;
                // ChangeType turns the stored text into the property type: an Id of "12" becomes
                // 12 for an int property. A null value bound for a value-type property throws.
                _readBack.Add((a, m) => propertyInfo.SetValue(a, Convert.ChangeType(value(m), typeof(TValue), CultureInfo.InvariantCulture)));
            }
            return this;
        }

        private static Func<T, string> ToStringGetter<TValue>(Expression<Func<T, TValue>> property)
        {
            var get = property.Compile();
            return a =>
            {
                var value = get(a);
                // Only null gives null: an int key of 0 becomes "0".
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            };
        }
    }
}
