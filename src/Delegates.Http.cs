/*
 * Declares the handler types for the POS's line-item and order requests, each given the client
 * context and the request input; HttpServerResponse.LIDOrderResultResponse is one way to send an
 * OrderResult reply on that context.
 */
using HttpServer;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Line-item requests of the POS: the handler answers on the context itself.
    /// </summary>
    public delegate void AddItemDelegate(HttpClientContext context, IHttpInput request);
    /// <summary>
    /// All nine types share one signature, so one method can be bound to any of them.
    /// </summary>
    public delegate void DeleteItemDelegate(HttpClientContext context, IHttpInput request);
    public delegate void DeleteAllItemsDelegate(HttpClientContext context, IHttpInput request);
    public delegate void DiscountItemDelegate(HttpClientContext context, IHttpInput request);
    public delegate void UpdateItemDelegate(HttpClientContext context, IHttpInput request);
    public delegate void UpdateTotalDelegate(HttpClientContext context, IHttpInput request);
    public delegate void OrderSnapshotDelegate(HttpClientContext context, IHttpInput request);
    public delegate void OrderSummaryDelegate(HttpClientContext context, IHttpInput request);
    public delegate void EndOrderDelegate(HttpClientContext context, IHttpInput request);
}
