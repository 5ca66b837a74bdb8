using HttpServer;

namespace FirstFloor.ModernUI.App.Tools
{
    public static partial class TypeConvert
    {
        /// <summary>
        /// The same from the items of a POS request's query: Action=AddItem fills Product.Action.
        /// </summary>
        public static T DictionaryToObject<T>(IHttpInput input) where T : new()
        {
            T obj = new T();
            foreach (HttpInputItem item in input)
            {
                SetStringProperty(obj, item.Name, item.Value);
            }
            return obj;
        }
    }
}
