/*
 * Keeps one public-key string and one private-key string, reached through a lazily created single
 * instance: callers store keys with the setters and read them back with the getters. Both values
 * sit in static properties, so every caller shares the same pair.
 */
using System;

namespace PDLayer.Security
{
    /// <summary>
    ///  公钥和秘钥的单例（公钥和秘钥分别为一个单例）
    /// </summary>
    public class KeySingleton
    {
        private static KeySingleton instance;

        private KeySingleton() { }

        #region 存储公钥的单例      
        private static readonly Object syncRoot = new Object();
        private static string PublicKey { get; set; }
        #endregion

        #region 存储密钥的单例       
        private static string PrivateKey { get; set; }
        #endregion


        public static KeySingleton GetInstance()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    // Checked again under the lock so that a thread that waited while another
                    // thread created the instance does not create a second one.
                    if (instance == null)
                    {
                        instance = new KeySingleton();
                    }
                }
            }
            return instance;
        }

        public void SetPublicKey(string publicKey)
        {
            PublicKey = publicKey;
        }

        public void SetPrivateKey(string privateKey)
        {
            PrivateKey = privateKey;
        }

        public string GetPublicKey()
        {
            return PublicKey;
        }

        public string GetPrivateKey()
        {
            return PrivateKey;
        }
    }
}
