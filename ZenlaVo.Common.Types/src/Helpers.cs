using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Web.Hosting;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Globalization;

namespace ZenlaVo.Common.Types
{
    /// <summary>
    /// Utilidades comunes: traducción, rutas, tipos, hilos y geometrías
    /// </summary>
    public static class Helpers
    {
        public const string MessagePrefix = "MSG_";

        #region Traducción
        /// <summary>
        /// Traduce un texto con el <see cref="Translator"/> activo
        /// </summary>
        public static string Translate(string text)
        {
            return Translator.T(text);
        }

        /// <summary>
        /// Traduce los textos de un objeto (formulario, control...) con el <see cref="Translator"/> activo
        /// </summary>
        public static void Translate(object obj)
        {
            Translator.T(obj);
        }

        /// <summary>
        /// Traduce los mensajes de <typeparamref name="T"/>: sus campos estáticos de texto que
        /// empiezan por MSG_ y no son constantes ni readonly
        /// </summary>
        public static void TranslateMessages<T>()
        {
            TranslateMessages(typeof(T));
        }

        /// <summary>
        /// <see cref="TranslateMessages{T}"/> para un tipo dado por su Type (p. ej. una clase estática)
        /// </summary>
        public static void TranslateMessages(Type type)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var field in type.GetFields(flags))
            {
                if (field.FieldType != typeof(string) || field.IsLiteral || field.IsInitOnly || !field.Name.StartsWith(MessagePrefix))
                    continue;
                var text = (string)field.GetValue(null);
                if (!string.IsNullOrEmpty(text))
                    field.SetValue(null, Translate(text));
            }
        }
        #endregion

        #region Textos y colecciones
        /// <summary>
        /// <see cref="HelperString.Compare"/>
        /// </summary>
        public static int Compare(string str1, string str2, bool ignoreCase)
        {
            return HelperString.Compare(str1, str2, ignoreCase);
        }

        /// <summary>
        /// <see cref="HelperString.ListToString(IEnumerable, string)"/>
        /// </summary>
        public static string ListToString(IEnumerable collection, string itemSeparator)
        {
            return HelperString.ListToString(collection, itemSeparator);
        }

        /// <summary>
        /// <see cref="HelperString.ListToString(IEnumerable)"/>
        /// </summary>
        public static string ListToString(IEnumerable collection)
        {
            return HelperString.ListToString(collection);
        }

        public static bool IsNullOrEmpty<T>(IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }

        public static T[] GetEmptyArray<T>()
        {
            return new T[0];
        }

        /// <summary>
        /// Copia del array de atributos (null si es null)
        /// </summary>
        public static object[] CloneAttributes(object[] attributes)
        {
            return attributes == null ? null : (object[])attributes.Clone();
        }

        /// <summary>
        /// Copia profunda de <paramref name="obj"/>: serializándolo si es serializable, con su
        /// Clone si es ICloneable y, si no, copia de sus campos
        /// </summary>
        public static object Clone(object obj)
        {
            if (obj == null)
                return null;
            if (obj.GetType().IsSerializable)
            {
                using (var stream = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();
                    formatter.Serialize(stream, obj);
                    stream.Position = 0;
                    return formatter.Deserialize(stream);
                }
            }
            var cloneable = obj as ICloneable;
            if (cloneable != null)
                return cloneable.Clone();
            var memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
            return memberwiseClone.Invoke(obj, null);
        }

        /// <summary>
        /// Cambia el separador decimal de un valor de texto por <paramref name="separator"/>; los
        /// valores que no son texto quedan igual
        /// </summary>
        public static object ChangeDecimalSeparator(object value, char separator)
        {
            var text = value as string;
            if (text == null)
                return value;
            return text.Replace('.', separator).Replace(',', separator);
        }
        #endregion

        #region Números
        public static bool EqualsTo(double value1, double value2, double tolerance)
        {
            return Math.Abs(value1 - value2) <= tolerance;
        }
        #endregion

        #region Tipos
        private static readonly Type[] NumericTypes =
        {
            typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint),
            typeof(long), typeof(ulong), typeof(float), typeof(double), typeof(decimal)
        };

        private static readonly Type[] DecimalNumericTypes = { typeof(float), typeof(double), typeof(decimal) };

        /// <summary>
        /// Tipo numérico (también anulable)
        /// </summary>
        public static bool TypeIsNumeric(this Type type)
        {
            return type != null && NumericTypes.Contains(Nullable.GetUnderlyingType(type) ?? type);
        }

        /// <summary>
        /// Tipo numérico con decimales (también anulable)
        /// </summary>
        public static bool TypeIsDecimalNumeric(Type type)
        {
            return type != null && DecimalNumericTypes.Contains(Nullable.GetUnderlyingType(type) ?? type);
        }

        /// <summary>
        /// Tipo por su nombre, buscándolo también en los ensamblados cargados; null si no existe.
        /// Los tipos de System valen también por su nombre corto ("String", "Int32"), que es como
        /// los guardan las columnas de los orígenes de datos.
        /// </summary>
        public static Type GetType(string typeName)
        {
            var type = Type.GetType(typeName, false);
            if (type != null)
                return type;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName, false);
                if (type != null)
                    return type;
            }
            return Type.GetType("System." + typeName, false);
        }

        /// <summary>
        /// Carga un tipo por su nombre ("Espacio.Clase" o "Espacio.Clase, Ensamblado"), cargando su
        /// ensamblado si hace falta; null si no se puede
        /// </summary>
        public static Type LoadType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;
            var type = GetType(typeName);
            if (type != null)
                return type;
            int comma = typeName.IndexOf(',');
            if (comma < 0)
                return null;
            try
            {
                var assembly = Assembly.Load(typeName.Substring(comma + 1).Trim());
                return assembly.GetType(typeName.Substring(0, comma).Trim(), false);
            }
            catch (IOException)
            {
                return null;
            }
            catch (BadImageFormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Valor por defecto del tipo: null para referencias, cero para valores
        /// </summary>
        public static object GetDefaultValue(Type type)
        {
            return type != null && type.IsValueType ? Activator.CreateInstance(type) : null;
        }
        #endregion

        #region Rutas
        /// <summary>
        /// Ruta absoluta de <paramref name="path"/> relativa a la carpeta <paramref name="referencePath"/>
        /// </summary>
        public static string AbsolutePath(string referencePath, string path)
        {
            if (string.IsNullOrEmpty(path) || Path.IsPathRooted(path))
                return path;
            return Path.GetFullPath(Path.Combine(referencePath ?? string.Empty, path));
        }

        /// <summary>
        /// Ruta de <paramref name="path"/> relativa a la carpeta <paramref name="referencePath"/>; la
        /// misma ruta si no tienen raíz común o falta alguna
        /// </summary>
        public static string RelativePath(string referencePath, string path)
        {
            if (string.IsNullOrEmpty(referencePath) || string.IsNullOrEmpty(path) || !Path.IsPathRooted(path))
                return path;
            var folder = referencePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? referencePath : referencePath + Path.DirectorySeparatorChar;
            var folderUri = new Uri(Path.GetFullPath(folder));
            var pathUri = new Uri(Path.GetFullPath(path));
            if (folderUri.Scheme != pathUri.Scheme)
                return path;
            var relative = folderUri.MakeRelativeUri(pathUri);
            if (relative.IsAbsoluteUri)
                return path;
            return Uri.UnescapeDataString(relative.ToString()).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Rutas absolutas de <paramref name="paths"/> respecto a la carpeta del proyecto <paramref name="projectName"/>
        /// </summary>
        public static string[] GetAbsolutePaths(string projectName, IEnumerable<string> paths)
        {
            var referencePath = string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName);
            return paths.Select(path => AbsolutePath(referencePath, path)).ToArray();
        }

        /// <summary>
        /// Rutas de <paramref name="paths"/> relativas a la carpeta del proyecto <paramref name="projectName"/>
        /// </summary>
        public static List<string> GetRelativePaths(string projectName, IEnumerable<string> paths)
        {
            var referencePath = string.IsNullOrEmpty(projectName) ? string.Empty : Path.GetDirectoryName(projectName);
            return paths.Select(path => RelativePath(referencePath, path)).ToList();
        }

        /// <summary>
        /// Carpeta de los binarios de la aplicación (la carpeta bin en una aplicación web)
        /// </summary>
        public static string GetAppBinaryDirectory()
        {
            var domain = AppDomain.CurrentDomain;
            return string.IsNullOrEmpty(domain.RelativeSearchPath)
                       ? domain.BaseDirectory
                       : Path.Combine(domain.BaseDirectory, domain.RelativeSearchPath);
        }

        /// <summary>
        /// La aplicación es de escritorio: tiene ejecutable propio y no la aloja un servidor web
        /// </summary>
        public static bool IsDesktopApp()
        {
            return !HostingEnvironment.IsHosted && Assembly.GetEntryAssembly() != null;
        }
        #endregion

        #region Hilos
        /// <summary>
        /// Ejecuta <paramref name="start"/> en un hilo de fondo nuevo
        /// </summary>
        public static Thread BeginThread(ThreadStart start)
        {
            var thread = new Thread(start) { IsBackground = true };
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Ejecuta <paramref name="action"/> con <paramref name="argument"/> en un hilo de fondo nuevo
        /// </summary>
        public static Thread BeginThread<T>(Action<T> action, T argument)
        {
            return BeginThread(() => action(argument));
        }

        public static Thread BeginThread<T1, T2>(Action<T1, T2> action, T1 argument1, T2 argument2)
        {
            return BeginThread(() => action(argument1, argument2));
        }

        public static Thread BeginThread<T1, T2, T3>(Action<T1, T2, T3> action, T1 argument1, T2 argument2, T3 argument3)
        {
            return BeginThread(() => action(argument1, argument2, argument3));
        }
        #endregion

        #region Geometrías
        public static bool IsPuntual(this GeometryType type)
        {
            return type == GeometryType.Point || type == GeometryType.MultiPoint;
        }

        public static bool IsLineal(this GeometryType type)
        {
            return type == GeometryType.Line || type == GeometryType.MultiLine;
        }

        public static bool IsPolygonal(this GeometryType type)
        {
            return type == GeometryType.Polygon || type == GeometryType.MultiPolygon;
        }

        public static bool IsMulti(this GeometryType type)
        {
            return type == GeometryType.MultiPoint || type == GeometryType.MultiLine || type == GeometryType.MultiPolygon;
        }

        /// <summary>
        /// La forma existe y no está vacía
        /// </summary>
        public static bool IsNonEmptyShape(this IGeometryShape shape)
        {
            return shape != null && !shape.IsEmpty;
        }

        /// <summary>
        /// La entidad tiene una forma y no está vacía
        /// </summary>
        public static bool HasNonEmptyShape(this IGeometryEntity entity)
        {
            return entity.Shape.IsNonEmptyShape();
        }
        #endregion
    }
}
