/*
 * Builds a signed pass package from display values given to the constructor. generatePassbook runs
 * under impersonation and reads the pass type id, team id and two certificate settings. It fills a
 * PassGeneratorRequest with the stored fields, colors, barcode and images, and returns the bytes
 * from PassGenerator. An exception inside generation gives null instead of propagating.
 */
using OBRIVIA.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Security;
using OBRIVIA.Utilities.General;
using Passbook.Generator;
using Passbook.Generator.Fields;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Web;
using static System.Net.Mime.MediaTypeNames;

namespace OBRIVIA {
	public class flxPassbook {
		private List<KeyValuePair<String, String>> aPrimaryField;
		private String aBackgroundColor;
		private String aForegroundColor;
		private String aLabelColor;
		private Byte[] aIcon;
		private String aDescription;
		private String aOrganizationName;
		private String aLogoText;
		private String aBarcode;
		/// <summary>
		/// The default pair has a null Key and Value, which generatePassbook reads as no header
		/// field.
		/// </summary>
		private KeyValuePair<String, String> aHeaderField = new KeyValuePair<String, String>();
		private Byte[] aLogo;
		private List<KeyValuePair<String, String>> aSecondaryField = null;
		private List<KeyValuePair<String, String>> aAuxiliaryField = null;
		private List<KeyValuePair<String, String>> aBackField = null;
		private Byte[] aThumbnail = null;

		/// <summary>
		/// The optional barcode, lists and images may stay null and are then left out of the pass.
		/// A null PrimaryField makes generation fail and return null.
		/// </summary>
		public flxPassbook(List<KeyValuePair<String, String>> PrimaryField, String BackgroundColor, String ForegroundColor, String LabelColor, Byte[] Icon, String Description, String OrganizationName, String LogoText,
					  String Barcode = null, KeyValuePair<String, String> HeaderField = new KeyValuePair<String, String>(), Byte[] Logo = null, List<KeyValuePair<String, String>> SecondaryField = null,
					  List<KeyValuePair<String, String>> AuxiliaryField = null, List<KeyValuePair<String, String>> BackField = null, Byte[] Thumbnail = null) {
			aPrimaryField = PrimaryField;
			aBackgroundColor = BackgroundColor;
			aForegroundColor = ForegroundColor;
			aLabelColor = LabelColor;
			aIcon = Icon;
			aDescription = Description;
			aOrganizationName = OrganizationName;
			aLogoText = LogoText;
			aBarcode = Barcode;
			aHeaderField = HeaderField;
			aLogo = Logo;
			aSecondaryField = SecondaryField;
			aAuxiliaryField = AuxiliaryField;
			aBackField = BackField;
			aThumbnail = Thumbnail;
		}

		public Byte[] generatePassbook() {
			var impersonate = new Impersonate();
			try {
				return (Byte[])impersonate.startImpersonation(() =>
				{
					// A fresh GUID per call gives every generated pass its own serial number.
					String m_strSerialCode = Guid.NewGuid().ToString();

					var oGenerator = new PassGenerator();
					var oRequest = new PassGeneratorRequest();
					//// Set current Connection String.
					new DataManager();
					// One counter numbers fields across all sections so their keys stay distinct.
					// Two primary fields and one back field get key0, key1 and key2, and a header
					// field then takes key3.
					int m_iFieldKeyCounter = 0;
					// Each required setting is checked before use; a LocalizedException thrown
					// here is caught below and becomes a null result.
					if (Util.IsBlank(Config.AppSettings["Passbook_PassTypeIdentifier"]!.Value))
						throw new LocalizedException("PassbookPassTypeIdentifier doesn't exist", LocalizedException.SeverityTypes.Error);
					oRequest.PassTypeIdentifier = Config.AppSettings["Passbook_PassTypeIdentifier"]!.Value;

					if (Util.IsBlank(Config.AppSettings["Passbook_TeamIdentifier"]!.Value))
						throw new LocalizedException("PassbookTeamIdentifier doesn't exist", LocalizedException.SeverityTypes.Error);
					oRequest.TeamIdentifier = Config.AppSettings["Passbook_TeamIdentifier"]!.Value;

					// The signing certificate needs both its file path and its password; without
					// either one, generation stops.
					if (!Util.IsBlank(Config.AppSettings["Passbook_CertificatePath"]!.Value) && !Util.IsBlank(Config.AppSettings["Passbook_CertificatePassword"]!.Value))
						oRequest.PassbookCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Config.AppSettings["Passbook_CertificatePath"]!.Value, Config.AppSettings["Passbook_CertificatePassword"]!.Value);
					else
						throw new LocalizedException("PassbookCertificatePath or PassbookCertificatePassword doesn't exist", LocalizedException.SeverityTypes.Error);

					// The second certificate's path is also required, and that certificate is
					// loaded without a password.
					if (!Util.IsBlank(Config.AppSettings["Passbook_AppleWWDRCACertificatePath"]!.Value))
						oRequest.AppleWWDRCACertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Config.AppSettings["Passbook_AppleWWDRCACertificatePath"]!.Value);
					else
						throw new LocalizedException("PassbookAppleWWDRCACertificatePath doesn't exist", LocalizedException.SeverityTypes.Error);

					//// Pass information.
					oRequest.SerialNumber = m_strSerialCode;

					foreach (var item in aPrimaryField) {
						oRequest.AddPrimaryField(new StandardField("key" + m_iFieldKeyCounter, item.Key.ToString(), item.Value.ToString()));
						m_iFieldKeyCounter++;
					}
					oRequest.Description = aDescription;
					oRequest.OrganizationName = aOrganizationName;
					oRequest.LogoText = aLogoText;
					oRequest.BackgroundColor = aBackgroundColor;
					oRequest.LabelColor = aLabelColor;
					oRequest.ForegroundColor = aForegroundColor;
					if (aSecondaryField != null) {
						foreach (var item in aSecondaryField) {
							oRequest.AddSecondaryField(new StandardField("key" + m_iFieldKeyCounter, item.Key.ToString(), item.Value.ToString()));
							m_iFieldKeyCounter++;
						}
					}
					if (aAuxiliaryField != null) {
						foreach (var item in aAuxiliaryField) {
							oRequest.AddAuxiliaryField(new StandardField("key" + m_iFieldKeyCounter, item.Key.ToString(), item.Value.ToString()));
							m_iFieldKeyCounter++;
						}
					}
					if (aBackField != null) {
						foreach (var item in aBackField) {
							oRequest.AddBackField(new StandardField("key" + m_iFieldKeyCounter, item.Key.ToString(), item.Value.ToString()));
							m_iFieldKeyCounter++;
						}
					}

					////// Images.
					oRequest.Images.Add(PassbookImage.Icon, aIcon);
					// The same icon bytes serve all three resolutions. The logo and thumbnail
					// below follow this pattern, but only when they were provided.
					oRequest.Images.Add(PassbookImage.Icon2X, aIcon);
					oRequest.Images.Add(PassbookImage.Icon3X, aIcon);
					// The barcode is added as a QR code with ISO-8859-1 message encoding, and only
					// when a value was given.
					if (!Util.IsBlank(aBarcode)) {
						oRequest.AddBarcode(BarcodeType.PKBarcodeFormatQR, aBarcode, "ISO-8859-1");
					}
					// The header field is added only when both parts are non-null. It reuses the
					// counter without advancing it, since no field follows.
					if (aHeaderField.Key != null && aHeaderField.Value != null) {
						oRequest.AddHeaderField(new StandardField("key" + m_iFieldKeyCounter, Convert.ToString(aHeaderField.Key), Convert.ToString(aHeaderField.Value)));
					}
					if (!Util.IsBlank(aLogo)) {
						oRequest.Images.Add(PassbookImage.Logo, aLogo);
						oRequest.Images.Add(PassbookImage.Logo2X, aLogo);
						oRequest.Images.Add(PassbookImage.Logo3X, aLogo);
					}
					if (!Util.IsBlank(aThumbnail)) {
						oRequest.Images.Add(PassbookImage.Thumbnail, aThumbnail);
						oRequest.Images.Add(PassbookImage.Thumbnail2X, aThumbnail);
						oRequest.Images.Add(PassbookImage.Thumbnail3X, aThumbnail);
					}

					return oGenerator.Generate(oRequest);
				});
			}
			catch (Exception) {
				// Any exception from settings, certificates, impersonation or generation ends here
				// as a null result, and its cause is discarded.
				return null;
			}
		}
	}
}
