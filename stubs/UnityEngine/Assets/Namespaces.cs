// Stand-in for Unity's engine: the UnityEngine.Serialization and UnityEngine.Networking namespaces the scripts import.
using System;

namespace UnityEngine.Serialization
{
    /// <summary>Names a field's earlier serialized name; nothing reads it here.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
    }
}

namespace UnityEngine.Networking
{
    /// <summary>
    /// Placeholder only: the scripts import UnityEngine.Networking but use none of its types, so this empty
    /// type just makes the namespace exist.
    /// </summary>
    public static class NetworkingNamespacePlaceholder
    {
    }
}
