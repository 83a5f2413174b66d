/*
 * Decodes a private Base64 table with its order table and key through Data, the same way as the
 * Apple class, and returns null only when IsPopulated is false.
 */
using System;

namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        public GooglePlayTangle() {

        }

        public static byte[] Data() {
            if (!IsPopulated)
                return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
        /// <summary>
        /// Converted from Base64 at type initialisation, before Data first runs.
        /// </summary>
        private static byte[] data = Convert.FromBase64String("bs8Fop2UYQbHntPOmY/AQOKu9Ui9+L3h1xGQmMyyvPL8ExftMSAT59MZ3DvQDk1LXW2b7ktAnAcq/fuxCGVE7Y6y/AANfbfGxun9F/dUGVtNYAywjI2GAyhGQpH8X6EThkiYZsg6+pPpwKVNsDRYSqPBq+cPPk7vO9XFrkXsSR2LRLt7oovPjAmuf73baerJ2+bt4sFto20c5urq6u7r6Gnq5Ovbaerh6Wnq6ut4IbmCKvW2ep2jRuweu2FG0C21iFfKqf23dxdlYp58SUpH17fTT3keTXeUOf2EN0UyEgUrUiIfJ1FWbvWnmVtaR3sjr71xDjIvbbWAtvzm+Fx7HNfvgfj605+xRVkhQl4yhoJo0q1ExefFghfEHEZ98erC6Ono6uvq");
        private static int[] order = new int[] { 12,9,3,10,4,8,10,12,9,11,13,11,12,13,14 };
        private static int key = 235;
        
        /// <summary>
        /// Fixed at true, so Data always goes on to decode.
        /// </summary>
        public static readonly bool IsPopulated = true;
    }
}
