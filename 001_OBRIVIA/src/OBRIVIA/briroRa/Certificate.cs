/*
 * Signs outgoing XML as an enveloped XML signature with an RSA key and an X.509 certificate, and
 * checks signatures on incoming XML. Incoming responses pass two checks in VerifyResponse. First,
 * the certificate read from the document must match one in the current user's TrustedPeople store
 * byte for byte. Second, the signature must validate against that certificate. The signing
 * certificate and key come from a file path and password in application settings, with the path
 * resolved through an ICurrent service. SavePublicKey adds certificates to that same store, so
 * IsCertTrustworthy accepts them afterwards.
 */
using System;
using System.Text;
using System.Xml;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using OBRIVIA.Caching;

namespace OBRIVIA.briroRa
{
    public static class Certificate
    {
        /// <summary>
        /// Provider type passed to CspParameters in CreateKey; the existing container's provider
        /// name is copied only when it already has this type.
        /// </summary>
        private const int PROV_RSA_AES = 24;

        /// <summary>
        /// A new Lazy is built on each read, so ICurrent is fetched from ServiceProvider every time
        /// and no instance is kept between reads.
        /// </summary>
        private static ICurrent Current
        {
            get
            {
                return new Lazy<ICurrent>(() => (ICurrent)ServiceProvider.Provider.GetService(typeof(ICurrent))).Value;
            }
        }

        /// <summary>
        /// Key must be the private key matching cert, because cert's data goes into KeyInfo for the
        /// receiver. The same doc is modified in place and returned.
        /// </summary>
        public static XmlDocument SignXmlFile (RSA Key, X509Certificate2 cert, XmlDocument doc, string UriNode) {
            try
            {
                // Keeping whitespace keeps the canonicalized bytes the same between signing and a
                // later check.
                doc.PreserveWhitespace = true;
                SignedXml signedXml = new SignedXml(doc);

                signedXml.SigningKey = Key;
                signedXml.SignedInfo.SignatureMethod = Settings.signMethod;
                signedXml.SignedInfo.CanonicalizationMethod = Settings.canonicalizationMethod;

                KeyInfo keyInfo = new KeyInfo();
                KeyInfoX509Data keyInfoData = new KeyInfoX509Data(cert);
                keyInfo.AddClause(keyInfoData);


                signedXml.KeyInfo = keyInfo;

                //Create reference
                Reference reference = new Reference();
                // A null UriNode selects the alternate URI from Text1; otherwise UriNode is
                // appended to the Text0 prefix.
                if(UriNode != null) {
                    reference.Uri = StringTable.Text0() + UriNode;
                } else {
                    reference.Uri = StringTable.Text1();
                }

                reference.DigestMethod = Settings.digestMethod;
                // The enveloped transform drops the Signature element from the digest input, so
                // inserting the signature inside the signed content afterwards leaves the digest
                // valid.
                XmlDsigEnvelopedSignatureTransform env = new XmlDsigEnvelopedSignatureTransform();
                reference.AddTransform(env);
                signedXml.AddReference(reference);

                signedXml.ComputeSignature();
                XmlElement xmlDigitalSignature = signedXml.GetXml();
                // If no element has the Text2 tag, the indexer yields null and InsertAfter places
                // the signature first among the root's children. A match that is not a direct
                // child of the root makes InsertAfter throw.
                doc.DocumentElement.InsertAfter(doc.ImportNode(xmlDigitalSignature, true), doc.GetElementsByTagName(StringTable.Text2())[0]);
                
                // Canonicalization leaves out the XML declaration, so removing it after signing
                // does not affect the signature.
                if (doc.FirstChild is XmlDeclaration)
                {
                    doc.RemoveChild(doc.FirstChild);
                }
                return doc;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// CheckSignature with true checks only against cert's public key, with no chain building.
        /// If neither tag is found, LoadXml receives null and throws.
        /// </summary>
        public static bool VerifyXmlFile(X509Certificate2 cert, XmlDocument response)
        {
            try
            {
                SignedXml signedXml = new SignedXml(response);

                XmlElement xmlDigitalSignature = (XmlElement)response.GetElementsByTagName(StringTable.Text3())[0];
                if (xmlDigitalSignature == null)
                {
                    xmlDigitalSignature = (XmlElement)response.GetElementsByTagName(StringTable.Text4())[0];
                }
                signedXml.LoadXml(xmlDigitalSignature);
                return signedXml.CheckSignature(cert, true);
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        //Carga el certificado desde la ruta especificada en la configuración
        public static X509Certificate2 CreateCert(){
            try {
                // Uses the same path and password settings as CreateKey, with the path mapped
                // through ICurrent.MapBackPath.
                return new X509Certificate2(Current.MapBackPath(Config.AppSettings[StringTable.Text5()].Value), Config.AppSettings[StringTable.Text6()].Value);
            } catch(Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Reloads the configured certificate and reopens its existing private-key container under
        /// provider type 24, returning a new RSACryptoServiceProvider. UseExistingKey makes
        /// construction fail rather than create a key when the container is absent.
        /// </summary>
        public static object CreateKey() {
            try {
                CspParameters csp_params = new CspParameters();
                csp_params.KeyContainerName = StringTable.Text7();
                X509Certificate2 cert = new X509Certificate2(Current.MapBackPath(Config.AppSettings[StringTable.Text5()].Value), Config.AppSettings[StringTable.Text6()].Value);
                // The cast throws if the certificate's key object is not an
                // RSACryptoServiceProvider.
                var rsaPrivateKey = (RSACryptoServiceProvider)cert.PrivateKey;
                CspKeyContainerInfo info = rsaPrivateKey.CspKeyContainerInfo;
                CspParameters rsaParams = new CspParameters(PROV_RSA_AES) {
                    KeyContainerName = info.KeyContainerName,
                    KeyNumber = (int)info.KeyNumber,
                    Flags = CspProviderFlags.UseExistingKey
                };
                
                // Machine-level containers need this flag, or the lookup searches the user store
                // instead.
                if (info.MachineKeyStore) {
                    rsaParams.Flags |= CspProviderFlags.UseMachineKeyStore;
                }

                if(info.ProviderType == PROV_RSA_AES) {
                    rsaParams.ProviderName = info.ProviderName;
                }

                return new RSACryptoServiceProvider(rsaParams);

            } catch (Exception ex) {
                throw ex;
            }
        }

        public static void SavePublicKey (X509Certificate2 cert) {
            try {
                // MaxAllowed opens with the highest access the caller has. Any exception is
                // swallowed, so callers cannot tell whether the certificate was added.
                X509Store store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
                store.Open(OpenFlags.MaxAllowed);
                store.Add(cert);
                store.Close();
            } catch (Exception) { }
        }

        /// <summary>
        /// Trust here means exact raw DER equality with a stored certificate, not chain validation.
        /// </summary>
        public static bool IsCertTrustworthy(X509Certificate2 cert) {
            try {
                X509Store store = new X509Store(StoreName.TrustedPeople, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Enumerator en = store.Certificates.GetEnumerator();
                while (en.MoveNext()) {
                    X509Certificate2 currentCert = en.Current;
                    if (currentCert.RawData.AsSpan().SequenceEqual(cert.RawData)) {
                        store.Close();
                        return true;
                    }
                }
                store.Close();
            } catch (Exception ex) {
                throw ex;
            }
            return false;
        }

        public static bool VerifyResponse(XmlDocument xml, bool logout)
        {
            try
            {
                // Because && short-circuits, the signature is checked only after the certificate
                // is found in the store. Both calls read the same element, chosen by logout.
                return VerifyCertInKeyStore(xml, logout) && VerifySignature(xml, true, logout);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static bool VerifyCertInKeyStore(XmlDocument xml, bool logout) {
            try {
                string pubKey = null;
                if (logout) {
                    pubKey = Xml.ReadPublicKey(xml, StringTable.Text8(), true);
                } else {
                    pubKey = Xml.ReadPublicKey(xml, StringTable.Text9(), true);
                }
                // The string is converted to bytes as ASCII, so it must be a text form of a
                // certificate that X509Certificate2 can parse.
                X509Certificate2 cert = new X509Certificate2(System.Text.Encoding.ASCII.GetBytes(pubKey));

                // the server key is accepted only if it is already in the local keystore
                return IsCertTrustworthy(cert);
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Logout takes precedence over toResponse, and a third tag is read when both are false.
        /// The certificate comes from the document itself, so only VerifyResponse ties it to the
        /// store.
        /// </summary>
        public static bool VerifySignature(XmlDocument xml_not_verified, bool toResponse, bool logout){
                
				string pubKey = null;
				if (logout){
					pubKey = Xml.ReadPublicKey(xml_not_verified, StringTable.Text8(), true);
				}else if (toResponse){
					pubKey = Xml.ReadPublicKey(xml_not_verified, StringTable.Text9(), true);
				}else{
					pubKey = Xml.ReadPublicKey(xml_not_verified, StringTable.Text10(), false);
				}
				
                X509Certificate2 cert = new X509Certificate2(System.Text.Encoding.ASCII.GetBytes(pubKey));

                //verificar documento
                return VerifyXmlFile(cert, xml_not_verified);
            
        }
    }
}
