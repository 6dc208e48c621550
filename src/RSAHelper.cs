/*
 * Encrypts and decrypts bytes and files with RSA, either as plain PKCS#1 v1.5 blocks or in a
 * hybrid form. In the hybrid form a random AES key and IV are RSA-encrypted and the payload is
 * AES-encrypted. The plain methods cut input into chunks of KeySize/8 - 11 bytes and concatenate
 * the fixed-size ciphertext blocks; decryption walks those blocks at the full KeySize/8.
 * DecryptDataUnion falls back to plain block decryption when the hybrid prefix yields no key and
 * IV. A null or empty key argument selects _publicKey or _privateKey.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Nova.SampleFrameWork.Utilities;

namespace PDLayer.Security
{
    public class RSAHelper
    {
        #region RSA的密钥产生  
        /// <summary>
        /// Key XML the encryption methods load whenever their publicKey argument is null or empty.
        /// </summary>
        private static string _publicKey = @"<RSAKeyValue><Modulus>nwbjN1znmyL2KyOIrRy/PbWZpTi+oekJIoGNc6jHCl0JNZLFHNs70fyf7y44BH8L8MBkSm5sSwCZfLm5nAsDNOmuEV5Uab5DuWYSE4R2Z3NkKexJJ4bnmXEZYXPMzTbXIpyvU2y9YVrz1BjjRPeHsb6daVdrBgjs4+2b/ok9myM=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// Key XML the decryption methods load whenever their privateKey argument is null or empty;
        /// default encryption is only reversible when it pairs with _publicKey.
        /// </summary>
        private static string _privateKey = @"RSA_PRIVATE_KEY_XML_PLACEHOLDER";

        #endregion

        #region RSA的加密解密

        /// <summary>
        /// RSA对二进制字节进行加密，不加盐值
        /// </summary>
        /// <param name="data"></param>
        /// <param name="desData"></param>
        /// <param name="publicKey">指定要导入的公钥</param>
        /// <returns></returns>
        public static Boolean EncryptData(byte[] data, out byte[] desData, string publicKey = null)
        {
            using RSACryptoServiceProvider r = new RSACryptoServiceProvider();
            if (string.IsNullOrEmpty(publicKey))
            {
                r.FromXmlString(_publicKey);
            }
            else
            {
                r.FromXmlString(publicKey);
            }
            // PKCS#1 v1.5 padding uses 11 bytes per block. With a 2048-bit key a chunk holds 245
            // bytes, so a 600-byte input splits into 245, 245 and 110 bytes. That gives three
            // 256-byte ciphertext blocks, 768 bytes in all.
            int bufferSize = (r.KeySize / 8) - 11;//for PKCS#1 v1.5 padding
            desData = null;
            MemoryStream sourceStream = new MemoryStream(data);
            MemoryStream encryptStream = new MemoryStream();
            try
            {
                int inputLen = (int)sourceStream.Length;
                byte[] dataBytes = new byte[bufferSize];
                while (inputLen > 0)
                {
                    byte[] temp;
                    if (inputLen > bufferSize)
                    {
                        sourceStream.Read(dataBytes, 0, bufferSize);
                        temp = r.Encrypt(dataBytes, false);
                        encryptStream.Write(temp, 0, temp.Length);
                        inputLen -= bufferSize;
                    }
                    else
                    {
                        dataBytes = new byte[inputLen];
                        sourceStream.Read(dataBytes, 0, inputLen);
                        temp = r.Encrypt(dataBytes, false);
                        encryptStream.Write(temp, 0, temp.Length);
                        inputLen = 0;
                    }
                }
                desData = encryptStream.ToArray();
                return true;
            }
            catch (Exception)
            {
                // Any RSA or stream error is reported as false with desData left null.
                return false;
            }
            finally
            {
                sourceStream.Close();
                encryptStream.Close();
            }
        }

        /// <summary>
        /// 联合 AES RSA 对byte[]数据进行加密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="desData"></param>
        /// <param name="publicKey">指定要导入的公钥</param>
        /// <returns></returns>
        public static Boolean EncryptDataUnion(byte[] data, out byte[] desData, string publicKey = null)
        {
            // Aes.Create generates a random key and IV for this call, so each encryption uses a
            // new AES key; at the default sizes these are 32 and 16 bytes.
            using (Aes aes = Aes.Create())
            {
                desData = null;
                Byte[] aeskey = aes.Key;
                Byte[] aesiv = aes.IV;
                // Key and IV are joined key first into one buffer so that a single RSA block
                // carries both; DecryptDataUnion splits them apart at the AES key length.
                byte[] tempsource = new byte[aeskey.Length + aesiv.Length];
                Array.Copy(aeskey, tempsource, aeskey.Length);
                Array.Copy(aesiv, 0, tempsource, aeskey.Length, aesiv.Length);
                byte[] enkey;
                Boolean issecurity = EncryptData(tempsource, out enkey, publicKey);
                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                if (issecurity)
                {
                    // The encrypted key length is written first as a four-byte integer in the
                    // machine's byte order. With a 2048-bit RSA key the length is 256, so the AES
                    // ciphertext starts at byte 260.
                    byte[] keylength = BitConverter.GetBytes(enkey.Length);

                    MemoryStream desms = new MemoryStream();
                    desms.Write(keylength, 0, keylength.Length);
                    desms.Write(enkey, 0, enkey.Length);

                    // CryptoStream appends AES output after the header already in desms.
                    // FlushFinalBlock writes the padded last block, so with the default PKCS7
                    // padding 100 data bytes become 112.
                    CryptoStream cs = new CryptoStream(desms, encryptor, CryptoStreamMode.Write);
                    try
                    {
                        cs.Write(data, 0, data.Length);
                        cs.FlushFinalBlock();
                        desData = desms.ToArray();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                    finally
                    {
                        cs.Close();
                        desms.Close();
                    }

                }
                // Reached when the RSA step fails, so neither header nor payload is produced.
                return false;
            }
        }

        /// <summary>
        /// RSA对文件进行加密
        /// </summary>
        /// <param name="sSorFilePath"></param>
        /// <param name="sDesFilePath"></param>
        /// <param name="publicKey">指定要导入的公钥</param>
        /// <returns></returns>
        public static Boolean EncryptFile(string sSorFilePath, string sDesFilePath, string publicKey = null)
        {

            using RSACryptoServiceProvider r = new RSACryptoServiceProvider();
            // The key XML is loaded before the file checks and outside the try, so malformed XML
            // raises an exception to the caller instead of returning false.
            if (string.IsNullOrEmpty(publicKey))
            {
                r.FromXmlString(_publicKey);
            }
            else
            {
                r.FromXmlString(publicKey);
            }
            // The source must exist and differ from the destination by exact string comparison
            // before any file is opened. The destination is opened with FileMode.Create, which
            // truncates it.
            if (!File.Exists(sSorFilePath))
            {


                return false;
            }


            if (sSorFilePath == sDesFilePath)
            {
                return false;
            }

            FileStream sourceStream = null;
            FileStream encryptStream = null;

            int bufferSize = (r.KeySize / 8) - 11;//for PKCS#1 v1.5 padding

            try
            {
                sourceStream = new FileStream(sSorFilePath, FileMode.Open, FileAccess.Read);
                encryptStream = new FileStream(sDesFilePath, FileMode.Create, FileAccess.Write);
                int inputLen = (int)sourceStream.Length;
                byte[] dataBytes = new byte[bufferSize];
                while (inputLen > 0)
                {
                    byte[] temp;
                    if (inputLen > bufferSize)
                    {
                        sourceStream.Read(dataBytes, 0, bufferSize);
                        temp = r.Encrypt(dataBytes, false);
                        encryptStream.Write(temp, 0, temp.Length);
                        inputLen -= bufferSize;
                    }
                    else
                    {
                        dataBytes = new byte[inputLen];
                        sourceStream.Read(dataBytes, 0, inputLen);
                        temp = r.Encrypt(dataBytes, false);
                        encryptStream.Write(temp, 0, temp.Length);
                        inputLen = 0;

                    }
                }

                if (sourceStream != null)
                { sourceStream.Close(); }
                if (encryptStream != null)
                {
                    encryptStream.Close();
                }
                return true;
            }
            catch (Exception )
            {

                if (sourceStream != null)
                { sourceStream.Close(); }
                if (encryptStream != null)
                {
                    encryptStream.Close();
                }
                return false;
            }

        }

        /// <summary>
        /// 联合 AES RSA对文件进行加密
        /// </summary>
        /// <param name="sSorFilePath"></param>
        /// <param name="sDesFilePath"></param>
        /// <param name="publicKey">指定要导入的公钥</param>
        /// <returns></returns>
        public static Boolean EncryptFileUnion(string sSorFilePath, string sDesFilePath, string publicKey = null)
        {

            using RSACryptoServiceProvider r = new RSACryptoServiceProvider();
            if (string.IsNullOrEmpty(publicKey))
            {
                r.FromXmlString(_publicKey);
            }
            else
            {
                r.FromXmlString(publicKey);
            }
            if (!File.Exists(sSorFilePath))
            {
                return false;
            }

            if (sSorFilePath == sDesFilePath)
            {
                return false;
            }

            try
            {
                byte[] desbytes;
                // The whole file is read into memory and encrypted by EncryptDataUnion. The
                // destination is written only when that call succeeds and returns bytes.
                if (EncryptDataUnion(System.IO.File.ReadAllBytes(sSorFilePath), out desbytes, publicKey) && desbytes != null)
                {
                    System.IO.File.WriteAllBytes(sDesFilePath, desbytes);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }


        /// <summary>
        /// RSA对byte[]数据进行解密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="desData">返回解密后的数据</param>
        /// <param name="privateKey">指定 进行解密的 私钥</param>
        /// <returns></returns>
        public static Boolean DecryptData(byte[] data, out byte[] desData, string privateKey = null)
        {
            using RSACryptoServiceProvider r = new RSACryptoServiceProvider();
            if (string.IsNullOrEmpty(privateKey))
            {
                r.FromXmlString(_privateKey);
            }
            else
            {
                r.FromXmlString(privateKey);
            }
            // Each RSA ciphertext block is exactly KeySize/8 bytes, so decryption reads whole
            // blocks: under a 2048-bit key a 768-byte input is three 256-byte blocks.
            int bufferSize = r.KeySize / 8;

            MemoryStream encryptStream = new MemoryStream(data);
            MemoryStream sourceStream = new MemoryStream();
            desData = null;
            try
            {
                int inputLen = (int)encryptStream.Length;
                byte[] dataBytes = new byte[bufferSize];
                byte[] temp;
                while (inputLen > 0)
                {
                    if (inputLen > bufferSize)
                    {
                        encryptStream.Read(dataBytes, 0, bufferSize);
                        temp = r.Decrypt(dataBytes, false);
                        sourceStream.Write(temp, 0, temp.Length);
                        inputLen -= bufferSize;
                    }
                    else
                    {
                        dataBytes = new byte[inputLen];
                        encryptStream.Read(dataBytes, 0, inputLen);
                        temp = r.Decrypt(dataBytes, false);
                        sourceStream.Write(temp, 0, temp.Length);
                        inputLen = 0;
                    }
                }
                desData = sourceStream.ToArray();
                return true;
            }

            catch (Exception )
            {
                // A wrong key or a damaged block makes Decrypt throw, which is reported as false
                // with desData null.
                return false;
            }
            finally
            {
                encryptStream.Close();
                sourceStream.Close();
            }


        }


        /// <summary>  
        /// 联合 AES RSA对Byte[]数据块解密  
        /// </summary>  
        /// <param name="data"></param>  
        /// <param name="desData"></param>  
        /// <param name="privateKey">指定 进行解密的 私钥</param>
        /// <returns></returns>  
        public static Boolean DecryptDataUnion(byte[] data, out byte[] desData, string privateKey = null)
        {
            using (Aes aes = Aes.Create())
            {
                desData = null;
                //解密的二进制的 开始位置，解密key的长度，结束位置
                int start, len, end;
                // At least five bytes are required: four for the length prefix and at least one
                // more.
                if (data.Length <= sizeof(int))
                {
                    return false;
                }
                // Reads the length written by EncryptDataUnion. For a 2048-bit RSA key the value
                // is 256, so the key block spans bytes 4 to 259 and the AES data starts at byte
                // 260.
                len = BitConverter.ToInt32(data, 0);//解密密钥的长度 
                start = sizeof(int);
                end = start + len;
                // A length that is negative or over 16 KB is treated as having no prefix. The
                // first 256 bytes are then taken as the key block, which is the size of one
                // 2048-bit RSA block.
                if (len > 16 * 1024 || len < 0)
                {
                    len = 256;
                    end = 256;
                    start = 0;
                }
                // At least one byte must follow the key block, otherwise there is no AES payload
                // to decrypt.
                if (data.Length <= end)
                {
                    return false;
                }
                byte[] keybytes = new byte[len];
                byte[] aesKey = new byte[aes.Key.Length];
                byte[] aesIv = new byte[aes.IV.Length];
                Array.Copy(data, start, keybytes, 0, len);
                byte[] decryptKey;
                // A failed RSA decryption leaves decryptKey null, and the test below handles that
                // case.
                DecryptData(keybytes, out decryptKey, privateKey);

                // A result of any length other than key plus IV (48 bytes at default AES sizes)
                // means the data is not in the hybrid layout. The whole input is then decrypted as
                // plain RSA blocks, so output from EncryptData is accepted here too.
                if (decryptKey == null || decryptKey.Length != aes.Key.Length + aes.IV.Length)
                {
                    return DecryptData(data, out desData, privateKey);
                }
                //提取AES密钥的秘钥和IV
                Array.Copy(decryptKey, aesKey, aes.Key.Length);
                Array.Copy(decryptKey, aesKey.Length, aesIv, 0, aesIv.Length);
                aes.Key = aesKey;
                aes.IV = aesIv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                // No exception is caught in this method, so a wrong AES key, bad padding or
                // truncated data raises an exception. DecryptFileUnion catches it;
                // DataFileKeyCode.DecryptData passes it on to its caller.
                using (MemoryStream msDes = new MemoryStream(data, end, data.Length - end))
                {
                    using (CryptoStream cs = new CryptoStream(msDes, decryptor, CryptoStreamMode.Read))
                    {
                        // Padding only adds bytes, so the ciphertext length bounds the plaintext:
                        // 112 ciphertext bytes hold at most 112 plaintext bytes, and 100 remain
                        // once the padding is removed.
                        byte[] plainTextBytes = new byte[msDes.Length];
                        int plainLength = 0, readLength;
                        while ((readLength = cs.Read(plainTextBytes, plainLength, plainTextBytes.Length - plainLength)) > 0)
                        {
                            plainLength += readLength;
                        }
                        byte[] desTemp = new byte[plainLength];//这样截取到原始字节才是我们需要的
                        Array.Copy(plainTextBytes, desTemp, plainLength);
                        desData = desTemp;
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// RSA对文件解密
        /// </summary>
        /// <param name="sSorFilePath"></param>
        /// <param name="sDesFilePath"></param>
        /// <param name="privateKey">指定 进行解密的 私钥</param>
        /// <returns></returns>
        public static Boolean DecryptFile(string sSorFilePath, string sDesFilePath, string privateKey = null)
        {

            using RSACryptoServiceProvider r = new RSACryptoServiceProvider();
            if (string.IsNullOrEmpty(privateKey))
            {
                r.FromXmlString(_privateKey);
            }
            else
            {
                r.FromXmlString(privateKey);
            }
            int bufferSize = r.KeySize / 8;

            // The file is read before the try, so a missing or unreadable source raises an
            // exception rather than returning false.
            byte[] sorbytes = System.IO.File.ReadAllBytes(sSorFilePath);
            // Every decrypted block is shorter than its ciphertext block, so an output buffer the
            // size of the input always fits the result.
            byte[] desbytes = new byte[sorbytes.Length];
            try
            {
                Int32 inputLen = sorbytes.Length;
                Int32 SorStart = 0;
                Int32 desLength = 0;
                byte[] Temp;
                byte[] temp2;
                while (SorStart < inputLen)
                {
                    // SorStart marks the block start, and Slice is given start and end positions.
                    // For 256-byte blocks and a 768-byte file the ranges are 0-256, 256-512 and
                    // 512-768.
                    if (inputLen - SorStart > bufferSize)
                    {
                        Temp = ArrayUtils.Slice(sorbytes, SorStart, SorStart + bufferSize);
                        SorStart += bufferSize;
                    }
                    else
                    {
                        Temp = ArrayUtils.Slice(sorbytes, SorStart, inputLen);
                        SorStart = inputLen;
                    }
                    try
                    {
                        temp2 = r.Decrypt(Temp, false);
                    }
                    catch (Exception)
                    {
                        // A block that fails to decrypt ends the method before anything is
                        // written, so no output file is created.
                        return false;
                    }
                    ArrayUtils.Copy(temp2, temp2.Length, desbytes, desLength);
                    desLength += temp2.Length;
                }
                // Only the first desLength bytes hold plaintext, so only they are written.
                System.IO.File.WriteAllBytes(sDesFilePath, ArrayUtils.Slice(desbytes, 0, desLength));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// 联合 AES RSA对文件解密
        /// </summary>
        /// <param name="sSorFilePath"></param>
        /// <param name="sDesFilePath"></param>
        /// <param name="privateKey">指定 进行解密的 私钥</param>
        /// <returns></returns>
        public static Boolean DecryptFileUnion(string sSorFilePath, string sDesFilePath, string privateKey = null)
        {
            using RSACryptoServiceProvider r = new RSACryptoServiceProvider();
            if (string.IsNullOrEmpty(privateKey))
            {
                r.FromXmlString(_privateKey);
            }
            else
            {
                r.FromXmlString(privateKey);
            }
            byte[] sorbytes = System.IO.File.ReadAllBytes(sSorFilePath);
            byte[] desbytes = null;
            try
            {
                // The file is decrypted in memory by DecryptDataUnion, so both hybrid files and
                // plain RSA block files are accepted; the destination is written only on success.
                if (DecryptDataUnion(sorbytes, out desbytes, privateKey) && desbytes != null)
                {
                    System.IO.File.WriteAllBytes(sDesFilePath, desbytes);
                    return true;
                }
            }
            catch (Exception )
            {
            }
            return false;
        }
        #endregion
    }
}
