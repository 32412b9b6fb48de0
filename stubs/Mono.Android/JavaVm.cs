// Stands in for the JVM behind Mono.Android/Java.Interop: Java objects live in a table under their
// handles, and the Java side of the bound classes (fields and method bodies) is held here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Java.Interop
{
    unsafe delegate object? JavaMethod(IntPtr self, JniArgumentValue* args);

    static unsafe class JavaVm
    {
        const string TimedPoint = "com/github/veltelix/signaturepad/utils/TimedPoint";

        // Per class: its fields ("name.JNI-type" -> default value) and its methods ("name.signature",
        // constructors by signature alone).
        static readonly Dictionary<string, (Dictionary<string, object> Fields, Dictionary<string, JavaMethod> Methods)> classes = new()
        {
            ["java/lang/Class"] = (new(), new()),
            [TimedPoint] = (
                new() { ["x.F"] = 0f, ["y.F"] = 0f, ["timestamp.J"] = 0L },
                new()
                {
                    ["()V"] = (self, args) => null,
                    ["set.(FF)L" + TimedPoint + ";"] = (self, args) =>
                    {
                        SetField(self, "x.F", args[0].f);
                        SetField(self, "y.F", args[1].f);
                        return self;
                    },
                    ["distanceTo.(L" + TimedPoint + ";)F"] = (self, args) => DistanceTo(self, args[0].l),
                    ["velocityFrom.(L" + TimedPoint + ";)F"] = (self, args) =>
                        DistanceTo(self, args[0].l) / ((long)GetField(self, "timestamp.J") - (long)GetField(args[0].l, "timestamp.J")),
                }),
        };

        /// <summary>
        /// Nothing removes an entry, so each allocated object stays for the life of the process,
        /// where a JVM would collect it.
        /// </summary>
        static readonly ConcurrentDictionary<IntPtr, (string Class, Dictionary<string, object> Fields)> objects = new();
        static readonly ConcurrentDictionary<string, IntPtr> classRefs = new();
        static long lastHandle;

        static float DistanceTo(IntPtr self, IntPtr point)
        {
            float dx = (float)GetField(point, "x.F") - (float)GetField(self, "x.F");
            float dy = (float)GetField(point, "y.F") - (float)GetField(self, "y.F");
            return MathF.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Any name gets a class handle, cached per name; JNI's FindClass raises
        /// NoClassDefFoundError for a class the JVM lacks.
        /// </summary>
        internal static IntPtr FindClass(string name) => classRefs.GetOrAdd(name, _ => AllocObject("java/lang/Class"));

        internal static IntPtr AllocObject(string cls)
        {
            var handle = (IntPtr)Interlocked.Increment(ref lastHandle);
            objects[handle] = (cls, new Dictionary<string, object>(classes[cls].Fields));
            return handle;
        }

        static (string Class, Dictionary<string, object> Fields) Deref(IntPtr handle, string member) =>
            handle == IntPtr.Zero
                ? throw new Java.Lang.NullPointerException($"Attempt to access '{member}' on a null object reference")
                : objects[handle];

        static Dictionary<string, object> FieldsOf(IntPtr handle, string field)
        {
            var fields = Deref(handle, field).Fields;
            return fields.ContainsKey(field) ? fields : throw new Java.Lang.NoSuchFieldError(field);
        }

        internal static object GetField(IntPtr handle, string field) => FieldsOf(handle, field)[field];

        internal static void SetField(IntPtr handle, string field, object value) => FieldsOf(handle, field)[field] = value;

        // Runs the method (or constructor) of the object's own class.
        internal static object? Call(IntPtr handle, string member, JniArgumentValue* args) =>
            classes[Deref(handle, member).Class].Methods.TryGetValue(member, out var method)
                ? method(handle, args)
                : throw new Java.Lang.NoSuchMethodError(member);
    }
}
