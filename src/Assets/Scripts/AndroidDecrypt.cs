/*
 * Declares an empty AndroidDecrypt class with no fields or methods.
 */
using UnityEngine;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

public class AndroidDecrypt {

}
