/*
 * Handles trial and activation state by encrypting a product ID from the padded version, the
 * upper-cased name and the edition, and by decrypting and parsing such an ID back. Each persisted
 * value goes to a per-version subkey under the current user's registry hive, DES-encrypted with
 * the key that GetEncrptKey finds for the version string. SaveProductDates must run first so that
 * a state and an expiry date exist. CheckProductDates then loads them into the shared static
 * prodState and, for a trial, enforces the expiry date and a running day count. It can also leave
 * a warning text in its error argument.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;

namespace Lantero.DebugAssist
{
    public class Licensing
    {
        /// <summary>
        /// These two numbers feed both version strings, and through them the encrKeys lookup and
        /// the registry subkey name, so changing them moves every stored value to a new subkey.
        /// </summary>
        static public int verMajor = 3;
        static public int verMinor = 5;

        /// <summary>
        /// RegWriteProductState stores whatever this holds at call time, and CheckProductDates
        /// overwrites it from the registry.
        /// </summary>
        static public ProductState prodState = ProductState.PSTATE_PREACTIVE;
        static public ProductEdition prodEdition = ProductEdition.PEDITION_ENT;
        /// <summary>
        /// Sets the expiry offset in SaveProductDates and the remaining-days correction in
        /// CheckProductDates; the day-count limit there is the literal 30, not this field.
        /// </summary>
        static public int trialDays = 30;
        static public int PRJLIMIT = 50;
        static public int FILELIMIT = 1000;

        //data for encrption
        public static Hashtable encrKeys = new Hashtable();

        //static constructor
        static Licensing()
        {
            //this is just a simple key for minor cryptography purpose, do not use important data here!
            encrKeys.Add("3.5",
                "{00000000-0000-0000-0000-000000000000}");
        }

        /// <summary>
        /// Looks up the unpadded version string, "3.5" for 3 and 5. Without an entry for it the
        /// indexer gives null, and the key's Substring call in Encrypt or Decrypt, which sits
        /// outside their try blocks, throws.
        /// </summary>
        public static string GetEncrptKey()
        {
            return (string)encrKeys[GetVersionString()];
        }

        /// <summary>
        /// Produces the text that is stored in the registry, and GetProductStateFromString reverses
        /// it, so the two sets of strings must stay identical.
        /// </summary>
        public static string GetProductStateString()
        {
            //convert product state
            string state = "";
            switch (Licensing.prodState)
            {
                case ProductState.PSTATE_UNKNOWN:
                    state = "";
                    break;
                case ProductState.PSTATE_DEVELOPMENT:
                    state = "Development";
                    break;
                case ProductState.PSTATE_BETA:
                    state = "Beta";
                    break;
                case ProductState.PSTATE_PREACTIVE:
                    state = "Trial";
                    break;
                case ProductState.PSTATE_ACTIVE:
                    state = "Active";
                    break;
                case ProductState.PSTATE_EXPIRED:
                    state = "Expired";
                    break;
            }

            return state;
        }

        /// <summary>
        /// Matches exactly and case-sensitively. Any other text, including the "" returned for a
        /// missing or undecryptable registry value, gives PSTATE_UNKNOWN.
        /// </summary>
        public static ProductState GetProductStateFromString(string str)
        {
            ProductState state = ProductState.PSTATE_UNKNOWN;

            if (str == "Development")
            {
                state = ProductState.PSTATE_DEVELOPMENT;
            }
            if (str == "Beta")
            {
                state = ProductState.PSTATE_BETA;
            }
            if (str == "Trial")
            {
                state = ProductState.PSTATE_PREACTIVE;
            }
            if (str == "Active")
            {
                state = ProductState.PSTATE_ACTIVE;
            }
            if (str == "Expired")
            {
                state = ProductState.PSTATE_EXPIRED;
            }

            return state;
        }

        public static string GetProductEditionString()
        {

            //convert product edition
            string edition = "";
            switch (Licensing.prodEdition)
            {
                case ProductEdition.PEDITION_UNKNOWN:
                    edition = "";
                    break;
                case ProductEdition.PEDITION_ENT:
                    edition = "Enterprise";
                    break;
                case ProductEdition.PEDITION_PRO:
                    edition = "Professional";
                    break;
                case ProductEdition.PEDITION_PS:
                    edition = "Personal";
                    break;
            }

            return edition;

        }

        static public string GetVersionStringPad()
        {
            // Zero-pads both parts, so 3 and 5 give "03.05". The result is five characters while
            // both numbers stay below 100, which VerifyProductId relies on.
            return string.Format("{0:00}", verMajor) + "." + string.Format("{0:00}", verMinor);
        }

        static public string GetVersionString()
        {
            return verMajor.ToString() + "." + verMinor.ToString();
        }

        public static string CreateProductIdForCurrVersion(string name, string edition)
        {
            //product ID is maintained per major and minor version
            string version = GetVersionStringPad();
            return CreateProductId(name, version, edition);
        }

        /// <summary>
        /// The plaintext layout is the padded version, then the name, "$!$", the edition and "$!$".
        /// For example "3.5", "user1" and "Pro" give "03.05USER1$!$PRO$!$" before encryption.
        /// </summary>
        public static string CreateProductId(string name, string version, string edition)
        {

            string id = "";

            int pos = version.IndexOf('.');
            // A version with no dot yields an empty ID, while non-numeric parts make Int32.Parse
            // throw.
            if (pos < 0)
            {
                return id;
            }
            string major = version.Substring(0, pos);
            string minor = version.Substring(pos + 1);

            //major or minor shoukd not be a werid string
            int i = Int32.Parse(major);
            int j = Int32.Parse(minor);

            // Re-padding makes "3.5" and "03.05" produce the same ID.
            string localVersion = string.Format("{0:00}", i) + "." + string.Format("{0:00}", j);

            name = name.ToUpper();
            edition = edition.ToUpper();

            string plText;            
            plText = localVersion + name + "$!$" + edition + "$!$";
            id = Encrypt(plText, GetEncrptKey());

            return id;
        }

        //verify lic key
        public static bool VerifyProductId(string name, string edition, string productid, ref string error)
        {

            // Reverses CreateProductId: the version comes from the first five characters, the name
            // runs up to the first separator, and the edition lies between the first and last
            // separators. Only on success does it mark the product active and store the ID and
            // name.
            error = "";

            bool ret = true;

            string plText = Decrypt(productid, GetEncrptKey());
            // Decrypt returns "" rather than null on failure, so the length test is what rejects
            // bad input; five characters are also needed for Substring(0, 5).
            if ( plText == null || plText.Length < 5)
            {
                error = "Invalid product ID";
                return false;
            }

            string phcEdition = "";
            int pos1 = -1, pos2 = -1;
            //the product edition is enclosed by $!$ separators
            pos1 = plText.IndexOf("$!$");
            pos2 = plText.LastIndexOf("$!$");

            // With a single separator pos1 equals pos2 and the edition stays "", so only an empty
            // edition argument would match.
            if (pos1 >= 0 && pos1 < plText.Length && pos2 >= 0 && pos2 < plText.Length && pos2 > pos1 + 3)
            {
                phcEdition = plText.Substring(pos1 + 3, pos2 - pos1 - 3);
            }

            // Because of Trim, a version field that is all blanks passes the check as well.
            string version = plText.Substring(0, 5);
            version = version.Trim();

            //we do not send version number when version number is not specified
            //that is, trial version version = "00.00"
            if (version.Length > 0 && version != "00.00" && version != Licensing.GetVersionStringPad())
            {
                error = "Unmatched version";
                return false;
            }

            // With "03.05USER1$!$PRO$!$" pos1 is 10 and the name is "USER1". With no separator, or
            // one at index 5 or earlier, the name becomes "".
            if (pos1 == -1 || pos1 <= 5)
            {
                pos1 = 5;
            }
            string phcName = plText.Substring(5, pos1 - 5);

            phcName = phcName.ToUpper();
            name = name.ToUpper();
 
            if (phcName != name)
            {
                error = "Invalid product ID";
                return false;
            }

            phcEdition = phcEdition.ToUpper();
            edition = edition.ToUpper();

            if (phcEdition != edition)
            {
                error = "Invalid product ID. Please make sure you have downloaded latest product and the right edition.";
                return false;
            }

            // Every failure returns earlier, so ret is true whenever this point is reached.
            if (ret == true)
            {
                // Only the in-memory state changes here, because RegWriteProductState is not
                // called, so Key01 keeps its old value until someone calls it.
                prodState = ProductState.PSTATE_ACTIVE;
                Licensing.RegWriteProductId(productid);
                Licensing.RegWriteRegisterTo(name);

            }

            return ret;
        }
    
        /// <summary>
        /// Every Reg* method opens, creating it if absent, the same "DS&lt;version&gt;\Auth"
        /// subkey, so each version keeps separate values stored as Base64 ciphertext. This read
        /// returns "" when Key01 is absent.
        /// </summary>
        public static string RegReadProductState()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string state = "";

            state = (string)skey.GetValue("Key01");

            string newstate = "";
            if (state != null)
            {
                newstate = Licensing.Decrypt(state, Licensing.GetEncrptKey());
            }

            return newstate;
        }

        /// <summary>
        /// Set prodState before calling, since its current value is what gets stored.
        /// </summary>
        public static void RegWriteProductState()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string state = "";
            string newstate = "";

            state = Licensing.GetProductStateString();
            newstate = Licensing.Encrypt(state, Licensing.GetEncrptKey());

            skey.SetValue("Key01", newstate);
        }

        /// <summary>
        /// Here a missing value passes null to Decrypt, where FromBase64String throws inside the
        /// try, so the result is "". The other readers without a null check behave the same way.
        /// </summary>
        public static string RegReadProductId()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string pid = "";

            pid = (string)skey.GetValue("Key02");

            string newpid = Licensing.Decrypt(pid, Licensing.GetEncrptKey());


            return newpid;
        }

        public static void RegWriteProductId(string id)
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string pid = "";

            pid = Licensing.Encrypt(id, Licensing.GetEncrptKey());

            skey.SetValue("Key02", pid);

        }

        /// <summary>
        /// The expiry date is stored in the ten-character form that DateTimeToString produces.
        /// </summary>
        public static string RegReadExpireDate()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string edate = "";

            edate = (string)skey.GetValue("Key03");

            string newedate = "";
            if (edate != null)
            {
                newedate = Licensing.Decrypt(edate, Licensing.GetEncrptKey());
            }


            return newedate;
        }

        public static void RegWriteExpireDate(string edate)
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string newedate = "";

            newedate = Licensing.Encrypt(edate, Licensing.GetEncrptKey());

            skey.SetValue("Key03", newedate);
        }

        public static string RegReadLastWarnDate()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string wdate = "";

            wdate = (string)skey.GetValue("Key04");

            string newwdate = Licensing.Decrypt(wdate, Licensing.GetEncrptKey());


            return newwdate;
        }

        public static void RegWriteLastWarnDate(string wdate)
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string newwdate = "";

            newwdate = Licensing.Encrypt(wdate, Licensing.GetEncrptKey());

            skey.SetValue("Key04", newwdate);
        }

        public static string RegReadLastUseDate()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string udate = "";

            udate = (string)skey.GetValue("Key05");

            string newudate = Licensing.Decrypt(udate, Licensing.GetEncrptKey());

            return newudate;
        }

        public static void RegWriteLastUseDate(string udate)
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string newudate = "";

            newudate = Licensing.Encrypt(udate, Licensing.GetEncrptKey());

            skey.SetValue("Key05", newudate);
        }

        /// <summary>
        /// Holds the decimal day count that CheckProductDates adds to and parses with Int32.Parse.
        /// </summary>
        public static string RegReadDayCount()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string daycount = "";

            daycount = (string)skey.GetValue("Key06");

            string newdaycount = "";

            newdaycount = Licensing.Decrypt(daycount, Licensing.GetEncrptKey());

            return newdaycount;
        }

        public static void RegWriteDayCount(string daycount)
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string newdaycount = "";

            newdaycount = Licensing.Encrypt(daycount, Licensing.GetEncrptKey());

            skey.SetValue("Key06", newdaycount);
        }

        public static string RegReadRegisterTo()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string regto = "";

            regto = (string)skey.GetValue("Key07");

            string newregto = Licensing.Decrypt(regto, Licensing.GetEncrptKey());

            return newregto;
        }

        public static void RegWriteRegisterTo(string regto)
        {

            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string newregto = "";

            newregto = Licensing.Encrypt(regto, Licensing.GetEncrptKey());

            skey.SetValue("Key07", newregto);

        }

        public static string RegReadTipShowCount()
        {

            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string showcount = "";

            showcount = (string)skey.GetValue("Key08");

            string newshowcount = Licensing.Decrypt(showcount, Licensing.GetEncrptKey());

            return newshowcount;
        }

        public static void RegWriteTipShowCount(string showcount)
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string newshowcount = "";

            newshowcount = Licensing.Encrypt(showcount, Licensing.GetEncrptKey());

            skey.SetValue("Key08", newshowcount);
        }

        public static string RegReadShowDoc()
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string show = "";

            show = (string)skey.GetValue("Key09");

            string newshow = Licensing.Decrypt(show, Licensing.GetEncrptKey());

            return newshow;
        }

        public static void RegWriteShowDoc(string show)
        {
            RegistryKey rk = Registry.CurrentUser;
            string ver = Licensing.GetVersionString();
            RegistryKey skey = rk.CreateSubKey("Software\\Microsoft\\SSVDK\\DS" + ver + "\\Auth");

            string newshow = "";

            newshow = Licensing.Encrypt(show, Licensing.GetEncrptKey());

            skey.SetValue("Key09", newshow);
        }

        /// <summary>
        /// On first run it stores the state only if none decrypts, and sets the expiry to today
        /// plus trialDays only if none is stored, so later runs keep the original expiry.
        /// </summary>
        public static void SaveProductDates()
        {
            //first time run -> check value, if not we
            //cache the product state + expire date
            string state = Licensing.RegReadProductState();

            if (state.Length == 0)
            {
                RegWriteProductState();
            }

            string edate = Licensing.RegReadExpireDate();

            if (edate.Length == 0)
            {                
                edate = DateTimeToString(DateTime.Today.AddDays(trialDays));
                Licensing.RegWriteExpireDate(edate);
            }


        }

        /// <summary>
        /// Returns false only on expiry. A warning still returns true with the text in error, and
        /// the active state returns true at once with error untouched.
        /// </summary>
        public static bool CheckProductDates(ref string error)
        {
            //product state
            //check product state
            string state = Licensing.RegReadProductState();

            //from string
            Licensing.prodState = Licensing.GetProductStateFromString(state);

            //check "active" state
            if (Licensing.prodState == ProductState.PSTATE_ACTIVE)
            {
                return true;
            }

            error = "";

            //check pre-activate state
            //if it is active, we skip the following check
            string edate = Licensing.RegReadExpireDate();
            // Only the trial state is examined; any other stored state reaches the final return
            // true. An empty expiry date also skips every limit.
            if (Licensing.prodState == ProductState.PSTATE_PREACTIVE)
            {
                if (edate.Length > 0)
                {
                    DateTime dEndDate = StringToDateTime(edate);

                    // If the expiry date is 2 days ahead, spLeftDays is 2, and on the expiry day
                    // itself it is 0, which counts as expired.
                    TimeSpan sp = dEndDate.Subtract(DateTime.Today);
                    int spLeftDays = sp.Days;

                    //time bomb set
                    if (spLeftDays <= 0)
                    {
                        //expired
                        error = "Debug Assistant has expired";
                        Licensing.prodState = ProductState.PSTATE_EXPIRED;
                        return false;
                    }

                    //check day count
                    string daycount = Licensing.RegReadDayCount();
                    int nDayCount = 0;
                    if (daycount.Length > 0)
                    {
                        nDayCount = Int32.Parse(daycount);
                    }

                    string udate = Licensing.RegReadLastUseDate();
                    if (udate.Length > 0)
                    {
                        DateTime dLastUseDate = StringToDateTime(udate);
                        TimeSpan spUsedDays = DateTime.Today.Subtract(dLastUseDate);
                        int nUsedDays = spUsedDays.Days;

                        // Only forward clock movement adds days, so setting the clock back adds
                        // nothing. For example, a stored count of 10 and a last use 3 days ago
                        // give 13.
                        if (nUsedDays > 0)
                        {
                            nDayCount += nUsedDays;
                        }

                        if (nDayCount > 30)
                        {
                            error = "Debug Assistant has expired";
                            Licensing.prodState = ProductState.PSTATE_EXPIRED;
                            return false;
                        }

                    }

                    // Both values are written on every check that passes, so several runs on one
                    // day add 0.
                    Licensing.RegWriteDayCount(nDayCount.ToString());
                    Licensing.RegWriteLastUseDate(DateTimeToString(DateTime.Today));

                    //if expire date has been changed, use the day count instead
                    if (nDayCount > trialDays - spLeftDays)
                    {
                        spLeftDays = trialDays - nDayCount;
                    }

                    //check last warn date
                    string wdate = Licensing.RegReadLastWarnDate();
                    if (wdate.Length == 0)
                    {
                        error = "Debug Assistant will expire in " + spLeftDays.ToString() + " days";
                        string newwdate = DateTimeToString(System.DateTime.Today);
                        Licensing.RegWriteLastWarnDate(newwdate);
                    }
                    else
                    {
                        DateTime dWarnDate = StringToDateTime(wdate);

                        // sp2LeftDays is how many days were left when the last warning was
                        // written. Comparing its band with today's band decides the warning: 20
                        // days left then and 14 now falls in the second branch, and 20 > 15 warns.
                        TimeSpan sp2 = dEndDate.Subtract(dWarnDate);
                        int sp2LeftDays = sp2.Days;

                        //show warn tips if left days have been changed. That is,
                        //show once for [30, 15) days, show once for [15, 10) days
                        //and show once every day for < 10 days;
                        if (spLeftDays > 15)
                        {
                            //only check once
                            if (sp2LeftDays > 30  || sp2LeftDays <= 15)
                            {
                                error = "Debug Assistant will expire in " + spLeftDays.ToString() + " days";
                                string newwdate = DateTimeToString(System.DateTime.Today);
                                Licensing.RegWriteLastWarnDate(newwdate);
                            }
                        }
                        else if (spLeftDays > 10)
                        {
                            if (sp2LeftDays > 15 || sp2LeftDays <= 10)
                            {
                                error = "Debug Assistant will expire in " + spLeftDays.ToString() + " days";
                                string newwdate = DateTimeToString(System.DateTime.Today);
                                Licensing.RegWriteLastWarnDate(newwdate);
                            }
                        }
                        else
                        {
                            // Warns only if the last warning was written more than 10 days before
                            // expiry. After that the stored warn date is today, so later days skip
                            // this branch.
                            if (sp2LeftDays > 10)
                            {
                                error = "Debug Assistant will expire in " + spLeftDays.ToString() + " days";
                                string newwdate = DateTimeToString(System.DateTime.Today);
                                Licensing.RegWriteLastWarnDate(newwdate);
                            }
                        }

                    }
                }
            }

            return true;
        }

        private static string DateTimeToString(DateTime date)
        {
            // Zero-pads to yyyy/MM/dd, always ten characters, which is the layout StringToDateTime
            // parses by position.
            string ret = string.Format("{0:0000}", date.Year) + "/" + string.Format("{0:00}", date.Month) + "/" + string.Format("{0:00}", date.Day);

            return ret;
        }

        private static DateTime StringToDateTime(string sdate)
        {
            //invalid data is set as 1900/1/1
            DateTime ret = new System.DateTime(1900, 1, 1);
            if ( sdate.Length != 10)
            {
                return ret;
            }

            // Characters 4 and 7 are skipped as separators. A ten-character string with non-digits
            // in the other positions makes Int32.Parse or the DateTime constructor throw.
            string syear  = sdate.Substring(0, 4);
            string smonth = sdate.Substring(5, 2);
            string sday   = sdate.Substring(8, 2);

            ret = new DateTime(Int32.Parse(syear), Int32.Parse(smonth), Int32.Parse(sday));

            return ret;
        }

        public static string Encrypt(string strText, string strEncrKey)
        {
            string ret = "";

            // Only the first eight characters of the key are used, as UTF-8, to make the 8-byte
            // DES key. With a fixed IV the same text always encrypts to the same output.
            byte[] byKey = System.Text.Encoding.UTF8.GetBytes(strEncrKey.Substring(0, 8));

            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };

            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                byte[] inputByteArray = Encoding.UTF8.GetBytes(strText);

                MemoryStream ms = new MemoryStream();

                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(byKey, IV),
                    CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);

                // Adds the provider's default padding, so even "" encrypts to one 8-byte block and
                // a non-empty Base64 string.
                cs.FlushFinalBlock();

                ret = Convert.ToBase64String(ms.ToArray());

            }
            catch (System.Exception)
            {
                //ignore it : error means tempering 
            }

            // Any exception inside the try leaves ret as "", so callers get an empty string
            // instead of an error.
            return ret;
        }

        public static string Decrypt(string strText, string strEncrKey)
        {
            string ret = "";

            byte[] byKey = System.Text.Encoding.UTF8.GetBytes(strEncrKey.Substring(0, 8));

            byte[] IV = { 0x12, 0x34, 0x56, 0x78, 0x90, 0xAB, 0xCD, 0xEF };
            try
            {

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();

                // Null or invalid Base64, a wrong key or bad padding all throw inside the try and
                // give "", which callers treat as a missing value.
                byte[] inputByteArray = Convert.FromBase64String(strText);

                MemoryStream ms = new MemoryStream();

                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(byKey, IV),
                    CryptoStreamMode.Write);

                cs.Write(inputByteArray, 0, inputByteArray.Length);

                cs.FlushFinalBlock();

                System.Text.Encoding encoding = System.Text.Encoding.UTF8;

                ret = encoding.GetString(ms.ToArray());
            }
            catch (System.Exception)
            {
                //ignore it: error means tempering
            }

            return ret;
        }
    }
}
