// Stand-in for Steamworks.NET's Callback<T> and CallResult<T>: they keep the delegate and the call handle, and
// the Steam client stand-in (SteamSession) hands them the answers it delivers on a later frame. With nobody
// signed in nothing is ever answered, so they never fire.
namespace Steamworks
{
    public sealed class Callback<T> : ISteamListener
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T> { func = func };
            SteamSession.Listen(callback);
            return callback;
        }

        void ISteamListener.Deliver(ulong call, object result)
        {
            if (call == 0 && result is T && func != null) func((T)result);
        }
    }

    public sealed class CallResult<T> : ISteamListener
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate func;
        private SteamAPICall_t hAPICall = SteamAPICall_t.Invalid;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            CallResult<T> callResult = new CallResult<T> { func = func };
            SteamSession.Listen(callResult);
            return callResult;
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null) this.func = func;
            this.hAPICall = hAPICall;
        }

        public void Cancel()
        {
            hAPICall = SteamAPICall_t.Invalid;
        }

        void ISteamListener.Deliver(ulong call, object result)
        {
            if (call == 0 || call != hAPICall.m_SteamAPICall || !(result is T)) return;
            hAPICall = SteamAPICall_t.Invalid;
            if (func != null) func((T)result, false);
        }
    }
}
