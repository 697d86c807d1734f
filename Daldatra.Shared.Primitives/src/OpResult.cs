using MessagePack;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Daldatra.Shared.Primitives
{
    /// <summary>
    /// Carries either a value or a failure with an optional exception and reason, stamped with its
    /// creation time in UTC.
    /// </summary>
    [DataContract]
    public class OpResult<T>
    {

        /// <summary>
        /// Backing field so IsSuccess can carry nullability attributes on both accessors.
        /// </summary>
        private readonly bool _success;
        private readonly string _reason;

        [DataMember]
        public DateTime DateCreatedUtc { get; private set; } = DateTime.UtcNow;

        /// <summary>
        /// A null value still yields a success result; nothing here rejects it.
        /// </summary>
        public OpResult(T value)
        {
            IsSuccess = true;
            Value = value;
        }

        public OpResult(Exception exception)
        {
            IsSuccess = false;
            Exception = exception;
        }

        public OpResult(Exception exception, string reason)
        {
            IsSuccess = false;
            Exception = exception;
            _reason = reason;
        }

        public OpResult(string reason)
        {
            IsSuccess = false;
            _reason = reason;
        }

        /// <summary>
        /// Used by MessagePack and System.Text.Json; leaves IsSuccess false until the serializer
        /// sets it.
        /// </summary>
        [SerializationConstructor]
        [JsonConstructor]
        public OpResult()
        {

        }

        /// <summary>
        /// Implicit conversion operator for a result
        /// </summary>
        public static implicit operator OpResult<T>(T value) => new OpResult<T>(value);
        /// <summary>
        /// Lets a method typed OpResult&lt;T&gt; return an exception directly as a failure.
        /// </summary>
        public static implicit operator OpResult<T>(Exception exception) => new OpResult<T>(exception);

        /// <summary>
        /// Gets any exception that is related to the result, if it is not null and IsSuccess is false,
        /// then the result will be considered a failure.
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        public Exception Exception { get; init; }

        /// <summary>
        /// Gets a value indicating whether the operation had an exception or not
        /// </summary>
        [IgnoreDataMember, JsonIgnore]
        [MemberNotNullWhen(true, nameof(Exception))]
        public bool HadException => Exception != null;

        /// <summary>
        /// Gets a value indicating whether the the operation was successful or not.
        /// </summary>
        [DataMember]
        [MemberNotNullWhen(true, nameof(Value))]
        public bool IsSuccess
        {
            [MemberNotNullWhen(true, nameof(Value))]
            get => _success;
            [MemberNotNullWhen(true, nameof(Value))]
            init => _success = value;
        }

        /// <summary>
        /// Gets the reason for the result being what it is, this could have been set by the user
        /// when creating a failure result. 
        /// If one was not set and an Exception is present, the reason will be derived from the exception message.
        /// </summary>
        [DataMember]
        public string Reason
        {
            get
            {
                // With no reason set, the exception message is used, or an empty string when both
                // are absent.
                if (string.IsNullOrWhiteSpace(_reason))
                {
                    return Exception?.Message ?? string.Empty;
                }
                else if (!string.IsNullOrWhiteSpace(Exception?.Message))
                {
                    // Both present, so they are joined, e.g. "timeout" plus "boom" gives "timeout
                    // | ExceptionMessage: boom".
                    return _reason + " | ExceptionMessage: " + Exception.Message;
                }
                else
                {
                    return _reason;
                }
            }
            // Set by deserializers, so a reason survives the wire.
            init => _reason = value;
        }

        /// <summary>
        /// Gets the value of the result, this cannot be null if the result has been successful.
        /// </summary>
        [DataMember]
        public T Value { get; init; }

        /// <summary>
        /// Drops the value and keeps only the outcome; the failure carries the combined Reason, not
        /// the raw reason field.
        /// </summary>
        public OpResult ToResult()
        {
            if (IsSuccess == false)
            {
                return OpResult.Fail(Exception, Reason);
            }
            else
            {
                return OpResult.Ok();
            }
        }
    }
    /// <summary>
    /// The outcome of an operation that returns no value: success, or a failure with an optional
    /// exception and reason, stamped with its creation time in UTC.
    /// </summary>
    [DataContract]
    public class OpResult
    {
        private readonly string _reason;

        [SerializationConstructor]
        [JsonConstructor]
        public OpResult()
        {
        }

        private OpResult(bool isSuccess, Exception exception, string reason)
        {
            IsSuccess = isSuccess;
            Exception = exception;
            _reason = reason;
        }

        [DataMember]
        public DateTime DateCreatedUtc { get; private set; } = DateTime.UtcNow;

        [IgnoreDataMember, JsonIgnore]
        public Exception Exception { get; init; }

        [IgnoreDataMember, JsonIgnore]
        [MemberNotNullWhen(true, nameof(Exception))]
        public bool HadException => Exception != null;

        [DataMember]
        public bool IsSuccess { get; init; }

        /// <summary>
        /// Same rule as <see cref="OpResult{T}.Reason"/>: the reason set on failure, the exception
        /// message when none was set, or both joined.
        /// </summary>
        [DataMember]
        public string Reason
        {
            get => new OpResult<object?>(Exception, _reason).Reason;
            // Set by deserializers, so a reason survives the wire.
            init => _reason = value;
        }

        public static OpResult Ok() => new(true, null, null);

        public static OpResult<T> Ok<T>(T value) => new(value);

        public static OpResult Fail(string reason) => new(false, null, reason);

        public static OpResult Fail(Exception exception) => new(false, exception, null);

        public static OpResult Fail(Exception? exception, string reason) => new(false, exception, reason);

        public static OpResult<T> Fail<T>(string reason) => new(reason);

        public static OpResult<T> Fail<T>(Exception exception) => new(exception);

        public static OpResult<T> Fail<T>(Exception? exception, string reason) => new(exception, reason);
    }
}
