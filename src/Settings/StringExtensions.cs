/*
 * Extension methods that turn a string into Base64 TripleDES ciphertext and back, with the key and
 * IV derived from a passphrase. The key is the MD5 hash of the passphrase wrapped in the two salt
 * constants, and the IV is the MD5 hash of the bare passphrase. Cipher mode and padding are left
 * at the provider's defaults. When the cipher step fails, both methods return an empty string
 * instead of throwing.
 */
using System.Security.Cryptography;

namespace GalroRo.Interior.Settings
{
    //*****************************************************************
    // Class Declarations
    //*****************************************************************
    public static class StringExtensions
    {
        private const string SaltPrefix= "<salt-prefix>";
        private const string SaltSuffix= "<salt-suffix>";

        public static string Encrypt( this string strEncrypt, string strKey )
        {
            byte[] abKey, abIVector, abEncrypted, abToEncrypt;
            MD5 md5Hash= new MD5CryptoServiceProvider();
            TripleDESCryptoServiceProvider tdesCipher= new TripleDESCryptoServiceProvider();


            // MD5 yields 16 bytes, which TripleDES accepts as a key. Encrypt and Decrypt must
            // derive bytes in exactly the same way; changing the salts, the text encoding or the
            // hash makes earlier ciphertext unreadable.
            abKey = md5Hash.ComputeHash( System.Text.Encoding.ASCII.GetBytes( SaltPrefix + strKey + SaltSuffix ) );
            abIVector = md5Hash.ComputeHash( System.Text.Encoding.ASCII.GetBytes( strKey ) );
            // The plain text is encoded as UTF-8, matching the GetString call in Decrypt.
            abToEncrypt = System.Text.Encoding.UTF8.GetBytes( strEncrypt );
            try
            {
                ICryptoTransform ictEncrypt= tdesCipher.CreateEncryptor( abKey, abIVector );
                abEncrypted = ictEncrypt.TransformFinalBlock( abToEncrypt, 0, abToEncrypt.Length );

                return System.Convert.ToBase64String( abEncrypted );
            }
            catch( System.Exception )
            {
                // Any exception from creating the encryptor or transforming yields an empty
                // string.
                return string.Empty;
            }
        }

        public static string Decrypt( this string strDecrypt, string strKey )
        {
            byte[] abKey, abIVector, abDecrypted, abEncrypted;
            MD5 md5Hash;
            TripleDESCryptoServiceProvider tdesCipher;

            // A null or empty key or input returns an empty string without attempting decryption.
            if( !string.IsNullOrEmpty( strKey ) && !string.IsNullOrEmpty( strDecrypt ) )
            {
                md5Hash = new MD5CryptoServiceProvider();
                tdesCipher = new TripleDESCryptoServiceProvider();

                abKey = md5Hash.ComputeHash( System.Text.Encoding.ASCII.GetBytes( SaltPrefix + strKey + SaltSuffix ) );
                abIVector = md5Hash.ComputeHash( System.Text.Encoding.ASCII.GetBytes( strKey ) );
                try
                {
                    // Bad Base64, a wrong key or a padding mismatch all throw inside this block.
                    // They fall to the empty catch, so the caller gets an empty string.
                    abEncrypted = System.Convert.FromBase64String( strDecrypt );
                    ICryptoTransform ictDecrypt= tdesCipher.CreateDecryptor( abKey, abIVector );
                    abDecrypted = ictDecrypt.TransformFinalBlock( abEncrypted, 0, abEncrypted.Length );

                    return System.Text.Encoding.UTF8.GetString( abDecrypted );
                }
                catch( System.Exception )
                {
                }
            }

            return string.Empty;
        }
    } // class StringExtensions
} // namespace GalroRo.Interior.Settings
