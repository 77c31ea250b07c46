using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceProcess;
using System.Text;
using System.Threading;

namespace PelneNoService
{
    /// <summary>
    /// Reads the registered machines every ReadingsInterval minutes and posts the readings.
    /// </summary>
    public class ReadingsService : ServiceBase
    {
        private Timer timer;

        public ReadingsService()
        {
            ServiceName = "PelneNoService";
        }

        /// <summary>
        /// The first cycle runs at once; each cycle schedules the next with the interval that its
        /// own get settings brought.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            timer = new Timer(state =>
            {
                Cycle();
                timer.Change(Properties.Settings.Default.ReadingsInterval * 60000, Timeout.Infinite);
            }, null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(0, Timeout.Infinite);
        }

        protected override void OnStop()
        {
            timer.Dispose();
        }

        /// <summary>
        /// Get settings, service sign-in with the UUID that the client stored, read the machines and
        /// post what was read. A failed call ends the cycle; unsent readings stay in
        /// SuccessMachines for the next one.
        /// </summary>
        public static void Cycle()
        {
            try
            {
                RecievedSettings settings = Post<RecievedSettings>(Properties.Settings.Default.GetSettingsURL, new ReferrerJson { referrer = "service" });
                if (settings.response != "success")
                {
                    return;
                }
                Properties.Settings.Default.LoginServiceURL = settings.loginServiceURL;
                Properties.Settings.Default.InsertReadingsURL = settings.insertReadingsURL;
                Properties.Settings.Default.ReadingsInterval = settings.readingsInterval;

                string uuid;
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PelneNo\", false))
                {
                    uuid = Convert.ToString(key.GetValue("UUID"));
                }
                RecievedData data = Post<RecievedData>(Properties.Settings.Default.LoginServiceURL, new UserDataJson { uuid = uuid });
                if (data.response != "success")
                {
                    return;
                }
                Properties.Settings.Default.ActiveMachines = JsonConvert.SerializeObject(data.machines);

                StartScanProcess.Scan();

                if (Properties.Settings.Default.SuccessMachines != "")
                {
                    ReadingMachines readings = new ReadingMachines { readingMachines = JsonConvert.DeserializeObject<IList<ReadingMachine>>(Properties.Settings.Default.SuccessMachines) };
                    if (Post<RecievedData>(Properties.Settings.Default.InsertReadingsURL, readings).response == "success")
                    {
                        Properties.Settings.Default.SuccessMachines = "";
                    }
                }
            }
            catch { }
            finally
            {
                Properties.Settings.Default.Save();
            }
        }

        private static T Post<T>(string url, object body)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return JsonConvert.DeserializeObject<T>(client.UploadString(url, "POST", JsonConvert.SerializeObject(body)));
            }
        }
    }
}
