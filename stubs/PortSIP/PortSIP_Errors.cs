// Stand-in for the PortSIP engine's error codes: the ones the plug-in names and the ones the
// engine stand-in (native/portsip_sdk.c) answers with.
namespace PortSIP
{
    public static class PortSIP_Errors
    {
        public const int INVALID_SESSION_ID = -1;
        public const int ECoreSDKObjectNull = -70001;
        public const int ECoreEvaluationLicense = -70002;
        public const int ECoreInvalidArgument = -70003;
        public const int ECoreTransportNotSupported = -70004;
        public const int ECoreSocketFailure = -70005;
        public const int ECoreSessionNotFound = -70006;
        public const int ECoreWrongCallState = -70007;
        public const int ECoreNotRegistered = -70008;
    }
}
