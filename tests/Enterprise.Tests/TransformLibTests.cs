using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using SHA1 = TransformLib.Encryption.SHA1;
using ICSharpCode.SharpZipLib.Zip;
using ProtoBuf;
using SharedLib.Plugins;
using TransformLib;
using TransformLib.Compression;
using TransformLib.Encryption;
using Xunit;

namespace Enterprise.Tests
{
    public class TransformLibTests
    {
        static readonly byte[] Data = new byte[100000];

        static TransformLibTests()
        {
            new Random(1).NextBytes(Data);
            Array.Clear(Data, 0, 50000); // compressible part
        }

        [Fact]
        public void GzipBufferRoundTrip()
        {
            var compressed = GzipCompression.GzipCompress(Data, 6);
            Assert.True(compressed.Length < Data.Length);
            Assert.Equal(Data, GzipCompression.GzipDecompress(compressed));
        }

        [Fact]
        public void GzipStreamRoundTripWithLengthLimit()
        {
            var compressed = new MemoryStream();
            var size = GzipCompression.GzipCompress(new MemoryStream(Data), compressed, 60000, 9);
            Assert.Equal(compressed.Length, size);

            compressed.Position = 0;
            Stream output = new MemoryStream();
            var read = GzipCompression.GzipDecompress(compressed, ref output, 0, 9);
            Assert.Equal(60000, read);
            Assert.Equal(Data.Take(60000).ToArray(), ((MemoryStream)output).ToArray());

            // any other level copies the given length as it is
            var copy = new MemoryStream();
            Assert.Equal(1000, GzipCompression.GzipCompress(new MemoryStream(Data), copy, 1000));
            Assert.Equal(Data.Take(1000).ToArray(), copy.ToArray());
        }

        [Fact]
        public void ZipTotalContentLength()
        {
            var zip = new MemoryStream();
            using (var writer = new ZipOutputStream(zip) { IsStreamOwner = false })
            {
                foreach (var (name, length) in new[] { ("a.bin", 1234), ("b.bin", 4321) })
                {
                    writer.PutNextEntry(new ZipEntry(name) { Size = length });
                    writer.Write(Data, 0, length);
                    writer.CloseEntry();
                }
            }
            Assert.Equal(5555, GzipCompression.GetTotalContentLength(zip));

            // written to a stream that cannot seek, the sizes follow each entry's data
            var streamed = new UnseekableStream();
            using (var writer = new ZipOutputStream(streamed) { IsStreamOwner = false })
            {
                writer.PutNextEntry(new ZipEntry("a.bin"));
                writer.Write(Data, 0, 1234);
            }
            Assert.Equal(1234, GzipCompression.GetTotalContentLength(new MemoryStream(streamed.ToArray())));
        }

        class UnseekableStream : MemoryStream
        {
            public override bool CanSeek => false;
        }

        [Serializable, ProtoContract]
        public class Payload
        {
            [ProtoMember(1)] public string Name { get; set; }
            [ProtoMember(2)] public int Count { get; set; }
        }

        [Fact]
        public void BinaryAndProtobufRoundTrip()
        {
            var payload = new Payload { Name = "cafe", Count = 7 };

            var binary = Transformation.DeSerialize<Payload>(Transformation.Serialize(payload));
            Assert.Equal(("cafe", 7), (binary.Name, binary.Count));

            var proto = Transformation.ProtoDeserialize<Payload>(Transformation.ProtoSerialize(payload));
            Assert.Equal(("cafe", 7), (proto.Name, proto.Count));
        }

        [Fact]
        public void BinaryReadsOnlyTheProductsTypes()
        {
            var plugins = new List<PluginConfiguration> { new PluginConfiguration { FileName = "Billing.dll" } };
            Assert.Equal("Billing.dll", Transformation.DeSerialize<List<PluginConfiguration>>(Transformation.Serialize(plugins)).Single().FileName);

            Assert.Throws<SerializationException>(() => Transformation.DeSerialize(Transformation.Serialize(new Uri("http://cafe/"))));
        }

        [Fact]
        public void Md5OfKnownInput()
        {
            var abc = System.Text.Encoding.ASCII.GetBytes("abc");
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Transformation.CalculateMD5(abc));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Transformation.CalculateMD5(new MemoryStream(abc)));
            Assert.Equal(16, Transformation.CalculateMD5Bytes(abc).Length);
        }

        [Fact]
        public void RsaEncryptDecryptSignVerify()
        {
            string privateKey, publicKey;
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                privateKey = rsa.ToXmlString(true);
                publicKey = rsa.ToXmlString(false);
            }

            var secret = System.Text.Encoding.UTF8.GetBytes("licence payload");
            Assert.Equal(secret, RsaEncryption.Decrypt(RsaEncryption.Encrypt(secret, publicKey), privateKey));
            Assert.Equal("text", RsaEncryption.Decrypt<string>(RsaEncryption.Encrypt((object)"text", publicKey), privateKey));

            var signature = RsaEncryption.SignData(secret, privateKey);
            Assert.True(RsaEncryption.Verify(secret, signature, publicKey));
            signature[10] ^= 0xFF;
            Assert.False(RsaEncryption.Verify(secret, signature, publicKey));
        }

        [Fact]
        public void Sha1PasswordValidation()
        {
            var hash = SHA1.EncodeStringToBase64("manager");
            Assert.True(SHA1.ValidateString("manager", hash));
            Assert.False(SHA1.ValidateString("Manager", hash));
        }
    }
}
