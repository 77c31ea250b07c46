using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using PelneNo.Properties;

namespace PelneNo
{
    /// <summary>
    /// Static calls to the back-end that the pages' workers run. Each stores what the answer
    /// brings in Settings; a failed sign-in leaves its reason in UnknownUser or Error.
    /// </summary>
    class ServerProcess
    {
        /// <summary>
        /// Stores the URLs that get settings gives the client. False, with Error "err_internal",
        /// when the server can't be reached or answers an error.
        /// </summary>
        public static bool GetSettings()
        {
            try
            {
                RecievedSettings settings = Post<RecievedSettings>(Settings.Default.GetSettingsURL, new ReferrerJson { referrer = "client" });
                if (settings.response == "success")
                {
                    Settings.Default.LoginURL = settings.loginURL;
                    Settings.Default.InsertMachinesURL = settings.insertMachinesURL;
                    Settings.Default.RemoveMachinesURL = settings.removeMachinesURL;
                    Settings.Default.RegisterURL = settings.registerURL;
                    return true;
                }
            }
            catch { }
            Settings.Default.Error = "err_internal";
            return false;
        }

        /// <summary>
        /// Keeps the password encrypted for this Windows user, as SilentLogin reads it.
        /// </summary>
        public static void StorePassword(string password)
        {
            Settings.Default.Password = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Signs in with the stored Email and the Password that StorePassword encrypted. A known
        /// user's UUID goes to the registry and the company's data to Settings; an unknown one sets
        /// UnknownUser and stores nothing.
        /// </summary>
        public static bool SilentLogin()
        {
            try
            {
                RecievedData data = Post<RecievedData>(Settings.Default.LoginURL, new UserDataJson { email_var = Settings.Default.Email, password_var = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Settings.Default.Password), null, DataProtectionScope.CurrentUser)) });
                if (data.response == "success" && data.foundUser == 1)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\PelneNo"))
                    {
                        key.SetValue("UUID", data.loggedUser.UUID_key);
                    }
                    Settings.Default.ClientID = data.loggedUser.Company_ID;
                    Settings.Default.OIDs = JsonConvert.SerializeObject(data.oidCollection);
                    Settings.Default.Countries = JsonConvert.SerializeObject(data.countries.Select(country => country.Name));
                    Settings.Default.ActiveMachines = JsonConvert.SerializeObject(data.machines);
                    Settings.Default.RecentMachines = Settings.Default.ActiveMachines;
                    return true;
                }
                if (data.response == "success")
                {
                    Settings.Default.UnknownUser = true;
                    return false;
                }
            }
            catch { }
            Settings.Default.Error = "err_internal";
            return false;
        }

        /// <summary>
        /// Registers the validated machines that were not skipped. The company's machines in the
        /// answer become the active and recent ones, and the found machines that a callback names
        /// get status 3.
        /// </summary>
        public static void AddMachines()
        {
            IList<ValidatedMachine> validatedMachines = JsonConvert.DeserializeObject<IList<ValidatedMachine>>(Settings.Default.ValidatedMachines);
            RecievedResponse answer = Post<RecievedResponse>(Settings.Default.InsertMachinesURL, new ValidatedMachines { validatedMachines = validatedMachines.Where(machine => !machine.Skipped).ToList() });
            if (answer.response != "success")
            {
                return;
            }
            Settings.Default.ActiveMachines = JsonConvert.SerializeObject(answer.machines);
            Settings.Default.RecentMachines = Settings.Default.ActiveMachines;

            IList<NewMachine> foundMachines = JsonConvert.DeserializeObject<IList<NewMachine>>(Settings.Default.FoundMachines) ?? new List<NewMachine>();
            foreach (NewMachine machine in foundMachines.Where(machine => answer.callbacks.Any(callback => callback.MAC_address == machine.MAC_address)))
            {
                machine.Status = "3";
            }
            Settings.Default.FoundMachines = JsonConvert.SerializeObject(foundMachines);
        }

        /// <summary>
        /// Removes the machine in MachineID, or with ActionAll every recent machine, and stores the
        /// company's machines that remain. ActionAll is reset either way.
        /// </summary>
        public static void RemoveMachine()
        {
            try
            {
                IList<RemoveMachine> removeMachines = new List<RemoveMachine>();
                if (Settings.Default.ActionAll)
                {
                    foreach (Machine machine in JsonConvert.DeserializeObject<IList<Machine>>(Settings.Default.RecentMachines))
                    {
                        removeMachines.Add(new RemoveMachine { ClientID = Settings.Default.ClientID, MachineID = machine.ID.ToString() });
                    }
                }
                else
                {
                    removeMachines.Add(new RemoveMachine { ClientID = Settings.Default.ClientID, MachineID = Settings.Default.MachineID });
                }

                RecievedResponse answer = Post<RecievedResponse>(Settings.Default.RemoveMachinesURL, new RemoveMachines { removeMachines = removeMachines });
                if (answer.response == "success")
                {
                    Settings.Default.ActiveMachines = JsonConvert.SerializeObject(answer.machines);
                    Settings.Default.RecentMachines = Settings.Default.ActiveMachines;
                }
            }
            finally
            {
                Settings.Default.ActionAll = false;
            }
        }

        /// <summary>
        /// Starts a worker that can be cancelled and report progress, for the pages to keep in
        /// their ConfigClass.
        /// </summary>
        public static BackgroundWorker StartWorker(DoWorkEventHandler work, RunWorkerCompletedEventHandler completed)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            worker.DoWork += work;
            worker.RunWorkerCompleted += completed;
            worker.RunWorkerAsync();
            return worker;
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
