/*
 * Routes image operations for an object to one of two back ends. The mode comes from that object's
 * row in Objects_Images_Settings: "obrivia" selects ImageManager_ELVAVEL, and any other value
 * selects ImageManager_ERP. Every public operation except GetClassification looks up that row
 * first, so an object with no settings fails before reaching either back end. GetClassification
 * reads the image classification table directly into result objects.
 */
using System;
using System.Collections.Generic;
using OBRIVIA.Data;
using System.Data;
using OBRIVIA.Exceptions;
using OBRIVIA.Security;
using OBRIVIA.Utilities;
using OBRIVIA.Utilities.General;
using OBRIVIA.Web;
using norbeDor.Models.ui;
using static norbeDor.Models.ui.ImageManagerControllerModel;
using System.Linq;
using OBRIVIA.Configuration.Tokens;
using System.Data.Common;

namespace OBRIVIA.UI
{
    public class ImageManager
	{
		#region Images	
		/// <summary>
		/// ImageId and imageClassId narrow the query in the chosen back end, and AdditionalWhere is
		/// forwarded as given after quote conversion.
		/// </summary>
		public static ImageResult[] GetImages(string ObjectId, string ObjectName, string ImageId = null,string AdditionalWhere = null,string imageClassId = "")
        {
			string Mode = GetConfigObj(ObjectName).mode;
			// Double quotes become single quotes, so Name = "x" is passed on as Name = 'x'.
			if(!Util.IsNull(AdditionalWhere) && AdditionalWhere.Contains("\"")) AdditionalWhere = AdditionalWhere.Replace("\"", "'");
            if (Mode == "obrivia")
				return ImageManager_ELVAVEL.GetImages(ObjectId, ObjectName, ImageId,AdditionalWhere,imageClassId);
			else
				return ImageManager_ERP.GetImages(ObjectId, ObjectName, ImageId, AdditionalWhere, imageClassId);
		}
		public static ImageResult SetImage(string ObjectName, string ObjectId, string Name, string Base64, bool IgnoreIfExists = false,ConfToken ConfToken=null,string imageClassId="", string creationDate = "",string LastProcessName=null, string LastAfterProcessName=null)
		{ 
			// The ELVAVEL back end gets an empty ERP object name; the ERP back end gets the
			// lowercased ERPObjectName from the settings row.
			ConfigResult configObj = GetConfigObj(ObjectName);
			if(configObj.mode == "obrivia")
				return ImageManager_ELVAVEL.SetImage(ObjectName,"", ObjectId, Name, Base64, IgnoreIfExists,ConfToken,imageClassId,creationDate, "", LastProcessName, LastAfterProcessName);
			else
                return ImageManager_ERP.SetImage(ObjectName,configObj.ERPObjectName, ObjectId, Name, Base64, IgnoreIfExists,ConfToken, imageClassId, creationDate, "", LastProcessName, LastAfterProcessName);			
		}
		public static ImageResult RemoveImage(string ImageId, string ObjectName, string LastProcessName=null, string LastAfterProcessName=null)
		{
			if(GetConfigObj(ObjectName).mode == "obrivia")
				return ImageManager_ELVAVEL.RemoveImage(ImageId, ObjectName, LastProcessName, LastAfterProcessName);
			else 
				return ImageManager_ERP.RemoveImage(ImageId, ObjectName, LastProcessName, LastAfterProcessName); 
		}
		public static  ImageResult UpdateImage(string ImageId, bool MainImage, int OrderNumber, string ObjectName)
		{
			if(GetConfigObj(ObjectName).mode == "obrivia")
				return ImageManager_ELVAVEL.UpdateImage(ImageId,MainImage,OrderNumber, ObjectName);
			else 
				return ImageManager_ERP.UpdateImage(ImageId, MainImage, OrderNumber, ObjectName); 
		}
		public static ClassificationResult[] GetClassification()
		{
			try
			{
				DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);
				DataTable ds = dm.DataTable("SELECT * FROM Objects_Images_Classification",null);
				// Starts empty, so a table with no rows returns a zero-length array rather than
				// null.
				var returnValue= new ClassificationResult[0];
				var i = 0;
				foreach (DataRow dataRow in ds.Rows)
				{
					var data = new ClassificationResult
					{
						imageClassId =Convert.ToString(dataRow["ImageClassId"]),
						Descrip = dataRow["Descrip"].ToString(),
					};
					// The array is reallocated one larger per row and the old items copied in,
					// keeping row order: after three rows the result holds three items.
					var tempArray = returnValue;
					returnValue = new ClassificationResult[i + 1];
					tempArray?.CopyTo(returnValue, 0);
					returnValue.SetValue(data, i);
					i++;
				}
				return returnValue;
            }
			catch (Exception ex)
			{
                // Connection and query errors surface as a LocalizedException with this message.
                throw new LocalizedException(ex, "Error getting classification.", LocalizedException.SeverityTypes.Error);
            }
        }
		/// <summary>
		/// Uses the same mode dispatch and quote handling as GetImages, with the ERP object name
		/// passed as in SetImage.
		/// </summary>
		public static ImageResult RemoveAllImages(string ObjectName, string ObjectId, string AdditionalWhere = null, string imageClassId = "")
		{
			ConfigResult configObj = GetConfigObj(ObjectName);
			if (!Util.IsNull(AdditionalWhere) && AdditionalWhere.Contains("\"")) AdditionalWhere = AdditionalWhere.Replace("\"", "'");

			if (configObj.mode == "obrivia")
				return ImageManager_ELVAVEL.RemoveAllImages(ObjectName, "", ObjectId, AdditionalWhere, imageClassId);
			else
				return ImageManager_ERP.RemoveAllImages(ObjectName, configObj.ERPObjectName, ObjectId, AdditionalWhere, imageClassId);
		}
		
		/// <summary>
		/// Dispatches like RemoveAllImages; what is downloaded and returned depends on the chosen
		/// back end.
		/// </summary>
		public static ImageResult DownloadAllImages(string ObjectName, string ObjectId, string AdditionalWhere = null, string imageClassId = "")
		{
			ConfigResult configObj = GetConfigObj(ObjectName);
			if (!Util.IsNull(AdditionalWhere) && AdditionalWhere.Contains("\"")) AdditionalWhere = AdditionalWhere.Replace("\"", "'");

			if (configObj.mode == "obrivia")
				return ImageManager_ELVAVEL.DownloadAllImages(ObjectName, "", ObjectId, AdditionalWhere, imageClassId);
			else
				return ImageManager_ERP.DownloadAllImages(ObjectName, configObj.ERPObjectName, ObjectId, AdditionalWhere, imageClassId);
		}
		#endregion

		#region Private
		/// <summary>
		/// Holds the routing data read by GetConfigObj; both values are lowercased.
		/// </summary>
		[Serializable]
		private class ConfigResult
        {
			/// <summary>
			/// Compared with "obrivia" after lowercasing, so the stored TypeId matches in any
			/// letter case.
			/// </summary>
			internal string mode;
			public string ERPObjectName;
		}
		/// <summary>
		/// One row of Objects_Images_Classification: its id as a string and its description.
		/// </summary>
		[Serializable]
		public class ClassificationResult
		{
			public string imageClassId;
			public string Descrip;
		}
        private static ConfigResult GetConfigObj(string ObjectName)
		{
            try
            {                
                DataManager dm = new DataManager("ConfConnectionString", false, null, null, null);
				// The object name is sent as a parameter of type String with size 128.
				List<DbParameter> prms = new List<DbParameter> { dm._connector.GetDbParameter("@ObjectName", DbType.String, 128) };
				prms[0].Value = ObjectName;

				// With several settings rows for one name, only the first one returned is used.
				DataTable ds = dm.DataTable("SELECT TOP 1 * FROM Objects_Images_Settings WHERE ObjectName = @ObjectName", prms);
				if (ds.Rows.Count > 0)
				{
					ConfigResult sr = new ConfigResult
					{
						mode = ds.Rows[0]["TypeId"].ToString().ToLower(),
						ERPObjectName = ds.Rows[0]["ERPObjectName"].ToString().ToLower()
					};
					return sr;
				}
				// Thrown inside the try, so callers receive it wrapped in the LocalizedException
				// below.
				throw new InvalidOperationException("No image settings found for object '" + ObjectName + "'.");
			}
            catch (Exception ex)
            {
                throw new LocalizedException(ex, "Error getting object configuration.", LocalizedException.SeverityTypes.Error);
            }
            
        }
		#endregion
	}
}
