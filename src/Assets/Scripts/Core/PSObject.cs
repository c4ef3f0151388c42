/*
 * Builds objects from XML using reflection. Deserialize fills one object from the document root,
 * and DeserializeList fills one object per matching element. Fill creates the object with its
 * parameterless constructor. It then copies each attribute into a public instance field or a
 * settable property of the same name. Parse converts the attribute text. Unsupported types and
 * failed conversions come back as null, so the member keeps its default value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace PixelStarships
{
    public class PSObject
    {
        public static T Deserialize<T>(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return Fill<T>(doc.DocumentElement);
        }

        public static List<T> DeserializeList<T>(string xml, string elementName)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            List<T> list = new List<T>();
            // GetElementsByTagName searches all descendants, nested ones included. When nothing
            // matches, the result is an empty list rather than null.
            foreach (XmlElement element in doc.GetElementsByTagName(elementName))
            {
                list.Add(Fill<T>(element));
            }
            return list;
        }

        private static T Fill<T>(XmlElement element)
        {
            // T must have a public parameterless constructor or be a value type, or this throws.
            object instance = Activator.CreateInstance(typeof(T));
            foreach (XmlAttribute attribute in element.Attributes)
            {
                // Attribute names must match member names exactly, case included. Attributes with
                // no matching member are ignored.
                FieldInfo field = typeof(T).GetField(attribute.Name, BindingFlags.Public | BindingFlags.Instance);
                PropertyInfo property = typeof(T).GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance);
                // When a field and a property share a name, the field wins and the property is
                // never set.
                if (field != null)
                {
                    object value = Parse(attribute.Value, field.FieldType);
                    if (value != null)
                        field.SetValue(instance, value);
                }
                else if (property != null && property.GetSetMethod() != null)
                {
                    object value = Parse(attribute.Value, property.PropertyType);
                    if (value != null)
                        property.SetValue(instance, value);
                }
            }
            return (T)instance;
        }

        private static object Parse(string text, Type type)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            try
            {
                // Enum parsing ignores case and also accepts numeric strings.
                if (type.IsEnum)
                    return Enum.Parse(type, text, true);
                // A date without a zone is read as UTC, and the result is returned in UTC.
                if (type == typeof(DateTime))
                    return DateTime.Parse(text, c, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                if (type == typeof(TimeSpan))
                    return TimeSpan.Parse(text, c);
                // The invariant culture keeps "1.5" parsing as one and a half, whatever the device
                // locale.
                if (type.IsPrimitive || type == typeof(string))
                    return Convert.ChangeType(text, type, c);
            }
            catch (SystemException)
            {
            }
            // Reached for nullable, nested or other unsupported types, and after any format,
            // overflow or cast exception. Null tells Fill to skip the member.
            return null;
        }
    }
}
