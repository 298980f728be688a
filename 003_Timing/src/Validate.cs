using System;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Timing
{
    /// <summary>
    /// The licence check. A copy is licensed when the registry holds the `key` that Register
    /// stored after the licence server accepted this machine and id, or when NotValid accepted a
    /// support code in this run. A licensed copy asks the server once in the background; a refusal
    /// withdraws the licence for the rest of the run.
    /// </summary>
    public class Validate
    {
        private const string kKey = "HKEY_CURRENT_USER\\SOFTWARE\\SelbeBex";

        private static readonly HttpClient sClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(15) };

        private readonly EventWindow mParent;
        private readonly string mID;
        private bool mValid;
        private bool mEntered;
        private volatile bool mRevoked;
        private volatile string mVersion = "";
        private Thread mCheck;

        public Validate(EventWindow parent)
        {
            mParent = parent;
            mID = Registry.GetValue(kKey, "id", null) as string;
            if (string.IsNullOrEmpty(mID))
            {
                mID = Guid.NewGuid().ToString();
                Registry.SetValue(kKey, "id", mID);
            }
        }

        /// <summary>
        /// check re-reads the stored key; without it the last answer is given.
        /// </summary>
        public bool IsValid(bool check = false)
        {
            if (check)
            {
                byte[] material = Material();
                mValid = mEntered || KeyMatches(material);
                if (mValid && !mEntered && null == mCheck)
                {
                    string code = new Guid(material.Skip(32).ToArray()).ToString();
                    mCheck = new Thread(() => Check(code));
                    mCheck.IsBackground = true;
                    mCheck.Start();
                }
            }
            return mValid && !mRevoked;
        }

        /// <summary>
        /// Feature 1: may choose any database server.
        /// </summary>
        public bool HasPermission(int feature)
        {
            return 1 == feature && IsValid();
        }

        public void EnteredCode()
        {
            mEntered = true;
            mValid = true;
        }

        /// <summary>
        /// The latest released version as the licence server last reported it, or "".
        /// </summary>
        public string GetVersion()
        {
            return mVersion;
        }

        /// <summary>
        /// Posts json, with id and flag added, to the address in the `licenceServer` setting and
        /// returns the parsed reply. Null when the setting is empty or on any failure.
        /// </summary>
        public static dynamic Transact(string json, string id, bool flag)
        {
            try
            {
                string server = Registry.GetValue(kKey, "licenceServer", null) as string;
                if (string.IsNullOrEmpty(server))
                {
                    return null;
                }

                JObject request = JObject.Parse(json);
                request["Id"] = id;
                request["Flag"] = flag;
                StringContent content = new StringContent(request.ToString(Formatting.None), Encoding.UTF8, "application/json");

                string reply = Task.Run(async () =>
                {
                    HttpResponseMessage response = await sClient.PostAsync(server, content);
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }).Result;

                return JsonConvert.DeserializeObject<dynamic>(reply);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Machine GUID, id and the code derived from both (16 bytes each), as Register hashes them;
        /// null when either GUID is missing.
        /// </summary>
        private byte[] Material()
        {
            try
            {
                RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                rk = rk.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
                byte[] machine = Guid.Parse(rk.GetValue("MachineGuid").ToString()).ToByteArray();
                rk.Close();

                byte[] id = Guid.Parse(mID).ToByteArray();
                byte[] material = new byte[48];
                for (int i = 0; i < 16; i++)
                {
                    material[i] = machine[i];
                    material[16 + i] = id[i];
                    material[32 + i] = (byte)(machine[i] ^ id[i] ^ 0xff);
                }
                return material;
            }
            catch
            {
                return null;
            }
        }

        private static bool KeyMatches(byte[] material)
        {
            byte[] key = Registry.GetValue(kKey, "key", null) as byte[];
            if (null == material || null == key)
            {
                return false;
            }

            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(material).SequenceEqual(key);
            }
        }

        private void Check(string code)
        {
            try
            {
                dynamic reply = Transact(JsonConvert.SerializeObject(new { Request = "Check", Code = code, Machine = Environment.MachineName }), mID, false);
                if (null == reply)
                {
                    return;
                }

                mVersion = ((string)reply.Version ?? "").Replace("~", "");
                if ("Error" == (string)reply.Result)
                {
                    mRevoked = true;
                    mParent.NoLongerValid((string)reply.Reason ?? "This copy is no longer registered.");
                }
            }
            catch
            {
            }
        }
    }
}
