/*
 * Writes log entries to a file under Log/ named from a device serial number and a timestamp. The
 * multi-argument WriteLog overloads queue work on the WPF dispatcher. There they may wrap request
 * and response XML in SOAP envelopes or add exception details, put LogContent.Header's
 * syslog-style line in front, and pass the text to the single-string WriteLog, which writes it
 * through log4net. LogFileName is static state that every write reads.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using FirstFloor.ModernUI.App.Tools.JSONAndXMLManager;

namespace FirstFloor.ModernUI.App.Log
{
    /// <summary>
    /// 日志帮助类
    /// </summary>
    public class Log4netHelper
    {
        /// <summary>
        /// 有文件扩展名
        /// </summary>
        public static string LogFileName { get; set; }


        /// <summary>
        /// ApplicationActivated run
        /// PowerOn
        /// </summary>
        /// <param name="serialNumber"></param>
        public static void ChangeLogFileName(string serialNumber = null)
        {
            // A blank or whitespace argument, including the null default, falls back to the
            // configured UserConfig.SerialNumber.
            if (string.IsNullOrWhiteSpace(serialNumber))
                NewLogFileName(UserConfig.SerialNumber);
            else
                NewLogFileName(serialNumber);
        }


        public static void WriteLog(string description, string header, string methodName = null, string content = null, Type type = null, object responseObject = null )
        {
            // InvokeAsync queues the work and returns at once, so worker threads may call this;
            // the body runs later on the UI thread.
            Application.Current.Dispatcher.InvokeAsync((() =>
            {
              
                if (content!=null)
                {
                    header += JoinSoapXML(methodName, content);
                }

         
                // responseObject is serialized only when type is non-null. The type value itself is not used.
                if (type!=null)
                {
                    string responseXmlRawContent = XmlUtil.ObjectToXmlSerializer(responseObject,true); //response raw xml
                    header += JoinSoapXML(methodName, responseXmlRawContent);

                }


                WriteLog(LogContent.Header(DateTime.Now, description, header + Environment.NewLine));
            }));
        }

        /// <summary>
        /// The stamp has one-second resolution, so two calls in the same second give the same name,
        /// and later entries append to that one file.
        /// </summary>
        public static void NewLogFileName(string serialNumber)
        { 
            // The name is built as "OBDATOR_Genius_windows_log_<serial>_<yyyyMMddHHmmss>.log".
            // Each call starts a new file for later writes.
            LogFileName = $"OBDATOR_Genius_windows_log_{serialNumber}_{DateTime.Now.ToString("yyyyMMddHHmmss")}.log";
        }

        /// <summary>
        /// write exception log
        /// </summary>
        /// <param name="header"></param>
        /// <param name="exception"></param>
        public static void WriteLog(string description, string header, Exception exception)
        {
            Application.Current.Dispatcher.InvokeAsync((() =>
            {
                // The message and stack trace follow the header, then a blank line; the exception
                // is also passed to LogHelper's WriteExceptionLog.
                WriteLog(LogContent.Header(DateTime.Now, description, header + exception.Message + Environment.NewLine + exception.StackTrace + Environment.NewLine + Environment.NewLine));
                LogHelper.LogHelper.Instance.WriteExceptionLog(exception);
            }));
        }

        /// <summary>
        /// main fun
        /// </summary>
        /// <param name="content"></param>
        public static void WriteLog(string content)
        {
            // Each call configures a file appender for Log/LogFileName in append mode with a
            // message-only pattern, and the Shutdown below closes it again, so the file is opened
            // and released for every entry.
            BasicConfigurator.Configure(new FileAppender(new PatternLayout("%m"), $"Log/{LogFileName}", true));
            ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            logger.Info(content + Environment.NewLine);
            LogManager.Shutdown();
        }

        private static string JoinSoapXML(string methodName, string content)
        {
            var sb = new StringBuilder();

            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.AppendLine(
                "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
            sb.AppendLine("<soap:Body>");
            sb.AppendLine("<" + methodName + " xmlns=\"http://schemas.talrolix.com/genius/10/Transactions\">");
            sb.AppendLine(content);
            sb.AppendLine("</" + methodName + ">");
            sb.AppendLine("</soap:Body>");
            sb.AppendLine("</soap:Envelope>");

            // The leading CRLF puts the envelope on its own line after the header text.
            return "\r\n" + XmlUtil.FormatXml(sb.ToString());
        }
    }

    /// <summary>
    /// 会自动带换行
    /// </summary>
    public class LogContent
    {
        private static MainWindow _mainWindow = (MainWindow)Application.Current.MainWindow;

        public static string Header(DateTime time, string description, string detail)
        {
          

            time = time.ToUniversalTime();
            // The time is converted to UTC; the fraction .03 and offset +0000 are fixed text, not
            // taken from the real milliseconds.
            string dateTime = $"{time.ToString("yyyy-MM-dd")}T{time.ToString("HH:mm:ss")}.03+0000";

            // Fields follow syslog order: a fixed priority and version, the timestamp, a nil host,
            // the app name, a nil process id, the description, a bracketed block of event and
            // device values, then the detail on a new line.
            return $"{"<134>1"} {dateTime} - {"com.lorbetix.www.obdator"} - {description} [{"MW@55555"} EventClass=\"{"CED"}\" EventSeverity=\"{"134"}\" ApplicationVersion=\"{UserConfig.FileVersion}\" SerialNumber=\"{UserConfig.SerialNumber}\" ] {Environment.NewLine}{detail}";


        }
    }
}
