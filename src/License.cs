using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.Win32;

namespace OledSafe
{
    /// <summary>
    /// Licence key activation against the Lemon Squeezy licence API. An accepted activation is
    /// stored in the registry beside the settings.
    /// </summary>
    static class License
    {
        /// <summary>The environment variable that can point the API elsewhere.</summary>
        const string ApiVariable = "OLEDSAFE_LICENSE_API";
        const string DefaultApi = "https://api.lemonsqueezy.com/v1/licenses/";

        /// <summary>True only when an accepted activation is stored for the current user.</summary>
        public static bool IsLicensed
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Settings.KeyPath))
                    return key != null && key.GetValue("LicenseInstance") is string;
            }
        }

        /// <summary>
        /// Activates the key. Returns null when it was accepted, else the message to show. This
        /// blocks while the service answers.
        /// </summary>
        public static string Activate(string key)
        {
            try
            {
                string body;
                using (var web = new WebClient())
                {
                    web.Headers[HttpRequestHeader.Accept] = "application/json";
                    var form = new NameValueCollection {
                        { "license_key", key }, { "instance_name", Environment.MachineName }
                    };
                    string api = Environment.GetEnvironmentVariable(ApiVariable) ?? DefaultApi;
                    try { body = Encoding.UTF8.GetString(web.UploadValues(api + "activate", form)); }
                    catch (WebException e) when (e.Response != null)
                    {
                        // A refusal comes with a 4xx status and the same JSON body.
                        using (var reader = new StreamReader(e.Response.GetResponseStream()))
                            body = reader.ReadToEnd();
                    }
                }
                var answer = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(body);
                object activated, error, instance;
                answer.TryGetValue("error", out error);
                if (!answer.TryGetValue("activated", out activated) || !true.Equals(activated))
                    return error as string ?? "The licence key was not activated.";

                answer.TryGetValue("instance", out instance);
                var details = instance as Dictionary<string, object>;
                using (RegistryKey store = Registry.CurrentUser.CreateSubKey(Settings.KeyPath))
                {
                    store.SetValue("LicenseKey", key, RegistryValueKind.String);
                    store.SetValue("LicenseInstance", details != null ? Convert.ToString(details["id"]) : "",
                                   RegistryValueKind.String);
                }
                return null;
            }
            catch (Exception e) { return e.Message; }
        }
    }
}
