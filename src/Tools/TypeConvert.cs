using System;
using System.Collections.Generic;
using System.Reflection;

namespace FirstFloor.ModernUI.App.Tools
{
    public static partial class TypeConvert
    {
        /// <summary>
        /// A new T whose string properties take the values of the keys of the same name, in any
        /// case: the reader's "productId" fills DeviceInfo.productID. Other keys are skipped.
        /// </summary>
        public static T DictionaryToObject<T>(Dictionary<string, string> dictionary) where T : new()
        {
            T obj = new T();
            foreach (KeyValuePair<string, string> item in dictionary)
            {
                SetStringProperty(obj, item.Key, item.Value);
            }
            return obj;
        }

        private static void SetStringProperty(object obj, string name, string value)
        {
            PropertyInfo property = obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property != null && property.CanWrite && property.PropertyType == typeof(string))
            {
                property.SetValue(obj, value, null);
            }
        }

        /// <summary>
        /// Rounds to cents, halves away from zero: 1.005 gives 1.01.
        /// </summary>
        public static decimal MoneyKeepTwoDecimalsToDecimal(decimal money)
        {
            return Math.Round(money, 2, MidpointRounding.AwayFromZero);
        }
    }
}
