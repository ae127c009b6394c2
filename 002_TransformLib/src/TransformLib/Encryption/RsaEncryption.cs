/*
 * Performs RSA encryption and decryption with OAEP padding, and SHA1 signing and verification,
 * each with a key given as an XML string. Each call creates and disposes its own provider. The
 * object overloads go through Transformation's binary serializer and its type-restricted
 * deserializer.
 */
namespace TransformLib.Encryption
{
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security.Cryptography;

    public class RsaEncryption
    {
        public static byte[] Encrypt(byte[] data, string encryptionKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(encryptionKey);
                // The true argument selects OAEP padding, so Decrypt must also pass true. RSA also
                // limits how many bytes one call can encrypt, based on the key size.
                return rsa.Encrypt(data, true);
            }
        }

        public static byte[] Encrypt(object input, string encryptionKey)
        {
            return Encrypt(Transformation.Serialize<object>(input), encryptionKey);
        }

	    public static byte[] Decrypt(byte[] data, string encryptionKey)
	    {
		    using (var rsa = new RSACryptoServiceProvider())
		    {
			    rsa.FromXmlString(encryptionKey);
			    return rsa.Decrypt(data, true);
		    }
	    }

	    /// <summary>
	    /// The bytes are deserialized through TransformationBinder, so any type that is not allowed
	    /// throws before the cast. If the result is not a T, the cast throws instead.
	    /// </summary>
	    public static T Decrypt<T>(byte[] data, string encryptionKey)
	    {
		    return (T)Transformation.DeSerialize(Decrypt(data, encryptionKey));
	    }

        public static byte[] SignData(byte[] data, string key)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(key);
                return rsa.SignData(data, "SHA1");
            }
        }

        /// <summary>
        /// Verifying a signature needs only the public part of the key pair that SignData used.
        /// </summary>
        public static bool Verify(byte[] data, byte[] signature, string publicKey)
        {
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(publicKey);
                return rsa.VerifyData(data, "SHA1", signature);
            }
        }
    }
}
