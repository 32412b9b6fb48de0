/*
 * Delegate signatures used to wrap the static handlers above, one per JNI argument and return
 * shape.
 */
using System;

internal delegate double _JniMarshal_PPFFFFF_D (IntPtr jnienv, IntPtr klass, float p0, float p1, float p2, float p3, float p4);
internal delegate float _JniMarshal_PPL_F (IntPtr jnienv, IntPtr klass, IntPtr p0);
internal delegate IntPtr _JniMarshal_PPFF_L (IntPtr jnienv, IntPtr klass, float p0, float p1);
