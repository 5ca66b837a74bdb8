/*
 * Wraps BouncyCastle AES in CBC mode with PKCS padding for one-shot encryption and decryption of
 * byte arrays. It also defines a plain holder for a cardholder name and three track strings. Data
 * encrypted with a key and IV decrypts only with that same pair.
 */
namespace FirstFloor.ModernUI.App.Tools.SecurityManager
{
  public class AESServer
  {

    /// <summary>
    /// The key length picks the AES size (16, 24 or 32 bytes), and the IV must be 16 bytes. Padding
    /// always adds 1 to 16 bytes, so 20 bytes of input give 32.
    /// </summary>
    public static byte[] aes256cbcEncrypt(byte[] data, byte[] key, byte[] iv)
    {
      var cipherParams = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV
                 (Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter("AES", key), iv);

      var cipher = Org.BouncyCastle.Security.CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");
      cipher.Init(true, cipherParams);
      return cipher.DoFinal(data);
    }

    /// <summary>
    /// The input must be a whole number of 16-byte blocks. A wrong key or IV usually shows up as a
    /// padding error thrown by DoFinal.
    /// </summary>
    public static byte[] aes256cbcDecrypt(byte[] data, byte[] key, byte[] iv)
    {
      var cipherParams = new Org.BouncyCastle.Crypto.Parameters.ParametersWithIV
                 (Org.BouncyCastle.Security.ParameterUtilities.CreateKeyParameter("AES", key), iv);

      var cipher = Org.BouncyCastle.Security.CipherUtilities.GetCipher("AES/CBC/PKCS5Padding");
      cipher.Init(false, cipherParams);
      return cipher.DoFinal(data);
    }
  }

  public class DecryptedData
  {
    public string cardholderName = "";
    public string track1 = "";
    public string track2 = "";
    public string track3 = "";

    /// <summary>
    /// The constructor overwrites all four empty-string defaults with whatever is passed, including
    /// null.
    /// </summary>
    public DecryptedData(string cardholderName, string track1, string track2, string track3)
    {
      this.cardholderName = cardholderName;
      this.track1 = track1;
      this.track2 = track2;
      this.track3 = track3;
    }
  }
}
