using System;
using System.Threading.Tasks;
using SolvoTra.ControlTool.SDK.Enumerations;
using SolvoTra.ControlTool.SDK.Interfaces;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.ControlTool.Shared.ViewModels;

namespace SolvoTra.ControlTool.Shared.Classes
{
    /// <summary>
    /// The answer to an ISDU request. RequestResult is the master's result of the service; when
    /// it succeeded the request is finished, and the device either answered (IsSuccess) or
    /// refused with ErrorCode and AdditionalErrorCode.
    /// </summary>
    public class IsduResponse_t : IIsduResponse
    {
        public IsduResponse_t(IIsduRequest isduRequest, Result_t requestResult, byte[] data, ushort errorCode)
        {
            IsduRequest = isduRequest;
            RequestResult = requestResult;
            Data = data;
            ErrorCode = (byte)(errorCode >> 8);
            AdditionalErrorCode = (byte)errorCode;
        }

        public IIsduRequest IsduRequest { get; }

        public Result_t RequestResult { get; }

        /// <summary>
        /// The element the request was made for, or null.
        /// </summary>
        public ElementBase_t ElementBase => IsduRequest?.OriginalElement as ElementBase_t;

        public bool IsRequestFinished => RequestResult == Result_t.SuccessResult;

        public bool IsSuccess => IsRequestFinished && ErrorCode == 0 && AdditionalErrorCode == 0;

        public byte[] Data { get; }

        public byte ErrorCode { get; }

        public byte AdditionalErrorCode { get; }

        public string ErrorMessage
        {
            get
            {
                if (!IsRequestFinished) return RequestResult?.ErrorMessage ?? RequestResult?.ServiceResult.ToString();
                return IsSuccess ? null : $"The device refused the request with the error 0x{ErrorCode:X2}{AdditionalErrorCode:X2}.";
            }
        }

        public override string ToString()
        {
            if (IsSuccess) return Data == null || Data.Length == 0 ? "Done." : $"Data: {BitConverter.ToString(Data).Replace('-', ' ')}";
            return ErrorMessage;
        }
    }

    /// <summary>
    /// Issues ISDU requests to the device of one port through its port handler, one at a time:
    /// a write sends the request's data, anything else is read.
    /// </summary>
    public class IsduHandler_t : IIsduHandler
    {
        private readonly IPortHandler _portHandler;
        private readonly object _lock = new object();

        public IsduHandler_t(IPortHandler portHandler)
        {
            _portHandler = portHandler ?? throw new ArgumentNullException(nameof(portHandler));
        }

        /// <summary>
        /// The element the request is for shows the error of this request only, so an earlier
        /// error is cleared before it is sent.
        /// </summary>
        public IIsduResponse IssueRequest(IIsduRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            (request.OriginalElement as ElementBase_t)?.SetErrorMessage(null);

            byte[] data = null;
            ushort errorCode = 0;
            Result_t result;
            lock (_lock)
            {
                if (request is WriteRequest_t writeRequest)
                {
                    if (writeRequest.Data == null)
                        result = new Result_t(ServiceResult.InvalidArgument, "The value to write is not known.");
                    else
                        result = _portHandler.WriteParameter(request.Index, request.Subindex, writeRequest.Data, out errorCode);
                }
                else
                {
                    result = _portHandler.ReadParameter(request.Index, request.Subindex, out data, out errorCode);
                }
            }
            return new IsduResponse_t(request, result, data, errorCode);
        }

        public Task<IIsduResponse> IssueRequestAsync(IIsduRequest request)
        {
            return Task.Run(() => IssueRequest(request));
        }
    }
}
