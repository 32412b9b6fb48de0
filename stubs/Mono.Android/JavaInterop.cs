// Stands in for Java.Interop: the peer members through which a binding reaches Java fields and
// methods by "name.JNI-type" and "name.signature", running them in JavaVm.
using System;
using System.Runtime.InteropServices;

namespace Java.Interop
{
    public struct JniObjectReference
    {
        public JniObjectReference(IntPtr handle) { Handle = handle; }

        public IntPtr Handle { get; }
    }

    // One JNI jvalue: the same bytes read as the argument's JNI type.
    [StructLayout(LayoutKind.Explicit)]
    public struct JniArgumentValue
    {
        /// <summary>
        /// Only float and object values fit here, with constructors for just those two;
        /// Java.Interop's JniArgumentValue covers every JNI type.
        /// </summary>
        [FieldOffset(0)] internal float f;
        [FieldOffset(0)] internal IntPtr l;

        public JniArgumentValue(float value) { l = IntPtr.Zero; f = value; }

        public JniArgumentValue(IntPtr value) { f = 0; l = value; }
    }

    public sealed class JniType
    {
        internal JniType(string name) { PeerReference = new JniObjectReference(JavaVm.FindClass(name)); }

        public JniObjectReference PeerReference { get; }
    }

    public sealed class JniInstanceFields
    {
        /// <summary>
        /// Only float and long fields are read or written here, straight from JavaVm's table rather
        /// than through JNI field IDs.
        /// </summary>
        public float GetSingleValue(string encodedMember, Java.Lang.Object self) => (float)JavaVm.GetField(self.Handle, encodedMember);

        public long GetInt64Value(string encodedMember, Java.Lang.Object self) => (long)JavaVm.GetField(self.Handle, encodedMember);

        public void SetValue(string encodedMember, Java.Lang.Object self, float value) => JavaVm.SetField(self.Handle, encodedMember, value);

        public void SetValue(string encodedMember, Java.Lang.Object self, long value) => JavaVm.SetField(self.Handle, encodedMember, value);
    }

    public sealed unsafe class JniInstanceMethods
    {
        readonly string className;

        internal JniInstanceMethods(string className) { this.className = className; }

        public float InvokeVirtualSingleMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters) =>
            (float)JavaVm.Call(self.Handle, encodedMember, parameters)!;

        public JniObjectReference InvokeVirtualObjectMethod(string encodedMember, Java.Lang.Object self, JniArgumentValue* parameters) =>
            new JniObjectReference((IntPtr?)JavaVm.Call(self.Handle, encodedMember, parameters) ?? IntPtr.Zero);

        // Allocates the Java object; its constructor runs in FinishCreateInstance, once the peer holds the handle.
        public JniObjectReference StartCreateInstance(string constructorSignature, Type declaringType, JniArgumentValue* parameters) =>
            new JniObjectReference(JavaVm.AllocObject(className));

        public void FinishCreateInstance(string constructorSignature, Java.Lang.Object self, JniArgumentValue* parameters) =>
            JavaVm.Call(self.Handle, constructorSignature, parameters);
    }

    public class JniPeerMembers
    {
        readonly string jniPeerTypeName;
        JniType? jniPeerType;

        public JniPeerMembers(string jniPeerTypeName, Type managedPeerType)
        {
            this.jniPeerTypeName = jniPeerTypeName;
            ManagedPeerType = managedPeerType;
            InstanceFields = new JniInstanceFields();
            InstanceMethods = new JniInstanceMethods(jniPeerTypeName);
        }

        public Type ManagedPeerType { get; }

        public JniType JniPeerType => jniPeerType ??= new JniType(jniPeerTypeName);

        public JniInstanceFields InstanceFields { get; }

        public JniInstanceMethods InstanceMethods { get; }
    }
}
