using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;

namespace Dapper
{
	/// <summary>
	/// Implements a basic member mapper.
	/// </summary>
	public sealed class SimpleMemberMap : SqlMapper.IMemberMap
	{
		/// <summary>
		/// Exactly one of the three members below is set, by whichever constructor ran; the other
		/// two stay null.
		/// </summary>
		private readonly string _columnName;
		private readonly PropertyInfo _property;
		private readonly FieldInfo _field;
		private readonly ParameterInfo _parameter;

		/// <summary>
		/// Creates a property mapper.
		/// </summary>
		/// <param name="columnName">The column name.</param>
		/// <param name="property">The property.</param>
		public SimpleMemberMap(string columnName, PropertyInfo property)
		{
			// Both arguments are required, so a missing column name or member fails at
			// construction rather than later during mapping.
			if (columnName == null)
				throw new ArgumentNullException("columnName");
			if (property == null)
				throw new ArgumentNullException("property");

			_columnName = columnName;
			_property = property;
		}

		/// <summary>
		/// Creates a field mapper.
		/// </summary>
		/// <param name="columnName">The column name.</param>
		/// <param name="field">The field.</param>
		public SimpleMemberMap(string columnName, FieldInfo field)
		{
			if (columnName == null)
				throw new ArgumentNullException("columnName");
			if (field == null)
				throw new ArgumentNullException("field");

			_columnName = columnName;
			_field = field;
		}

		/// <summary>
		/// Creates a constructor parameter mapper.
		/// </summary>
		/// <param name="columnName">The column name.</param>
		/// <param name="parameter">The constructor parameter.</param>
		public SimpleMemberMap(string columnName, ParameterInfo parameter)
		{
			if (columnName == null)
				throw new ArgumentNullException("columnName");
			if (parameter == null)
				throw new ArgumentNullException("parameter");

			_columnName = columnName;
			_parameter = parameter;
		}

		/// <summary>
		/// Gets the column name that the property maps to.
		/// </summary>
		public string ColumnName
		{
			get { return _columnName; }
		}

		/// <summary>
		/// Gets the mapped type member.
		/// </summary>
		public Type MemberType
		{
			get
			{
				// Only one member is ever set, so the order of these checks doesn't change the
				// result. The final null is unreachable through the constructors.
				if (_field != null)
					return _field.FieldType;
				if (_property != null)
					return _property.PropertyType;
				if (_parameter != null)
					return _parameter.ParameterType;

				return null;
			}
		}

		/// <summary>
		/// Gets the mapped property.
		/// </summary>
		public PropertyInfo Property
		{
			// Null unless this map was built with the PropertyInfo constructor; Field and
			// Parameter follow the same rule.
			get { return _property; }
		}

		/// <summary>
		/// Gets the mapped field.
		/// </summary>
		public FieldInfo Field
		{
			get { return _field; }
		}

		/// <summary>
		/// Gets the mapped constructor parameter.
		/// </summary>
		public ParameterInfo Parameter
		{
			get { return _parameter; }
		}
	}
}
