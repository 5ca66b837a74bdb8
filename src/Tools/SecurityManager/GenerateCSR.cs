/*
 * Issues TLS server certificates from a bundled certificate authority and writes them to PKCS#12
 * files. It also has helpers that load certificates and RSA private keys from PEM or DER, and that
 * convert epoch milliseconds. AddCertToKeyStore drives the main path: it makes a fresh RSA pair,
 * and buildChain wraps its public key in a PKCS#10 request. buildChain then rebuilds the CA
 * private key from embedded resources, signs a leaf certificate for the subject, and returns leaf
 * then CA; these are saved with the new private key. buildChain also leaves the CA key in the
 * static rootPrivateKey. Other helpers read ca.pem and ca_private.der from the working directory.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Asn1;
using System.Text;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;
using FirstFloor.ModernUI.App.Properties;
using System.Security.Cryptography;

using Org.BouncyCastle.OpenSsl;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace FirstFloor.ModernUI.App.Tools.SecurityManager {
  public class GenerateCSR {


    /// <summary>
    /// The public half goes into the certification request and the private half into the PKCS#12
    /// store.
    /// </summary>
    private static AsymmetricCipherKeyPair generateRSAKeyPair() {
      RsaKeyPairGenerator rsaKeyPairGenerator = new RsaKeyPairGenerator();
      // Each call makes a new 2048-bit RSA pair.
      KeyGenerationParameters kgp = new KeyGenerationParameters(new SecureRandom(), 2048);
      rsaKeyPairGenerator.Init(kgp);
      AsymmetricCipherKeyPair keys = rsaKeyPairGenerator.GenerateKeyPair();
      AsymmetricKeyParameter publicKey = keys.Public;
      AsymmetricKeyParameter privateKey = keys.Private;
      return keys;
    }


    /// <summary>
    /// Relative names, resolved against the current working directory by GetX509Certificate2.
    /// </summary>
    private static string _caPem = "ca.pem";
    private static string _caPrivateDer = "ca_private.der";
    public static string BbbposObdatorPfx = "lorbetix_obdator";

    private static Pkcs10CertificationRequest generateRequest(AsymmetricCipherKeyPair pair, string CN) {



      return new Pkcs10CertificationRequest("SHA256withRSA", new X509Name(CN), pair.Public, null, pair.Private);
    }

    /// <summary>
    /// Null until buildChain runs. Each buildChain call replaces it with the CA key rebuilt from
    /// resources.
    /// </summary>
    public static Org.BouncyCastle.Crypto.AsymmetricKeyParameter rootPrivateKey = null;

    /// <summary>
    /// Takes either a file path or the PEM text itself, since a string that names no existing file
    /// is parsed directly. Returns null unless the first PEM object is a key pair, such as a
    /// traditional RSA private key block.
    /// </summary>
    public static RsaPrivateCrtKeyParameters GetPrivateKey(string pemFile)
    {
      if (string.IsNullOrEmpty(pemFile))
        throw new ArgumentNullException("pemFile");
      var fileText = System.IO.File.Exists(pemFile) ? System.IO.File.ReadAllText(pemFile) : pemFile;
      var filereader = new StringReader(fileText);
      var reader = new PemReader(filereader);
      RsaPrivateCrtKeyParameters key = null;
      var pemObject = reader.ReadObject();
      if (pemObject is AsymmetricCipherKeyPair)
        key = (RsaPrivateCrtKeyParameters)((AsymmetricCipherKeyPair)pemObject).Private;
      return key;
    }


    /// <summary>
    /// A leading 0x30 byte is the DER SEQUENCE tag, so the file is passed as binary; anything else
    /// is treated as PEM text. A single Read call fills the buffer, and an empty file fails at
    /// data[0].
    /// </summary>
    private static X509Certificate2 LoadCertificateFile(string filename)
    {
      using (System.IO.FileStream fs = System.IO.File.OpenRead(filename))
      {
        byte[] data = new byte[fs.Length];
        byte[] certificateBytes = data;
        fs.Read(data, 0, data.Length);
        if (data[0] != 0x30)
        {
          certificateBytes = GetPem("CERTIFICATE", data);
        }
        return new X509Certificate2(certificateBytes);
      }
    }

    /// <summary>
    /// Decodes only the text between the first BEGIN line of the given type and the END line after
    /// it. Base64 decoding skips the line breaks inside it.
    /// </summary>
    private static byte[] GetPem(string type, byte[] data)
    {
      string pem = UTF8Encoding.UTF8.GetString(data);
      string header = String.Format("-----BEGIN {0}-----", type);
      string footer = String.Format("-----END {0}-----", type);
      int start = pem.IndexOf(header) + header.Length;
      int end = pem.IndexOf(footer, start);
      return Convert.FromBase64String(pem.Substring(start, (end - start)));
    }



    /// <summary>
    /// Reads one DER INTEGER header and returns its content length minus any leading zero bytes.
    /// The stream is left at the first non-zero content byte. Returns 0 without rewinding if the
    /// tag byte is not 0x02.
    /// </summary>
    private static int GetIntegerSize(System.IO.BinaryReader binr)
    {
      byte bt = 0;
      byte lowbyte = 0x00;
      byte highbyte = 0x00;
      int count = 0;

      bt = binr.ReadByte();
      if (bt != 0x02) return 0;

      bt = binr.ReadByte();

      // 0x81 means one length byte follows and 0x82 means two, big-endian. A byte below 0x80 is
      // the length itself.
      if (bt == 0x81) count = binr.ReadByte();
      else
          if (bt == 0x82)
      {
        highbyte = binr.ReadByte();
        lowbyte = binr.ReadByte();
        // Bytes are placed low first for the little-endian BitConverter, so 82 01 01 gives 257.
        byte[] modint = {lowbyte, highbyte, 0x00, 0x00 };
        count = BitConverter.ToInt32(modint, 0);
      }
      else
      {
        count = bt;
      }

      // Each leading zero pad byte shortens the count, e.g. a 257-byte modulus with one 00 pad
      // becomes 256. The seek undoes the read that found the non-zero byte, so the stream must be
      // seekable.
      while (binr.ReadByte() == 0x00)
      {
        count -= 1;
      }
      binr.BaseStream.Seek(-1, System.IO.SeekOrigin.Current);
      return count;
    }

    /// <summary>
    /// Reads ca_private.der from the current working directory. The XML includes every private
    /// parameter; null if the key does not decode.
    /// </summary>
    public static string PrivateKeyDecXml()
    {
      var privatekey = DecodeRsaPrivateKey("ca_private.der");
      return privatekey?.ToXmlString(true);
    }


    /// <summary>
    /// Parses a PKCS#1 RSAPrivateKey in DER: an outer SEQUENCE, a version INTEGER 0, then eight
    /// INTEGERs. They come in fixed order: modulus, public exponent, private exponent, p, q, dp, dq
    /// and q inverse. Returns null on any unexpected header or any exception, including one from
    /// ImportParameters. The reader and its file are closed either way.
    /// </summary>
    public static RSACryptoServiceProvider DecodeRsaPrivateKey(string filePath){
      byte[] MODULUS,
      E,
      D,
      P,
      Q,
      DP,
      DQ,
      IQ;
      var fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
      System.IO.BinaryReader binr = new System.IO.BinaryReader(fs);
      try
      {
        //------ read the outer most SEQUENCE ------
        ushort twobytes = binr.ReadUInt16();
        // Little-endian read, so bytes 30 81 arrive as 0x8130. Only the 0x81 and 0x82 length forms
        // continue.
        if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
          binr.ReadByte(); //advance 1 byte
        else
          if (twobytes == 0x8230)
          binr.ReadInt16(); //advance 2 bytes
        else
          return null;

        // Bytes 02 01 read little-endian: an INTEGER of length one holding the version.
        twobytes = binr.ReadUInt16();
        if (twobytes != 0x0102)
          return null;

        // Version 0 is the two-prime form; any other value stops parsing.
        byte bt = binr.ReadByte();
        if (bt != 0x00)
          return null;
        int elementsize;

        //------ read the next bytes, which should be the RSA parameters
        elementsize = GetIntegerSize(binr);
        MODULUS = binr.ReadBytes(elementsize);

        elementsize = GetIntegerSize(binr);
        E = binr.ReadBytes(elementsize);

        elementsize = GetIntegerSize(binr);
        D = binr.ReadBytes(elementsize);

        elementsize = GetIntegerSize(binr);
        P = binr.ReadBytes(elementsize);

        elementsize = GetIntegerSize(binr);
        Q = binr.ReadBytes(elementsize);

        elementsize = GetIntegerSize(binr);
        DP = binr.ReadBytes(elementsize);

        elementsize = GetIntegerSize(binr);
        DQ = binr.ReadBytes(elementsize);

        elementsize = GetIntegerSize(binr);
        IQ = binr.ReadBytes(elementsize);

        RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
    RSAParameters RSAparams = new RSAParameters()
    {
        Modulus = MODULUS,
        Exponent = E,
        D = D,
        P = P,
        Q = Q,
        DP = DP,
        DQ = DQ,
        InverseQ = IQ
    };
        RSA.ImportParameters(RSAparams);


        return RSA;




      }
      catch (Exception ex)
      {
        Console.WriteLine(ex.Message + ex.StackTrace);
        return null;
      }
      finally
      {
        binr.Close();
      }
    }

    /// <summary>
    /// Single throws unless exactly one manifest resource name ends with the given name, compared
    /// case-insensitively.
    /// </summary>
    protected static byte[] GetDataFromResource(string sResourceFileName)
    {
      // Determine path
      var assembly = Assembly.GetExecutingAssembly();
      string resourcePath = assembly.GetManifestResourceNames()
          .Single(str => str.EndsWith(sResourceFileName, StringComparison.InvariantCultureIgnoreCase));

      using (System.IO.Stream stream = assembly.GetManifestResourceStream(resourcePath))
      using (var memoryStream = new System.IO.MemoryStream((int)stream.Length))
      {
        stream.CopyTo(memoryStream);
        return memoryStream.ToArray();
      }
    }


    /// <summary>
    /// Both files come from the working directory. The DER key is loaded through LoadPrivateKeyDER
    /// and attached as the certificate's private key, and PersistKeyInCsp false keeps it out of a
    /// persisted key container.
    /// </summary>
    public static X509Certificate2 GetX509Certificate2() {

      var certificate = new X509Certificate2(_caPem);
      var keyStream = new FileInfo(_caPrivateDer).OpenRead();
      byte[] data = new byte[keyStream.Length];
      keyStream.Read(data, 0, Convert.ToInt32(keyStream.Length));
      keyStream.Close();
      RSACryptoServiceProvider privateRSA = new RSACryptoServiceProvider();
      privateRSA.PersistKeyInCsp = false;
      privateRSA.LoadPrivateKeyDER(data);
      var wired = privateRSA.ToXmlString(true);
      certificate.PrivateKey = privateRSA;

      return certificate;
    }


    /// <summary>
    /// Treats d as milliseconds since 1970-01-01 and returns local time. The epoch is shifted by
    /// the local offset first, so in UTC+8 a value of 0 gives 08:00 on that day.
    /// </summary>
    public static DateTime ConvertIntDateTime(double d)
    {
      var currentTime = new DateTime();
      TimeZone zone = TimeZone.CurrentTimeZone;
      var localTimeFromUtc = zone.ToLocalTime(new DateTime(1970, 1, 1));
      return localTimeFromUtc.AddMilliseconds(d);
    }

    /// <summary>
    /// Inverse of ConvertIntDateTime for a local time. There are 10,000 ticks in a millisecond, so
    /// one second after the local epoch gives 1000.
    /// </summary>
    public static long ConvertDateTimeInt(DateTime time)
    {
      DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
      return (time.Ticks - startTime.Ticks) / 10000;
    }

    /// <summary>
    /// Returns the leaf certificate first and the CA certificate second, and AddCertToKeyStore
    /// indexes the array in that order.
    /// </summary>
    private static X509Certificate[] buildChain(AsymmetricCipherKeyPair pair, string CN){



      X509Certificate rootCertificate = null;
      Pkcs10CertificationRequest csr = generateRequest(pair, CN);

      //load root certificate into CertificateEntry
      var caCertificateBytes = Resources.ca;
      var parser = new X509CertificateParser();
      X509ContentType contentType = X509ContentType.Cert;
      var caCertificate = new X509Certificate2(caCertificateBytes);
      // The embedded CA certificate is exported from the .NET type and parsed again, so
      // BouncyCastle can read its subject and build the authority key identifier.
      rootCertificate = parser.ReadCertificate(caCertificate.Export(contentType));

      //Load the root authority private key
      var caPrivateKeyBytes = Resources.ca_private;
      string rsaPrivateKey;
      // The CA key passes through RSACryptoServiceProvider only to get its full parameters as XML.
      using (RSACryptoServiceProvider rsaprivkey = new RSACryptoServiceProvider())
      {
        rsaprivkey.PersistKeyInCsp = false;
        rsaprivkey.LoadPrivateKeyDER(caPrivateKeyBytes);
        rsaPrivateKey = rsaprivkey.ToXmlString(true);
      }



      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.LoadXml(rsaPrivateKey);

      // Each XML element is Base64 of a big-endian number, and sign 1 makes it a non-negative
      // BigInteger.
      var modulus = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("Modulus")[0].InnerText));
      var exponent = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("Exponent")[0].InnerText));
      var dValue = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("D")[0].InnerText));
      var p = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("P")[0].InnerText));
      var q = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("Q")[0].InnerText));
      var dp = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("DP")[0].InnerText));
      var dq = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("DQ")[0].InnerText));
      var qInv = new BigInteger(1, Convert.FromBase64String(xmlDoc.DocumentElement.GetElementsByTagName("InverseQ")[0].InnerText));

      // Round-trips through PrivateKeyInfo DER to get a key object the certificate generator
      // accepts.
      rootPrivateKey = PrivateKeyFactory.CreateKey(PrivateKeyInfoFactory.CreatePrivateKeyInfo(new RsaPrivateCrtKeyParameters(modulus, exponent, dValue, p, q, dp, dq, qInv)).ToAsn1Object().GetDerEncoded());

      // sign with root authority 



      X509V3CertificateGenerator certGenerator = new X509V3CertificateGenerator();
      // The serial is the current local tick count.
      certGenerator.SetSerialNumber(new BigInteger(DateTime.Now.Ticks.ToString()));
      certGenerator.SetIssuerDN(rootCertificate.SubjectDN);




      // Validity starts 1,000,000,000 ms (about 11.6 days) before now, expressed in local time,
      // and ends ten years after that start.
      var validityStart = ConvertIntDateTime((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - 1000000000);
      var validityEnd = validityStart.AddYears(10);


      certGenerator.SetNotBefore(validityStart);
      certGenerator.SetNotAfter(validityEnd);
      certGenerator.SetSubjectDN(csr.GetCertificationRequestInfo().Subject);
      certGenerator.SetPublicKey(csr.GetPublicKey());
      certGenerator.SetSignatureAlgorithm("SHA256WithRSAEncryption");
      certGenerator.AddExtension(X509Extensions.AuthorityKeyIdentifier,
          false, new AuthorityKeyIdentifierStructure(rootCertificate));
      // Marks the leaf as a non-CA certificate limited to digital signatures, key encipherment and
      // TLS server authentication, with all three extensions critical.
      certGenerator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(cA: false));
      certGenerator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
      certGenerator.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.IdKPServerAuth));
      // The subject alternative name is the CN with its "CN=" prefix removed, read as an IP
      // address. CN must therefore be "CN=" followed by an IP literal.
      certGenerator.AddExtension(X509Extensions.SubjectAlternativeName, false, new GeneralNames(new GeneralName(GeneralName.IPAddress, CN.Replace("CN=", ""))));

      // Signed with the CA key just rebuilt, whose certificate supplied the issuer name above.
      var leafCertificate = certGenerator.Generate(rootPrivateKey);

      return new X509Certificate[] { leafCertificate, rootCertificate };

    }

    /// <summary>
    /// Writes a new PKCS#12 file holding a freshly generated private key and its leaf-plus-CA
    /// chain, protected by the password. Every call creates a new key pair and a new certificate.
    /// </summary>
    public static void AddCertToKeyStore(
          char[] password,
          string CN,
          string pfxFileName)
    {
      AsymmetricCipherKeyPair keypair = generateRSAKeyPair();

      X509Certificate[] chain = buildChain(keypair, CN);


      Pkcs12Store store = new Pkcs12StoreBuilder().Build();

      X509CertificateEntry clientCertificateEntry = new X509CertificateEntry(chain[0]);
      X509CertificateEntry rootCertificateEntry = new X509CertificateEntry(chain[1]);
      // The CA certificate and the key entry are stored under the same alias, and the key entry's
      // chain lists the leaf first.
      store.SetCertificateEntry("CA's Primary Certificate", rootCertificateEntry);

      X509CertificateEntry[] chainEntries;

      chainEntries = new X509CertificateEntry[]{
                            clientCertificateEntry,
                            rootCertificateEntry
                        };

      store.SetKeyEntry(
          "CA's Primary Certificate",
          new AsymmetricKeyEntry(keypair.Private),
          chainEntries);



      // File.Create overwrites any existing file of that name.
      var stream = File.Create(pfxFileName);

      store.Save(stream, password, new SecureRandom());
      stream.Close();



    }
  }
}
