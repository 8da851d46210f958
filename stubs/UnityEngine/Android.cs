// Stand-in for UnityEngine's Android bridge (Unity engine, device stand-in): calls are logged, not run; a runnable sent to runOnUiThread runs.
using System;
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            if (!(this is AndroidJavaClass))
            {
                Debug.Log("[Android] new " + className + "(" + Describe(args) + ")");
            }
        }

        internal AndroidJavaObject(string className, bool quiet)
        {
            this.className = className;
        }

        static string Describe(object[] args)
        {
            return string.Join(", ", (args ?? new object[0]).Select(a => a is AndroidJavaObject o ? o.className : a is Delegate ? "runnable" : Convert.ToString(a)));
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log("[Android] " + className + "." + methodName + "(" + Describe(args) + ")");
            // Android runs the runnable on its UI thread; this stub runs it at once on the calling
            // thread.
            if (methodName == "runOnUiThread" && args.Length == 1 && args[0] is AndroidJavaRunnable runnable)
            {
                runnable();
            }
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Debug.Log("[Android] " + className + "." + methodName + "(" + Describe(args) + ")");
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            Debug.Log("[Android] " + className + "." + fieldName);
            if (typeof(FieldType) == typeof(AndroidJavaObject))
            {
                return (FieldType)(object)new AndroidJavaObject(className + "." + fieldName, true);
            }
            // Unity returns the Java field's value; this stub gives the type's default.
            return default(FieldType);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
