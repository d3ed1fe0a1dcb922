/*
 * Builds outgoing XML documents and reads values back out of received XML. LogOut and
 * RequestDefault each assemble a new XmlDocument from string-table names and namespaces,
 * configuration values and shared Settings state (issue times, forced authentication, the auth
 * type map, the relay state flag and LoA). Each call stamps the root with a new GUID-based ID.
 * RequestDefault adds one Extensions child per auth type not excluded by configuration, through
 * PopulateNode. ReadPublicKey, GetDataAttributes and GetPartialAfirmaAttributes only read the
 * document or base64 text they are given and return strings or dictionaries, keeping no state
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace OBRIVIA.briroRa
{
    /// <summary>
    /// Clase Xml
    /// Clase estática que declara una serie de funciones que devuelven documentos XML que van a ser usados o bien para construir llamadas Xml
    /// para ser enviadas a ClavePIN, o bien para poder crear a partir de ellas Respuestas a las llamasdas recibidas.
    /// </summary>
    public static class Xml
    {
        /// <summary>
        /// Returns a document with no XML declaration, unlike RequestDefault, whose root holds the
        /// issuer URL, a fixed reason and a configured value as element text.
        /// </summary>
        public static XmlDocument LogOut()
        {
            XmlDocument xmlDoc = new XmlDocument
            {
                PreserveWhitespace = false
            };

            // The test-mode setting is substituted into the configured URL, so one URL setting can
            // serve both modes; if the placeholder token is absent, Replace leaves the URL
            // unchanged.
            string modoPruebas = Config.AppSettings[StringTable.Text72()].Value;
            string url_logout = Config.AppSettings[StringTable.Text73()].Value;
            url_logout = url_logout.Replace(StringTable.Text74(), modoPruebas);

            try
            {
                // The root uses prefix Text75 in namespace Text77; the same prefix and namespace
                // pair is repeated as an attribute just below, so the pairing appears explicitly
                // on the root.
                XmlNode root = xmlDoc.CreateElement(StringTable.Text75(), StringTable.Text76(), StringTable.Text77());

                // For each of these four attributes, the local name is a prefix used on elements
                // and the value is that prefix's namespace, so the root carries a
                // prefix-to-namespace pair for Text75, Text80, Text52 and Text83.
                XmlAttribute xmlns_protocol_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text75(), StringTable.Text79());
                xmlns_protocol_Attribute.Value = StringTable.Text77();

                XmlAttribute xmlns_dsig_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text80(), StringTable.Text79());
                xmlns_dsig_Attribute.Value = StringTable.Text81();

                XmlAttribute xmlns_assertions_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text52(), StringTable.Text79());
                xmlns_assertions_Attribute.Value = StringTable.Text82();

                XmlAttribute xmlns_saml_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text83(), StringTable.Text79());
                xmlns_saml_Attribute.Value = StringTable.Text84();

                XmlAttribute version_Attribute = xmlDoc.CreateAttribute(StringTable.Text85());
                version_Attribute.Value = Config.AppSettings[StringTable.Text40()].Value;

                XmlAttribute ID_Attribute = xmlDoc.CreateAttribute(StringTable.Text20());
                // A fresh GUID is appended to a fixed prefix, so two calls never produce the same
                // ID.
                ID_Attribute.Value = StringTable.Text86() + Guid.NewGuid().ToString();

                XmlAttribute IssueInstant_Attribute = xmlDoc.CreateAttribute(StringTable.Text87());
                // The shared issueInstant value from Settings is used here, while RequestDefault
                // reads Settings.currentDate.
                IssueInstant_Attribute.Value = Settings.issueInstant;

                XmlAttribute Format_Attribute = xmlDoc.CreateAttribute(StringTable.Text88());
                Format_Attribute.Value = StringTable.Text89();

                XmlAttribute Consent_Attribute = xmlDoc.CreateAttribute(StringTable.Text90());
                Consent_Attribute.Value = StringTable.Text91();

                root.Attributes.Append(xmlns_protocol_Attribute);
                root.Attributes.Append(xmlns_dsig_Attribute);
                root.Attributes.Append(xmlns_assertions_Attribute);
                root.Attributes.Append(xmlns_saml_Attribute);
                root.Attributes.Append(version_Attribute);
                root.Attributes.Append(ID_Attribute);
                root.Attributes.Append(IssueInstant_Attribute);
                root.Attributes.Append(Format_Attribute);
                root.Attributes.Append(Consent_Attribute);

                XmlNode Issuer = xmlDoc.CreateElement(StringTable.Text83(), StringTable.Text92(), StringTable.Text84());
                // The same substituted URL also becomes the Destination value below, so the issuer
                // and the destination always match.
                Issuer.AppendChild(xmlDoc.CreateTextNode(url_logout));

                root.AppendChild(Issuer);

                XmlNode LogoutRequest = xmlDoc.CreateElement(StringTable.Text83(), StringTable.Text93(), StringTable.Text84());

                XmlAttribute Reason_Attribute = xmlDoc.CreateAttribute(StringTable.Text94());
                Reason_Attribute.Value = StringTable.Text95();

                XmlAttribute DestinationAttribute = xmlDoc.CreateAttribute(StringTable.Text96());
                DestinationAttribute.Value = url_logout;

                LogoutRequest.Attributes.Append(Reason_Attribute);
                LogoutRequest.Attributes.Append(DestinationAttribute);

                // This configured value is element text here, while RequestDefault places the same
                // setting in its Format attribute.
                LogoutRequest.AppendChild(xmlDoc.CreateTextNode(Config.AppSettings[StringTable.Text97()].Value));

                root.AppendChild(LogoutRequest);

                // The root is attached only after all of its children are built, so the document
                // has exactly one top-level element.
                xmlDoc.AppendChild(root);

                return xmlDoc;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Builds the larger request document: root attributes, then InputDocuments (issuer and
        /// auth type extensions), SignReq and OptionalInputs, in that child order.
        /// </summary>
        public static XmlDocument RequestDefault()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.PreserveWhitespace = false;
            string modoPruebas = Config.AppSettings[StringTable.Text72()].Value;

            try
            {
                // A null standalone argument leaves that attribute out of the declaration, which
                // carries only version and encoding.
                XmlNode xmlDeclaration = xmlDoc.CreateXmlDeclaration(StringTable.Text98(), StringTable.Text99(), null);
                xmlDoc.AppendChild(xmlDeclaration);
                XmlNode root = xmlDoc.CreateElement(StringTable.Text75(), StringTable.Text100(), StringTable.Text77());
                XmlAttribute version_Attribute = xmlDoc.CreateAttribute(StringTable.Text85());
                version_Attribute.Value = Config.AppSettings[StringTable.Text40()].Value;
                root.Attributes.Append(version_Attribute);

                // The root ends up with two dsig-style pairs: this one under Text101 and another
                // under Text80, added further down with the other namespace attributes.
                XmlAttribute xmlns_dsig_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text101(), StringTable.Text79());
                xmlns_dsig_Attribute.Value = StringTable.Text102();
                root.Attributes.Append(xmlns_dsig_Attribute);

                XmlAttribute Format_Attribute = xmlDoc.CreateAttribute(StringTable.Text103());
                Format_Attribute.Value = Config.AppSettings[StringTable.Text97()].Value;
                root.Attributes.Append(Format_Attribute);

                XmlAttribute ID_Attribute = xmlDoc.CreateAttribute(StringTable.Text20());
                ID_Attribute.Value = StringTable.Text86() + Guid.NewGuid().ToString();
                root.Attributes.Append(ID_Attribute);

                XmlAttribute IssueInstant_Attribute = xmlDoc.CreateAttribute(StringTable.Text87());
                IssueInstant_Attribute.Value = Settings.currentDate;
                root.Attributes.Append(IssueInstant_Attribute);

                XmlAttribute ProviderName_Attribute = xmlDoc.CreateAttribute(StringTable.Text104());
                // Uses the same test-mode substitution as LogOut, so ProviderName here equals the
                // URL that LogOut uses as its issuer.
                ProviderName_Attribute.Value = Config.AppSettings[StringTable.Text73()].Value.Replace(StringTable.Text74(), modoPruebas);
                root.Attributes.Append(ProviderName_Attribute);

                XmlAttribute xmlns_protocol_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text75(), StringTable.Text79());
                xmlns_protocol_Attribute.Value = StringTable.Text77();
                XmlAttribute xmlns_ds_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text80(), StringTable.Text79());
                xmlns_ds_Attribute.Value = StringTable.Text81();
                XmlAttribute xmlns_assertions_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text52(), StringTable.Text79());
                xmlns_assertions_Attribute.Value = StringTable.Text82();
                XmlAttribute xmlns_saml_Attribute = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text83(), StringTable.Text79());
                xmlns_saml_Attribute.Value = StringTable.Text84();

                XmlAttribute AssertionConsumerServiceIndex_Attribute = xmlDoc.CreateAttribute(StringTable.Text105());
                AssertionConsumerServiceIndex_Attribute.Value = StringTable.Text106();
                XmlAttribute ForceAuthn_Attribute = xmlDoc.CreateAttribute(StringTable.Text107());
                // Text109 is written when Settings.forceAuth is true, otherwise Text108. Text108
                // is also the fixed ProtocolBinding value on the next attribute.
                ForceAuthn_Attribute.Value = Settings.forceAuth ? StringTable.Text109() : StringTable.Text108();
                XmlAttribute ProtocolBinding_Attribute = xmlDoc.CreateAttribute(StringTable.Text110());
                ProtocolBinding_Attribute.Value = StringTable.Text108();
                XmlAttribute Consent_Attribute = xmlDoc.CreateAttribute(StringTable.Text90());
                Consent_Attribute.Value = StringTable.Text91();

                root.Attributes.Append(xmlns_protocol_Attribute);
                root.Attributes.Append(xmlns_ds_Attribute);
                root.Attributes.Append(xmlns_assertions_Attribute);
                root.Attributes.Append(xmlns_saml_Attribute);
                root.Attributes.Append(AssertionConsumerServiceIndex_Attribute);
                root.Attributes.Append(ForceAuthn_Attribute);
                root.Attributes.Append(ProtocolBinding_Attribute);
                root.Attributes.Append(Consent_Attribute);

                // SignReq is built first but appended after InputDocuments, because the append
                // calls below set the document order.
                XmlNode SignReq = xmlDoc.CreateElement(StringTable.Text75(), StringTable.Text111(), StringTable.Text77());

                XmlAttribute SigType_Attribute = xmlDoc.CreateAttribute(StringTable.Text112());
                SigType_Attribute.Value = StringTable.Text109();
                SignReq.Attributes.Append(SigType_Attribute);

                XmlAttribute Reason_Attribute = xmlDoc.CreateAttribute(StringTable.Text94());
                Reason_Attribute.Value = StringTable.Text95();

                SignReq.Attributes.Append(Reason_Attribute);

                XmlNode InputDocuments = xmlDoc.CreateElement(StringTable.Text75(), StringTable.Text113(), StringTable.Text77());

                XmlNode Issuer = xmlDoc.CreateElement(StringTable.Text52(), StringTable.Text114(), StringTable.Text82());
                Issuer.AppendChild(xmlDoc.CreateTextNode(StringTable.Text115()));

                InputDocuments.AppendChild(Issuer);

                XmlNode Extensions = xmlDoc.CreateElement(StringTable.Text52(), StringTable.Text116(), StringTable.Text82());

                InputDocuments.AppendChild(Extensions);

                // The excluded list is lowercased and split on '|'. For example, "A|b" becomes
                // ["a","b"], so an auth type keyed "b" is skipped and one keyed "c" is added.
                string[] authTypes = Config.AppSettings[StringTable.Text117()].Value.ToLower().Split('|');

                foreach (string key in Settings.authTypes.Keys)
                {
                    // The comparison is exact and case-sensitive, and only the configured list is
                    // lowercased, so a Settings key "B" would not match "b" and would still be
                    // added.
                    if (!Array.Exists(authTypes, element => element == key))
                    {
                        // Each remaining auth type contributes its own prefix, friendly name and
                        // name; the element shape is shared with the relay state entry built
                        // below.
                        PopulateNode(xmlDoc, Extensions, Settings.authTypes[key].Node, Settings.authTypes[key].FriendlyName, Settings.authTypes[key].Name);
                    }
                }
                // Cargamos el relayState:
                if (Settings.relayState)
                {
                    // Same local name, namespace and attribute names as PopulateNode produces, but
                    // with fixed values and prefix Text52 instead of a per-type prefix.
                    XmlElement IntermediateElement = xmlDoc.CreateElement(StringTable.Text52(), StringTable.Text118(), StringTable.Text82());
                    IntermediateElement.SetAttribute(StringTable.Text119(), StringTable.Text120());
                    IntermediateElement.SetAttribute(StringTable.Text121(), StringTable.Text122());
                    IntermediateElement.SetAttribute(StringTable.Text123(), StringTable.Text124());
                    IntermediateElement.SetAttribute(StringTable.Text125(), StringTable.Text108());

                    XmlElement TargetEntity = xmlDoc.CreateElement(StringTable.Text52(), StringTable.Text126(), StringTable.Text82());
                    XmlAttribute xmlns_trg = xmlDoc.CreateAttribute(StringTable.Text78(), StringTable.Text127(), StringTable.Text79());
                    xmlns_trg.Value = StringTable.Text128();
                    // This attribute belongs to the namespace bound to prefix Text127 by the
                    // attribute just before it, and both go on TargetEntity.
                    XmlAttribute schemaLoc_trg = xmlDoc.CreateAttribute(StringTable.Text127(), StringTable.Text129(), StringTable.Text128());
                    schemaLoc_trg.Value = StringTable.Text130();
                    TargetEntity.Attributes.Append(xmlns_trg);
                    TargetEntity.Attributes.Append(schemaLoc_trg);

                    // Genera un ID aleatorio.
                    TargetEntity.AppendChild(xmlDoc.CreateTextNode(Guid.NewGuid().ToString().Substring(0, 8)));

                    // The text is the first eight characters of a new GUID, the hex digits before
                    // the first hyphen; for example, "9b1d3c70-..." yields "9b1d3c70". A new value
                    // is drawn on each call.
                    IntermediateElement.AppendChild(TargetEntity);

                    Extensions.AppendChild(IntermediateElement);
                }

                XmlElement OptionalInputs = xmlDoc.CreateElement(StringTable.Text75(), StringTable.Text131(), StringTable.Text77());

                OptionalInputs.SetAttribute(StringTable.Text132(), StringTable.Text133());

                XmlNode SignatureType = xmlDoc.CreateElement(StringTable.Text83(), StringTable.Text134(), StringTable.Text84());
                // The element text is Settings.LoA as it stands at the time of the call.
                SignatureType.AppendChild(xmlDoc.CreateTextNode(Settings.LoA));

                OptionalInputs.AppendChild(SignatureType);
                // This append order fixes the order of the root's children, regardless of the
                // order in which they were built.
                root.AppendChild(InputDocuments);
                root.AppendChild(SignReq);
                root.AppendChild(OptionalInputs);

                xmlDoc.AppendChild(root);
            }
            catch (Exception e)
            {
                throw e;
            }

            return xmlDoc;
        }

        /// <summary>
        /// Función independiente que añade un AuthType al nodo Extensions.
        /// </summary>
        private static void PopulateNode(XmlDocument xmlDoc, XmlNode Extensions, string node, string friendlyName, string name)
        {
            // The node argument is used as the element prefix, while the namespace is always
            // Text82, so callers choose the prefix but not the namespace.
            XmlElement IntermediateElement = xmlDoc.CreateElement(node, StringTable.Text118(), StringTable.Text82());
            IntermediateElement.SetAttribute(StringTable.Text119(), friendlyName);
            IntermediateElement.SetAttribute(StringTable.Text121(), name);
            // Only the first two attributes vary per auth type; the last two are fixed
            // string-table values.
            IntermediateElement.SetAttribute(StringTable.Text123(), StringTable.Text124());
            IntermediateElement.SetAttribute(StringTable.Text125(), StringTable.Text108());
            Extensions.AppendChild(IntermediateElement);
        }

        /// <summary>
        /// Función que lee una llamada XML no verificada para buscar un nodo
        /// y devolver la info contenida en este.
        /// </summary>
        /// <returns>
        /// Nodo de tipo texto que contiene en formato XML el Certificado
        /// </returns>
        public static string ReadPublicKey(XmlDocument xml_not_verified, string node, bool toResponse)
        {
            string subNode = StringTable.Text1();
            try
            {
                // Creamos el NameSpace para poder leer nodos como "saml:Assertion" que requieren de contexto.
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xml_not_verified.NameTable);

                // The two flags pick one of two namespace bindings: Text135 for non-response reads
                // or Text75 for responses. The Text80 binding is registered in both cases.
                if (!toResponse)
                {
                    nsmgr.AddNamespace(StringTable.Text135(), StringTable.Text136());
                }
                nsmgr.AddNamespace(StringTable.Text80(), StringTable.Text81());

                if (toResponse)
                {
                    nsmgr.AddNamespace(StringTable.Text75(), StringTable.Text77());
                }

                // The path is evaluated from the document element with the bindings above. If it
                // matches nothing, SelectSingleNode returns null, reading InnerXml throws, and the
                // exception reaches the caller.
                subNode = xml_not_verified.DocumentElement.SelectSingleNode(node, nsmgr).InnerXml;
            }
            catch (Exception e)
            {
                throw e;
            }

            // Returns the node's inner markup, not its text content, so nested elements come back
            // as XML text.
            return subNode;
        }

        // Obtiene los resultados del firmado.
        public static Dictionary<string, string> GetDataAttributes(XmlDocument doc)
        {
            // GetElementsByTagName matches on the qualified name, prefix included, across the
            // whole document in document order.
            XmlNodeList dataAttributes = doc.GetElementsByTagName(StringTable.Text137());

            Dictionary<string, string> dic = new Dictionary<string, string>();
            for (int i = 0; i < dataAttributes.Count; i++)
            {
                string item = StringTable.Text1();
                string key = StringTable.Text1();

                for (int j = 0; j < dataAttributes[i].Attributes.Count; j++)
                {
                    // Only elements carrying the Text119 attribute contribute. The attribute value
                    // becomes the dictionary key, and the element's InnerText becomes the value.
                    if (dataAttributes[i].Attributes[j].Name == StringTable.Text119())
                    {
                        item = doc.GetElementsByTagName(StringTable.Text137())[i].Attributes[j].Value;
                        key = doc.GetElementsByTagName(StringTable.Text137())[i].InnerText;

                        // Dictionary.Add throws ArgumentException if two elements share the same
                        // Text119 value, so the whole call fails on duplicates.
                        dic.Add(item, key);
                    }
                }
            }

            return dic;
        }

        /// <summary>
        /// Obtiene los datos del certificado a partir de un base64 con una respuesta XML.
        /// </summary>
        /// <param name="base64"></param>
        /// <returns>Diccionario que contiene los datos del certificado.</returns>
        public static Dictionary<string, string> GetPartialAfirmaAttributes(string base64)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Null or empty input gives an empty dictionary instead of an error.
            if (string.IsNullOrEmpty(base64))
            {
                return dic;
            }

            // Text that is not valid base64 makes FromBase64String throw FormatException, and the
            // exception reaches the caller.
            byte[] decodedData = Convert.FromBase64String(base64);

            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities referenced by the
            // decoded XML.
            doc.XmlResolver = null;
            using (Stream stream = new MemoryStream(decodedData))
            {
                doc.Load(stream);
            }

            XmlNodeList eIDATTRIBUTE = doc.GetElementsByTagName(StringTable.Text138());

            for (int i = 0; i < eIDATTRIBUTE.Count; i++)
            {
                string friendlyName = null;
                string item = null;

                // Only direct children are examined. If the same child name appears more than
                // once, the last one's text wins.
                foreach (XmlNode subNode in eIDATTRIBUTE[i].ChildNodes)
                {
                    if (subNode.Name == StringTable.Text139())
                    {
                        friendlyName = subNode.InnerText;

                    }
                    else if (subNode.Name == StringTable.Text140())
                    {
                        item = subNode.InnerText;
                    }
                }

                // Entries without a friendly name are dropped, and the first occurrence of a
                // repeated friendly name is kept. The value may be null if no Text140 child was
                // found.
                if (!string.IsNullOrEmpty(friendlyName) && !dic.ContainsKey(friendlyName))
                {
                    dic.Add(friendlyName, item);
                }
            }

            return dic;
        }
    }
}
