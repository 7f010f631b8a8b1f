using System.Security.Cryptography;

namespace GalroRo.Interior.Settings
{
    //*****************************************************************
    // Class Declarations
    //*****************************************************************
    public static class StringExtensions
    {
        private const string InitVector= "<salt-prefix>";
        private const string StartOfText= "<salt-suffix>";

        public static string Encrypt( this string strEncrypt, string strKey )
        {
            byte[] m_abContainer, m_abIVector, m_abEncrypted, m_abToEncrypt;
            MD5 m_md5= new MD5CryptoServiceProvider();
            TripleDESCryptoServiceProvider m_tdes= new TripleDESCryptoServiceProvider();


            m_abContainer = m_md5.ComputeHash( System.Text.Encoding.ASCII.GetBytes( InitVector + strKey + StartOfText ) );
            m_abIVector = m_md5.ComputeHash( System.Text.Encoding.ASCII.GetBytes( strKey ) );
            m_abToEncrypt = System.Text.Encoding.UTF8.GetBytes( strEncrypt );
            try
            {
                ICryptoTransform ictEncrypt= m_tdes.CreateEncryptor( m_abContainer, m_abIVector );
                m_abEncrypted = ictEncrypt.TransformFinalBlock( m_abToEncrypt, 0, m_abToEncrypt.Length );

                return System.Convert.ToBase64String( m_abEncrypted );
            }
            catch( System.Exception )
            {
                return string.Empty;
            }
        }

        public static string Decrypt( this string strDecrypt, string strKey )
        {
            byte[] m_abContainer, m_abIVector, m_abDecrypt, m_abEncrypted;
            MD5 m_md5;
            TripleDESCryptoServiceProvider m_tdes;

            if( !string.IsNullOrEmpty( strKey ) && !string.IsNullOrEmpty( strDecrypt ) )
            {
                m_md5 = new MD5CryptoServiceProvider();
                m_tdes = new TripleDESCryptoServiceProvider();

                m_abContainer = m_md5.ComputeHash( System.Text.Encoding.ASCII.GetBytes( InitVector + strKey + StartOfText ) );
                m_abIVector = m_md5.ComputeHash( System.Text.Encoding.ASCII.GetBytes( strKey ) );
                try
                {
                    m_abEncrypted = System.Convert.FromBase64String( strDecrypt );
                    ICryptoTransform ictDecrypt= m_tdes.CreateDecryptor( m_abContainer, m_abIVector );
                    m_abDecrypt = ictDecrypt.TransformFinalBlock( m_abEncrypted, 0, m_abEncrypted.Length );

                    return System.Text.Encoding.UTF8.GetString( m_abDecrypt );
                }
                catch( System.Exception )
                {
                }
            }

            return string.Empty;
        }
    } // class StringExtensions
} // namespace GalroRo.Interior.Settings
