namespace Bratetia.Data
{
	/// <summary>
	/// Links an object code and environment type to the column holding its permission value.
	/// </summary>
	public class SecurityObject
	{
		/// <summary>
		/// Identifica el objeto según los códigos del configurador
		/// </summary>
		int m_objectCode;
		
		/// <summary>
		/// identifica entorno según los códigos del configurador
		/// </summary>
		int m_environmentType;
		
		/// <summary>
		/// Nombre de la columna del objeto que relaciona con permisos
		/// </summary>
		string m_environmentColumnName;

		/// <summary>
		/// Leaves the codes at 0 and the column name null until the properties are set.
		/// </summary>
		public SecurityObject()
		{
		}

		public SecurityObject(int ObjectCode, int EnvironmentType, string EnvironmentColumnName)
		{
			m_objectCode=ObjectCode;
			m_environmentType=EnvironmentType;
			m_environmentColumnName=EnvironmentColumnName;
		}
		
		public int ObjectCode
		{  
			set
			{  
				m_objectCode = value;
			}

			get{return m_objectCode;}
		}

		public int EnvironmentType
		{  
			set
			{  
				m_environmentType = value;
			}

			get{return m_environmentType;}
		}

		public string EnvironmentColumnName
		{  
			set
			{  
				m_environmentColumnName = value;
			}

			get{return m_environmentColumnName;}
		}

	}
}
