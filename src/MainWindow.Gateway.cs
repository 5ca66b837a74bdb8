/*
 * Takes a card payment through an encrypted web service and reports the outcome to the POS caller.
 * Each service call draws a new random AES-256 key and IV, wraps them with the RSA public key
 * file, and uses them to encrypt the track data or the EMV request XML. After the
 * MustangSoapClient reply, CreditCardSale and CompleteTransaction apply the same branch: approval,
 * then signature requirement against the "signature_limit" setting, then partial approval. Both
 * read shared state such as CurTransactionResultToPos, TotalAmount and curTransactionType.
 * Results, including failures built by the timeout, cancel, disconnect and exception handlers, go
 * out through ResponseWriteJSONOrXMLToPos, and screen changes run through the window's Dispatcher.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using FirstFloor.ModernUI.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using FirstFloor.ModernUI.App.Tools;
using FirstFloor.ModernUI.App.Tools.SecurityManager;
using FirstFloor.ModernUI.App.Log;
using Org.BouncyCastle.Security;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using Obdator.Genius.Winform.Models;
using static Obdator.Genius.Winform.HTTP.TransactionsService;
using Newtonsoft.Json;
using JSONAndXMLManager = FirstFloor.ModernUI.App.Tools.JSONAndXMLManager;

namespace FirstFloor.ModernUI.App
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : ModernWindow, IContent
    {
        #region 调用MustangService 进行交易

        /// <summary>
        /// 加密信用卡刷卡信息,发送刷卡请求       
        /// </summary>
        /// <param name="rawTrackData"></param>
        /// <param name="maskedTrackData"></param>
        public void CreditCardSale(string rawTrackData, string maskedTrackData, string entryMode, string transKey, bool isBinLookUp, PaymentMethod method, string tipAmount)
        {

            //1 加密生成的随机数a，b
            var secureRandom = new SecureRandom();
            // Each sale draws its own 32-byte AES-256 key and 16-byte IV (one AES block), so a key
            // or IV from an earlier call cannot decrypt this request. The 16 random
            // validationPrefix bytes are placed in front of the transport key before it is
            // encrypted into EncryptionValidation.
            var aesKey = new byte[32];
            var aesIv = new byte[16];
            var validationPrefix = new byte[16];
            secureRandom.NextBytes(aesKey);
            secureRandom.NextBytes(aesIv);
            secureRandom.NextBytes(validationPrefix);
            // Encoding.Default depends on the platform's default encoding, so the bytes for any
            // non-ASCII character in the track can differ between machines.
            var trackDataBytes = Encoding.Default.GetBytes(rawTrackData);

            //2 利用发票RSA公钥加密随机数
            string encryptedKey = Convert.ToBase64String(RSAOperation.Encrypt(concat(aesKey, aesIv), "key_0900.pem"));

            //3 用随机数aes加密track2数据
            string encryptedTrackData = Convert.ToBase64String(AESServer.aes256cbcEncrypt(trackDataBytes, aesKey, aesIv));
            //4 用随机数aes加密bin
            string encryptedValidation =Convert.ToBase64String( AESServer.aes256cbcEncrypt(concat(validationPrefix, Encoding.Default.GetBytes(transKey)), aesKey, aesIv));

            //构建刷卡请求

            TransactionsWebService.CreditRequest creditRequest = new TransactionsWebService.CreditRequest();

            // Only the masked track is set in the clear. The raw track reaches the server only
            // inside EncryptedTrackData, which can be decrypted only with the key and IV wrapped
            // in EncryptionKey.
            creditRequest.TrackData = maskedTrackData;

            // EMVAuthor and EMVComplete send the same identifier 900 and wrap their keys with the
            // same RSA key file.
            creditRequest.KeyIdentifier = 900;
            creditRequest.EntryMode = entryMode;
            creditRequest.EncryptionKey = encryptedKey;
            creditRequest.EncryptionValidation = encryptedValidation;
            creditRequest.EncryptedTrackData = encryptedTrackData;

            // Starts empty, so any payment method not matched below, such as debit, is sent with
            // an empty IndicatorType.
            string indicatorType = "";
            // The BIN lookup check comes first. For example, isBinLookUp true with method Gift
            // still gives "BINLOOKUP_DONE", not "GIFT_SELECTED".
            if (isBinLookUp)
            {
                indicatorType = "BINLOOKUP_DONE";
            }
            else if (method == PaymentMethod.PaymentMethodApplePaySale || method == PaymentMethod.PaymentMethodAndroidPay)
            {
                indicatorType = "";
            }
            else if (method == PaymentMethod.PaymentMethodCredit)
            {
                indicatorType = "CREDIT_SELECTED";
            }
            else if (method == PaymentMethod.PaymentMethodGift)
            {
                indicatorType = "GIFT_SELECTED";
            }

            // When the default payment type flag is set, only "CREDIT_SELECTED" is cleared to "".
            // "BINLOOKUP_DONE" and "GIFT_SELECTED" are kept.
            if (ObdatorStatus.IsDefaultPaymentType && indicatorType == "CREDIT_SELECTED")
            {
                indicatorType = "";
            }

            TransactionsWebService.AdditionalRequestParametersWithExtraData additionalRequest = new TransactionsWebService.AdditionalRequestParametersWithExtraData();

            // Only the exact string "0" becomes "0.00". Values such as "0.0" or "5" pass through
            // unchanged, and a null tipAmount throws here.
            additionalRequest.TipAmount = tipAmount.Equals("0") ? "0.00" : tipAmount;
            additionalRequest.IndicatorType = indicatorType;
            additionalRequest.EmvFallbackReason = TransactionEmvFallbackReason;
            // With XML serialization, a companion ...Specified flag set to true is what makes the
            // EmvFallbackReason value get written.
            additionalRequest.EmvFallbackReasonSpecified = true;

            // Cleared before the service call and set back to true only after the reply returns.
            // If the call throws, it stays false.
            IsCreditCardSale = false;
            #region 记录刷卡请求日志
            // This XML exists only for the log entry and is never sent. CashbackAmount is logged
            // as a fixed 0.00, because the request object here is given no cashback value.
            string additionalRequestXml = string.Concat("<AdditionalParameters>\r\n",
                   "<CashbackAmount>" + "0.00" + "</CashbackAmount>\r\n",
                   "<TipAmount>", additionalRequest.TipAmount, "</TipAmount>\r\n",
                   "<IndicatorType>", indicatorType, "</IndicatorType>\r\n",
                   "<EmvFallbackReason>", TransactionEmvFallbackReason, "</EmvFallbackReason>\r\n",
                    "</AdditionalParameters>");
            // Records that the flow is now waiting on the CreditCardSale HTTP call.
            ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.CreditCardSaleHttpRequest;

            if (PaymentVisibleProgressBarEvent != null)
            {
                // ProductionMode picks a generic "Processing..." message. Otherwise the message
                // names the request being sent.
                PaymentVisibleProgressBarEvent(true, UserConfig.ProductionMode ? "Processing..." : "Sending CreditSale request to server");
            }

            Log4netHelper.WriteLog("ObdatorWebService", "CreditCardSale request:", "CreditCardSale", "<SerialNumber>" + UserConfig.SerialNumberSha1 + "</SerialNumber>"
                + "\r\n      " + "<TransportKey>" + transKey + "</TransportKey>"
                + "\r\n      " + JSONAndXMLManager.XmlUtil.XmlContent(JSONAndXMLManager.XmlUtil.ObjectToXmlSerializer(creditRequest, true)) + "\r\n      " + additionalRequestXml ?? "");
            #endregion

            // The call is synchronous, and its result is kept in CreditCardSaleResult, which the
            // status check below reads.
            CreditCardSaleResult = MustangSoapClient.CreditCardSale(UserConfig.SerialNumberSha1, transKey, creditRequest, additionalRequest);
            Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "CreditCardSaleResponse", null, typeof(TransactionsWebService.CreditCardSaleResult), CreditCardSaleResult);

            // The progress bar is hidden only after the call has returned.
            if (PaymentVisibleProgressBarEvent != null)
                PaymentVisibleProgressBarEvent(false, null);

            IsCreditCardSale = true;

            //将刷卡返回信息回传pos
            bool isReturnHealthCareAmount = true;
            // The health-care flag passed to TransactionResult is true only for a total above
            // zero, so zero or negative totals give false. TransactionDetails must already be set.
            if (TransactionDetails.HealthCareAmountDetails.HealthCareTotalAmount > 0)
            {
                isReturnHealthCareAmount = true;
            }
            else
            {
                isReturnHealthCareAmount = false;
            }
            // A new result object replaces the previous one on every sale. ValidationKey is copied
            // over from TransactionDetails.
            CurTransactionResultToPos = new TransactionResult(CreditCardSaleResult, null, isReturnHealthCareAmount);
            CurTransactionResultToPos.ValidationKey = TransactionDetails.ValidationKey;
            #region 芯片刷卡
            // Maps the flow's transaction type to the reported one. "AUTHORIZATION" stays
            // "AUTHORIZATION" for Apple Pay or Android Pay and becomes "SALE" for other methods.
            // "FORCESALE" becomes "FORCE", "LEVEL2SALE" becomes "SALE", and anything else, null
            // included, is copied as is.
            if (curTransactionType != null && curTransactionType == "REFUND")
            {
                CurTransactionResultToPos.TransactionType = "REFUND";
            }
            else if (curTransactionType != null && curTransactionType == "AUTHORIZATION")
            {
                if (curPaymentMethod == PaymentMethod.PaymentMethodApplePaySale || curPaymentMethod == PaymentMethod.PaymentMethodAndroidPay)
                {
                    CurTransactionResultToPos.TransactionType = "AUTHORIZATION";
                }
                else
                {
                    CurTransactionResultToPos.TransactionType = "SALE";
                }
            }
            else if (curTransactionType != null && curTransactionType == "FORCESALE")
            {
                CurTransactionResultToPos.TransactionType = "FORCE";
            }
            else if (curTransactionType != null && curTransactionType == "LEVEL2SALE")
            {
                CurTransactionResultToPos.TransactionType = "SALE";
            }
            else
            {
                CurTransactionResultToPos.TransactionType = curTransactionType;
            }
            #endregion
            // The limit is kept as a string from the optional settings and is converted with
            // Convert.ToDecimal at each comparison, which uses the current culture's number
            // format.
            string signatureLimit = (UpdateSettingsResult.OptionalSettings.ToList().Find(p => p.Key == "signature_limit")).Value;
            // Worked case: approved, SignatureRequired, TotalAmount 50 and limit 25. With
            // AmountApproved 30 the partial approval screen is shown with the signature flag set;
            // with AmountApproved 50 the signature screen is shown. Neither path writes a response
            // to the POS here.
            if (CreditCardSaleResult.Status == TransactionsWebService.StatusType.APPROVED)
            {
                //判断刷卡返回的SignatureRequired是否为true
                if (CreditCardSaleResult.AdditionalParameters.SignatureRequired && TotalAmount > Convert.ToDecimal(signatureLimit))
                {
                    //该流程由部分授权流程控制，此处不能更改授权状态，否则部分授权按钮将获得使用权 2015年9月9日
                    if (Convert.ToDecimal(CurTransactionResultToPos.AmountApproved) < TotalAmount)
                    {
                        // Records that a signature is still owed, for code that reads this flag
                        // after the partial approval screen.
                        isPartialAmountApprovedNeedSignature = true;
                        //跳转部分授权提示
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            this.ShowPartialApproved();
                            // This return only leaves the delegate. The method continues to the
                            // return after the if/else.
                            return;
                        }));
                    }
                    else
                    {
                        // The status is set before the signature screen opens, so it already marks
                        // an approved but unsigned sale.
                        ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusStartApprovedButNotSignuare;
                        //跳转手写画面
                        this.Dispatcher.Invoke(new Action(delegate
                    {
                        this.ShowSignature();
                    }));
                    }
                    // Returns without writing to the POS. The partial approval and signature paths
                    // leave that response to later steps.
                    return;
                }
                else
                {
                    //该流程由部分授权流程控制，此处不能更改授权状态，否则部分授权按钮将获得使用权 2015年9月9日
                    if (Convert.ToDecimal(CurTransactionResultToPos.AmountApproved) < TotalAmount)
                    {
                        // No signature is needed here, either because the service did not ask for
                        // one or because the total is not above the limit.
                        isPartialAmountApprovedNeedSignature = false;
                        //跳转部分授权提示
                        this.Dispatcher.Invoke(new Action(delegate
                    {
                        this.ShowPartialApproved();
                        return;
                    }));
                    }
                    else
                    {
                        // For a full approval the POS is answered first, then the result screen is
                        // shown.
                        ResponseWriteJSONOrXMLToPos(CurTransactionResultToPos, FlowResponse);
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            this.ShowPayResult();
                        }));
                        return;
                    }

                    return;
                }
            }
            else//刷卡失败跳转处理
            {
                // Any status other than APPROVED, such as a decline, is reported to the POS at
                // once, with no signature or partial approval checks.
                ResponseWriteJSONOrXMLToPos(CurTransactionResultToPos, FlowResponse);
                this.Dispatcher.Invoke(new Action(delegate
                {

                    this.ShowPayResult();
                }));
                return;
            }
        }

        #endregion

        //**
        //* 请求数据
        //**
        public static string HttpConnectToServer(string ServerPage, string strXml, string strData)
        {
            // Create POST data and convert it to a byte array.
            string postData = "strXml=" + strXml;
            // The form body is encoded with Encoding.Default, and ContentLength is set from this
            // byte count. It must match exactly what is written to the stream below.
            byte[] byteArray = Encoding.Default.GetBytes(postData);

            // Prepare web request...
            HttpWebRequest myRequest =
                (HttpWebRequest)WebRequest.Create(ServerPage);
            // Sent as a URL-encoded form POST with a single strXml field.
            myRequest.Method = "POST";
            myRequest.ContentLength = byteArray.Length;
            myRequest.ContentType = "application/x-www-form-urlencoded";
            System.IO.Stream newStream = null;
            // If the request stream cannot be opened, for example when the host is unreachable,
            // the method returns null instead of throwing, so callers must check for null.
            try
            {
                newStream = myRequest.GetRequestStream();
            }
            catch (Exception ex)
            {
                return null;
            }

            // The stream is closed after writing, so the body is complete before GetResponse is
            // called.
            newStream.Write(byteArray, 0, byteArray.Length);
            newStream.Close();

            // Get response 
            string responseFromServer = string.Empty;
            // The body is always read as UTF-8, whatever charset the server declares. GetResponse
            // throws for error status codes, and those also end in a null return.
            try
            {
                using (StreamReader reader = new StreamReader(((HttpWebResponse)myRequest.GetResponse()).GetResponseStream(), Encoding.UTF8))
                {
                    responseFromServer = reader.ReadToEnd();
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                return null;
            }



            // Returns string.Empty for an empty body and null for any failure, so the two can be
            // told apart.
            return responseFromServer;
        }


        ///<summary>
        ///返回Json或者Xml格式
        ///</summary>
        public void ResponseWriteJSONOrXMLToPos(object obj, HttpServer.HttpClientContext httpClientContext,
            HttpServer.IHttpInput requestParameter = null)
        {
            // The type comparison is exact, so a subclass of TransactionResult skips the refund
            // handling.
            if (obj.GetType() == typeof(TransactionResult))
            {
                TransactionResult curResult = (TransactionResult)obj;
                // While the flow is a refund, the type is forced to "REFUND" even if it was set
                // otherwise. The EMV block is then dropped, so a refund result must have non-null
                // AdditionalParameters.
                if (curTransactionType == "REFUND")
                {
                    curResult.TransactionType = "REFUND";
                }
                if (curResult.TransactionType == "REFUND")
                {
                    curResult.AdditionalParameters.EMV = null;
                }
            }
            // Applied to every object, of any type, before it is serialized.
            ReflectionManager.SetPropertyNullStringValue(obj.GetType(), obj);
            // An explicit requestParameter wins, and FlowRequestParameter is only a fallback. If
            // both are null, nothing is written and no error is raised.
            if (requestParameter == null)
            {
                if (FlowRequestParameter != null)
                {
                    requestParameter = this.FlowRequestParameter;
                }

            }
            if (requestParameter == null) { return; }
            #region Respond SRC Code
            // XML is the default. Format is matched case-insensitively, so "json" becomes "JSON".
            // Any other value, such as "TEXT", sends no response at all.
            string responseType = "XML";
            if (requestParameter.Contains("Format") == true)
            {
                responseType = requestParameter["Format"].Value.ToUpper();
            }
            if (responseType == "XML")
            {
                // XML goes through JSONAndXMLManager's serializer with the flag false, which
                // differs from the true passed when requests are logged.
                string responseXmlString = JSONAndXMLManager.XmlUtil.ObjectToXmlSerializer(obj, false);
                httpClientContext.Respond(responseXmlString, "application/xml");
            }
            else if (responseType == "JSON")
            {
                // Null properties are left out of the JSON body rather than written as null.
                var convertSetting = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                string responseJsonString = JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None, convertSetting);
                httpClientContext.Respond(responseJsonString, "application/json");
            }
            #endregion
        }

        /// <summary>
        ///BinLookUp功能
        /// </summary>
        /// <param name="serialNumberSha1"></param>
        /// <param name="transactionKey"></param>
        /// <param name="Pan"></param>
        public void BinLookUp(string serialNumberSha1, string transactionKey, string Pan)
        {
            // The request carries only the PAN. The additional parameters object is sent with no
            // values set.
            TransactionsWebService.BinLookupRequest binLookUpRequest = new TransactionsWebService.BinLookupRequest();
            binLookUpRequest.PAN = pan;
            TransactionsWebService.AdditionalRequestParametersForBinLookup additionalParameter = new TransactionsWebService.AdditionalRequestParametersForBinLookup();
            // Records that the flow is now waiting on the BIN lookup call.
            ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.BinLookupHttpRequest;

            #region 记录刷卡请求日志

            Log4netHelper.WriteLog("ObdatorWebService", "BinLookup request:", "BinLookup", "<SerialNumber>" + UserConfig.SerialNumberSha1 + "</SerialNumber>"
                + "\r\n      " + "<TransportKey>" + transactionKey + "</TransportKey>"
                + "\r\n      " + JSONAndXMLManager.XmlUtil.XmlContent(JSONAndXMLManager.XmlUtil.ObjectToXmlSerializer(binLookUpRequest, true)) + "\r\n      " + JSONAndXMLManager.XmlUtil.XmlContent(JSONAndXMLManager.XmlUtil.ObjectToXmlSerializer(additionalParameter, true)) ?? "");
            #endregion

            // Synchronous call. The reply only changes curPaymentMethod and is not returned.
            TransactionsWebService.BinLookupResult result = MustangSoapClient.BinLookup(serialNumberSha1, transactionKey, binLookUpRequest, additionalParameter);

            Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "BinLookupResponse", null, typeof(TransactionsWebService.BinLookupResult), result);

            // Only a card reported as debit and not credit becomes Debit. Credit-only, both, or
            // neither all become Credit.
            if (result.IsDebit == true && result.IsCredit == false)
            {
                curPaymentMethod = PaymentMethod.PaymentMethodDebit;
            }
            else
            {
                curPaymentMethod = PaymentMethod.PaymentMethodCredit;
            }
        }

        /// <summary>
        /// bbpos pos机报文
        /// </summary>

        public static string Serializer<T>(T t)
        {
            // An empty prefix mapped to an empty namespace stops XmlSerializer from adding the
            // default xmlns:xsi and xmlns:xsd attributes to the root element.
            XmlSerializerNamespaces xmlNs = new XmlSerializerNamespaces();
            xmlNs.Add("", "");
            // A new XmlSerializer is built for typeof(T), the static type, so a derived object
            // passed as its base type is serialized as the base type.
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            System.IO.StringWriter textWriter = new System.IO.StringWriter();
            xmlSerializer.Serialize(textWriter, t, xmlNs);

            // StringWriter reports UTF-16, so the XML declaration in the output says utf-16.
            string str = textWriter.ToString();

            textWriter.Close();
            textWriter.Dispose();

            return str;

        }

        /// <summary>
        /// 对象序列化为Xml
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="entity">实体</param>
        /// <returns></returns>
        public static string XMLSerialize<T>(T entity)
        {
            // Unlike Serializer, no namespace list is passed, so the root keeps the default xsi
            // and xsd attributes. The declaration is again utf-16 because the writer is a
            // StringWriter.
            StringBuilder sb = new StringBuilder();
            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (TextWriter writer = new StringWriter(sb))
            {
                xmlSerializer.Serialize(writer, entity);
            }
            return sb.ToString();
        }

        #region 反射mustangservice EmvAuthorize 方法

        /// <summary>
        /// Encrypts an EMV authorize request, sends it, and decrypts the reply, which comes back
        /// encrypted with the same AES key and IV this call generated.
        /// </summary>
        public Models.EmvAuthorizeResult EMVAuthor(string transKey, string[] decryptedData, string entryMode, string tipAmount, string cashBackAmount, string serialNumberSha1)
        {

            //1 加密生成的随机数a，b
            var secureRandom = new SecureRandom();


            // A new key, IV and validation prefix are drawn per call, as in CreditCardSale.
            var aesKey = new byte[32];
            var aesIv = new byte[16];
            var validationPrefix = new byte[16];
            secureRandom.NextBytes(aesKey);
            secureRandom.NextBytes(aesIv);
            secureRandom.NextBytes(validationPrefix);
            //2 利用发票RSA公钥加密随机数
            string encryptedKey = Convert.ToBase64String(RSAOperation.Encrypt(concat(aesKey, aesIv), "key_0900.pem"));

            //4 用随机数aes加密bin
            string encryptedValidation = Convert.ToBase64String(AESServer.aes256cbcEncrypt(concat(validationPrefix, Encoding.Default.GetBytes(transKey)), aesKey, aesIv));

            // decryptedData must hold at least three items, in this order: TLV data as hex, PIN
            // block, PIN KSN.
            string dataField = decryptedData[0];
            // decryptedData must hold at least three items, or an IndexOutOfRangeException is
            // thrown here.
            string pinBlock = decryptedData[1];
            string pinKsn = decryptedData[2];
            // The kernel software version is always sent as "3.0".
            string xmlStr = GetEMVAuthorizeReqContent("3.0", pinBlock, pinKsn, entryMode, dataField, tipAmount, cashBackAmount);

            //用随机数aes加密请求内容
            string encryptedXml = Convert.ToBase64String(AESServer.aes256cbcEncrypt( Encoding.Default.GetBytes(xmlStr) ,  aesKey,aesIv));

            // Records that the flow is now waiting on the EmvAuthorize call.
            ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.EmvAuthorizeHttpRequest;
            // Unlike CreditCardSale, this uses ?.Invoke, so a missing subscriber is skipped the
            // same way.
            PaymentVisibleProgressBarEvent?.Invoke(true, UserConfig.ProductionMode ? "Processing..." : "Sending Emv Request to server");
            // Only encrypted values and identifiers go into the log. The plain request XML in
            // xmlStr is not written.
            Log4netHelper.WriteLog("ObdatorWebService", "EmvAuthorize request:", "EmvAuthorize", "<KeyIdentifier>" + 900 + "</KeyIdentifier>"
                + "\r\n      " + "<EncryptionKey>" + encryptedKey + "</EncryptionKey>"
                + "\r\n      " + "<EncryptionValidation>" + encryptedValidation + "</EncryptionValidation>"
                + "\r\n      " + "<SerialNumber>" + serialNumberSha1 + "</SerialNumber>"
                 + "\r\n      " + "<TransportKey>" + transKey + "</TransportKey>" + "\r\n      " + "<EmvAuthorizeRequest1>" + encryptedXml + "</EmvAuthorizeRequest1>"
                + "\r\n      " + "<EncryptedTlvData>" + "</EncryptedTlvData>"
                + "\r\n      " + "<EncryptionAlgorithm>" + "FLE" + "</EncryptionAlgorithm>"
                );

            // The reply is encrypted with the same AES key and IV that were sent wrapped in
            // encryptedKey. It can only be decrypted with aesKey and aesIv from this same
            // call.
            byte[] emvAuthorizeResult = MustangSoapClient.EmvAuthorize(900, encryptedKey, encryptedValidation, serialNumberSha1, transKey, encryptedXml, null, TransactionsWebService.EncryptionAlgorithmType.FLE);
            // The progress bar is hidden as soon as the reply bytes arrive, before decryption and
            // parsing.
            PaymentVisibleProgressBarEvent?.Invoke(false, null);
            // Decryption must use the aesKey and aesIv from this call. Keys from another call
            // would not recover the reply.
            var decryptedReply = AESServer.aes256cbcDecrypt(emvAuthorizeResult,aesKey,aesIv);
            // The decrypted reply is read as UTF-8, while the request was encoded with
            // Encoding.Default.
            string replyText=Encoding.UTF8.GetString(decryptedReply);
            var xml = new XmlDocument();
            // Text before the first '<' is dropped so that only the XML is parsed. If the reply
            // has no '<', IndexOf returns -1 and Substring throws.
            xml.LoadXml(replyText.Substring(replyText.IndexOf('<')));
            
            // The document's InnerXml is passed on without any leading bytes that were cut above.
            var emvAuthResult = (Models.EmvAuthorizeResult)JSONAndXMLManager.XmlUtil.Deserialize(typeof(Models.EmvAuthorizeResult), xml.InnerXml);
            Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "EmvAuthorizeResponse", null, typeof(Models.EmvAuthorizeResult), emvAuthResult);
            return emvAuthResult;
        }

        /// <summary>
        /// Base64转换成string
        /// </summary>
        /// <param name="base64"></param>
        /// <returns></returns>
        public static string Base64StringToString(string base64)
        {
            // Only the empty string is short-circuited. A null argument reaches ToCharArray and
            // throws.
            if (base64 != "")
            {
                //Base64编码到byte[]
                char[] charData = base64.ToCharArray();
                // Throws FormatException when the input is not valid Base64.
                byte[] bytes = Convert.FromBase64CharArray(charData, 0, charData.Length);
                // Decodes with Encoding.Default, the same encoding changebase64 uses, so the two
                // round-trip on the same machine.
                return Encoding.Default.GetString(bytes);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// str转换成Base64
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string changebase64(string str)
        {
            // Both null and "" give "". For example, "ab" encodes to "YWI=".
            if (str != "" && str != null)
            {
                return Convert.ToBase64String(Encoding.Default.GetBytes(str));
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 构造EMVAuthorizeReqContent请求
        /// </summary>
        /// <param name="kernelSwVersion">Key内核软件版本号</param>
        /// <param name="pinBlock">EMV事务中，获取从设备中发送的pinblock用于借记卡交易</param>
        /// <param name="pinKsn">EMV事务中，获取从设备中发送的pinksn用于借记卡交易</param>
        /// <param name="entryMode">EMV事务中，MagneticStripe（刷卡）,EMV（插卡）,FallBackMagneticStripe（不写IC降级成刷卡）</param>
        /// <param name="tipAmount">小费金额</param>
        /// <param name="cashBackAmount">返现金额</param>
        /// <returns>返回EMVAuthorizeReqContent请求字符串</returns>
        private string GetEMVAuthorizeReqContent(string kernelSwVersion, string pinBlock, string pinKsn, string entryMode, string tlvString, string tipAmount, string cashBackAmount)
        {
            // The hex TLV text is turned into bytes and re-encoded as Base64. For example, "9F02"
            // gives the bytes 0x9F 0x02 and then "nwI=".
            string tlvBase64 = Convert.ToBase64String(hexToByteArray(tlvString));

            XmlDocument xmlDoc = new XmlDocument();
            // The declaration is added to the document, but the method returns only the root
            // element's OuterXml, so the returned string has no XML declaration.
            XmlNode xmlNode = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", "");
            xmlDoc.AppendChild(xmlNode);
            XmlNode xmlEmvAuthorizeNode = xmlDoc.CreateElement("EmvAuthorizeRequest");
            xmlDoc.AppendChild(xmlEmvAuthorizeNode);

            // Child order is fixed: EntryMode, KernelSoftwareVersion, AdditionalParameters, then
            // PinKsn and PinBlock when present.
            CreateNode(xmlDoc, xmlEmvAuthorizeNode, "EntryMode", entryMode);
            CreateNode(xmlDoc, xmlEmvAuthorizeNode, "KernelSoftwareVersion", kernelSwVersion);

            // AdditionalParameters is always created, even when there is no tip. It always holds
            // TlvData.
            XmlNode xmlExtraInfoNode = CreateNode(xmlDoc, xmlEmvAuthorizeNode, "AdditionalParameters", "");
            // A Charge element of type UserTip is added only for a non-empty tip. The
            // cashBackAmount argument is not written anywhere in this XML.
            if (tipAmount != "" && tipAmount != null)
            {
                XmlNode xmlChargeDetailNode = CreateNode(xmlDoc, xmlExtraInfoNode, "Charge", "");
                CreateNode(xmlDoc, xmlChargeDetailNode, "Type", "UserTip");
                CreateNode(xmlDoc, xmlChargeDetailNode, "Amount", tipAmount);
            }
            // TlvData goes after any Charge inside AdditionalParameters.
            CreateNode(xmlDoc, xmlExtraInfoNode, "TlvData", tlvBase64);

            // PIN fields appear only when non-empty, which happens when the device returned PIN
            // data. PinKsn is always written before PinBlock.
            if (pinKsn != "" && pinKsn != null)
                CreateNode(xmlDoc, xmlEmvAuthorizeNode, "PinKsn", pinKsn);
            if (pinBlock != "" && pinBlock != null)
                CreateNode(xmlDoc, xmlEmvAuthorizeNode, "PinBlock", pinBlock);

            return xmlEmvAuthorizeNode.OuterXml;
        }

        /// <summary>
        /// 创建xml节点
        /// </summary>
        /// <param name="xmlDoc">xml文档</param>
        /// <param name="parentNode">父节点</param>
        /// <param name="name">名字</param>
        /// <param name="value">值</param>
        /// <returns>返回创建的节点</returns>
        public XmlNode CreateNode(XmlDocument xmlDoc, XmlNode parentNode, string name, string value)
        {
            // Created with no namespace URI, so the element gets no xmlns attribute.
            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, name, null);
            // InnerText escapes characters such as & and <, so values cannot break the XML
            // structure.
            node.InnerText = value;
            parentNode.AppendChild(node);
            return node;
        }

        #endregion

        #region 反射mustangservice EmvComplete 方法

        /// <summary>
        /// Sends the EMV completion with the same key wrapping as EMVAuthor. It retries on gateway
        /// and timeout errors and returns null when completion fails.
        /// </summary>
        public TransactionsWebService.EmvCompleteResult EMVComplete(string transKey, string tlvData, string serialNumberSha1)
        {
            //1 加密生成的随机数a，b
            var secureRandom = new SecureRandom();
            // A new key and IV are drawn for this call; none are reused from EMVAuthor.
            var aesKey = new byte[32];
            var aesIv = new byte[16];
            var validationPrefix = new byte[16];
            secureRandom.NextBytes(aesKey);
            secureRandom.NextBytes(aesIv);
            secureRandom.NextBytes(validationPrefix);

            //2 利用发票RSA公钥加密随机数
            string encryptedKey = Convert.ToBase64String(RSAOperation.Encrypt(concat(aesKey, aesIv), "key_0900.pem"));

            //4 用随机数aes加密bin
            string encryptedValidation = Convert.ToBase64String(
                                   AESServer.aes256cbcEncrypt(concat(validationPrefix, Encoding.Default.GetBytes(transKey)), aesKey, aesIv)
            );

            // The TLV hex is turned into the request XML before it is encrypted.
            string xmlStr = GetEMVCompleteReqContent(tlvData);

            //用随机数aes加密请求内容
            string encryptedXml = Convert.ToBase64String(AESServer.aes256cbcEncrypt(Encoding.Default.GetBytes(xmlStr), aesKey, aesIv));

            #region 记录刷卡请求日志
            // Records that the flow is now waiting on the EmvComplete call.
            ObdatorStatus.CurrenTransactionFlowState = TransactionFlowState.EmvCompleteHttpRequest;

            // Only encrypted values are logged, in the same layout as the EmvAuthorize entry.
            Log4netHelper.WriteLog("ObdatorWebService", "EmvComplete request:", "EmvComplete", "<KeyIdentifier>" + 900 + "</KeyIdentifier>"
                + "\r\n            " + "<EncryptionKey> " + encryptedKey + " </EncryptionKey>"
                + "\r\n            " + "<EncryptionValidation>" + encryptedValidation + "</EncryptionValidation>"
                + "\r\n            " + "<SerialNumber>" + serialNumberSha1 + "</SerialNumber>"
                + "\r\n            " + "<TransportKey>" + transKey + "</TransportKey>"
                + "\r\n            " + "<EmvCompleteRequest>" + encryptedXml + "</EmvCompleteRequest>"
                + "\r\n            " + "<EncryptedTlvData />"
                + "\r\n            " + "<EncryptionAlgorithm>" + "FLE" + "</EncryptionAlgorithm>"
                );



            #endregion


            // Stays null whenever every attempt fails, and that null is what the caller receives.
            TransactionsWebService.EmvCompleteResult emvCompleteResult = null;
            // Shown when the outcome is unknown because at least one attempt timed out or hit a
            // gateway error.
            Action showUnknownStatusDialog = new Action(() =>
            {
                this.Dispatcher.Invoke(new Action(
             () => { ModernDialog.ShowMessage("Noted that you may need to void the transaction as final status of the transaction is unknown", "Fail to complete transaction", MessageBoxButton.OK, false, null); return; }
             ));
            });


            // Marks the shared result as FAILED. curTransactionResultToPos must already exist when
            // a failure occurs.
            Action markResultFailed = new Action(() =>
            {
                this.curTransactionResultToPos.Status = "FAILED";
                this.curTransactionResultToPos.ErrorMessage = "Fail to complete transaction";
            });



            // Counts retried failures. The loop ends on success or through one of the breaks in
            // the catch block.
            int failCount = 0;
            while (true)
            {
                try
                {
                    // The same encrypted payload is re-sent on every attempt.
                    emvCompleteResult = MustangSoapClient.EmvComplete(900, encryptedKey, encryptedValidation, serialNumberSha1, transKey, encryptedXml, "", TransactionsWebService.EncryptionAlgorithmType.FLE);
                }
                catch (Exception ex)
                {
                    // Defaults to 500 when no HTTP status can be found, so such failures are not
                    // retried.
                    System.Net.HttpStatusCode httpStatusCode = System.Net.HttpStatusCode.InternalServerError;
                    // A cast to WebException throws if the inner exception is another type. That
                    // is caught just below, leaving the 500 default.
                    try
                    {
                        // The HTTP status is looked for first on the inner exception.
                        if (ex.InnerException != null
                        && ((WebException)(ex.InnerException)).Response != null)
                        {
                            httpStatusCode = ((HttpWebResponse)((WebException)(ex.InnerException)).Response).StatusCode;
                        }
                        else if (ex.InnerException != null
                                    && ex.InnerException.InnerException != null
                                    && ((WebException)(ex.InnerException.InnerException)).Response != null)
                        {
                            // If the first level has no response, the status is looked for one
                            // level deeper.
                            httpStatusCode = ((HttpWebResponse)((WebException)(ex.InnerException.InnerException)).Response).StatusCode;
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    //007-ErrorCode为408，502，503，504则默认是网络问题，重发三次
                    if (httpStatusCode == HttpStatusCode.RequestTimeout || httpStatusCode == HttpStatusCode.BadGateway || httpStatusCode == HttpStatusCode.ServiceUnavailable || httpStatusCode == HttpStatusCode.GatewayTimeout)
                    {
                        // Worked case with 503 every time: failures 1 to 3 raise failCount to 3
                        // and retry. The fourth failure finds failCount at 3, shows the dialog,
                        // marks the result failed and stops, for four attempts in all.
                        if (failCount >= 3)
                        {
                            //弹出网络异常的提示
                            showUnknownStatusDialog();

                            markResultFailed();
                            break;
                        }
                        // The retry runs at once, with no delay between attempts.
                        failCount += 1;
                        continue;
                    }

                    //008-ErrorCode为500或其余则默认是代码问题，只发一次
                    if (failCount > 0)
                    {
                        //弹出网络异常的提示
                        showUnknownStatusDialog();
                    }
                    // Any other error stops at once. The dialog appears only if earlier attempts
                    // had been retried, for example a 504 followed by a 500.
                    markResultFailed();
                    break;
                }
                // Reached only after a successful call, which ends the loop.
                break;
            }
            // Only a successful reply is logged. Failures leave no response log entry here.
            if (emvCompleteResult != null)
            {
                Log4netHelper.WriteLog("ObdatorWebService", "server response: ", "EmvCompleteResponse", null, typeof(TransactionsWebService.EmvCompleteResult), emvCompleteResult);
            }

            // Returns the service reply on success and null otherwise.
            return emvCompleteResult;
        }

        /// <summary>
        /// 构造EMVCompleteReqContent请求
        /// </summary>
        /// <returns>返回EMVCompleteReqContent请求字符串</returns>
        private string GetEMVCompleteReqContent(string tlvData)
        {
            // Built by plain concatenation with no declaration. The element order matches the
            // TlvData nesting used in the authorize request.
            string tlvBase64 = Convert.ToBase64String(hexToByteArray(tlvData));

            return "<EmvCompleteRequest>" +
                        "<AdditionalParameters>" +
                            "<TlvData>" + tlvBase64 + "</TlvData>" +
                        "</AdditionalParameters>" +
                   "</EmvCompleteRequest>";
        }
        public bool IsCompleteTransaction { get; set; }
        /// <summary>
        /// 完成Emv流程
        /// </summary>
        public void CompleteTransaction()
        {
            // A type already set is kept. Only a missing one defaults to "REFUND" or "SALE".
            if (CurTransactionResultToPos.TransactionType == null)
            {
                if (curTransactionType == "REFUND")
                {
                    CurTransactionResultToPos.TransactionType = "REFUND";
                }
                else
                {
                    CurTransactionResultToPos.TransactionType = "SALE";
                }
            }

            // Read as a string and converted with Convert.ToDecimal at the comparison below.
            string signatureLimit = (UpdateSettingsResult.OptionalSettings.ToList().Find(p => p.Key == "signature_limit")).Value;

            bool signatureRequired = false;


            // The status check is case-insensitive, and Status must not be null.
            if (CurTransactionResultToPos.Status.ToUpper().Equals("APPROVED"))
            {
                //判断刷卡返回的SignatureRequired是否为true
                if (CurTransactionResultToPos.AdditionalParameters.EMV.CvmMethod.Contains("Signature"))
                {
                    // Here the signature need comes from the EMV CVM method text, matched
                    // case-sensitively on "Signature", not from a service flag.
                    signatureRequired = true;
                }
                // Worked case: CvmMethod contains "Signature", TotalAmount 40 and limit 25.
                // AmountApproved 20 leads to partial approval with the signature flag set;
                // AmountApproved 40 leads to the signature screen.
                if (signatureRequired && TotalAmount > Convert.ToDecimal(signatureLimit))
                {
                    //该流程由部分授权流程控制，此处不能更改授权状态，否则部分授权按钮将获得使用权 2015年9月9日
                    if (Convert.ToDecimal(CurTransactionResultToPos.AmountApproved) < TotalAmount)
                    {
                        // As in CreditCardSale, the flag records that a signature is still owed
                        // after partial approval.
                        isPartialAmountApprovedNeedSignature = true;
                        //跳转部分授权提示
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            this.ShowPartialApproved();
                            return;
                        }));
                    }
                    else
                    {
                        // The status is set before the signature screen is opened.
                        ObdatorStatus.RunTransactionStatus = TransactionStatus.TransactionStatusStartApprovedButNotSignuare;
                        //跳转手写画面
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            this.ShowSignature();
                        }));
                    }
                    // Returns without writing to the POS, as in CreditCardSale.
                    return;
                }
                else
                {
                    //该流程由部分授权流程控制，此处不能更改授权状态，否则部分授权按钮将获得使用权 2016年3月7日
                    if (Convert.ToDecimal(CurTransactionResultToPos.AmountApproved) < TotalAmount)
                    {
                        // No signature is needed, so partial approval proceeds without one.
                        isPartialAmountApprovedNeedSignature = false;
                        //跳转部分授权提示
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            this.ShowPartialApproved();
                            return;
                        }));
                    }
                    else
                    {
                        // For a full approval the POS is answered before the result screen is
                        // shown.
                        ResponseWriteJSONOrXMLToPos(CurTransactionResultToPos, FlowResponse);
                        this.Dispatcher.Invoke(new Action(delegate
                        {
                            this.ShowPayResult();
                        }));
                        return;
                    }
                }
            }
            else
            {
                // Any status other than approved is reported at once.
                ResponseWriteJSONOrXMLToPos(CurTransactionResultToPos, FlowResponse);
                this.Dispatcher.Invoke(new Action(delegate
                {
                    this.ShowPayResult();
                }));
                return;
            }
        }
        #endregion


        /// <summary>
        /// 画面倒计时超时后的处理
        /// </summary>
        public void ScreenTimeout()
        {
            // The POS gets "FAILED" with "Screen Timeout" before the window returns home.
            ResponseWriteFailureJSONOrXMLToPos(
                                                "FAILED",
                                                "Screen Timeout",
                                                FlowResponse,
                                                FlowRequestParameter);

            // For tap-card flows the device controller is sent an online process result of null.
            if (IsTapCard)
                bbDeviceController.sendOnlineProcessResult(null);
            // The home screen is shown through the Dispatcher.
            this.Dispatcher.Invoke(new Action(delegate
            {
                this.ShowHome();
            }));
        }

        public void ScreenTimeoutWhenNoSignature()
        {
            // The approved result is reported unchanged except for this ErrorMessage, marking an
            // approval that got no signature.
            CurTransactionResultToPos.ErrorMessage = "APPROVED_No_Signature";
            // Reads the result and response through Manager.UI.MainWindow rather than this
            // instance.
            ResponseWriteJSONOrXMLToPos(Manager.UI.MainWindow.CurTransactionResultToPos, Manager.UI.MainWindow.FlowResponse);

            if (IsTapCard)
                bbDeviceController.sendOnlineProcessResult(null);
            this.Dispatcher.Invoke(new Action(delegate
            {
                this.ShowHome();
            }));
        }

        public void DisconnectDevice()
        {
            TransactionResult transactionFailResult = new TransactionResult();

            // The failure status string comes from the service's StatusType enum, so it matches
            // "FAILED".
            transactionFailResult.Status = TransactionsWebService.StatusType.FAILED.ToString();
            transactionFailResult.ErrorMessage = "Please connect device";

            ResponseWriteJSONOrXMLToPos(transactionFailResult,
                                        FlowResponse,
                                        FlowRequestParameter);
            // Flow state is reset after the POS has been answered and before the home screen is
            // shown.
            InitTransactionFlowStatus();
            // ShowHome and ModernDialog.ShowMessage are called directly, not through the
            // Dispatcher, so this method must run on the UI thread.
            ShowHome();
            ModernDialog.ShowMessage("Please connect device", "", System.Windows.MessageBoxButton.OK);
        }
        /// <summary>
        /// ShowHome//返回告诉pos取消交易
        /// </summary>
        public void CancelTransaction()
        {
            //check card flow cancel transaction
            if (IsTapCard)
                bbDeviceController.sendOnlineProcessResult(null);
            // Closes every open window whose runtime type name is exactly "ModernDialog". Windows
            // of a derived dialog class are not matched.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType().Name == "ModernDialog")
                        window.Close();

                }
            }));

            // The screen state is set before the POS is told the transaction was cancelled.
            ObdatorStatus.RunCurrentScreenEnum = CurrentScreenEnum.CancelConfirmation;
            // The POS receives status "UserCancelled" with an empty error message.
            ResponseWriteFailureJSONOrXMLToPos(
                                                "UserCancelled",
                                                "",
                                                FlowResponse,
                                                FlowRequestParameter);
            this.Dispatcher.Invoke(new Action(delegate
            {
                this.ShowHome();
            }));
        }


        /// <summary>
        /// 异常处理
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="isCancelCheckCard"></param>
        /// <param name="isShowHome"></param>
        public void ExceptionTransaction(Exception exception, bool isCancelCheckCard, bool isShowHome)
        {
            // The POS is answered before the exception is logged, so a logging failure cannot stop
            // the reply.
            ResponseWriteFailureJSONOrXMLToPos(
                                                "FAILED",
                                                "Handle Exception",
                                                FlowResponse,
                                                FlowRequestParameter);
            // The log is tagged with the name of this method.
            Log4netHelper.WriteLog(System.Reflection.MethodBase.GetCurrentMethod().Name, "", exception);

            // Returning home is optional. When isShowHome is false, the current screen stays.
            if (isShowHome)
            {
                this.Dispatcher.Invoke(new Action(delegate
                {
                    this.ShowHome();
                }));
            }
        }

        /// <summary>
        /// Builds a new result that carries only status, message and, when available,
        /// ValidationKey, then sends it through the shared XML or JSON writer.
        /// </summary>
        public void ResponseWriteFailureJSONOrXMLToPos(
                                string status,
                                string errorMessage,
                                HttpServer.HttpClientContext httpClientContext,
                                HttpServer.IHttpInput requestParameter = null)
        {
            TransactionResult transactionFailResult = new TransactionResult();
            transactionFailResult.Status = status;
            transactionFailResult.ErrorMessage = errorMessage;
            // ValidationKey is copied only when TransactionDetails exists. Otherwise it is left
            // unset.
            if (TransactionDetails != null)
            {
                transactionFailResult.ValidationKey = TransactionDetails.ValidationKey;
            }
            ResponseWriteJSONOrXMLToPos(transactionFailResult,
                                        httpClientContext,
                                        requestParameter);
        }



        /// <summary>
        /// Called when this content is about to be navigated to via an URI navigation. Default implementation does nothing.
        /// </summary>
        /// <param name="e"></param>
        public void OnFragmentNavigation(FragmentNavigationEventArgs e)
        {

        }

        /// <summary>
        /// Called when this content is no longer the navigation target. Default implementation does nothing.
        /// </summary>
        /// <param name="e"></param>
        public void OnNavigatedFrom(NavigationEventArgs e)
        {

        }

        /// <summary>
        /// Called when this content becomes the active navigation target. Default implementation does nothing.
        /// </summary>>
        /// <param name="e"></param>
        public void OnNavigatedTo(NavigationEventArgs e)
        {
            // Each time this content becomes the navigation target, the trading flag and the tip
            // and total amounts are reset to zero.
            IsTrading = false;
            TipAmount = 0M;
            TotalAmount = 0M;
        }

        /// <summary>
        /// Called when this instance is about to be navigated away from. Default implementation does nothing.
        /// </summary>
        /// <param name="e"></param>
        public void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {

        }
    }
}
