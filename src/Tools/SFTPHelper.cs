using System;
using System.IO;
using Renci.SshNet;

namespace FirstFloor.ModernUI.App.SFTPHelper
{
    /// <summary>
    /// An SFTP session (SSH.NET). PayResult uploads the log files with it.
    /// </summary>
    public class SFTPOperation
    {
        private readonly SftpClient _sftp;

        public SFTPOperation(string ip, string port, string user, string password)
        {
            _sftp = new SftpClient(ip, Convert.ToInt32(port), user, password);
        }

        /// <summary>
        /// False when the server cannot be reached or refuses the account.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (!_sftp.IsConnected)
                {
                    _sftp.Connect();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates each missing folder of remotePath ('/'-separated, relative to the account's
        /// home); folders that exist are left as they are.
        /// </summary>
        public void CreateDirectory(string remotePath)
        {
            string path = "";
            foreach (string folder in remotePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                path = path.Length == 0 ? folder : path + "/" + folder;
                if (!_sftp.Exists(path))
                {
                    _sftp.CreateDirectory(path);
                }
            }
        }

        /// <summary>
        /// Uploads localPath to remotePath, replacing a file already there. The local file may
        /// still be open for writing (the current log). False when the upload fails.
        /// </summary>
        public bool Put(string localPath, string remotePath)
        {
            try
            {
                using (FileStream file = new FileStream(localPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    _sftp.UploadFile(file, remotePath, true);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
