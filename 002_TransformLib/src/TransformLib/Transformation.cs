namespace TransformLib
{
    using System;
    using System.IO;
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
				var binaryFormatter = new BinaryFormatter() { AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };
				memoryStream.Write(objBytes, 0, objBytes.Length);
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
                md5.ComputeHash(fileStream);
                return md5.Hash.ToHex(true);
            }
        }
    }
}
