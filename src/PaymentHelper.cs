/*
 * Produces a key string for payment use by picking one of two embedded base64 blobs, product or
 * sandbox, from the configuration. The chosen blob is base64-decoded, transformed in place by
 * PackUtility.cryptDataFromKey with a fixed key string, and the resulting bytes are returned as
 * UTF-8 text.
 */
using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;

public class PaymentHelper
{
    // 非対称鍵の公開鍵を返す。
    public static string getPaymentPublicKey()
    {
		// 非対称鍵の暗号解除
		Configure config = AccessInstance<Configure>.access ();
		string base64_pk;
		// Either condition selects the product blob, so enablePaymentForceProduct gives the
		// product key even when the server URL is not the product one; every other case gets the
		// sandbox blob.
		if (config.isProductServerURL() || config.enablePaymentForceProduct) {
			// product
			base64_pk =	"7CbHivjuOWeqQRiHY//I/gJY6pCMZGpRIAFHrImZGZk8yvqU592lvzbFfo48aw38X"+
						"YYWcMtqk60N342aL0Yf6pm7B/m5uYs7Kh6q/ikSPPmtngcXDbyvKRbxUXOF"+
						"av/btNl0udORFXZjaV9tU+RBky0GTyO03QwwRt5y9par6tQRVKmgrqRX3QI3"+
						"in9WP5EhlPPDF4E9X7O1xR2ksRz09I5f2a4sTjUG4vCGwJ85Ktjir4Ya/1HJ"+
						"hIzpsssgEN8pJPJtMtzmKxCOBJtu4bciUPyat+ou3TI0OOyKW/K28ShT/RHi"+
						"nJNLGyjg8LVVqOUyi2fUB9bzxczDiB1+YJ7IZ9yKxrrvgEpR07KQCA2YMFfn"+
						"wvhwAWd6hR8wEht6jyQtJy8XA943gOPf8wovo+Bc1MZTdsmaxZIaow4iowlA"+
						"Rm43rE97McbcYkSwjpqMcDVtXWLLqoTjhH9c/SowqSw672fUDl8XTh3MnSl9"+
						"fVk1DCAKfEwbxITz26eMHManiJzmEqlSWLdp4Ok=";
		} else {
			// sandbox
			base64_pk =	"22KHtI3pMQ6/K0ThNZfVzTgf6cPWMzpJWzYSwsG6HfJBuo7JhbGTiWeWIrYaRVSk"+
						"Ke0JZMh714U+0bTUeG9H3oeMG9rXwP5HYx6rlxkyAoj/piVLZqjMaRe5KG/hOJiygdBd"+
						"jfXobS0FbkhkYsFu7jtGVzCtzCJOIt4Yja7LqaUOU/bY2v4lpU9zs25XT+g/98bVeaMT"+
						"eOHC7CScslnvjPl2wuVyfDEfwLb6joxQKrGExNIIgUCDhZqsnNFhCNZ6dpU0MNCAWgvi"+
						"P5crhs0pAIHNzJs/mERDOPjqRrri52BNvTjjxqJaTSOt9tpYlIsPxVH6HcT+6rr8pTdZ"+
						"HLHuBMjWuOvJmHNH47GuQA+2HFX7luMLfWJDmmpaUmNxtXBeMBp9GoQb8Z+uxl9/rdMp"+
						"0J8bW+Xm7uhEuRVWtj0/C1E10XlVf/Pwfi3pg5yMOiYWMTHj4NHC+jUY1EAv6FJyt0jG"+
						"UlplPQbSsk0UKA4LIEBTaCcEi8royNO1CYevzKuFM7MYHtUVrIc=";
		}
		// FromBase64String throws a FormatException if the concatenated literal is not valid
		// base64.
		byte[] bin = System.Convert.FromBase64String (base64_pk);
		// The return value is ignored, so the transformed bytes must be written back into bin over
		// its full range (offset 0, bin.Length), because bin is what the next line decodes.
		PackUtility.cryptDataFromKey (false, bin, 0, bin.Length, "CIPHER_KEY_PLACEHOLDER", true);
		return UTF8Encoding.UTF8.GetString (bin);
    }
}
