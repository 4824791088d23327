// Stand-in for Oculus.Platform (Core, Entitlements, Request, Message, Models.Error): the ownership check answers "not entitled" unless a test calls Entitlements.StandInSetEntitled(true); requests complete on the next frame.
using System.Collections.Generic;
using UnityEngine;

namespace Oculus.Platform
{
    using Oculus.Platform.Models;

    public static class Core
    {
        static bool initialized;
        static Core() => EngineHost.Resetting += () => initialized = false;
        public static bool IsInitialized() => initialized;
        /// <summary>
        /// appID is ignored here and initialization succeeds at once; the Oculus SDK passes the ID
        /// on to the platform.
        /// </summary>
        public static Request AsyncInitialize(string appID = null)
        {
            initialized = true;
            return Request.Queue(new Message(Message.MessageType.Platform_InitializeAndroidAsynchronous, null));
        }
    }

    public static class Entitlements
    {
        static bool entitled;
        static Entitlements() => EngineHost.Resetting += () => entitled = false;
        public static void StandInSetEntitled(bool value) => entitled = value;

        public static Request IsUserEntitledToApplication()
        {
            if (!Core.IsInitialized()) { Debug.LogError("Oculus.Platform.Core is not initialized."); return null; }
            return Request.Queue(new Message(Message.MessageType.Entitlement_GetIsViewerEntitled,
                entitled ? null : new Error(1, "The user is not entitled to this application.", 403)));
        }
    }

    public class Request
    {
        static readonly List<(Request req, int frame)> pending = new List<(Request, int)>();
        static bool hooked;
        readonly Message message;
        Message.Callback callback;

        Request(Message m) => message = m;

        internal static Request Queue(Message m)
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.FrameUpdate += Deliver;
                EngineHost.Resetting += () => pending.Clear();
            }
            var r = new Request(m);
            pending.Add((r, Time.frameCount));
            return r;
        }

        public Request OnComplete(Message.Callback cb) { callback = cb; return this; }

        public static void RunCallbacks() => Deliver();

        /// <summary>
        /// A request reaches its callback only once Time.frameCount has passed the frame it was
        /// queued in, even on a direct RunCallbacks call; the SDK hands over whatever replies the
        /// platform has returned.
        /// </summary>
        static void Deliver()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.frame >= Time.frameCount) continue;
                pending.Remove(p);
                p.req.callback?.Invoke(p.req.message);
            }
        }
    }

    public class Message
    {
        public delegate void Callback(Message message);
        public enum MessageType { Unknown, Entitlement_GetIsViewerEntitled, Platform_InitializeAndroidAsynchronous }

        readonly Error error;
        public MessageType Type { get; }
        public bool IsError => error != null;
        public Error GetError() => error;

        internal Message(MessageType type, Error error) { Type = type; this.error = error; }
    }
}

namespace Oculus.Platform.Models
{
    public class Error
    {
        public readonly int Code;
        public readonly int HttpCode;
        public readonly string Message;
        public Error(int code, string message, int httpCode) { Code = code; Message = message; HttpCode = httpCode; }
    }
}
