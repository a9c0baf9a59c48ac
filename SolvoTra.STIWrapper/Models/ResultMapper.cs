/*
 * Converts the communication interface wrapper's return codes into the SDK's Result_t through the
 * Map extension method on E_CIW_RET. Each listed failure code resolves to one of the static fields
 * below, which are built once when the type initializes and are returned on every call. OK and any
 * unlisted value give Result_t.SuccessResult. Several wrapper codes collapse onto one SDK result,
 * so the mapping cannot be inverted.
 */
using SolvoTra.CommunicationInterfaceWrapper;
using static SolvoTra.CommunicationInterfaceWrapper.CIW;

using sdks = SolvoTra.ControlTool.SDK;
using sdkt = SolvoTra.ControlTool.SDK.Types;
using sdke = SolvoTra.ControlTool.SDK.Enumerations;

namespace SolvoTra.STIWrapper.Models
{
    internal static class ResultMapper
    {

        /// <summary>
        /// Each field pairs with one ServiceResult, and Map hands it out for every matching code
        /// instead of building a new Result_t per call.
        /// </summary>
        static readonly sdkt.Result_t MasterNotConnected          = new sdkt.Result_t(sdke.ServiceResult.CommunicationError);
        static readonly sdkt.Result_t DeviceNotOperating          = new sdkt.Result_t(sdke.ServiceResult.DeviceNotPresent);
        static readonly sdkt.Result_t InvalidPortNumber           = new sdkt.Result_t(sdke.ServiceResult.InvalidPortNumber);
        static readonly sdkt.Result_t GeneralError                = new sdkt.Result_t(sdke.ServiceResult.OtherError);
        static readonly sdkt.Result_t Timeout                     = new sdkt.Result_t(sdke.ServiceResult.Timeout);
        static readonly sdkt.Result_t IncorrectPortConfig         = new sdkt.Result_t(sdke.ServiceResult.IncorrectPortConfig);
        static readonly sdkt.Result_t ServiceNotSupported         = new sdkt.Result_t(sdke.ServiceResult.ServiceNotSupported);
        static readonly sdkt.Result_t InvalidConnectionConfiguration = new sdkt.Result_t(sdke.ServiceResult.InvalidConnectionConfiguration);


        public static sdkt.Result_t Map(this E_CIW_RET result)
        {
            switch (result)
            {
                case E_CIW_RET.OK:                           return sdkt.Result_t.SuccessResult;
                case E_CIW_RET.MASTER_NOT_CONNECTED:         return MasterNotConnected;
                case E_CIW_RET.DEVICE_NOT_IN_IOLINK:         return DeviceNotOperating;
                case E_CIW_RET.INVALID_PORT:                 return InvalidPortNumber;
                // Both this code and GENERAL_ERROR return GeneralError, so a caller of Map cannot
                // tell them apart.
                case E_CIW_RET.COMMUNICATION_INTERFACE_NOT_SUPPORTED:  return GeneralError;
                case E_CIW_RET.GENERAL_ERROR:                return GeneralError;
                case E_CIW_RET.TIMEOUT_ERROR:                return Timeout;
                case E_CIW_RET.IOL_FAULT:                    return IncorrectPortConfig;
                case E_CIW_RET.SERVICE_NOT_SUPPORTED:        return ServiceNotSupported;
                // This is the same kind of collapse: SERVICE_NOT_SUPPORTED and
                // FUNCTION_NOT_SUPPORTED both yield ServiceNotSupported.
                case E_CIW_RET.FUNCTION_NOT_SUPPORTED:       return ServiceNotSupported;
                case E_CIW_RET.CONNECTION_STRING_ERROR:      return InvalidConnectionConfiguration;

                // Any value not listed above, including an integer cast to E_CIW_RET, comes back
                // as SuccessResult, the same as OK.
                default:                                     return sdkt.Result_t.SuccessResult;
            }
        }
    }
}
