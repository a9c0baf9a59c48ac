using System;
using SolvoTra.ControlTool.SDK.Enumerations;

namespace SolvoTra.ControlTool.SDK.Types
{
    /// <summary>
    /// The result of a service call: its ServiceResult and an optional error message. Two results
    /// are equal when their ServiceResult is, whatever their messages, so a result built with a
    /// message still equals SuccessResult.
    /// </summary>
    [Serializable]
    public sealed class Result_t : IEquatable<Result_t>
    {
        public static readonly Result_t SuccessResult = new Result_t(ServiceResult.Success);

        public static readonly Result_t ServiceNotSupportedResult =
            new Result_t(ServiceResult.ServiceNotSupported, "The service is not supported.");

        public static readonly Result_t MasterNotConnectedResult =
            new Result_t(ServiceResult.CommunicationError, "The master is not connected.");

        public ServiceResult ServiceResult { get; }

        public string ErrorMessage { get; }

        public Result_t(ServiceResult serviceResult) : this(serviceResult, null)
        {
        }

        public Result_t(ServiceResult serviceResult, string errorMessage)
        {
            ServiceResult = serviceResult;
            ErrorMessage = errorMessage;
        }

        public bool Equals(Result_t other)
        {
            return other is not null && other.ServiceResult == ServiceResult;
        }

        public override bool Equals(object obj) => Equals(obj as Result_t);

        public override int GetHashCode() => (int)ServiceResult;

        public static bool operator ==(Result_t left, Result_t right)
        {
            return left is null ? right is null : left.Equals(right);
        }

        public static bool operator !=(Result_t left, Result_t right) => !(left == right);

        public override string ToString()
        {
            return string.IsNullOrEmpty(ErrorMessage) ? ServiceResult.ToString() : $"{ServiceResult}: {ErrorMessage}";
        }
    }
}
