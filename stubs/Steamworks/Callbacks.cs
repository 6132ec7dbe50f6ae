// Stand-in for Steamworks.NET's Callback<T> and CallResult<T>: they keep the delegate and the call handle; with no Steam client running they never fire.
namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate func;

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T> { func = func };
        }
    }

    public sealed class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate func;
        private SteamAPICall_t hAPICall = SteamAPICall_t.Invalid;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T> { func = func };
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
    }
}
