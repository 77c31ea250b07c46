// Stand-in for the PelneNo back-end (not to be had): a small HTTP server of our own on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelneNoServer
{
    // Usage: mono PelneNoServer.exe PORT DATAFILE. Every call is a POST of a JSON body; every
    // answer is JSON with HTTP 200, {"response":"error"} for a body it can't parse or refuses.
    public static class Program
    {
        static readonly string[] ClientFields = { "ID", "Rented_by_partner", "Status", "Recent", "Manufacturer", "Model", "Serial_number", "MAC_address", "IP_address" };
        static readonly string[] ServiceFields = { "ID", "Rented_by_partner", "Manufacturer", "Model", "Serial_number", "MAC_address", "IP_address" };
        static readonly string[] OidFields = { "Color", "Model_OID_value", "Model_OID", "MAC_address_OID",
            "Cyan_ink_current_OID", "Cyan_ink_max_OID", "Magenta_ink_current_OID", "Magenta_ink_max_OID",
            "Yellow_ink_current_OID", "Yellow_ink_max_OID", "Black_ink_current_OID", "Black_ink_max_OID",
            "Print_and_copy_color_count_OID", "Print_and_copy_bw_count_OID", "Print_color_count_OID", "Print_bw_count_OID",
            "Copy_color_count_OID", "Copy_bw_count_OID", "Scan_count_OID", "Ink_low", "Ink_step" };

        static string baseUrl, dataFile, note;
        static JObject data;

        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: mono PelneNoServer.exe PORT DATAFILE");
                return 2;
            }
            baseUrl = "http://127.0.0.1:" + port + "/";
            dataFile = Path.GetFullPath(args[1]);
            data = JObject.Parse(File.ReadAllText(dataFile));
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Log("listening on " + baseUrl + ", data " + dataFile);
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                string path = ctx.Request.Url.AbsolutePath;
                JObject answer = null;
                note = "";
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    if (ctx.Request.HttpMethod == "POST")
                        answer = Handle(path.Trim('/'), JObject.Parse(body));
                    else
                        note = "not a POST";
                }
                catch (Exception e)
                {
                    answer = null;
                    note = e.GetType().Name + ": " + e.Message;
                    data = JObject.Parse(File.ReadAllText(dataFile)); // drop any half-made change
                }
                Log(path + ": " + (answer == null ? "error" : "success") + (note == "" ? "" : " (" + note + ")"));
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes((answer ?? new JObject { ["response"] = "error" }).ToString(Formatting.None));
                    ctx.Response.StatusCode = 200;
                    ctx.Response.ContentType = "application/json; charset=utf-8";
                    ctx.Response.ContentLength64 = bytes.Length;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
                catch (Exception e)
                {
                    Log(path + ": answer not sent (" + e.Message + ")");
                }
            }
        }

        // The answer for one call, or null for {"response":"error"} (note says why).
        static JObject Handle(string path, JObject body)
        {
            switch (path)
            {
                case "settings":
                    string referrer = (string)body["referrer"];
                    note = "referrer " + referrer;
                    if (referrer != "client" && referrer != "service") return null;
                    return new JObject
                    {
                        ["response"] = "success",
                        ["getSettingsURL"] = baseUrl + "settings",
                        ["loginURL"] = baseUrl + "login",
                        ["insertMachinesURL"] = baseUrl + "insertMachines",
                        ["removeMachinesURL"] = baseUrl + "removeMachines",
                        ["loginServiceURL"] = baseUrl + "loginService",
                        ["insertReadingsURL"] = baseUrl + "insertReadings",
                        ["downloadURL"] = baseUrl + "download",
                        ["registerURL"] = baseUrl + "register",
                        ["version"] = "1.0",
                        ["readingsInterval"] = data["readingsInterval"]
                    };

                case "login":
                    string email = (string)body["email_var"], password = (string)body["password_var"];
                    JToken user = data["users"].FirstOrDefault(u => string.Equals((string)u["email"], email, StringComparison.OrdinalIgnoreCase));
                    if (user == null || password == null || !BCrypt.Net.BCrypt.Verify(password, (string)user["password"]))
                    {
                        note = "foundUser 0";
                        return new JObject { ["response"] = "success", ["foundUser"] = 0 };
                    }
                    note = "foundUser 1, " + user["email"];
                    return new JObject
                    {
                        ["response"] = "success",
                        ["foundUser"] = 1,
                        ["loggedUser"] = new JObject { ["Company_ID"] = user["Company_ID"], ["UUID_key"] = user["UUID"], ["First"] = user["First"] },
                        ["countries"] = data["countries"],
                        ["manufacturers"] = data["manufacturers"],
                        ["oidCollection"] = data["oidCollection"],
                        ["machines"] = ClientMachines((int)user["Company_ID"])
                    };

                case "insertMachines":
                    var added = body["validatedMachines"] as JArray;
                    if (added == null || added.Count == 0) return null;
                    var callbacks = new JArray();
                    foreach (JObject v in added)
                    {
                        int company = (int)v["ClientID"];
                        string mac = (string)v["MAC_address"];
                        if (string.IsNullOrEmpty(mac)) throw new FormatException("no MAC_address");
                        JToken known = Machines().FirstOrDefault(m => (int)m["Company_ID"] == company && ((string)m["MAC_address"]).ToUpperInvariant() == mac.ToUpperInvariant());
                        int id = known != null ? (int)known["ID"] : Machines().Select(m => (int)m["ID"]).DefaultIfEmpty(0).Max() + 1;
                        if (known == null)
                        {
                            ((JArray)data["machines"]).Add(new JObject
                            {
                                ["ID"] = id, ["Company_ID"] = company, ["Rented_by_partner"] = "0", ["Status"] = "1", ["Recent"] = "1",
                                ["Manufacturer"] = v["Manufacturer"], ["ModelID"] = v["ModelID"], ["Model"] = v["Model"], ["Serial_number"] = "",
                                ["MAC_address"] = mac, ["IP_address"] = v["IP_address"], ["Address"] = v["Address"], ["Town"] = v["Town"],
                                ["Country"] = v["Country"], ["Microlocation"] = v["Microlocation"], ["Community"] = v["Community"], ["Port"] = v["Port"]
                            });
                        }
                        callbacks.Add(new JObject { ["Status"] = known != null ? "3" : "1", ["MachineID"] = id, ["MAC_address"] = mac, ["IP_address"] = v["IP_address"] });
                        note += (note == "" ? "" : ", ") + mac + (known != null ? " known as " : " added as ") + id;
                    }
                    Save();
                    return new JObject { ["response"] = "success", ["callbacks"] = callbacks, ["machines"] = ClientMachines((int)added[0]["ClientID"]) };

                case "removeMachines":
                    var removed = body["removeMachines"] as JArray;
                    if (removed == null || removed.Count == 0) return null;
                    int count = 0;
                    foreach (JToken r in removed)
                    {
                        int company = (int)r["ClientID"], id = int.Parse((string)r["MachineID"]);
                        foreach (JToken m in Machines().Where(m => (int)m["ID"] == id && (int)m["Company_ID"] == company).ToList())
                        {
                            m.Remove();
                            count++;
                        }
                    }
                    if (count > 0) Save();
                    note = count + " removed";
                    return new JObject { ["response"] = "success", ["machines"] = ClientMachines((int)removed[0]["ClientID"]) };

                case "loginService":
                    string uuid = (string)body["uuid"];
                    JToken owner = data["users"].FirstOrDefault(u => uuid != null && (string)u["UUID"] == uuid);
                    note = "uuid " + uuid;
                    if (owner == null) return null;
                    return new JObject { ["response"] = "success", ["machines"] = ServiceMachines((int)owner["Company_ID"]) };

                case "insertReadings":
                    var readings = body["readingMachines"] as JArray;
                    if (readings == null || readings.Count == 0 || readings.Any(t => t.Type != JTokenType.Object)) return null;
                    File.AppendAllText(Path.Combine(Path.GetDirectoryName(dataFile), "readings.log"),
                        string.Concat(readings.Select(t => t.ToString(Formatting.None) + "\n")));
                    note = readings.Count + " machines";
                    return new JObject { ["response"] = "success" };

                default:
                    note = "unknown path";
                    return null;
            }
        }

        static JArray Machines() => (JArray)data["machines"];

        // The company's machines as the client's Machine class has them.
        static JArray ClientMachines(int company) =>
            new JArray(Machines().Where(m => (int)m["Company_ID"] == company)
                .Select(m => new JObject(ClientFields.Select(f => new JProperty(f, m[f])))));

        // The company's machines as the service's Machine class has them, with the OIDs of their model.
        static JArray ServiceMachines(int company) =>
            new JArray(Machines().Where(m => (int)m["Company_ID"] == company).Select(m =>
            {
                JToken oids = data["oidCollection"].FirstOrDefault(c => (int)c["ID"] == (int)m["ModelID"]);
                var machine = new JObject(ServiceFields.Select(f => new JProperty(f, m[f])));
                machine["ID"] = (string)m["ID"];
                foreach (string f in OidFields) machine[f] = oids?[f];
                machine["CommunitySNMP"] = m["Community"];
                machine["PortSNMP"] = m["Port"];
                return machine;
            }));

        static void Save() => File.WriteAllText(dataFile, data.ToString(Formatting.Indented) + "\n");

        static void Log(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
