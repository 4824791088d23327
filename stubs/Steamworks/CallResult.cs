// Stand-in for Steamworks.NET's CallResult<T> and Callback<T>: handlers that SteamAPI.RunCallbacks invokes.
using System.Collections.Generic;

namespace Steamworks;

public abstract class CallResult
{
    internal static readonly Dictionary<ulong, CallResult> Registry = new Dictionary<ulong, CallResult>();
    internal abstract void Deliver(object result, bool ioFailure);
}

public sealed class CallResult<T> : CallResult
{
    public delegate void APIDispatchDelegate(T param, bool bIOFailure);
    APIDispatchDelegate func;
    SteamAPICall_t handle = SteamAPICall_t.Invalid;

    public CallResult(APIDispatchDelegate func = null) => this.func = func;
    public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>(func);

    /// <summary>
    /// A null handler is accepted here; in Steamworks.NET, Set throws when neither it nor the
    /// constructor supplied a function.
    /// </summary>
    public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
    {
        if (func != null) this.func = func;
        Cancel();
        handle = hAPICall;
        if (hAPICall.m_SteamAPICall != 0) Registry[hAPICall.m_SteamAPICall] = this;
    }
    public bool IsActive() => handle.m_SteamAPICall != 0;
    public void Cancel()
    {
        if (IsActive() && Registry.TryGetValue(handle.m_SteamAPICall, out var r) && r == this) Registry.Remove(handle.m_SteamAPICall);
        handle = SteamAPICall_t.Invalid;
    }
    internal override void Deliver(object result, bool ioFailure)
    {
        handle = SteamAPICall_t.Invalid;
        func?.Invoke(result is T t ? t : default, ioFailure);
    }
}

public abstract class Callback
{
    internal static readonly List<Callback> Live = new List<Callback>();
    internal abstract void Deliver(object e);
}

public sealed class Callback<T> : Callback
{
    public delegate void DispatchDelegate(T param);
    DispatchDelegate func;

    public Callback(DispatchDelegate func) { this.func = func; Live.Add(this); }
    public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
    public void Unregister() => Live.Remove(this);
    public void Dispose() => Unregister();
    internal override void Deliver(object e) { if (e is T t) func?.Invoke(t); }
}
