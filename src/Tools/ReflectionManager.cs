using System;
using System.Reflection;

namespace FirstFloor.ModernUI.App.Tools
{
    public static class ReflectionManager
    {
        /// <summary>
        /// Sets every null string property to "", also in the objects the properties hold, so the
        /// XML reply shows every element. Null objects stay null and are left out.
        /// </summary>
        public static void SetPropertyNullStringValue(Type type, object obj)
        {
            foreach (PropertyInfo property in type.GetProperties())
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                object value = property.GetValue(obj, null);
                if (property.PropertyType == typeof(string))
                {
                    if (value == null)
                    {
                        property.SetValue(obj, "", null);
                    }
                }
                else if (value != null && property.PropertyType.IsClass)
                {
                    SetPropertyNullStringValue(value.GetType(), value);
                }
            }
        }
    }
}
