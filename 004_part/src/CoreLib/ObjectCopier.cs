namespace CoreLib
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// Deep copies of serializable objects.
    /// </summary>
    public static class ObjectCopier
    {
        /// <summary>
        /// Returns a deep copy of the object graph, made by binary serialization.
        /// </summary>
        public static T Clone<T>(T source)
        {
            if (ReferenceEquals(source, null))
                return default(T);

            if (!source.GetType().IsSerializable)
                throw new ArgumentException("The type must be serializable.", nameof(source));

            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
