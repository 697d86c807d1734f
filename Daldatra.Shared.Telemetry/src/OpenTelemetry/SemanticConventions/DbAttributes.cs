namespace OpenTelemetry.SemanticConventions;

/// <summary>
/// Database calls and systems, including connection and authentication details semantics are defined in the following documents:
/// </summary>
public static class DbAttributes
{
    /// <summary>
    /// The name of a connection pool; unique within the instrumented application. In case the connection pool implementation doesn&apos;t provide a name, instrumentation SHOULD use a combination of parameters that would make the name unique, for example, combining attributes `server.address`, `server.port`, and `db.namespace`, formatted as `server.address:server.port/db.namespace`. Instrumentations that generate connection pool name following different patterns SHOULD document it.
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>No considerations.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbClientConnectionPoolName = "db.client.connection.pool.name";

    /// <summary>
    /// The state of a connection in the pool
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>No considerations.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbClientConnectionState = "db.client.connection.state";

    /// <summary>
    /// The name of a collection (table, container) within the database
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>It is RECOMMENDED to capture the value as provided by the application without attempting to do any case normalization.</description>
    /// </item>
    /// <item>
    /// <description>The collection name SHOULD NOT be extracted from `db.query.text`, when the database system supports query text with multiple collections in non-batch operations.</description>
    /// </item>
    /// <item>
    /// <description>For batch operations, if the individual operations are known to have the same collection name then that collection name SHOULD be used.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbCollectionName = "db.collection.name";

    /// <summary>
    /// The name of the database, fully qualified within the server address and port
    /// </summary>
    /// <remarks>
    /// <para>
    /// If a database system has multiple namespace components, they SHOULD be concatenated (potentially using database system specific conventions) from most general to most specific namespace component, and more specific namespaces SHOULD NOT be captured without the more general namespaces, to ensure that &quot;startswith&quot; queries for the more general namespaces will be valid. Semantic conventions for individual database systems SHOULD document what `db.namespace` means in the context of that system.
    /// It is RECOMMENDED to capture the value as provided by the application without attempting to do any case normalization.
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>No considerations</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbNamespace = "db.namespace";

    /// <summary>
    /// The number of queries included in a [batch operation](/docs/database/database-spans.md#batch-operations)
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>No considerations.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbOperationBatchSize = "db.operation.batch.size";

    /// <summary>
    /// The name of the operation or command being executed
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>It is RECOMMENDED to capture the value as provided by the application without attempting to do any case normalization.</description>
    /// </item>
    /// <item>
    /// <description>The operation name SHOULD NOT be extracted from `db.query.text`, when the database system supports query text with multiple operations in non-batch operations.</description>
    /// </item>
    /// <item>
    /// <description>If spaces can occur in the operation name, multiple consecutive spaces SHOULD be normalized to a single space.</description>
    /// </item>
    /// <item>
    /// <description>For batch operations, if the individual operations are known to have the same operation name then that operation name SHOULD be used prepended by `BATCH `, otherwise `db.operation.name` SHOULD be `BATCH` or some other database system specific term if more applicable.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbOperationName = "db.operation.name";

    /// <summary>
    /// A database operation parameter, with `&lt;key&gt;` being the parameter name, and the attribute value being a string representation of the parameter value
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>If a parameter has no name and instead is referenced only by index, then `&lt;key&gt;` SHOULD be the 0-based index.</description>
    /// </item>
    /// <item>
    /// <description>`&lt;k&gt;` MUST be the parameter name as it appears in the query.</description>
    /// </item>
    /// <item>
    /// <description>If a database system supports parameters in native batch command objects excluded from the `db.query.text` attribute, the key SHOULD use the following syntax: &lt;batch_operation_index&gt;.&lt;parameter_key&gt;, where &lt;batch_operation_index&gt; is the 0-based index of the operation in the batch and &lt;parameter_key&gt; is the parameter name as it appears in the query or the 0-based index of the parameter. If batched commands are provided as query text, then each operation MUST be treated as an individual operation and the &lt;batch_operation_index&gt; prefix SHOULD NOT be used to respect singleton operation instrumentation.</description>
    /// </item>
    /// <item>
    /// <description>Parameter values which represent sensitive information MUST be sanitized by replacing the value with the `?` (Unicode character 00x3F), ideally before the parameter value is captured by instrumentation.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbOperationParameterTemplate = "db.operation.parameter";

    /// <summary>
    /// Low cardinality representation of a database query text
    /// </summary>
    /// <remarks>
    /// <para>
    /// `db.query.summary` provides static summary of the query text. It describes a class of database queries and is useful as a grouping key, especially when analyzing telemetry for database calls involving complex queries.
    /// Summary may be available to the instrumentation through instrumentation hooks or other means. If it is not available, instrumentations that support query parsing SHOULD generate a summary following [Generating query summary](/docs/database/database-spans.md#generating-a-summary-of-the-query) section.
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>`db.query.summary` can be an approximation, but is strongly recommended.</description>
    /// </item>
    /// <item>
    /// <description>The low cardinality requirement for this attribute also applies for [span names](/docs/database/database-spans.md#name).</description>
    /// </item>
    /// <item>
    /// <description>Parsing is recommended for detection of collection and operation names.</description>
    /// </item>
    /// <item>
    /// <description>It is RECOMMENDED to capture the value as provided by the application without attempting to do any case normalization.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbQuerySummary = "db.query.summary";

    /// <summary>
    /// The database query being executed
    /// </summary>
    /// <remarks>
    /// <para>
    /// For sanitization see [Sanitization of `db.query.text`](#sanitization-of-dbquerytext).
    /// For batch operations, if the individual operations are known to have the same query text then that query text SHOULD be used, otherwise all of the individual query texts SHOULD be concatenated with separator `; ` or some other database system specific separator if more applicable.
    /// Even though parameterized query text can potentially have sensitive data, by using a parameterized query the user is giving a strong signal that any sensitive data will be passed as parameter values, and the benefit to observability of capturing the static part of the query text by default outweighs the risk.
    /// </para>
    /// <list type="bullet">
    /// <item>
    /// <description>Query text is not sanitized by default.</description>
    /// </item>
    /// <item>
    /// <description>Query text SHOULD be available to the instrumentation through some means and SHOULD be sanitized as described in [Sanitization of `db.query.text`](#sanitization-of-dbquerytext).</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbQueryText = "db.query.text";

    /// <summary>
    /// The number of rows returned by the operation
    /// </summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>
    /// <description>No considerations.</description>
    /// </item>
    /// </list>
    /// </remarks>
    public const string AttributeDbResponseReturnedRows = "db.response.returned_rows";

    /// <summary>
    /// Database response status code
    /// </summary>
    /// <remarks>
    /// The status code returned by the database. Usually it represents an error code, but may also represent partial success, warning, or differentiate between various types of successful outcomes. Semantic conventions for individual database systems SHOULD document what `db.response.status_code` means in the context of that system.
    /// </remarks>
    public const string AttributeDbResponseStatusCode = "db.response.status_code";

    /// <summary>
    /// The database management system (DBMS) product as identified by the client instrumentation
    /// </summary>
    /// <remarks>
    /// The actual DBMS may differ from the one identified by the client. For example, when using PostgreSQL client libraries to connect to a CockroachDB, the `db.system.name` is set to `postgresql` based on the instrumentation&apos;s best knowledge
    /// </remarks>
    public const string AttributeDbSystemName = "db.system.name";

    /// <summary>
    /// Values for the db.client.connection.state tag. A pooled connection is reported as either
    /// idle or in use. Using these constants instead of literals keeps the spelling the same for
    /// every caller.
    /// </summary>
    public static class DbClientConnectionStateValues
    {
        /// <summary>
        /// idle
        /// </summary>
        public const string Idle = "idle";

        /// <summary>
        /// used
        /// </summary>
        public const string Used = "used";
    }
}
