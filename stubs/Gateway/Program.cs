// Stands in for the payment gateway web service, which can't be had here: its transaction service
// (SOAP contract MustangSoap) and its transport-key service (TransportServiceSoap). It answers, over
// SOAP 1.1 on localhost, each operation the program calls, computed from the request; a request it
// can't read gets a failure, never an approval.
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

XNamespace soap = "http://schemas.xmlsoap.org/soap/envelope/";
XNamespace ws = "http://com.obdator.ws/";
XNamespace tx = "http://schemas.merchantwarehouse.com/genius/10/Transactions";
var invariant = CultureInfo.InvariantCulture;
var dir = AppContext.BaseDirectory;
var rsa = RSA.Create();
rsa.ImportFromPem(File.ReadAllText(Path.Combine(dir, "key_0900_private.pem")));
// What the test card has available: a gateway approves no more, so a larger sale is approved in part.
const decimal Available = 100.00m;
// Transport key -> the sale it was made for.
var sales = new ConcurrentDictionary<string, Sale>();

var listener = new HttpListener();
listener.Prefixes.Add($"http://localhost:{(args.Length > 0 ? args[0] : "8731")}/");
listener.Start();
Console.WriteLine("Gateway stand-in listening on " + listener.Prefixes.First());
while (true)
{
    var context = listener.GetContext();
    ThreadPool.QueueUserWorkItem(_ => Handle(context));
}

void Handle(HttpListenerContext context)
{
    string operation = (context.Request.Headers["SOAPAction"] ?? "").Trim('"').Split('/').Last();
    XElement answer;
    int status = 200;
    try
    {
        var request = XDocument.Load(context.Request.InputStream).Root.Element(soap + "Body").Elements().First();
        answer = new XElement(ws + (operation + "Response"), new XElement(ws + (operation + "Result"), Answer(operation, request)));
    }
    catch (Exception e)
    {
        status = 500;
        answer = new XElement(soap + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", e.Message));
    }
    Console.WriteLine($"{operation}: {status}");
    var bytes = Encoding.UTF8.GetBytes(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", soap),
        new XElement(soap + "Body", answer)).ToString(SaveOptions.DisableFormatting));
    context.Response.StatusCode = status;
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

object Answer(string operation, XElement request)
{
    switch (operation)
    {
        case "UpdateSettings":
            if (string.IsNullOrEmpty(Value(request, "SerialNumber")))
                return Tx("ErrorMessage", "Unknown terminal");
            // Kept in the settings file's order, which is the order the client reads.
            return XElement.Load(Path.Combine(dir, "settings.xml")).Elements().Select(InTx);
        case "CreateTransaction":
            var key = Guid.NewGuid().ToString().ToUpperInvariant();
            sales[key] = new Sale { Amount = decimal.Parse(Value(request, "Amount"), invariant), ValidationKey = Guid.NewGuid().ToString() };
            return new XElement(ws + "TransportKey", key);
        case "RetrieveTransactionDetails":
            if (!sales.TryGetValue(Value(request, "TransportKey") ?? "", out var sale))
                return Tx("ErrorMessage", "Invalid TransportKey");
            return new[] { Tx("TransactionType", sale.Type), Tx("Amount", sale.Amount.ToString(invariant)), Tx("EntryMode", ""),
                Tx("ValidationKey", sale.ValidationKey), Tx("HealthCareAmountDetails", Tx("HealthCareTotalAmount", "0")) };
        case "CreditCardSale":
            return CardSale(request, "CreditCardData", "EncryptedTrackData");
        case "KeyedCreditCardSale":
            return CardSale(request, "KeyedData", "EncryptedAccountNumber");
        case "EmvAuthorize":
            return EmvAuthorize(request);
        case "EmvComplete":
            try
            {
                Open(request, request, out var aesKey, out var iv);
                // Only shows that the completion data decrypts; nothing in it is read, so any
                // readable request gets Success whatever it says, whereas a live gateway acts on
                // that data.
                Decrypt(Value(request, "EmvCompleteRequest"), aesKey, iv);
                return Tx("Status", "Success");
            }
            catch (Exception e)
            {
                return new[] { Tx("Status", "Failure"), Tx("ErrorMessage", "Unreadable request: " + e.Message) };
            }
        case "SignatureCapture":
            var signature = request.Elements().First(e => e.Name.LocalName == "SignatureData");
            // A signature counts as captured when its token matches the sale's and the image is
            // not empty; the image is neither checked further nor kept, whereas a live gateway
            // stores it with the transaction.
            bool known = sales.TryGetValue(Value(request, "TransportKey") ?? "", out var signed)
                && signed.Token != null && signed.Token == Value(signature, "TransactionToken") && !string.IsNullOrEmpty(Value(signature, "ImageData"));
            return known ? Tx("Status", "Success") : new[] { Tx("Status", "Failure"), Tx("ErrorMessage", "Unknown transaction or no signature") };
        default:
            throw new InvalidOperationException("Operation not answered by the gateway stand-in: " + operation);
    }
}

// CreditCardSale and KeyedCreditCardSale: approves the transport key's amount plus the tip, up to what
// the card has available, once the card data decrypts with the AES key and IV wrapped in EncryptionKey.
object CardSale(XElement request, string cardElement, string encryptedPan)
{
    try
    {
        var card = request.Elements().First(e => e.Name.LocalName == cardElement);
        var sale = Open(request, card, out var aesKey, out var iv);
        string pan = Regex.Match(Encoding.UTF8.GetString(Decrypt(Value(card, encryptedPan), aesKey, iv)), @"\d{12,19}").Value;
        if (pan == "")
            throw new InvalidDataException("no card number");
        var extra = request.Elements().First(e => e.Name.LocalName == "AdditionalParameters");
        decimal tip = string.IsNullOrEmpty(Value(extra, "TipAmount")) ? 0 : decimal.Parse(Value(extra, "TipAmount"), invariant);
        sale.Token = Guid.NewGuid().ToString("N").ToUpperInvariant();
        string entryMode = cardElement == "KeyedData" ? "MANUAL" : Value(card, "EntryMode") == "proximity" ? "PROXIMITY" : "SWIPE";
        // The card-code and address results are fixed at M and Y for every keyed sale, whereas a
        // live gateway passes on the outcome of those checks.
        var keyed = cardElement == "KeyedData" ? Tx("KeyedDetails", Tx("CvResponse", "M"), Tx("AvsResponse", "Y")) : null;
        return new[] { Tx("Status", "APPROVED"), Tx("AmountApproved", Math.Min(sale.Amount + tip, Available).ToString("0.00", invariant)),
            Tx("AuthorizationCode", AuthorizationCode()), Tx("AccountNumber", new string('*', pan.Length - 4) + pan[^4..]),
            Tx("PaymentType", pan[0] switch { '4' => "VISA", '5' => "MASTERCARD", '3' => "AMEX", '6' => "DISCOVER", _ => "UNKNOWN" }),
            Tx("EntryMode", entryMode), Tx("ErrorMessage", ""), Tx("Token", sale.Token), Tx("TransactionDate", Now()),
            Tx("TransactionType", sale.Type), Tx("ValidationKey", sale.ValidationKey),
            Tx("AdditionalParameters", Tx("SignatureRequired", "true"), keyed) };
    }
    catch (Exception e)
    {
        return new[] { Tx("Status", "FAILED"), Tx("ErrorMessage", "Unreadable request: " + e.Message), Tx("AdditionalParameters") };
    }
}

// The reply is the EmvAuthorizeResult XML, AES-encrypted with the key and IV of the request.
object EmvAuthorize(XElement request)
{
    var result = new XElement("EmvAuthorizeResult");
    var sale = Open(request, request, out var aesKey, out var iv, checkKey: false);
    try
    {
        if (sale == null)
            throw new InvalidDataException("Invalid TransportKey");
        var emv = XElement.Parse(Encoding.UTF8.GetString(Decrypt(Value(request, "EmvAuthorizeRequest1"), aesKey, iv)));
        var extra = emv.Element("AdditionalParameters");
        // TlvData is only checked to be Base64 and none of its tags is read, whereas a live
        // gateway authorises from the card's EMV data. The TlvData in the reply is the same for
        // every approval.
        Convert.FromBase64String(extra.Element("TlvData").Value);
        decimal tip = extra.Elements("Charge").Where(c => (string)c.Element("Type") == "UserTip")
            .Sum(c => decimal.Parse(c.Element("Amount").Value, invariant));
        sale.Token = Guid.NewGuid().ToString("N").ToUpperInvariant();
        result.Add(new XElement("Status", "APPROVED"), new XElement("AmountApproved", Math.Min(sale.Amount + tip, Available).ToString("0.00", invariant)),
            new XElement("AuthorizationCode", AuthorizationCode()), new XElement("ErrorMessage", ""), new XElement("Token", sale.Token),
            new XElement("TransactionDate", Now()), new XElement("ValidationKey", sale.ValidationKey),
            // Issuer response: authorisation response code "00".
            new XElement("AdditionalParameters", new XElement("TlvData", Convert.ToBase64String(new byte[] { 0x8A, 0x02, 0x30, 0x30 }))));
    }
    catch (Exception e)
    {
        result.Add(new XElement("Status", "FAILED"), new XElement("ErrorMessage", "Unreadable request: " + e.Message),
            new XElement("AdditionalParameters", new XElement("TlvData", "")));
    }
    var aes = Aes.Create();
    aes.Key = aesKey;
    return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(result.ToString()), iv));
}

// Unwraps the AES key and IV from EncryptionKey with the private half of key_0900.pem, and checks
// EncryptionValidation: 16 random bytes and then the transport key, under that key and IV.
Sale Open(XElement request, XElement holder, out byte[] aesKey, out byte[] iv, bool checkKey = true)
{
    if (Value(holder, "KeyIdentifier") != "900")
        throw new InvalidDataException("unknown KeyIdentifier");
    var keyAndIv = rsa.Decrypt(Convert.FromBase64String(Value(holder, "EncryptionKey")), RSAEncryptionPadding.Pkcs1);
    aesKey = keyAndIv[..32];
    iv = keyAndIv[32..48];
    string transportKey = Value(request, "TransportKey");
    if (Encoding.UTF8.GetString(Decrypt(Value(holder, "EncryptionValidation"), aesKey, iv)[16..]) != transportKey)
        throw new InvalidDataException("EncryptionValidation does not match the TransportKey");
    if (sales.TryGetValue(transportKey, out var sale) || !checkKey)
        return sale;
    throw new InvalidDataException("Invalid TransportKey");
}

byte[] Decrypt(string base64, byte[] aesKey, byte[] iv)
{
    var aes = Aes.Create();
    aes.Key = aesKey;
    return aes.DecryptCbc(Convert.FromBase64String(base64), iv);
}

string Value(XElement parent, string name) => parent.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;

XElement Tx(string name, params object[] content) => new XElement(tx + name, content);

XElement InTx(XElement e) => new XElement(tx + e.Name.LocalName, e.HasElements ? e.Elements().Select(InTx) : e.Value);

// A random six-digit code takes the place of the authorisation code that an issuer would return.
string AuthorizationCode() => RandomNumberGenerator.GetInt32(1000000).ToString("D6");

string Now() => DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);

class Sale
{
    public decimal Amount;
    public string Type = "SALE";
    public string ValidationKey;
    public string Token;
}
