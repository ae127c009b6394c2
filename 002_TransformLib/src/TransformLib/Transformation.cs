/*
 * Converts objects to bytes with BinaryFormatter or protobuf-net and back, and computes MD5 hashes
 * of byte arrays, file handles or streams. Binary deserialization resolves every type name through
 * TransformationBinder, which throws for any type outside its allow-list. Serialization is not
 * restricted this way. Allowed types are cached per type, so each one is judged once.
 */
namespace TransformLib
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;
    using CoreLib;
    using Microsoft.Win32.SafeHandles;
    using ProtoBuf;

    public class Transformation
    {
        public static byte[] Serialize<T>(T obj)
        {
            using (var memoryStream = new MemoryStream())
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(memoryStream, obj);
                return memoryStream.ToArray();
            }
        }

        public static T DeSerialize<T>(byte[] objBytes)
        {
	        return (T)DeSerialize(objBytes);
        }

	    public static object DeSerialize(byte[] objBytes)
	    {
		    using (var memoryStream = new MemoryStream())
			{
				// Simple assembly format together with the custom Binder means each type name in
				// the payload is passed to BindToType before any object of that type is built.
				var binaryFormatter = new BinaryFormatter() { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple, Binder = new TransformationBinder() };
				memoryStream.Write(objBytes, 0, objBytes.Length);
				// The stream is rewound after writing so that Deserialize reads from the first
				// byte instead of from the end.
				memoryStream.Seek(0, SeekOrigin.Begin);
				memoryStream.Flush();
				return binaryFormatter.Deserialize(memoryStream);
		    }
	    }

        public static byte[] ProtoSerialize(object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));

            using (var memoryStream = new MemoryStream())
            {
                // The object is serialized as the generic type object, so ProtoDeserialize must be
                // given the matching concrete type T.
                ProtoBuf.Serializer.Serialize<object>(memoryStream, obj);
                return memoryStream.ToArray();
            }
        }

        public static T ProtoDeserialize<T>(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            using (var memoryStream = new MemoryStream(data))
            {
                return ProtoBuf.Serializer.Deserialize<T>(memoryStream);
            }
        }

        public static string CalculateMD5(byte[] bytes)
        {
            return CalculateMD5Bytes(bytes).ToHex(true);
        }

        public static byte[] CalculateMD5Bytes(byte[] bytes)
        {
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));

            using (var md5 = new MD5CryptoServiceProvider())
            {
                return md5.ComputeHash(bytes);
            }
        }

        public static string CalculateMD5(SafeFileHandle safeFileHandle)
        {
            if (safeFileHandle == null) throw new ArgumentNullException(nameof(safeFileHandle));

            using (var fileStream = new System.IO.FileStream(safeFileHandle, System.IO.FileAccess.Read))
            {
                return CalculateMD5(fileStream);
            }
        }

        public static string CalculateMD5(System.IO.Stream fileStream)
        {
            if (fileStream == null) throw new ArgumentNullException(nameof(fileStream));

            using (var md5 = new MD5CryptoServiceProvider())
            {
                // Hashes from the stream's current position to its end, without rewinding first.
                // The result is then read from the Hash property.
                md5.ComputeHash(fileStream);
                return md5.Hash.ToHex(true);
            }
        }
    }

    /// <summary>
    /// Binds only the types that the product sends and stores: its own, primitives, strings, enums, exceptions,
    /// a few plain framework values, and arrays and plain generic collections of these.
    /// </summary>
    public class TransformationBinder : SerializationBinder
    {
        /// <summary>
        /// These non-generic, non-primitive types are allowed as they are. All primitives, enums
        /// and Exception subclasses are allowed separately in IsAllowed.
        /// </summary>
        static readonly Type[] Values = { typeof(object), typeof(string), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(Version), typeof(IPAddress) };
        static readonly Type[] Collections = { typeof(List<>), typeof(Dictionary<,>), typeof(KeyValuePair<,>), typeof(SortedList<,>), typeof(HashSet<>), typeof(ObservableCollection<>), typeof(ReadOnlyCollection<>) };
        /// <summary>
        /// Caches each type's verdict so that IsAllowed runs once per type instead of on every
        /// binding.
        /// </summary>
        static readonly ConcurrentDictionary<Type, bool> Checked = new ConcurrentDictionary<Type, bool>();

        public override Type BindToType(string assemblyName, string typeName)
        {
            // An unresolvable name gives null, which is rejected with the same
            // SerializationException as a type that is not allowed.
            var type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !Checked.GetOrAdd(type, IsAllowed))
                throw new SerializationException(String.Format("Type {0}, {1} may not be deserialized.", typeName, assemblyName));
            return type;
        }

        static bool IsAllowed(Type type)
        {
            // An array is judged by its element type, recursing for nested arrays, so int[][] is
            // allowed and Stream[] is not.
            if (type.IsArray)
                return IsAllowed(type.GetElementType());

            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                var arguments = type.GetGenericArguments();
                // Every type argument must be allowed. The definition must also be one of this
                // product's own types, a listed collection, or a type nested in one. A
                // single-argument type is also allowed if it is the runtime type of
                // EqualityComparer<T>.Default or Comparer<T>.Default. For example,
                // List<Dictionary<string,int>> passes.
                return arguments.All(IsAllowed) && (IsOwn(definition) || Collections.Contains(definition) || Collections.Contains(definition.DeclaringType) ||
                    arguments.Length == 1 && (type == DefaultComparer(typeof(EqualityComparer<>), arguments[0]) || type == DefaultComparer(typeof(Comparer<>), arguments[0])));
            }

            return type.IsPrimitive || type.IsEnum || Values.Contains(type) || typeof(Exception).IsAssignableFrom(type) || IsOwn(type);
        }

        static bool IsOwn(Type type)
        {
            var own = typeof(Transformation).Assembly;
            // A type counts as the product's own if it is defined in this assembly or in any
            // assembly that references this one by simple name.
            return type.Assembly == own || type.Assembly.GetReferencedAssemblies().Any(name => name.Name == own.GetName().Name);
        }

        static Type DefaultComparer(Type comparer, Type argument)
        {
            // Reads the static Default property and returns its runtime class, which is the
            // specialized comparer type that serialized dictionaries and sorted lists can contain.
            return comparer.MakeGenericType(argument).GetProperty("Default").GetValue(null).GetType();
        }
    }
}
