// Stands in for Mono.Android's Android.Runtime: registration attribute, handle ownership and the
// JNI helpers that a binding calls. Handles are JavaVm's table keys; one handle per Java object.
using System;
using Java.Interop;

namespace Android.Runtime
{
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
            Signature = signature;
            Connector = connector;
        }

        public string Name { get; }
        public string? Signature { get; }
        public string? Connector { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
    }

    public static class JNIEnv
    {
        // Local and global references are the same handle here.
        public static IntPtr ToLocalJniHandle(Java.Lang.Object? value) => value?.Handle ?? IntPtr.Zero;
    }

    public static class JNINativeWrapper
    {
        // Java calls land in managed code directly here, so an exception needs no wrapping to cross JNI.
        public static Delegate CreateDelegate(Delegate dlg) => dlg;
    }

    public class XAPeerMembers : JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName, managedPeerType) { }
    }
}
