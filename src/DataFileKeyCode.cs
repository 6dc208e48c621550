/*
 * Wraps RSAHelper's hybrid routines in static methods. Data and files are AES-encrypted under a
 * new key and IV, which are themselves encrypted with an RSA public key; decryption needs the
 * matching private key. Each method reports success as a boolean and hands back bytes through an
 * out parameter or a written file. A null or empty key XML makes RSAHelper use its built-in keys.
 */
using System;
using System.IO;

namespace PDLayer.Security
{
    /// <summary>
    ///  操作数据和文件的加密解密类
    /// </summary>
    public class DataFileKeyCode
    {
        /// <summary>
        /// 对数据进行加密
        /// </summary>
        /// <param name="bySorData">原数据</param>
        /// <param name="byDesData">加密数据</param>
        /// <param name="KeyXml">用于加密的公钥</param>
        public static Boolean EncryptData(byte[] bySorData, out byte[] byDesData, string KeyXml = null)
        {
            // EncryptDataUnion produces a four-byte length, then the RSA-encrypted AES key and IV,
            // then the AES ciphertext; DecryptData below reverses that layout.
            return RSAHelper.EncryptDataUnion(bySorData, out byDesData, KeyXml);
        }

        /// <summary>
        /// 加密文件数据到byte[]
        /// </summary>
        /// <param name="sSorFilePath"></param>
        /// <param name="DesData"></param>
        /// <param name="keyXml">用于加密的公钥</param>
        /// <returns></returns>
        public static Boolean EncryptFiletoData(string sSorFilePath, out byte[] DesData, string keyXml = null)
        {
            FileStream fs = null;
            // The out parameter must be set before any return, so every failure below leaves
            // DesData null.
            DesData = null;
            try
            {
                //读取文件内容到byte[]
                fs = new FileStream(sSorFilePath, FileMode.Open, FileAccess.Read);//打开文件
                byte[] Sordata = new byte[fs.Length];
                fs.Read(Sordata, 0, Sordata.Length);//读取文件
                fs.Close();
                //加密数据byte[]
                if (EncryptData(Sordata, out DesData, keyXml))
                {
                    return true;
                }
                return false;
            }
            catch (Exception )
            {
                // A missing or unreadable file ends here, so file errors come back as false rather
                // than as an exception.
                return false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }

        }

        /// <summary>
        ///  对文件进行加密并写入一个文件中
        /// </summary>
        /// <param name="sSorFilePath">加密文件的原始路径</param>
        /// <param name="sDesFilePath">加密后数据写入的路径</param>
        /// <param name="keyXml">用于加密的公钥</param>
        public static Boolean EncryptFiletoFile(string sSorFilePath, string sDesFilePath, string keyXml = null)
        {
            return RSAHelper.EncryptFileUnion(sSorFilePath, sDesFilePath, keyXml);
        }


        /// <summary>
        /// 对数据进行解密
        /// </summary>
        /// <param name="bySorData">原数据</param>
        /// <param name="byDesData">解密数据</param>
        /// <param name="keyXml">用于解密的私钥</param>
        public static Boolean DecryptData(byte[] bySorData, out byte[] byDesData, string keyXml = null)
        {
            return RSAHelper.DecryptDataUnion(bySorData, out byDesData, keyXml);
        }

        /// <summary>
        ///  对文件进行解密并写入一个文件中
        /// </summary>
        /// <param name="sSorFilePath">加密文件的原始路径</param>
        /// <param name="sDesFilePath">解密后数据写入的路径</param>
        /// <param name="keyXml">用于解密的私钥</param>
        public static Boolean DecryptFiletoFile(string sSorFilePath, string sDesFilePath, string keyXml = null)
        {
            return RSAHelper.DecryptFileUnion(sSorFilePath, sDesFilePath, keyXml);
        }
    }
}
