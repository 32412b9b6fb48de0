/*
 * Exposes a Java point class to C#, with a float x, a float y and a long timestamp. Reads and
 * writes of these three go straight to the Java object's fields. The instance methods DistanceTo,
 * Set and VelocityFrom each pack their arguments and call the Java method of the same name. Each
 * method also has a static handler pair, made on first use and then reused, so that calls starting
 * in Java reach managed overrides. Every field and method lookup goes through the one static
 * _members table.
 */
using System;
using System.Runtime;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Android.Runtime;
using Java.Interop;

using Object = Java.Lang.Object;

namespace Com.Github.Veltelix.Signaturepad.Utils {
	/// <summary>
	/// DoNotGenerateAcw marks this as an existing Java class, so no extra Java wrapper class is
	/// emitted for it.
	/// </summary>
	[global::Android.Runtime.Register ("com/github/veltelix/signaturepad/utils/TimedPoint", DoNotGenerateAcw=true)]
	public class TimedPoint : global::Java.Lang.Object {

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.veltelix.signaturepad.utils']/class[@name='TimedPoint']/field[@name='x']"
		[Register ("x")]
		public float X {
			get {
				// The "x.F" key names field x with JNI type F (float). Each get reads the live
				// Java field, so there is no managed copy that could go stale.
				return _members.InstanceFields.GetSingleValue ("x.F", this);
			}
			set {
				_members.InstanceFields.SetValue ("x.F", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.veltelix.signaturepad.utils']/class[@name='TimedPoint']/field[@name='y']"
		[Register ("y")]
		public float Y {
			get {
				return _members.InstanceFields.GetSingleValue ("y.F", this);
			}
			set {
				_members.InstanceFields.SetValue ("y.F", this, value);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='com.github.veltelix.signaturepad.utils']/class[@name='TimedPoint']/field[@name='timestamp']"
		[Register ("timestamp")]
		public long Timestamp {
			get {
				// J is the JNI signature for long, which is why this uses GetInt64Value and not a
				// float read.
				return _members.InstanceFields.GetInt64Value ("timestamp.J", this);
			}
			set {
				_members.InstanceFields.SetValue ("timestamp.J", this, value);
			}
		}

		/// <summary>
		/// Looked up by the Java class name, this table supplies the class handle and the field and
		/// method IDs used by every member below.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/github/veltelix/signaturepad/utils/TimedPoint", typeof (TimedPoint));

		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object. The transfer value decides whether this wrapper takes
		/// ownership of javaReference or only borrows it.
		/// </summary>
		protected TimedPoint (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		static Delegate? cb_distanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_;
		/// <summary>
		/// Builds the Java-to-managed delegate on the first call and returns the same cached
		/// instance after that.
		/// </summary>
		static Delegate GetDistanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_Handler ()
		{
			if (cb_distanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_ == null)
				cb_distanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_F) n_DistanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_);
			return cb_distanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_;
		}

		/// <summary>
		/// Entry point when Java calls distanceTo on a managed peer. It maps both raw handles to
		/// managed objects without taking ownership, then calls the virtual DistanceTo so that a C#
		/// override runs.
		/// </summary>
		static float n_DistanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint __this = global::Java.Lang.Object.GetObject<global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint? p0 = global::Java.Lang.Object.GetObject<global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint> (native_p0, JniHandleOwnership.DoNotTransfer);
			float __ret = __this.DistanceTo (p0);
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.veltelix.signaturepad.utils']/class[@name='TimedPoint']/method[@name='distanceTo' and count(parameter)=1 and parameter[1][@type='com.github.veltelix.signaturepad.utils.TimedPoint']]"
		[Register ("distanceTo", "(Lcom/github/veltelix/signaturepad/utils/TimedPoint;)F", "GetDistanceTo_Lcom_github_veltelix_signaturepad_utils_TimedPoint_Handler")]
		public virtual unsafe float DistanceTo (global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint? p0)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null point is passed to Java as a null reference (IntPtr.Zero), not rejected.
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// A virtual invoke lets a Java subclass override take effect, and the float result
				// comes back unconverted.
				return _members.InstanceMethods.InvokeVirtualSingleMethod ("distanceTo.(Lcom/github/veltelix/signaturepad/utils/TimedPoint;)F", this, __args);
			} finally {
				// Keeps p0 from being collected, and its handle from being released, until the
				// Java call that uses the handle has returned.
				GC.KeepAlive (p0);
			}
		}

		static Delegate? cb_set_FF;
		static Delegate GetSet_FFHandler ()
		{
			if (cb_set_FF == null)
				cb_set_FF = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPFF_L) n_Set_FF);
			return cb_set_FF;
		}

		static IntPtr n_Set_FF (IntPtr jnienv, IntPtr native__this, float p0, float p1)
		{
			global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint __this = global::Java.Lang.Object.GetObject<global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// Turns the managed result back into a local JNI reference, which is the form Java
			// expects as an object return value.
			return JNIEnv.ToLocalJniHandle (__this.Set (p0, p1));
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.veltelix.signaturepad.utils']/class[@name='TimedPoint']/method[@name='set' and count(parameter)=2 and parameter[1][@type='float'] and parameter[2][@type='float']]"
		[Register ("set", "(FF)Lcom/github/veltelix/signaturepad/utils/TimedPoint;", "GetSet_FFHandler")]
		public virtual unsafe global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint Set (float p0, float p1)
		{
			// Places the two floats in stack memory, in the same order as the (FF) signature.
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (p0);
			__args [1] = new JniArgumentValue (p1);
			// TransferLocalRef hands the returned local reference to the wrapper, which then owns
			// and releases it. The result may be this same object or another one, depending on the
			// Java method.
			return global::Java.Lang.Object.GetObject<global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint> (_members.InstanceMethods.InvokeVirtualObjectMethod ("set.(FF)Lcom/github/veltelix/signaturepad/utils/TimedPoint;", this, __args).Handle, JniHandleOwnership.TransferLocalRef)!;
		}

		static Delegate? cb_velocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_;
		static Delegate GetVelocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_Handler ()
		{
			if (cb_velocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_ == null)
				cb_velocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_F) n_VelocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_);
			return cb_velocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_;
		}

		static float n_VelocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint __this = global::Java.Lang.Object.GetObject<global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint? p0 = global::Java.Lang.Object.GetObject<global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint> (native_p0, JniHandleOwnership.DoNotTransfer);
			float __ret = __this.VelocityFrom (p0);
			return __ret;
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.github.veltelix.signaturepad.utils']/class[@name='TimedPoint']/method[@name='velocityFrom' and count(parameter)=1 and parameter[1][@type='com.github.veltelix.signaturepad.utils.TimedPoint']]"
		[Register ("velocityFrom", "(Lcom/github/veltelix/signaturepad/utils/TimedPoint;)F", "GetVelocityFrom_Lcom_github_veltelix_signaturepad_utils_TimedPoint_Handler")]
		public virtual unsafe float VelocityFrom (global::Com.Github.Veltelix.Signaturepad.Utils.TimedPoint? p0)
		{
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (p0 == null ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
				// Same argument handling as DistanceTo: null becomes IntPtr.Zero and the float
				// result is returned as it comes.
				return _members.InstanceMethods.InvokeVirtualSingleMethod ("velocityFrom.(Lcom/github/veltelix/signaturepad/utils/TimedPoint;)F", this, __args);
			} finally {
				GC.KeepAlive (p0);
			}
		}

		// Metadata.xml XPath constructor reference: path="/api/package[@name='com.github.veltelix.signaturepad.utils']/class[@name='TimedPoint']/constructor[@name='TimedPoint' and count(parameter)=0]"
		[Register (".ctor", "()V", "")]
		public unsafe TimedPoint () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means the Java object already exists, for example when Java built
			// it and is activating this peer. Creating a second Java object would leave two
			// objects for one wrapper.
			if (Handle != IntPtr.Zero)
				return;

			// Allocates the Java instance for the runtime type, which may be a subclass, before
			// its constructor runs.
			var __r = _members.InstanceMethods.StartCreateInstance ("()V", this.GetType (), null);
			// The handle is set first, so FinishCreateInstance and any callbacks from the Java
			// constructor can resolve this peer.
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

	}
}
