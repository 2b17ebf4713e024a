// Stand-in for Unity's Android bridge (AndroidJavaObject / AndroidJavaClass): every call goes to the device stand-in, Stubs.AndroidDevice.
using System;
using Stubs;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string className;

        /// <summary>
        /// The args are ignored and no Java object is created, unlike Unity, which passes them to
        /// the Java constructor.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            AndroidDevice.Call(className, methodName, args);
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args)
        {
            return As<ReturnType>(AndroidDevice.Call(className, methodName, args));
        }

        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
        {
            return As<ReturnType>(AndroidDevice.CallStatic(className, methodName, args));
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return As<FieldType>(AndroidDevice.GetStatic(className, fieldName));
        }

        static T As<T>(object value)
        {
            if (value == null)
                return default(T);
            if (value is T)
                return (T)value;
            return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
