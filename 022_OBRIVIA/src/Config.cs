/*
 * Gives the application its settings from a configuration database, plus a mail client taken from
 * the service provider. The AppSettings getter looks in the memory cache under the key
 * "AppSettings". On a miss it builds a new Settings, which loads every row through the
 * "pNet_LoadSettings" stored procedure and pushes the LogLevel and Sentinel values into Util.
 * Assigning a Setting's Value writes it straight back to the settings table. Reload only evicts
 * the cache entry, so the next AppSettings read queries the database again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Data.Common;
using OBRIVIA.Data;
using Microsoft.Extensions.Caching.Memory;
using OBRIVIA.Utilities.General;

namespace OBRIVIA
{
	public class Config
	{
		#region "Public Properties"
		/// <summary>
		/// A "DisableCache" row must exist, or the indexer throws; when it is true, nothing is
		/// cached and every read builds and loads a new Settings.
		/// </summary>
		public static ISettings AppSettings
		{
			get
			{
				//Get Cache 
				IMemoryCache _memoryCache = (IMemoryCache)ServiceProvider.GetService(typeof(IMemoryCache));

				//Create instance of Settings
				Settings objSettings;

				//Do check
				if ((_memoryCache.Get("AppSettings") == null))
				{
					//Build new settings
					objSettings = new Settings();

					//Check if cache can be used
					if (!Util.ConvertToBoolean(objSettings["DisableCache"].Value))
					{
						//Setup Cache Options
						MemoryCacheEntryOptions cacheOptions = new MemoryCacheEntryOptions()
							.SetSlidingExpiration(TimeSpan.FromHours(2)).SetPriority(CacheItemPriority.NeverRemove);

						//Insert in Cache
						_memoryCache.Set("AppSettings", objSettings, cacheOptions);
					}
				}
				else
				{
					//Get settings from memory
					objSettings = (Settings)_memoryCache.Get("AppSettings");
				}

				//Return settings
				return objSettings;

			}
		}

		/// <summary>
		/// Resolved again from the service provider on each read, not held by this class.
		/// </summary>
		public static IMailClient MailClient
		{
			get
			{
				return (IMailClient)ServiceProvider.GetService(typeof(IMailClient));
			}
		}

		#endregion

		[Serializable()]
		public class Setting : ISetting
		{
			//member variables
			internal string _SettingName;
			internal string _Value;

			public string SettingName
			{
				get
				{
					return _SettingName;
				}
				set
				{
					_SettingName = value;
				}
			}
			//Instance Methods
			public string Value
			{
				get
				{
					return _Value;
				}
				set
				{
					// The field is set before the database write, so a failed write throws but the
					// new value stays in memory.
					_Value = value;
					UpdateData(SettingName, value);
				}
			}
			public string IconName;
			public string Description;

			private void UpdateData(string SettingName, string SettingValue)
			{
				// The configuration database is reached through DataManager, with the provider the
				// application's connection strings name.
				var dm = new DataManager("ConfConnectionString");
				// A null value or name is sent as an empty string.
				var pValue = dm._connector.GetDbParameter();
				pValue.ParameterName = "@SettingValue";
				pValue.Value = SettingValue ?? string.Empty;
				var pName = dm._connector.GetDbParameter();
				pName.ParameterName = "@SettingName";
				pName.Value = SettingName ?? string.Empty;

				// If no row has this name, no row changes and no error is raised.
				dm.ExecuteSql("update settings set SettingValue=@SettingValue where SettingName=@SettingName", new List<DbParameter> { pValue, pName });
				// Failures are read from LastException here and rethrown, wrapped with that
				// exception as the inner one.
				if (dm.LastException != null)
				{
					throw new System.InvalidOperationException("error updating params", dm.LastException);
				}
			}
		}

		[Serializable()]
		public class Settings : Dictionary<string, ISetting>, ISettings
		{
			#region "Private Variables"
			/// <summary>
			/// This uses the same cache and key as AppSettings, which is what lets Reload evict
			/// that entry.
			/// </summary>
			private IMemoryCache _memoryCache = (IMemoryCache)ServiceProvider.GetService(typeof(IMemoryCache));
			#endregion

			#region "Public Methods"
			/// <summary>
			/// Evicting does not refresh this instance; callers holding it keep the old values
			/// until they read AppSettings again.
			/// </summary>
			public void Reload()
			{
				if ((_memoryCache.Get("AppSettings") != null))
				{
					_memoryCache.Remove("AppSettings");
				}
			}
			#endregion

			public Settings(): base()
			{
				_loadSettings();
			}

			/// <summary>
			/// A duplicate or null name makes Dictionary.Add throw, so false comes back and the
			/// item is not stored.
			/// </summary>
			public bool Add(ISetting Setting)
			{
				try
				{
					base.Add(Setting.SettingName.ToString(), Setting);
					return true;
				}
				catch (Exception exp)
				{
					return false;
				}
			}

			/// <summary>
			/// Dictionary.Remove does not throw for an absent name, so this returns true even if
			/// nothing was removed.
			/// </summary>
			public bool Remove(ISetting Setting)
			{
				try
				{
					base.Remove(Setting.SettingName.ToString());
					return true;
				}
				catch (Exception exp)
				{
					return false;
				}
			}
			public bool Contains(string SettingName)
			{
				try
				{
					return this.Keys.Contains(SettingName);
				}
				catch (Exception exp)
				{
					return false;
				}
			}

			private void _loadSettings()
			{
				BaseCollection Colx = new BaseCollection();
				try
				{
					// A null table from GetData throws here and is wrapped below; when names
					// repeat, the first row wins because later Adds return false.
					foreach (DataRow _Row in GetData().Rows)
					{
						//Build object
						Setting _Setting = new Setting();
						_Setting.SettingName = _Row["SettingName"].ToString();
						// The field is set directly because going through Value would write each
						// loaded value back to the database.
						_Setting._Value = _Row["SettingValue"].ToString();
						_Setting.IconName = _Row["IconName"].ToString();
						_Setting.Description = _Row["Description"].ToString();

						//Add to collection
						this.Add(_Setting);
					}

					//Check log level 
					if (this.ContainsKey("LogLevel"))
					{
						//Set log
						Util.LogLevel = base["LogLevel"].Value;
					}

					//Check sentinel enabled 
					if (this.ContainsKey("SentinelEnabled"))
					{
						//Set sentinel
						Util.SentinelEnabled = Util.ConvertToBoolean(base["SentinelEnabled"].Value);
					}

					//Check sentinel level 
					if (this.ContainsKey("SentinelLevel"))
					{
						//Set sentinel
						Util.SentinelLevel = Convert.ToInt32(base["SentinelLevel"].Value);
					}
				}
				catch (Exception exp)
				{
					// Because the constructor runs this, any failure here, including a non-numeric
					// SentinelLevel, makes the AppSettings getter throw.
					throw new System.InvalidOperationException("Error Loading Settings.", exp);
				}
			}

			private DataTable GetData()
			{
				DataTable dt = new DataTable();
				try
				{
					// A false result and any exception both give null, which _loadSettings then
					// turns into its wrapped error.
					return new DataManager("ConfConnectionString").ExecuteStoredResult("pNet_LoadSettings", new BaseCollection(), ref dt) ? dt : null;
				}
				catch
				{
					return null;
				}
			}
		}
		public Config()
		{
		}
	}
}
