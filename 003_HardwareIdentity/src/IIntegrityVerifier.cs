using System.Security.Cryptography;

namespace HardwareIdentity
{
    /// <summary>
    /// Holds an RSA key and checks SHA-256 signatures with it. RSACryptoServiceProvider is sealed,
    /// so it is wrapped.
    /// </summary>
    internal sealed class IIntegrityVerifier
    {
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();

        public void FromXmlString(string xml)
        {
            rsa.FromXmlString(xml);
        }

        public string ToXmlString(bool includePrivateParameters)
        {
            return rsa.ToXmlString(includePrivateParameters);
        }

        public bool VerifySignature(byte[] data, byte[] signature)
        {
            return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature);
        }
    }
}
