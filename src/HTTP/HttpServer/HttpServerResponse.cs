using FirstFloor.ModernUI.App.Models.AddItem;
using HttpServer;

namespace FirstFloor.ModernUI.App.HTTP.HttpServer
{
    public static class HttpServerResponse
    {
        /// <summary>
        /// Answers a line-item request with an OrderResult, in JSON or XML as the request asks.
        /// </summary>
        public static void LIDOrderResultResponse(HttpClientContext httpClientContext, IHttpInput requestParameter,
            string status, string responseMessage, string itemId = null)
        {
            OrderResult orderResult = new OrderResult();
            orderResult.Status = status;
            orderResult.ResponseMessage = responseMessage;
            orderResult.ItemID = itemId;
            Manager.UI.MainWindow.ResponseWriteJSONOrXMLToPos(orderResult, httpClientContext, requestParameter);
        }
    }
}
