using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.Types.PropertyObject
{
    /// <summary>
    /// No es Buffback porque estos objetos no se ven reflejados en la BD.
    /// 
    /// </summary>
    public class PropertyObjectBase : INotifyPropertyChanged, IDynamicPropertyProvider
    {
        public static string MSG_ErrorUpdating;
        public static string MSG_FromType;
        public static string MSG_To;

        /// <summary>
        /// These texts build the FormatException message thrown by SetProperty. The defaults are
        /// assigned before Helpers.TranslateMessages runs.
        /// </summary>
        static PropertyObjectBase()
        {
            MSG_ErrorUpdating = "Error al actualizar";
            MSG_FromType = "de tipo";
            MSG_To = "con el valor";
            Helpers.TranslateMessages<PropertyObjectBase>();
        }

        public PropertyObjectBase()
        {
        }

        /// <summary>
        /// Devuelve una lista con los nombres de las propiedades disponibles
        /// </summary>
        /// <returns></returns>
        public IList GetPropertyNames()
        {
            // Lists public properties, inherited ones included. The private "_" backing fields are
            // not part of the result.
            var pi = GetType().GetProperties();
            var names = new string[pi.Length];
            for(int i = 0; i < pi.Length; i++)
            {
                names[i] = pi[i].Name;
            }
            return names;
        }

        /// <summary>
        /// Obtiene el valor de la propiedad por su nombre
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object GetProperty(string name)
        {
            // Only non-public instance fields named "_" plus name are found. An unknown name
            // returns null, the same as a stored null.
            var fieldInfo = GetType().GetField("_" + name, BindingFlags.Instance | BindingFlags.NonPublic);
            if (fieldInfo == null)
            {
                return null;
            }
            return fieldInfo.GetValue(this);
        }

        /// <summary>
        /// Asigna el valor a la propiedad por su nombre
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void SetProperty(string name, object value)
        {
            // A null or empty name and an unknown name are both ignored silently, and no event is
            // raised.
            if(string.IsNullOrEmpty(name))
            {
                return;
            }
            var fieldInfo = GetType().GetField("_" + name, BindingFlags.Instance | BindingFlags.NonPublic);
            if(fieldInfo == null)
            {
                return;
            }
            var type = fieldInfo.FieldType;
            try
            {
                var typeCode = Type.GetTypeCode(type);
                // Control especial, si el valor asignado es un DBNULL, lo cambiamos por un null
                if(value is DBNull)
                {
                    value = null;
                }

                // For numeric, bool and other simple types, a null, DBNull or empty-text value is
                // stored as 0 converted to the field type. For example "" gives 0 in an int field
                // and false in a bool field. A date-time field gets its default value instead.
                switch (typeCode)
                {
                    case TypeCode.Empty:
                    case TypeCode.Object:
                    case TypeCode.Char:
                    case TypeCode.String:
                        fieldInfo.SetValue(this, Convert.ChangeType(value, type, null));
                        break;
                    default:
                        if(value != null && !string.IsNullOrEmpty(value.ToString()))
                        {
                            fieldInfo.SetValue(this, Convert.ChangeType(value, type, null));
                        } else
                        {
                            fieldInfo.SetValue(this, typeCode == TypeCode.DateTime ? (object)default(DateTime) : Convert.ChangeType(0, type, null));
                        }
                        break;
                }
                // The change event fires only after a successful store, carrying the name exactly
                // as passed.
                NotifyPropertyChanged(name);
            }
            catch (Exception) { throw new FormatException(PropertyObjectBase.MSG_ErrorUpdating + ":" + name + " " + MSG_FromType + " " + type + " " + MSG_To + " " + value); }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Raises the PropertyChanged event
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
