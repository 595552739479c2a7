/*
 * Declares an empty AndroidPK class with no fields or methods.
 */
using UnityEngine;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

public class AndroidPK {
	
}
