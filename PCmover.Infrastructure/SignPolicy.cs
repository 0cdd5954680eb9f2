using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace PCmover.Infrastructure
{
    /// <summary>
    /// The signature of a policy file: an enveloped XML signature (RSA-SHA256) over the whole document,
    /// appended to its root with the signing certificate in its key info. Policies are signed with a
    /// certificate of the user's personal store that has its private key.
    /// </summary>
    public static class SignPolicy
    {
        /// <summary> The certificates of the user's personal store that can sign: valid now and with their private key. </summary>
        public static X509Certificate2Collection GetCertList()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                var now = DateTime.Now;
                var list = new X509Certificate2Collection();
                foreach (X509Certificate2 certificate in store.Certificates)
                {
                    if (certificate.HasPrivateKey && certificate.NotBefore <= now && now <= certificate.NotAfter)
                    {
                        list.Add(certificate);
                    }
                }
                return list;
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary> Signs the document with the certificate's private key, in place of any signature it had. </summary>
        public static void Sign(XmlDocument document, X509Certificate2 certificate)
        {
            foreach (var old in Signatures(document).ToList())
            {
                document.DocumentElement.RemoveChild(old);
            }

            var signedXml = new SignedXml(document) { SigningKey = certificate.GetRSAPrivateKey() };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;
            signedXml.ComputeSignature();
            document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
        }

        /// <summary>
        /// True when the document has one signature, over the whole document, that its certificate's key
        /// verifies; <paramref name="signer"/> is then that certificate.
        /// </summary>
        public static bool Verify(XmlDocument document, out X509Certificate2 signer)
        {
            signer = null;
            var signatures = Signatures(document).ToList();
            if (signatures.Count != 1) return false;

            var signedXml = new SignedXml(document);
            signedXml.LoadXml(signatures[0]);
            if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != string.Empty) return false;

            var certificate = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(d => d.Certificates.Cast<X509Certificate2>()).FirstOrDefault();
            if (certificate == null || !signedXml.CheckSignature(certificate, true)) return false;

            signer = certificate;
            return true;
        }

        private static IEnumerable<XmlElement> Signatures(XmlDocument document) =>
            document.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Where(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl);
    }
}
