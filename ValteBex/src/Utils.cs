/*
 * Holds reflection and display helpers, attributes and small interfaces used by the
 * property-editing and data-binding code. DisplayText turns any value into readable text, trying a
 * string-capable TypeConverter first and otherwise listing a collection's items or a small
 * object's properties, where AliasAttribute can rename a property. GetBestDisplayPoint works out
 * where a popup form should appear next to a rectangle on the primary screen.
 * DatabaseFieldAttribute names the column that DataRowReflector binds a property to.
 * ImageStringConverter turns images into Base64 text and back, and its nested binder limits which
 * types can be read back.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace ValteBex
{
    public class Utils
    {
        /// <summary>
        /// A null converter counts as not convertible; otherwise the answer is whether it can parse
        /// a string.
        /// </summary>
        public static bool IsConvertible(TypeConverter tc)
        {
            if (tc == null) return false;
            return tc.CanConvertFrom(typeof(string));
        }

        public static bool HasDefaultConstructor(Type type)
        {
            if (type == null) return false;
            // An empty type array asks for the public parameterless instance constructor.
            if (null != type.GetConstructor(new Type[] { }))
                return true;
            return false;
        }

        /// <summary>
        /// Only these eleven built-in numeric types match; char, bool, enums and nullable numerics
        /// return false.
        /// </summary>
        public static bool IsNumeric(Type type)
        {
            if (type == typeof(byte)) return true;
            if (type == typeof(sbyte)) return true;
            if (type == typeof(short)) return true;
            if (type == typeof(ushort)) return true;
            if (type == typeof(int)) return true;
            if (type == typeof(uint)) return true;
            if (type == typeof(long)) return true;
            if (type == typeof(ulong)) return true;
            if (type == typeof(double)) return true;
            if (type == typeof(float)) return true;
            if (type == typeof(decimal)) return true;
            return false;
        }

        /// <summary>
        /// The walk starts at t.BaseType, so t equal to baseType gives false, and interfaces are
        /// never found because only the base-class chain is visited; types are compared by their
        /// ToString name.
        /// </summary>
        public static bool IsSubtype(Type t, Type baseType)
        {
            String destinationTypeName = baseType.ToString();
            for (Type bt = t.BaseType; bt != null; bt = bt.BaseType)
            {
                if (destinationTypeName == bt.ToString())
                    return true;
            }
            return false;

        }

        public static bool Implements(Type type, Type iFace)
        {
            String interfaceName = iFace.FullName;
            // GetInterface searches by full name, and covers interfaces that base types implement
            // as well.
            if (type.GetInterface(interfaceName) != null) return true;
            return false;
        }

        public static String DisplayText(Object prop)
        {
            if (prop == null) return "";

            Type propType = prop.GetType();
            // Byte arrays are shown as the fixed text "BLOB" instead of their contents.
            if (propType == typeof(byte[])) return "BLOB";

            String propTypeName = propType.ToString();
            String result = propTypeName;
            String comma = "";
            TypeConverter tc = TypeDescriptor.GetConverter(prop);
            if (Utils.IsConvertible(tc))
            {
                result = tc.ConvertToString(prop);
            }
            // Text that equals the type name means the converter only fell back to the type name,
            // so richer text is built below.
            if (result != propTypeName) return result;

            //empty out and rebuild

            result = "";
            if (prop is IList)
            {
                IList list = prop as IList;
                for (int i = 0; i < list.Count; ++i)
                {
                    // The format gives "0: " for the first item and "12: " for the thirteenth;
                    // items are separated by newlines.
                    String numbering = i.ToString("##0: ");
                    result = result + comma + numbering + list[i].ToString();
                    comma = "\n";
                }
            }
            else
            {
                PropertyDescriptorCollection pdc
                    = TypeDescriptor.GetProperties(prop);
                // Only objects with one to eight properties are listed as name=value pairs;
                // anything else uses its own ToString.
                if (pdc.Count > 0 && pdc.Count < 9)
                {
                    String propName;
                    AliasAttribute alias;
                    foreach (PropertyDescriptor pd in pdc)
                    {
                        propName = pd.DisplayName;
                        alias = (AliasAttribute)pd.Attributes[typeof(AliasAttribute)];
                        if (alias != null) propName = alias.Name;

                        // A getter that throws, or a null value whose ToString fails, shows the
                        // property type instead of a value.
                        try
                        {
                            result += comma + propName + "=" + pd.GetValue(prop).ToString();
                        }
                        catch (System.Exception)
                        {
                            result += comma + pd.PropertyType;
                        }
                        comma = "; ";
                    }
                }
                else
                {
                    return prop.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the point just below r, moved left if the form would pass the right edge of the
        /// working area and flipped above r if it would pass the bottom. For r at (100, 900) with
        /// height 20 and a form 200 high in a working area 1040 high, py starts at 920, 920 + 200
        /// &gt; 1040, so py becomes 920 - 200 - 20 = 700 and the form ends at r's top edge.
        /// </summary>
        public static Point GetBestDisplayPoint(Form frm, System.Drawing.Rectangle r)
        {
            Point p = r.Location;
            int px = p.X;
            int py = p.Y + r.Height; //below the rectangle

            int width = frm.Width;
            int height = frm.Height;
            int maxHeight;
            int maxWidth;

            Rectangle workArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            maxHeight = workArea.Height;
            maxWidth = Screen.PrimaryScreen.WorkingArea.Width;

            if (px < 0)
            {
                px = 0;
            }
            else if ((px + width) > maxWidth)
            {
                px = maxWidth - width;
            }

            if (py < 0)
            {
                py = 0;
            }
            else if ((py + height) > maxHeight)
            {
                py = py - height - r.Height;
            }

            Point result = new Point(px, py);

            //force the frm into the work area
            Rectangle boundedRect = Rectangle.Intersect(frm.Bounds, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea);
            // The form's bounds are replaced by their overlap with the working area, which can
            // shrink it, and Rectangle.Intersect gives an empty rectangle when there is no
            // overlap; the returned point is not applied to the form.
            frm.Bounds = boundedRect;

            return result;
        }

    }
    /// <summary>
    /// DisplayText shows Name in place of a property's display name when this attribute is present.
    /// </summary>
    public class AliasAttribute : Attribute
    {
        private String name = "";

        public AliasAttribute(String name)
        {
            this.name = name;
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }
    }

    /// <summary>
    /// Attribute can be used to decorate classes and properties that are
    /// to be serialized to and from a database.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class DatabaseFieldAttribute : System.Attribute
    {
        /// <summary>
        /// Assign the column name of this attribute.
        /// </summary>
        /// <param name="DBFieldName"></param>
        public DatabaseFieldAttribute(String DBFieldName)
        {
            // An empty field name makes DataRowReflector skip the property in both directions.
            this.FieldName = DBFieldName;
        }
        /// <summary>
        /// The name of the database field bound to this attribute.
        /// </summary>
        private String fieldName = "";
        /// <summary>
        /// The name of the database field bound to this attribute.
        /// </summary>
        public String FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }
    }

    public class PenDefaultObjectProvider : IDefaultObjectProvider
    {
        #region IDefaultObjectProvider Members

        public Object CreateObject()
        {
            // Every call returns a new Pen.
            return new Pen(Color.Blue);
        }
        #endregion
    }

    public class BitmapDefaultObjectProvider : IDefaultObjectProvider
    {
        #region IDefaultObjectProvider Members

        public Object CreateObject()
        {
            // Every call returns a new 1x1 Bitmap.
            return new Bitmap(1, 1);
        }
        #endregion
    }

    public class ImageStringConverter : IStringConverter
    {

        public ImageStringConverter() { }

        public String ConvertToString(Object o)
        {
            // Any object that is not an Image fails this cast.
            Image image = (Image)o;
            String b64 = null;
            BinaryFormatter binFormatter = new BinaryFormatter();
            using (MemoryStream msObjectFormated = new MemoryStream())
            {
                binFormatter.Serialize(msObjectFormated, image);
                msObjectFormated.Position = 0;
                // The image is serialized with BinaryFormatter and the bytes are Base64-encoded.
                b64 = Convert.ToBase64String(msObjectFormated.ToArray());
            }
            return b64;
        }

        public Object ConvertFromString(String s)
        {
            Object result = null;
            BinaryFormatter binFormatter = new BinaryFormatter();
            binFormatter.Binder = new ImageBinder();
            // Text that is not valid Base64 throws here.
            Byte[] resultBuffer = Convert.FromBase64String(s);
            using (MemoryStream msObjectFormated = new MemoryStream())
            {
                msObjectFormated.Write(resultBuffer, 0, resultBuffer.Length);
                // Writing leaves the stream at its end, so it is rewound before deserializing.
                msObjectFormated.Position = 0;
                result = binFormatter.Deserialize(msObjectFormated);
            }
            return result;
        }

        /// <summary>
        /// Only lets image types be read back from the serialized data.
        /// </summary>
        private sealed class ImageBinder : SerializationBinder
        {
            public override Type BindToType(String assemblyName, String typeName)
            {
                // The assembly name sent by the stream is ignored; the type is looked up only in
                // the assembly that defines Image, and Image or any subclass of it is accepted.
                Type type = typeof(Image).Assembly.GetType(typeName, false);
                if (type != null && typeof(Image).IsAssignableFrom(type))
                    return type;
                throw new SerializationException("Unexpected type in image data: " + typeName);
            }
        }
    }

    public interface IDefaultObjectProvider
    {
        /// <summary>
        /// Supplies a fresh object of the kind the provider stands for.
        /// </summary>
        Object CreateObject();
    }

    public interface IStringConverter
    {
        String ConvertToString(Object o);
        /// <summary>
        /// Meant to reverse ConvertToString, as ImageStringConverter does with Base64 text.
        /// </summary>
        object ConvertFromString(String s);
    }

    public interface ITypedCollection
    {
        /// <summary>
        /// The type of the items the collection holds.
        /// </summary>
        Type ItemsType { get; }
    }

}
