// Declaración de campo

using OBRIVIA.Utilities.General;
using OBRIVIA.galriTia;
using System;
using System.Data;
using System.Runtime.Serialization;

namespace OBRIVIA.Data
{
	/// <summary>
	/// Describes one table column (name, CLR type, key, identity, nullability, uniqueness, length,
	/// precision and scale) and renders it as a SQL column definition in the dialect of the
	/// DataManager passed to the constructor. Description joins four parts: the quoted name, the
	/// type text from DataTypeDescriptor, a null clause and, for identity columns, the clause from
	/// IdentityFieldDescriptor. Custom binary serialization writes the CLR type by its full name
	/// and the default value as a type name plus text, and the protected constructor rebuilds the
	/// instance from those entries.
	/// </summary>
	[Serializable()]
	public class FieldSettings :  MarshalByRefObject, ISerializable
	{		
		/// <summary>
		/// Apart from being stored and serialized, DataTypeDescriptor reads it only for DateTime
		/// columns, where DbType.Date chooses DATE over SMALLDATETIME or TIMESTAMP.
		/// </summary>
		internal DbType _DataTypeSQL { get; set; }
		internal string _FieldName;
		internal object _DefaultValue;
		internal bool _Identity;
		internal bool _Calculated;
		/// <summary>
		/// -1 asks for the unbounded text type (NVARCHAR(MAX), LONGTEXT or LONG); 1 to 8000, or 1
		/// to 4000 on Oracle, becomes an explicit length on string columns.
		/// </summary>
		internal int _Length;
		/// <summary>
		/// Precision and scale only shape DECIMAL columns; when both are 0 the type falls back to
		/// (38,14).
		/// </summary>
		internal int _Precission;
		internal int _Scale;
		internal bool _Key;
		/// <summary>
		/// Holds the column's CLR type, not a name; DataTypeDescriptor switches on its lower-cased
		/// full name, such as "system.int32".
		/// </summary>
		internal Type _Name;
		/// <summary>
		/// Optional override read through CustomFieldType; while it is null the getter returns
		/// _Name instead.
		/// </summary>
		internal Type _CustomName;
		internal bool _AllowsNulls;
		internal bool _Unique;
		internal string _TableName;
		internal string _Schema;
		internal bool _Mapped;
		internal string _MappedField;

		/// <summary>
		/// Database kind and quote characters are copied from the DataManager once, so every
		/// fragment this instance builds uses that connection's dialect.
		/// </summary>
		eDBType pDbType;
		private string pOpenQuote;
		private string pCloseQuote;

		// Constructor para insertar campos
		public FieldSettings(DataManager dm, string fieldName, string schema, bool key,
								 bool identity, bool allowNull, Type fieldType, bool unique, string tableName, int length, bool calculated = false, DbType dbtype = DbType.Object, int precission=0, int scale=0)
		{
			pDbType = dm.Type;
			pOpenQuote = dm.OpenQuote;
			pCloseQuote = dm.CloseQuote;
			// _DefaultValue is not set here; SetDefault fills it later.
			_FieldName = fieldName;
			_Key = key;
			_Identity = identity;
			_AllowsNulls = allowNull;
			_Name = fieldType;
			_Unique = unique;
			_TableName = tableName;
			_Schema = schema;
			_Length = length;
			_Calculated = calculated;
			_DataTypeSQL = dbtype;
			_Precission = precission;
			_Scale = scale;
		}

		/// <summary>
		/// Each value goes under its field's name, and the protected constructor reads the same
		/// names back, so renaming an entry on one side breaks streams written by the other.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_FieldName", _FieldName);
			// An empty type name marks that there is no default, and the reading constructor tests
			// for exactly that empty string before it looks for a _DefaultValue entry.
			if (_DefaultValue != null)
			{
				info.AddValue("_TipoDefecto", _DefaultValue.GetType().FullName);
				// en del valor por defecto se guarda un Xml no en Binario
				// ya que de esta forma cuando hagamos modificaciones en clases que
				// modifique el binario, solo será un problema si existe el campo por defecto
				info.AddValue("_DefaultValue", Util.ObjectToStr(_DefaultValue));
			}
			else
			{
				info.AddValue("_TipoDefecto", "");
			}
			info.AddValue("_Identity", _Identity);
			info.AddValue("_Calculated", _Calculated);
			info.AddValue("_DataTypeSQL", _DataTypeSQL);
			info.AddValue("_Length", _Length);
			info.AddValue("_Key", _Key);
			// Type.GetType, used on reading, returns null for a bare full name it cannot find in
			// the calling assembly or the core library.
			info.AddValue("_Name", _Name.FullName);
			info.AddValue("_AllowsNulls", _AllowsNulls);
			info.AddValue("_Unique", _Unique);
			info.AddValue("_TableName", _TableName);
			info.AddValue("_Schema", _Schema);
			info.AddValue("_Mapped", _Mapped);
			info.AddValue("_MappedField", _MappedField);
		}

		// constructor para recuperar de un flujo binario
		protected FieldSettings(SerializationInfo info, StreamingContext context)
		{
			_FieldName = info.GetString("_FieldName");
			string tipoDefecto = info.GetString("_TipoDefecto");
			// The _DefaultValue entry is written only when a type name was stored, so it is read
			// only inside this check.
			if (tipoDefecto != "")
			{
				// El defecto se recupera como Xml
				_DefaultValue = Util.StrToObject(tipoDefecto, info.GetString("_DefaultValue"));
			}
			_Identity = info.GetBoolean("_Identity");
			_Calculated = info.GetBoolean("_Calculated");
			_DataTypeSQL = (DbType)info.GetInt32("_DataTypeSQL");
			_Length = info.GetInt32("_Length");
			_Key = Util.ConvertToBoolean(info.GetString("_Key"));
			_Name = Type.GetType(info.GetString("_Name"));
			_AllowsNulls = info.GetBoolean("_AllowsNulls");
			_Unique = info.GetBoolean("_Unique");
			_TableName = info.GetString("_TableName");
			_Schema = info.GetString("_Schema");
			_Mapped = info.GetBoolean("_Mapped");
			_MappedField = info.GetString("_MappedField");
		}

		public string FieldName
		{
			get { return _FieldName; }
		}

		public object DefaultValue
		{
			get { return _DefaultValue; }
		}

		public bool Identity
		{
			get { return _Identity; }
		}

		public bool Calculated
		{
			get { return _Calculated; }
		}

		public System.Data.DbType DataTypeSQL
		{
			get { return _DataTypeSQL; }
		}

		public bool Key
		{
			get { return _Key; }
		}

		public Type FieldType
		{
			get { return _Name; }
		}

		public Type CustomFieldType
		{
			get
			{
				if (_CustomName == null)
					return _Name;
				else
					return _CustomName;
			}
			set
			{
				_CustomName = value;
			}
		}

		public bool AllowsNulls
		{
			get { return _AllowsNulls; }
		}

		public bool Unique
		{
			get { return _Unique; }
		}

		public string TableName
		{
			get { return _TableName; }
		}

		public string Schema
		{
			get { return _Schema; }
		}

		public int Length
		{
			get { return _Length; }
		}

		public string MappedField
		{
			get { return _MappedField; }
		}

		public bool Mapped
		{
			get { return _Mapped; }
		}

		/// <summary>
		/// A key column is always required; otherwise a column is required only when it rejects
		/// nulls, has no default and is not an identity. For example, a NOT NULL Int32 with no
		/// default gives true, while the same column marked as identity gives false.
		/// </summary>
		public bool Required
		{
			get
			{
				if (this._Key)
					return true;
				if (!this._AllowsNulls)
				{
					if (this._DefaultValue == null)
					{
						if (this.Identity)
							return false;
						else
							return true;
					}
					else
						return false;
				}
				else
					return false;
			}
		}

		/// <summary>
		/// Only System.Boolean fields pass the text through Util.ConvertToBoolean; any other field
		/// type keeps the raw string as its default.
		/// </summary>
		public void SetDefault(string aValue)
		{
			if (this.FieldType.ToString() == "System.Boolean")
			{
				this._DefaultValue = Util.ConvertToBoolean(aValue);
			}
			else
				this._DefaultValue = aValue;
		}

		/// <summary>
		/// For example, with backtick quotes on MySQL, an Int32 identity field Id that rejects
		/// nulls yields "`Id` INT  NOT NULL  AUTO_INCREMENT ", keeping the doubled spaces exactly
		/// as the concatenation produces them.
		/// </summary>
		public string Description()
		{
			try
			{
				string descriptor = pOpenQuote + FieldName + pCloseQuote + " ";
				descriptor += DataTypeDescriptor() + " ";
				if (AllowsNulls)
				{
					descriptor += " NULL ";
				}
				else
				{
					if (pDbType == eDBType.eDBType_ORACLE)
					{
						// Identity fields doesnt need a value to replace null
						if (!Identity)
						{
							descriptor += " NOT NULL ";
						}
					}
					else
					{
						descriptor += " NOT NULL ";
					}
				}
				// The identity clause always comes last, after the null clause.
				if (Identity)
				{
					descriptor += " " + IdentityFieldDescriptor() + " ";
				}
				return descriptor;
			}
			catch (Exception ex)
			{
				// Failures from DataTypeDescriptor arrive already wrapped, so the message carries
				// both prefixes, as in
				// "FieldSettings.Description:FieldSettings.DataTypeDescriptor:...".
				throw new InvalidOperationException("FieldSettings.Description:" + ex.Message, ex);
			}
		}
		private string IdentityFieldDescriptor()
		{
			// OleDb and any unlisted database kind throw here, and Description rethrows the error
			// with its own prefix.
			switch (pDbType)
			{
				case eDBType.eDBType_SQLSERVER:
					return "IDENTITY(1,1)";

				case eDBType.eDBType_OLEDB:
					throw new System.ArgumentException("OleDb IdentityFieldDescriptor not implemented");

				case eDBType.eDBType_MYSQL:
					return "AUTO_INCREMENT";

				case eDBType.eDBType_ORACLE:
					return "GENERATED BY DEFAULT ON NULL AS IDENTITY";

				default:
					throw new System.InvalidOperationException("Invalid data type");
			}
		}
		/// <summary>
		/// SQL Server branches mostly set tipo and reach the final return, while the other dialects
		/// return directly. Every exception, including the ones for OleDb and for unknown kinds, is
		/// rethrown with this method's name.
		/// </summary>
		private string DataTypeDescriptor()
		{
			try
			{

				string tipo = "";
				// for padding always ToLower
				switch (this._Name.ToString().ToLower())
				{
					case "system.boolean":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "BIT";
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "BOOLEAN";

							case eDBType.eDBType_ORACLE:
								return "NUMBER(1)";

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.byte":
					case "system.sbyte":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "TINYINT";
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "TINYINT";

							case eDBType.eDBType_ORACLE:
								return "NUMBER(3)";

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.char":
					case "system.string":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "NVARCHAR";
								// A length outside 1..8000 that is not -1 leaves a bare NVARCHAR.
								if ((Length > 0) && (Length <= 8000))
								{
									tipo += "(" + Convert.ToString(Length) + ")";
								}
								else if (Length == -1)
								{
									tipo += "(MAX)";
								}
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								// On MySQL, and on Oracle with its 4000 limit, a length outside
								// the range that is not -1 leaves tipo as the empty string, so the
								// column gets no type text.
								if ((Length > 0) && (Length <= 8000))
								{
									tipo = "NVARCHAR(" + Convert.ToString(Length) + ")";
								}
								else if (Length == -1)
								{
									tipo = "LONGTEXT";
								}
								break;

							case eDBType.eDBType_ORACLE:
								if ((Length > 0) && (Length <= 4000))
								{
									tipo += "VARCHAR2(" + Convert.ToString(Length) + ")";
								}
								else if (Length == -1)
								{
									// para string de >4000
									tipo = "LONG";
								}
								break;

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.datetime":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								// For DateTime, _DataTypeSQL decides DATE against SMALLDATETIME on
								// SQL Server or TIMESTAMP on Oracle; MySQL always gets DATETIME.
								if (_DataTypeSQL == DbType.Date)
								{
									return "DATE";
								}
								else
								{
									return "SMALLDATETIME";
								}

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "DATETIME";

							case eDBType.eDBType_ORACLE:
								if (_DataTypeSQL == DbType.Date)
								{
									return "DATE";
								}
								else
								{
									return "TIMESTAMP";
								}

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.decimal":
						string precission = "";
						// Precision 10 with scale 2 gives DECIMAL(10,2) on every supported
						// dialect. Only both values at zero select (38,14), so precision 0 with
						// scale 2 yields DECIMAL(0,2).
						if (this._Precission == 0 && this._Scale == 0)
						{
							precission = "(38,14)";
						}
						else
						{
							precission="(" + Convert.ToString(this._Precission) + "," + Convert.ToString(this._Scale) + ")";
						}
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								return "DECIMAL" + precission;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "DECIMAL" + precission;

							case eDBType.eDBType_ORACLE:
								return "DECIMAL" + precission;

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					// Double maps to FLOAT, FLOAT and FLOAT(53), while Single maps to REAL, FLOAT
					// and FLOAT(24), for SQL Server, MySQL and Oracle in that order.
					case "system.double":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "FLOAT";
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "FLOAT";

							case eDBType.eDBType_ORACLE:
								return "FLOAT(53)";

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.int32":
					case "system.uint32":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "INT";
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "INT";

							// for oracle we use decimal type
							case eDBType.eDBType_ORACLE:
								return "NUMBER(10)";

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.int64":
					case "system.uint64":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "BIGINT";
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "BIGINT";

							// for oracle we use decimal type
							case eDBType.eDBType_ORACLE:
								return "NUMBER(20)";

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.int16":
					case "system.uint16":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "SMALLINT";
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "SMALLINT";

							// for oracle we use decimal type
							case eDBType.eDBType_ORACLE:
								return "NUMBER(5)";

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					case "system.single":
						switch (pDbType)
						{
							case eDBType.eDBType_SQLSERVER:
								tipo = "REAL";
								break;

							case eDBType.eDBType_OLEDB:
								throw new System.ArgumentException("OleDb DataTypeDescriptor not implemented");

							case eDBType.eDBType_MYSQL:
								return "FLOAT";

							case eDBType.eDBType_ORACLE:
								return "FLOAT(24)";

							default:
								throw new System.InvalidOperationException("Invalid DB type");
						}
						break;

					// System.Object, and any type without a case here, throws
					// NotImplementedException. That includes nullable wrappers, whose full name
					// starts with System.Nullable.
					case "system.object":
						throw new NotImplementedException("Data type " + this._Name.ToString() + " not implemented");

					default:
						throw new NotImplementedException("Data type " + this._Name.ToString() + " not implemented");
				}
				return tipo;
			}
			catch (Exception ex)
			{
				throw new InvalidOperationException("FieldSettings.DataTypeDescriptor:" + ex.Message, ex);
			}
		}
	}
}
