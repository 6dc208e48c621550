/*
 * Takes one file path, makes a 2048-bit RSA key pair, stores its XML forms in KeySingleton, then
 * encrypts the file to FILE.enc with the public key and decrypts that to FILE.dec with the private
 * key.
 */
using System;
using System.Security.Cryptography;
using PDLayer.Security;

namespace Example
{
    /// <summary>
    ///  生成RSA密钥对，把FILE加密为FILE.enc，再解密为FILE.dec
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: dotnet run --project example -- FILE");
                return 2;
            }
            string file = args[0];
            // The RSA object is disposed at the block's end; only the exported XML strings live
            // on, the second including private parameters.
            using (RSA rsa = RSA.Create(2048))
            {
                KeySingleton.GetInstance().SetPublicKey(rsa.ToXmlString(false));
                KeySingleton.GetInstance().SetPrivateKey(rsa.ToXmlString(true));
            }
            Console.WriteLine("2048-bit RSA key pair kept in KeySingleton");
            Boolean encrypted = DataFileKeyCode.EncryptFiletoFile(file, file + ".enc", KeySingleton.GetInstance().GetPublicKey());
            Console.WriteLine("EncryptFiletoFile " + file + " -> " + file + ".enc: " + encrypted);
            Boolean decrypted = DataFileKeyCode.DecryptFiletoFile(file + ".enc", file + ".dec", KeySingleton.GetInstance().GetPrivateKey());
            Console.WriteLine("DecryptFiletoFile " + file + ".enc -> " + file + ".dec: " + decrypted);
            // Exit code 0 only when both steps returned true, 1 otherwise; 2 marks wrong usage.
            return encrypted && decrypted ? 0 : 1;
        }
    }
}
