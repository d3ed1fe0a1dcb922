/*
 * Turns JSON text into a Result<T> and describes one configured database. TryDeserialize rejects
 * blank input, then, for text that looks like a JSON object, requires at least one top-level key
 * to name a writable public property of T before calling the serializer, and maps each failure
 * kind to an ApiError. The bool overload unpacks that Result into out parameters. DatabaseModel
 * reads the catalog name from its connection string and builds a copy of that string aimed at
 * master.
 */
using OBRIVIA.Models;
using OBRIVIA.Utilities.General;
using OBRIVIA.Utilities.Updater;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.Json.Serialization;
using System.Threading;

namespace OBRIVIA.Utilities.General
{
    public static class JsonUtils
    {
        /// <summary>
        /// Defaults used when a caller passes no options: names match in any case, null members are
        /// omitted on write, and enums use their names.
        /// </summary>
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter() }
        };
        /// <summary>
        /// Returns false only when the text parses as a JSON object and no top-level key matches a
        /// settable public property name of T, ignoring case; e.g. {"foo":1} against a type with
        /// only Name gives false, and so does {}.
        /// </summary>
        private static bool HasAnyMatchingProperty<T>(string json, JsonSerializerOptions options)
        {
            JsonDocument parsed;
            try { parsed = JsonDocument.Parse(json); }
            catch (JsonException) { return true; } // malformed text is left to the serializer to report
            using var doc = parsed;
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
                return true; // arrays/primitives—skip this check

            var props = typeof(T)
                .GetProperties(BindingFlags.Instance | BindingFlags.Public)
                .Where(p => p.SetMethod != null) // writeable
                .Select(p => p.Name)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var jp in doc.RootElement.EnumerateObject())
            {
                if (props.Contains(jp.Name)) // any top-level prop match is enough
                    return true;
            }

            return false;
        }

        public static Result<T> TryDeserialize<T>(
            string? json,
            CancellationToken ct = default,
            JsonSerializerOptions? options = null)
        {
            // Null, empty or whitespace-only text fails here without reaching the serializer.
            if (string.IsNullOrWhiteSpace(json))
                return Result<T>.Fail(new ApiError(new UnhandledErrorData { StatusCode = 0, Message = "Empty or null JSON after deserialization." }));

            var opts = options ?? _options;
            // The shape check runs only for text wrapped in braces or brackets. Arrays pass it,
            // and other text goes straight to the serializer, which reports it as invalid JSON.
            if (LooksLikeJson(json) && !HasAnyMatchingProperty<T>(json, opts))
            {
                return Result<T>.Fail(
                    new ApiError(new AjaxErrorData
                    {
                        Title = "Unexpected payload shape",
                        Message = $"JSON does not match any properties of {typeof(T).Name}."
                    }));
            }

            try
            {
                var value = JsonSerializer.Deserialize<T>(json, options ?? _options);
                // A literal null payload is reported as a failure, so a successful Result never
                // holds null.
                if (value is null)
                    return Result<T>.Fail(new ApiError(new UnhandledErrorData { StatusCode = 0, Message = "JSON deserialized to null." }));
                return Result<T>.Ok(value);
            }
            catch (JsonException ex)
            {
                // Syntax errors and values that don't fit T land here, keeping the full exception
                // text.
                return Result<T>.Fail(new ApiError(new AjaxErrorData
                {
                    Title = "Invalid JSON",
                    Message = ex.Message,
                    StackTrace = ex.ToString()
                }));
            }
            catch (NotSupportedException ex)
            {
                return Result<T>.Fail(new ApiError(new AjaxErrorData
                {
                    Title = "Unsupported type",
                    Message = ex.Message
                }));
            }
            catch (Exception ex)
            {
                return Result<T>.Fail(new ApiError(new UnhandledErrorData { StatusCode = 0, Message = ex.Message }));
            }
        }

        // Classic TryXxx guard pattern: use ApiError (not Result) in the out-parameters
        public static bool TryDeserialize<T>(
            string? json,
            [NotNullWhen(true)] out T result,
            [NotNullWhen(false)] out ApiError error,
            CancellationToken ct = default,
            JsonSerializerOptions? options = null)
        {
            // On success error is null, and on failure result is default; the NotNullWhen
            // attributes tell the compiler which one may be read.
            var res = TryDeserialize<T>(json, ct, options);
            result = res.IsSuccess ? res.Value : default!;
            error = res.IsSuccess ? null! : res.Error;
            return res.IsSuccess;
        }
        /// <summary>
        /// After trimming, the text must start and end with matching braces or brackets: "[1,2"
        /// fails, while "{x}" passes although it isn't valid JSON.
        /// </summary>
        public static bool LooksLikeJson(string? s)
        {
            if (string.IsNullOrWhiteSpace(s)) return false;
            s = s.Trim();
            return (s.StartsWith("{") && s.EndsWith("}")) ||
                   (s.StartsWith("[") && s.EndsWith("]"));
        }
    }
}
namespace OBRIVIA.Utilities.General
{
    public class DatabaseModel
    {
        private string _dbName;

        public required string Name { get; set; }
        public bool UpdateDataModel { get; set; }
        public bool BackupDataModel { get; set; }
        public string? DacPacName { get; set; }
        public bool UpdateAvailable { get; set; }
        public string? ConnectionString { get; set; }
        public bool IsConf => this.Name.Equals("ConfConnectionString", System.StringComparison.OrdinalIgnoreCase);
        public string DbName {
            get {
                // The catalog is parsed from ConnectionString and kept in _dbName, so parsing
                // repeats only while the stored name counts as blank.
                if (Util.IsBlank(_dbName)) {
                    SqlConnectionStringBuilder csb = new(ConnectionString);
                    _dbName = csb.InitialCatalog;
                }
                return _dbName;
            }
        }
        public SqlConnectionStringBuilder MasterConnectionString
        {
            get
            {
                // Each read returns a new builder with every other setting copied and
                // InitialCatalog set to master.
                return new(ConnectionString)
                {
                    InitialCatalog = "master"
                };
            }
        }
    }
}
