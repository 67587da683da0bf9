/*
 * Checks the signed licence file at startup and enforces a per-machine seat count held in SQL
 * Server. GetLicense loads the licence from the install folder. ValidateLicense checks its
 * signature against the embedded public key and its expiry date. When a network is reported,
 * ValidateLicense calls CheckUsage, which records this machine's MAC address against the licence
 * signature and flags ExceedsLimit when the seats are used up. Each failure shows a message box
 * through the UI dispatcher and ends the process with exit code -1. Message texts, the file name
 * and the SQL fragments are stored as AesCrypto ciphertext under the default key.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Windows;
using Portable.Licensing;
using Portable.Licensing.Validation;

namespace BPMN_RPA_Studio
{
    public class LicenseValidator
    {
        private string connectionString;
        /// <summary>
        /// Encrypted labels decrypted in CheckUsage, which picks one as the LicenseType of a usage
        /// record built from the licence itself.
        /// </summary>
        private static string standardUsageType = "hzt3pMJBGQuamR9EvaWbkQ==";
        private static string defaultUsageType = "vSEjxW2n6GZRHp4j5FWGsA==";
        /// <summary>
        /// Set by CheckUsage when the database holds a row for the licence. Because it is an
        /// instance field, a value from an earlier call on the same object survives a later lookup
        /// that finds no row.
        /// </summary>
        private LicenseUsage usage;
        private AesCrypto crypto = new AesCrypto();
        /// <summary>
        /// Dispatcher.Invoke shows the dialog on the UI thread and blocks until it is dismissed, so
        /// the exit below runs only after the user has read the message. Environment.Exit does not
        /// return, so the null return is never reached.
        /// </summary>
        public static License GetLicense(string InstallPath)
        {
            AesCrypto aes = new AesCrypto();
            string licenseFileName = aes.Decrypt("", "bVPy8yu/b4WMMARZXgCL2JlxgPvS0x43S3RwfWuPUU8=");
            if (!File.Exists(InstallPath + "\\" + licenseFileName))
            {
                string messageText = aes.Decrypt("",    "kDXp5jVUfFMV9vciaMjY2NK8TmUfr5AeqkEY5iJHu5z/cL7JYR7YtK7PQVaL83i3na6Gw9r1CPU7dXNu+nasmjs7oO/t5AwxjfQcw/4kpvLz1tBggWBi5mQc7I79oJMXWZjImSdOOYya/R4tCosK037YAThZp34qv24jESoSpx7b27lBB6Kw7mkGsQvQhREk");
                string footerText = aes.Decrypt("",    "RmGjUxQ7Yzz6ndW3Zb1Mzax/u2SOIBHWEoV8qL+79qU=");
                string dialogTitle = aes.Decrypt("",    "fDiHXCsycdtyOlXWwlB0A3RHyyjoaCPAC4knyyePphQ=");
                Application.Current.Dispatcher.Invoke((System.Action)(() =>
                {
                    MessageBox.Show(messageText+System.Environment.NewLine+System.Environment.NewLine+footerText,dialogTitle, MessageBoxButton.OK,  MessageBoxImage.Error);
                }));
                System.Environment.Exit(-1);
                return null;
            }
            string license = File.ReadAllText(InstallPath + "\\" + licenseFileName);
            // Load only parses the licence text; the signature and expiry are checked later by
            // ValidateLicense.
            return License.Load(license);

        }
        public License ValidateLicense(string Installpath)
        {
            AesCrypto aes = new AesCrypto();
            string headerText = aes.Decrypt("", "RNZaq/Z2MAeJg5wByOcYwmleHzwJo/xrnzwSsJ+Lg58D1py+4VnnnQ41QG1ij9WN");
            string footerText = aes.Decrypt("",    "RmGjUxQ7Yzz6ndW3Zb1Mzax/u2SOIBHWEoV8qL+79qU=");
            License license = GetLicense(Installpath);
            string dialogTitle = aes.Decrypt("",   "fDiHXCsycdtyOlXWwlB0A3RHyyjoaCPAC4knyyePphQ=");
            // The chain checks the signature against the embedded public key first and then the
            // expiration date, collecting every failure.
            IEnumerable<IValidationFailure> validationFailures = license.Validate().Signature(ReadPublicKey()).And().ExpirationDate().AssertValidLicense();
            var fails = validationFailures.ToList();
            if (fails.Count > 0)
            {
                // Only the first failure is shown. An expired licence gets the decrypted header
                // text, and any other failure gets its own HowToResolve text.
                if(fails[0].GetType() == typeof(LicenseExpiredValidationFailure))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(fails[0].Message + "\n" +headerText+"\n\n"+footerText,dialogTitle, MessageBoxButton.OK,  MessageBoxImage.Error);

                    });
                    System.Environment.Exit(-1);

                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MessageBox.Show(fails[0].Message + "\n" +
                                       fails[0].HowToResolve
                                       +"\n\n"+footerText,dialogTitle, MessageBoxButton.OK, MessageBoxImage.Error);

                    });
                    System.Environment.Exit(-1);

                }

            }
            // GetIsNetworkAvailable only reports whether some network interface is up, so without
            // one the seat check is skipped and the licence is accepted.
            if (HasInternetConnection())
            {
                var usage = CheckUsage(license);
                // CheckUsage returns null on any exception, so a database that cannot be reached
                // lets startup continue.
                if (usage != null)
                {
                    if (usage.ExceedsLimit) // If max workstations were reached
                    {
                        Application.Current.Dispatcher.Invoke((System.Action) (() =>
                       {
                           var promptBody = aes.Decrypt("",
                               "3WK+p1YjFJ6qu7pb+diXgpQ7Z2e+HEYl/qfkVHDO7W3IpBKPuhcWA/9LXzbkp4TIvTSlUw9Jtfwk6D6hnKFTj/uvFjOGebSOJNKb5O7iudsehDF8J51uQPtORFCe55VPXnoGLYti6bnJb3L+7a55YShayaP3kfaAF/83qSrLZdtbFAl6ZqYFU5RJNdXOKZl3dx5l31kRUqxj4DTJkO4+1j1HGeBwIbaa4OPuT/7xLk6W4IdxkpFcapLJQ4SblmLn");
                           var promptDetail = aes.Decrypt("",
                               "Q+5VpSSn6saIqATrAZGOAzVCoX7XDaflhgKV+1uY0EQQ5u4+yvq1iMYzBxdpwhWBJvSIgz1bSHrARSKBr2D9iQLm35Y2lkntnVmpk0VdR0sN6qXy2bytCXtZDFpvkA7k");
                           var promptCaption = aes.Decrypt("",    "fDiHXCsycdtyOlXWwlB0A3RHyyjoaCPAC4knyyePphQ=");
                           // Answering Yes deletes this machine's seat record before the exit
                           // below; either answer ends the process.
                           if (MessageBox.Show(promptBody + "\n\n" + promptDetail,promptCaption, MessageBoxButton.YesNo, MessageBoxImage.Error) ==
                               MessageBoxResult.Yes)
                           {
                               ReleaseUsage(usage);
                           }
                       }));
                        System.Environment.Exit(-1);

                    }
                }
            }
            return license;
        }
        /// <summary>
        /// Returns the text of the embedded resource "BPMN_RPA_Studio.pub". It is used here as the
        /// signature-checking key and by AesCrypto as its default passphrase.
        /// </summary>
        public static string ReadPublicKey()
        {
            var assembly = typeof(LicenseValidator).Assembly;
            var resourceStream = assembly.GetManifestResourceStream("BPMN_RPA_Studio.pub");
            if (resourceStream == null)
            {
                throw new FileNotFoundException("Cannot find mappings file.", "");
            }
            StreamReader streamReader = new StreamReader(resourceStream);
            return streamReader.ReadToEnd();
        }
        /// <summary>
        /// Makes three round trips: it reads the licence row by signature, counts the records for
        /// this MAC and key pair, and, when the count is 0, inserts that pair and checks the seats.
        /// Any exception makes the method return null.
        /// </summary>
        public LicenseUsage CheckUsage(Portable.Licensing.License lic)
        {
            try
            {
                SqlConnection conn = new SqlConnection(connectionString);
                conn.Open();
                string search = crypto.Decrypt("", "6xGDJXGlrxExkzUyY5cey5FAK3/vUkaqxem5aLN+ST0h5buqG8ClzthaMldxngdZ");
                string ins = crypto.Decrypt("",    "FaQd2zVkZ1yZNQ710maMJgeCEOipV0/CSqJyNM4J3m7D7l+IxzhsRJoacz7irNS8");
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = search+"'"+EscapeSql(lic.Signature.ToString())+"'";
                SqlDataReader reader = cmd.ExecuteReader();
                // Read is called before HasRows is tested, and only the first row is used, with
                // its columns taken by position.
                reader.Read();
                string mac = "";
                string key = "";
                if (reader.HasRows)
                {
                    usage = new LicenseUsage
                    {
                        id = reader.GetInt32(0),
                        SignatureKey = reader.GetString(1),
                        MaxSeats = reader.GetInt32(2),
                        LicenseType = reader.GetString(3),
                        UsedSeats = reader.GetInt32(4),
                        MacAddress = GetMacAddress(),
                        ExceedsLimit = false
                    };
                    // A found row supplies the stored signature key; otherwise the licence's own
                    // signature is used below.
                    mac = usage.MacAddress;
                    key = usage.SignatureKey;
                }
                else
                {
                    mac = GetMacAddress();
                    key = lic.Signature.ToString();
                }
                string keySeparator= crypto.Decrypt("", "L+lPkwN51WQZJQzbSH5Gkg==");
                // Closing and reopening the connection releases the still-open first reader so
                // that the next command can run.
                conn.Close();
                conn.Open();
                cmd = conn.CreateCommand();
                cmd.CommandText = ins + EscapeSql(mac)+keySeparator+EscapeSql(key) + "'";
                reader = cmd.ExecuteReader();
                reader.Read();
                int count = 0;
                if (reader.HasRows)
                {
                    count = reader.GetInt32(0);
                }
                conn.Close();

                string usageType = crypto.Decrypt("", defaultUsageType);
                // Only a machine that is not yet registered is counted against the seats. With
                // MaxSeats 3 and UsedSeats 3, 3 + 1 > 3 sets ExceedsLimit; with UsedSeats 2, 3 > 3
                // is false.
                if (count == 0)
                {
                    string insertQuery = crypto.Decrypt("",
                        "ybIFPKX436gGYyl9bMWBmS+7g8cWvc6mzHaK/pUL3i08v7J2QzJZh2gMy6rpS4FJ");
                    conn.Open(); 
                    cmd = conn.CreateCommand();
                    cmd.CommandText = insertQuery + "'" + EscapeSql(key) + "','" + EscapeSql(mac) + "');";
                    try
                    {
                        // A failed insert is ignored, and the seat comparison still runs.
                        cmd.ExecuteNonQuery();
                    }
                    catch
                    {
                        // ignored
                    }
                    if (usage != null)
                    {
                        if (usage.UsedSeats + 1 > usage.MaxSeats) // Workstations limit had been reached
                        {
                            usage.ExceedsLimit = true;
                        }

                    }
                    else
                    {
                        // With no licence row, a Standard licence takes the standard label and
                        // every other type keeps the default one.
                        if (lic.Type == Portable.Licensing.LicenseType.Standard)
                        {
                            usageType = crypto.Decrypt("", standardUsageType);
                        }
                    }
                }
                // When no row was found, the record is built from the licence itself, with
                // Quantity as MaxSeats, UsedSeats 0 and ExceedsLimit false, so such a licence
                // never triggers the limit prompt.
                if (usage == null)
                {
                     usage = new LicenseUsage()
                    {
                        id = 0,
                        SignatureKey = key,
                        MaxSeats = lic.Quantity,
                        LicenseType = usageType,
                        UsedSeats = 0,
                        MacAddress = mac,
                        ExceedsLimit = false
                    };
                }
                conn.CloseAsync();
                return usage;
            }
            catch (System.Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Queries WMI for adapters with IP enabled, orders them by IPConnectionMetric, and returns
        /// the MAC address of the first one, or null when there is none.
        /// </summary>
        public string GetMacAddress()
        {
            ManagementObjectSearcher mnngt = new ManagementObjectSearcher("SELECT * FROM Win32_NetworkAdapterConfiguration where IPEnabled=true");
            var mnngtCast = mnngt.Get().Cast<ManagementObject>();
            string mc = mnngtCast.OrderBy(o => o["IPConnectionMetric"]).Select(o => o["MACAddress"].ToString()).FirstOrDefault();
            return mc;
        }
        public bool HasInternetConnection()
        {
            bool isConnect = NetworkInterface.GetIsNetworkAvailable();
            return isConnect;
        }
        /// <summary>
        /// Deletes the record matching this MAC address and signature key. The command is started
        /// without waiting for it, and any error is ignored.
        /// </summary>
        public void ReleaseUsage(LicenseUsage usage)
        {
            try
            {
                string removeQuery= crypto.Decrypt("", "NtUGP/pMoeVAV/cVTZbBs0r5R3c6ItYasqFjZj67aN4=");
                string keySeparator= crypto.Decrypt("", "L+lPkwN51WQZJQzbSH5Gkg==");
                var conn = new SqlConnection(connectionString);
                conn.Open();
                SqlCommand cmd = conn.CreateCommand();
                cmd.CommandText = removeQuery+EscapeSql(usage.MacAddress) +keySeparator+ EscapeSql(usage.SignatureKey) + "'";
                cmd.ExecuteNonQueryAsync();
                conn.CloseAsync();
            }
            catch
            {
                // ignored
            }
        }
        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, for example a'b
        /// becomes a''b. A null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
    }
    /// <summary>
    /// Holds one licence's seat data together with this machine's MAC address; ExceedsLimit is set
    /// by CheckUsage.
    /// </summary>
    public class LicenseUsage
    {
        public int id;
        public string MacAddress;
        public int MaxSeats;
        public string SignatureKey;
        public string LicenseType;
        public int UsedSeats;
        public bool ExceedsLimit;
        public string Name;
        public string Email;
    }
}
