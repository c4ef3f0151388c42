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
            foreach (XmlElement element in doc.GetElementsByTagName(elementName))
            {
                list.Add(Fill<T>(element));
            }
            return list;
        }

        private static T Fill<T>(XmlElement element)
        {
            object obj = Activator.CreateInstance(typeof(T));
            foreach (XmlAttribute attribute in element.Attributes)
            {
                FieldInfo field = typeof(T).GetField(attribute.Name, BindingFlags.Public | BindingFlags.Instance);
                PropertyInfo property = field == null ? typeof(T).GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance) : null;
                Type type = field != null ? field.FieldType : property != null && property.GetSetMethod() != null ? property.PropertyType : null;
                object value = type == null ? null : Parse(attribute.Value, type);
                if (value == null)
                    continue;
                if (field != null)
                    field.SetValue(obj, value);
                else
                    property.SetValue(obj, value);
            }
            return (T)obj;
        }

        private static object Parse(string text, Type type)
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.TryParse(type, text, true, out object e) ? e : null;
            if (type == typeof(int))
                return int.TryParse(text, NumberStyles.Integer, c, out int i) ? i : null;
            if (type == typeof(long))
                return long.TryParse(text, NumberStyles.Integer, c, out long l) ? l : null;
            if (type == typeof(double))
                return double.TryParse(text, NumberStyles.Float, c, out double d) ? d : null;
            if (type == typeof(float))
                return float.TryParse(text, NumberStyles.Float, c, out float f) ? f : null;
            if (type == typeof(bool))
                return bool.TryParse(text, out bool b) ? b : null;
            if (type == typeof(DateTime))
                return DateTime.TryParse(text, c, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime t) ? t : null;
            if (type == typeof(TimeSpan))
                return TimeSpan.TryParse(text, c, out TimeSpan s) ? s : null;
            return null;
        }
    }
}
