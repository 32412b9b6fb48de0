// Stands in for Mono.Android's Java.Lang: the managed peer base class and the Java exceptions
// that JavaVm throws.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Android.Runtime;
using Java.Interop;

namespace Java.Lang
{
    public class Object
    {
        static readonly JniPeerMembers _members = new XAPeerMembers("java/lang/Object", typeof(Object));
        static readonly ConcurrentDictionary<IntPtr, WeakReference<Object>> peers = new();

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle != IntPtr.Zero)
                SetHandle(handle, transfer);
        }

        public IntPtr Handle { get; private set; }

        public virtual JniPeerMembers JniPeerMembers => _members;

        protected virtual IntPtr ThresholdClass => JniPeerMembers.JniPeerType.PeerReference.Handle;

        protected virtual Type ThresholdType => JniPeerMembers.ManagedPeerType;

        /// <summary>
        /// The transfer argument is ignored; Mono.Android turns the handle into a global reference
        /// and, for TransferLocalRef, frees the local one.
        /// </summary>
        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            Handle = value;
            peers[value] = new WeakReference<Object>(this);
        }

        public static T? GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : Object =>
            GetObject<T>(handle, transfer);

        // The live peer of the handle, else a new one made through the (IntPtr, JniHandleOwnership) constructor.
        public static T? GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : Object
        {
            if (handle == IntPtr.Zero)
                return null;
            if (peers.TryGetValue(handle, out var peer) && peer.TryGetTarget(out var target))
                return (T)target;
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, new object[] { handle, transfer }, null)!;
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message) { }
    }

    public class NullPointerException : Throwable
    {
        public NullPointerException(string message) : base(message) { }
    }

    /// <summary>
    /// Both errors derive straight from Throwable here, whereas in Java they descend from Error
    /// through LinkageError.
    /// </summary>
    public class NoSuchFieldError : Throwable
    {
        public NoSuchFieldError(string message) : base(message) { }
    }

    public class NoSuchMethodError : Throwable
    {
        public NoSuchMethodError(string message) : base(message) { }
    }
}
