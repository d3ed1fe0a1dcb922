/*
 * Checks a base64-encoded, signed XML response against the XML request sent before it and turns it
 * into a ResponseInfo. ProcessInfo decodes and loads the response and has
 * Certificate.VerifyResponse check it. It then tests a status element, an optional validity window
 * widened by Settings.clockSkew, and that the request and response IDs match, before filling a
 * Citizen from attributes read through Xml. ProcessLogout runs only the decode and verification
 * step. PreparePost builds the outgoing post text from fixed StringTable fragments, configuration
 * and Settings.relayState, and Settings.CheckAppSettings uses it for a signed sign-in request.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;

namespace OBRIVIA.briroRa
{
    public static class ResponseHandler
    {
        /// <summary>
        /// Result of ProcessInfo: on every failure path success is false and errorMessage is set,
        /// and citizenInfo is set only together with success being true.
        /// </summary>
        public class ResponseInfo
        {
            public bool success;
            public Citizen citizenInfo;
            public string errorMessage;
        }

        /// <summary>
        /// Attributes taken from a verified response. Any attribute the response lacks stays null,
        /// and Clasificacion stays Unknown unless the entry keyed by StringTable.Text25 is present
        /// and non-empty.
        /// </summary>
        public class Citizen{
            private string _personIdentifier;
            private string _name;
            private string _surName;
            private CertificateClassification _clasificacion = CertificateClassification.Unknown;
            private string _companyName;
            private string _nifCif;
            private string _email;
            private string _cargo;

            public string PersonIdentifier {
                get { return _personIdentifier;}
                set { _personIdentifier = value;}
            }

            public string Name {
                get { return _name;}
                set { _name = value;}
            }

            public string SurName {
                get { return _surName;}
                set { _surName = value;}
            }

            public CertificateClassification Clasificacion {
                get { return _clasificacion; }
                set { _clasificacion = value; }
            }

            public string CompanyName {
                get { return _companyName; }
                set { _companyName = value; }
            }

            public string NifCif {
                get { return _nifCif; }
                set { _nifCif = value; }
            }

            public string Email {
                get { return _email; }
                set { _email = value; }
            }

            public string Cargo {
                get { return _cargo; }
                set { _cargo = value; }
            }
        }

        /// <summary>
        /// The numbers matter because MapClasificacion casts a parsed integer straight to this
        /// enum, so besides -1 only 0 and 11 are accepted, and any other number becomes Unknown.
        /// </summary>
        public enum CertificateClassification {
            Unknown = -1,
            NaturalPerson = 0,
            LegalPerson = 11
        }

        /// <summary>
        /// Nothing inside the try block escapes: every exception there, such as bad base64,
        /// malformed XML, a missing element or an unparsable date, ends as a failed ResponseInfo
        /// carrying the exception message. The request argument must be the document sent earlier,
        /// since its ID is compared with the response's.
        /// </summary>
        public static ResponseInfo ProcessInfo (XmlDocument request, string responseData) {
            ResponseInfo _info = new ResponseInfo();

            if (request == null) {
                _info.success = false;
                _info.errorMessage = StringTable.Text11();
                return _info;
            }

            if (responseData == null) {
                _info.success = false;
                _info.errorMessage = StringTable.Text12();
                return _info;
            }

            try {
                // responseData must be base64, and a string that is not valid base64 throws
                // FormatException, which the catch below reports.
                Stream _dataToProcessStream = new MemoryStream(Convert.FromBase64String(responseData));
                XmlDocument response = new XmlDocument();
                // Whitespace is kept as received, so the document that Certificate.VerifyResponse
                // checks keeps its original text.
                response.PreserveWhitespace = true;
                response.Load(_dataToProcessStream);
                
                // Nothing in the response is read until verification passes, and a false result
                // here, rather than an exception, yields the Text34 error.
                if (Certificate.VerifyResponse(response, false)) {
                    // Only the first element with this tag is read; if there is none, the indexer
                    // returns null and the resulting NullReferenceException ends in the catch.
                    string status = response.GetElementsByTagName(StringTable.Text13())[0].InnerText;
                    if(status == StringTable.Text14()){
                        // COMPROBAMOS CONDICIONES TEMPORALES EN LA ASERCIÓN.
                        XmlNodeList _conditionsNodeList = response.GetElementsByTagName(StringTable.Text15());
                        // Parsed on every call before the conditions are checked, so a non-numeric
                        // Settings.clockSkew makes the call fail through the catch.
                        int clockSkew = Int32.Parse(Settings.clockSkew);

                        // The window is checked only when both a conditions element and an
                        // audience restriction element exist and both bound attributes are
                        // non-empty; otherwise the response passes this step.
                        if (_conditionsNodeList.Count > 0) {
                            XmlNodeList _audienceRestrictionNodeList = response.GetElementsByTagName(StringTable.Text16());
                            if (_audienceRestrictionNodeList.Count > 0) {
                                string _noBefore = _conditionsNodeList[0].Attributes[StringTable.Text17()]?.Value;
                                string _noOnOrAfter = _conditionsNodeList[0].Attributes[StringTable.Text18()]?.Value;
                                if (!string.IsNullOrEmpty(_noBefore) && !string.IsNullOrEmpty(_noOnOrAfter)) {
                                    DateTime _notBeforeTime = DateTime.Parse(_noBefore).ToUniversalTime();
                                    DateTime _notOnOrAfterTime = DateTime.Parse(_noOnOrAfter).ToUniversalTime();
                                    // Both bounds are widened by clockSkew hours: with a skew of 2
                                    // and bounds of 10:00 and 11:00 UTC, any time from 08:00 to
                                    // 13:00 UTC inclusive passes.
                                    if (DateTime.UtcNow < _notBeforeTime.AddHours(-clockSkew) || DateTime.UtcNow > _notOnOrAfterTime.AddHours(clockSkew)) {
                                        _info.errorMessage = StringTable.Text19();
                                        _info.success = false;
                                        return _info;
                                    }
                                }
                            }
                        }
                        
                        // COMPROBAMOS SI COINCIDE EL ID DE LA PETICIÓN PREVIA CON EL DE LA RESPUESTA RECIBIDA.
                        string _originalId = request.FirstChild.Attributes.GetNamedItem(StringTable.Text20()).InnerText;
                        // The request ID comes from the request's first child node and the
                        // response ID from the response's root element. If either attribute is
                        // missing, GetNamedItem yields null and the call fails through the catch.
                        string _responseId = response.DocumentElement.Attributes.GetNamedItem(StringTable.Text21()).InnerText;

                        if (_originalId != null && _responseId != null && _originalId.Equals(_responseId)) {
                            // Keys missing from this map leave the matching Citizen property null
                            // rather than failing.
                            Dictionary<string, string> possibleAttributes = Xml.GetDataAttributes(response);

                            Citizen _citizenInfo = new Citizen {
                                PersonIdentifier = possibleAttributes.ContainsKey(StringTable.Text22()) ? possibleAttributes[StringTable.Text22()] : null,
                                Name = possibleAttributes.ContainsKey(StringTable.Text23()) ? possibleAttributes[StringTable.Text23()] : null,
                                SurName = possibleAttributes.ContainsKey(StringTable.Text24()) ? possibleAttributes[StringTable.Text24()] : null
                            };

                            // The extra attributes are read only when this entry exists and is
                            // non-empty, and its text is parsed again by
                            // Xml.GetPartialAfirmaAttributes into a separate key-value map.
                            if (possibleAttributes.ContainsKey(StringTable.Text25()) && !string.IsNullOrEmpty(possibleAttributes[StringTable.Text25()])) {
                                var partialAfirmaXmlStructure = Xml.GetPartialAfirmaAttributes(possibleAttributes[StringTable.Text25()]);
                                _citizenInfo.Clasificacion = MapClasificacion(partialAfirmaXmlStructure);
                                _citizenInfo.CompanyName = partialAfirmaXmlStructure.TryGetValue(StringTable.Text26(), out var cn) ? cn : null;
                                _citizenInfo.NifCif      = partialAfirmaXmlStructure.TryGetValue(StringTable.Text27(), out var nc) ? nc : null;
                                _citizenInfo.Email       = partialAfirmaXmlStructure.TryGetValue(StringTable.Text28(), out var em) ? em : null;
                                _citizenInfo.Cargo       = partialAfirmaXmlStructure.TryGetValue(StringTable.Text29(), out var ca) ? ca : null;
                            }

                            _info.success = true;
                            _info.citizenInfo = _citizenInfo;

                        } else {
                            _info.errorMessage = StringTable.Text30();
                            _info.success = false;
                        }
                    } else if (status.Contains(StringTable.Text31())) {
                        _info.errorMessage = StringTable.Text32();
                        _info.success = false;
                        return _info;
                    } else {
                        _info.errorMessage = StringTable.Text33() + status;
                        _info.success = false;
                        return _info;
                    }
                } else {
                    _info.errorMessage = StringTable.Text34();
                    _info.success = false;
                }
                return _info;
            } catch(Exception ex) {
                _info.errorMessage = ex.Message;
                _info.success = false;
                return _info;
            }
        }

        // Inicializa de manera segura e ignora valores inválidos
        private static CertificateClassification MapClasificacion(Dictionary<string, string> map) {
            // For example, "11" maps to LegalPerson and "0" to NaturalPerson, while "7", "abc", a
            // missing key or a null map all give Unknown.
            if (map != null &&
                map.TryGetValue(StringTable.Text35(), out var raw) &&
                int.TryParse(raw, out var num) &&
                Enum.IsDefined(typeof(CertificateClassification), num)) {
                return (CertificateClassification)num;
            }
            return CertificateClassification.Unknown;
        }

        /// <summary>
        /// Only decodes, loads and verifies the logout response, passing true to
        /// Certificate.VerifyResponse, and reads no status or IDs. Unlike ProcessInfo, any
        /// exception, including one from a null or non-base64 responseData, reaches the caller.
        /// </summary>
        public static bool ProcessLogout(string responseData){
            try{
                Stream _dataToProcessStream = new MemoryStream(Convert.FromBase64String(responseData));
                XmlDocument response = new XmlDocument {
                    PreserveWhitespace = true
                };

                response.Load(_dataToProcessStream);
                if (Certificate.VerifyResponse(response, true)){
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds the post text by plain concatenation, placing request, requestParamName and
        /// country as given, with no encoding here, between fixed StringTable fragments. The
        /// configuration value under Text40 is also inserted, and CheckAppSettings confirms that
        /// key exists before it calls this; Settings.relayState goes through the Text44 format as
        /// its bool text, False by default.
        /// </summary>
        public static string PreparePost(string request, string requestParamName, string country ) {
            //Prepare the signed XML to send in the POST request
            string paramSeparator = StringTable.Text36();
            string _postRequest = StringTable.Text37() + paramSeparator + 
                                  StringTable.Text38() + paramSeparator + 
                                  StringTable.Text39() + Config.AppSettings[StringTable.Text40()].Value + 
                                  StringTable.Text41() + requestParamName + 
                                  StringTable.Text42() + request + 
                                  StringTable.Text43() + string.Format(StringTable.Text44(), Settings.relayState) + 
                                  StringTable.Text45() + country + StringTable.Text46() + 
                                  paramSeparator + StringTable.Text47() + 
                                  paramSeparator + StringTable.Text48() + 
                                  paramSeparator + StringTable.Text49();
            return _postRequest;
        }
    }
}
