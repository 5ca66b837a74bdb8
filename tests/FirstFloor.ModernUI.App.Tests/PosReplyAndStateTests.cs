/*
 * Tests how replies to the POS are serialized and how app state is kept: TransactionResult as JSON
 * and XML, EMV tags laid over an earlier result, file persistence of a list, the shipped user
 * config and its writes, dictionary-to-object mapping, and Java-style string helpers. The config
 * test swaps ConfigHelperUser.ConfigFile, a shared static, to a temporary copy. It restores the
 * shipped path in finally, so later reads use the shipped file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FirstFloor.ModernUI.App.Models;
using FirstFloor.ModernUI.App.Tools;
using FirstFloor.ModernUI.App.Tools.JSONAndXMLManager;
using Newtonsoft.Json;
using Obdator.Genius.Winform.CommonMethod;
using Obdator.Genius.Winform.Models;
using Xunit;

namespace FirstFloor.ModernUI.App.Tests
{
    public class PosReplyAndStateTests
    {
        [Fact]
        public void ReplyIsWrittenAsXmlAndJson()
        {
            // JSON, as MainWindow.Gateway writes it: the values a new result leaves null are dropped.
            var reply = new TransactionResult { Status = "FAILED", ErrorMessage = "Invalid Request:Terminal Busy" };
            // AdditionalParameters survives NullValueHandling.Ignore because a new result already
            // creates it, and it serializes as an empty object.
            var json = JsonConvert.SerializeObject(reply, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            Assert.Equal("{\"Status\":\"FAILED\",\"ErrorMessage\":\"Invalid Request:Terminal Busy\",\"AdditionalParameters\":{}}", json);

            // XML: null strings become empty elements, null objects stay out, no xsi/xsd attributes.
            ReflectionManager.SetPropertyNullStringValue(reply.GetType(), reply);
            // The false flag yields the full document with its declaration. The true flag yields
            // only the element, as asserted below.
            var xml = XmlUtil.ObjectToXmlSerializer(reply, false);
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.Contains("<TransactionResult>", xml);
            Assert.Contains("<Status>FAILED</Status>", xml);
            Assert.Contains("<ValidationKey />", xml);
            Assert.Contains("<SignatureData />", xml);
            Assert.DoesNotContain("<EMV", xml);
            Assert.DoesNotContain("xmlns", xml);
            // The log form is the element alone, to sit inside the log's envelope.
            Assert.StartsWith("<TransactionResult>", XmlUtil.ObjectToXmlSerializer(reply, true));
        }

        /// <summary>
        /// In the first row, an online-approved flag with CID 40 is expected as APPROVED, TC,
        /// Signature. In the second, an empty flag with CID 00 is expected as DECLINED, ACC,
        /// OnlinePin.
        /// </summary>
        [Theory]
        [InlineData("true", "40", "1E0300", "APPROVED", "TC", "Signature")]
        [InlineData("", "00", "420300", "DECLINED", "ACC", "OnlinePin")]
        public void EmvTagsAreLaidOverThePreviousResult(string isOnLineApproved, string cid, string cvmResults, string status, string cryptogramType, string cvmMethod)
        {
            var previous = new TransactionResult { Token = "T1", AmountApproved = "10.00", ValidationKey = "V1" };
            var tags = new Dictionary<string, string>
            {
                { "5A", "4761739001010010" }, { "4F", "A0000000031010" }, { "9F27", cid }, { "9F34", cvmResults }
            };
            // Token and amount carry over from previous. The PAN from 5A is masked to its last
            // four digits, and the AID in 4F must type the card as VISA.
            var result = new TransactionResult(tags, previous, isOnLineApproved);
            Assert.Equal(status, result.Status);
            Assert.Equal("T1", result.Token);
            Assert.Equal("10.00", result.AmountApproved);
            Assert.Equal("************0010", result.AccountNumber);
            Assert.Equal("VISA", result.PaymentType);
            Assert.Equal(cryptogramType, result.AdditionalParameters.EMV.ApplicationCryptogram.CryptogramType);
            Assert.Equal(cvmMethod, result.AdditionalParameters.EMV.CvmMethod);
        }

        [Fact]
        public void DataPersistenceReadsBackWhatItSaved()
        {
            var file = Path.GetTempFileName();
            var saved = new List<string> { "WSC101608777777", "USB" };
            // Each call uses a new DataPersistence, so only the file carries the list from save to
            // read.
            new DataPersistence().SaveSerializeObject(file, saved);
            Assert.Equal(saved, (List<string>)new DataPersistence().ReadSerializeObject(file));
            File.Delete(file);
        }

        [Fact]
        public void UserConfigIsShippedAndWritten()
        {
            // The shipped file holds every key MainWindow reads with Convert.ToBoolean.
            foreach (var key in new[] { ConfigHelperUser.ProductionMode, ConfigHelperUser.ProductionSFTP, ConfigHelperUser.DeleteOldPFX })
            {
                // Convert.ToBoolean throws on text other than true or false, so this checks that
                // each value parses and that the shipped default is false.
                Assert.False(Convert.ToBoolean(ConfigHelperUser.GetNodeValue(key)));
            }
            // and the base derivation key the card reader's data is encrypted under.
            Assert.Equal("0123456789ABCDEFFEDCBA9876543210", ConfigHelperUser.GetNodeValue("BDK"));
            var shipped = ConfigHelperUser.ConfigFile;
            // Writes go to a temporary copy so the shipped file is never changed.
            ConfigHelperUser.ConfigFile = Path.GetTempFileName();
            try
            {
                File.Copy(shipped, ConfigHelperUser.ConfigFile, true);
                ConfigHelperUser.SetNodeValue(ConfigHelperUser.DeleteOldPFX, "true");
                // The second read shows that setting one key leaves the others as shipped.
                Assert.Equal("true", ConfigHelperUser.GetNodeValue(ConfigHelperUser.DeleteOldPFX));
                Assert.Equal("false", ConfigHelperUser.GetNodeValue(ConfigHelperUser.ProductionMode));
            }
            finally
            {
                File.Delete(ConfigHelperUser.ConfigFile);
                ConfigHelperUser.ConfigFile = shipped;
            }
        }

        [Fact]
        public void DictionaryToObjectMatchesKeysInAnyCase()
        {
            // The keys differ from the property names only in case, for example productId maps to
            // productID.
            var deviceInfo = TypeConvert.DictionaryToObject<DeviceInfo>(new Dictionary<string, string>
            {
                { "productId", "0A" }, { "serialNumber", "WSC101608777777" }, { "modelName", "WisePad 2" }
            });
            Assert.Equal("0A", deviceInfo.productID);
            Assert.Equal("WSC101608777777", deviceInfo.serialNumber);
        }

        [Fact]
        public void JavaStyleGetAndSubString()
        {
            var deviceInfoData = new Dictionary<string, string> { { "vendorID", "0042" } };
            // get returns null for a missing key, where the dictionary indexer would throw.
            Assert.Null(deviceInfoData.get("csn"));
            Assert.Equal("00", deviceInfoData.get("vendorID").JavaSubString(0, 2));
            // JavaSubString takes start and end indexes, not a length: in "USB Serial (COM3)", 12
            // to 16 covers exactly COM3.
            Assert.Equal("COM3", "USB Serial (COM3)".JavaSubString(12, 16));
        }
    }
}
