/*
 * Holds a fixed byte table, an integer order table and a key, and gives callers the decoded bytes
 * only through the static Data method, since all three fields are private and static. IsPopulated
 * gates the decoding: when it is false, Data returns null without touching the fields.
 */
using System;

namespace UnityEngine.Purchasing.Security {
    public class AppleTangle
    {
        public AppleTangle() {

        }

        /// <summary>
        /// Each call decodes again from the static fields and stores nothing, so callers must
        /// handle a null result whenever IsPopulated is false.
        /// </summary>
        public static byte[] Data() {
            if (IsPopulated == false)
                return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
        /// <summary>
        /// Decoded from Base64 once, when the type is initialised, so a malformed string would make
        /// that initialisation throw before Data could run.
        /// </summary>
        private static byte[] data = Convert.FromBase64String("bvTy9GroTDZGg9jqMf9dpcDhY6nxZVqhGDblB3iPhRr8XzHXhjY8Dm7gqm82IZp0nC8I9VyaR9MmPSSdfHd4W/c594Z8cHB0dHFy83BwcS1MVxZR+0Ibhnzzvq+a0l6IIhsqFf4C8BG3aip4XuPDiTU5gRFJ72SEdXdicyQiQGJBYHdyJHV7YnswAQHa0gDjNiIksN5eMMKJipIBvJfSPQUZHgMYBQhAZ0Fld3IkdXJifDABsRJCBoZLdl0nmqt+UH+rywJoPsR5L0HzcGB3ciRsUXXzcHlB83B1QV5B8LJ3eVp3cHR0dnNzQfDHa/DCQfN1ykHzctLRcnNwc3Nwc0F8d3h2nQxI8voiUaJJtcDO6z57Go5ajQUYFxgSEAUUURMIURAfCFEBEAMFOKkH7kJlFNAG5bhcc3JwcXDS83AVRFJkOmQobMLlhoft774hy7ApIQYGXxABAR0UXxIeHF4QAQEdFBIQGBcYEhAFGB4fUTAEBRkeAxgFCEDES9yFfn9x43rAUGdfBaRNfKoTZ18x14Y2PA55L0Fud3IkbFJ1aUFnXVESFAMFGBcYEhAFFFEBHh0YEggW/nnFUYa63V1RHgHHTnBB/cYyvsZqzOIzVWNbtn5sxzztLxK5OvFmQkcrQRNAekF4d3IkdXdicyQiQGIjFB0YEB8SFFEeH1EFGRgCURIUA3lad3B0dHZzcGdvGQUFAQJLXl4GDjDZ6YiguxftVRpgodLKlWpbsm5+7EyCWjhZa7mPv8TIf6gvbae6TPpo+K+IOh2EdtpTQXOZaU+JIXiiz4UC6p+jFX66CD5FqdNPiAmOGrl3ciRsf3VndWVaoRg25Qd4j4Ua/AEdFFEjHh4FUTIwQW9mfEFHQUVDQWB3ciR1e2J7MAEBHRRROB8SX0CoRw6w9iSo1ujIQzOKqaQA7w/QI0foPVwJxpz96q2CBuqDB6MGQT6wAR0UUTIUAwUYFxgSEAUYHh9RMAQo1nR4DWYxJ2BvBaLG+lJKNtKkHlEeF1EFGRRRBRkUH1EQAQEdGBIQ83Bxd3hb9zn3hhIVdHBB8INBW3db9zn3hnxwcHR0cUETQHpBeHdyJOTvC33VNvoqpWdGQrq1fjy/ZRigEx0UUQIFEB8VEAMVUQUUAxwCURBEQ0BFQUJHK2Z8QkRBQ0FIQ0BFQR0UUTgfEl9AV0FVd3IkdXpibDABAxASBRgSFFECBRAFFBwUHwUCX0FREB8VURIUAwUYFxgSEAUYHh9RAWdBZXdyJHVyYnwwAQEdFFEjHh4FuGgDhCx/pA4u6oNUcssk/jwsfIB0cXLzcH5xQfNwe3PzcHBxleDYeFdBVXdyJHV6YmwwAQEdFFEyFAMFVZOaoMYBrn40kFa7gBwJnJbEZmZRMjBB83BTQXx3eFv3OfeGfHBwcNmtD1NEu1SkqH6nGqXTVVJghtDdC0HzcAdBf3dyJGx+cHCOdXVyc3AfFVESHh8VGAUYHh8CUR4XUQQCFHdBfndyJGxicHCOdXRBcnBwjkFsNA9uPRoh5zD4tQUTemHyMPZC+/DAQSmdK3VD/RnC/myvFAKOFi8UzQhREAICBBwUAlEQEhIUAQUQHxIUIdv7pKuVjaF4dkbBBARQ");
        /// <summary>
        /// Passed unchanged, together with key, to the decoding helper, so these values must stay
        /// paired with this exact data.
        /// </summary>
        private static int[] order = new int[] { 49,32,15,47,56,55,15,24,55,57,33,37,49,51,39,27,20,36,37,23,31,44,44,59,55,38,35,36,44,31,50,50,36,57,58,48,56,52,41,58,56,52,42,55,47,46,46,49,59,58,57,53,53,54,58,55,57,58,59,59,60 };
        private static int key = 113;
        
        /// <summary>
        /// Readonly and set to true here, so the null branch in Data is not taken as the class
        /// stands.
        /// </summary>
        public static readonly bool IsPopulated = true;
		
    }
}
