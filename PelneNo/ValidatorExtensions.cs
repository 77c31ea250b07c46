using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelneNo
{
    public static class ValidatorExtensions 
    {
        /// <summary>
        /// It provides methods to validate any string as an email address.
        /// </summary>
        /// <param name="email">Valid email.</param>
        /// <returns>The 'true' flag if email validation succeeds or 'false' in the opposite case</returns>
        /// <example>The email to validate should look like "username@company.com"</example>
        public static bool IsValidEmailAddress(this string email)
        {
            Regex regex = new Regex(@"^[\w-\.]+@([\w-]+\.)+[\w-]{2,4}$");
            // Regex.Match throws ArgumentNullException when email is null, so callers must pass a
            // string. An empty string returns false.
            Match match = regex.Match(email);

            if (match.Success)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The property name referrer is the JSON key, so keep its spelling.
    /// </summary>
    public class ReferrerJson
    {

        public string referrer { get; set; }
    }

    /// <summary>
    /// Each property binds to the JSON key of the same name. A missing readingsInterval
    /// deserializes as 0, and missing URLs and strings as null.
    /// </summary>
    public class RecievedSettings
    {
        public string response { get; set; }
        public string getSettingsURL { get; set; }
        public string loginURL { get; set; }
        public string insertMachinesURL { get; set; }
        public string removeMachinesURL { get; set; }
        public string insertReadingsURL { get; set; }
        public string downloadURL { get; set; }
        public string registerURL { get; set; }
        public string version { get; set; }
        public int readingsInterval { get; set; }
    }

    /// <summary>
    /// Property names are the JSON keys as written. Renaming email_var or password_var changes the
    /// keys Newtonsoft.Json reads or writes.
    /// </summary>
    public class UserDataJson
    {
        public string email_var { get; set; }
        public string password_var { get; set; }
    }
    /// <summary>
    /// It provides properties that help to contain data pulled from http response.
    /// </summary>
    public class JsonWrapped
    {
        public string method { get; set; }
        public string status { get; set; }
        public string locker { get; set; }
        public string variable { get; set; }
    }

    /// <summary>
    /// It provides methods that help to contain data returned from http response.
    /// </summary>
    /// <para>
    /// It consists of a response status.
    /// </para>
    /// <para>
    /// It consists of a found user flag.
    /// </para>
    /// <para>
    /// It consists of a users UserData object.
    /// </para>
    /// <para>
    /// It consists of a manufacturer list object.
    /// </para>
    /// <para>
    /// It consists of a country list object.
    /// </para>
    /// <para>
    /// It consists of a oid_collection list object.
    /// </para>
    /// <para>
    /// It consists of a machine list object.
    /// </para>
    public class RecievedData
    {
        public string response { get; set; }
        /// <summary>
        /// This is 0 when the response omits the field.
        /// </summary>
        public int foundUser { get; set; }
        public UserData loggedUser { get; set; }
        /// <summary>
        /// Newtonsoft.Json leaves any list that the response omits as null, not empty, so check
        /// each one before iterating.
        /// </summary>
        public IList<Manufacturer> manufacturers { get; set; }
        public IList<Country> countries { get; set; }
        public IList<OIDCollection> oidCollection { get; set; }
        public IList<Machine> machines { get; set; }
    }
    ///<summary>
    /// Provides an access to a logged user's data.
    /// <para>
    /// It consists of a company's id.
    /// </para>
    ///<para>
    /// It consists of a UUID key.
    /// </para>
    ///<para>
    /// It consists of a user name.
    /// </para>
    ///</summary>
    public class UserData
    {
        public int Company_ID { get; set; }
        public string UUID_key { get; set; }
        public string First { get; set; }
    }
    /// <summary>
    /// Provides an access to a printer manufacturer's name string value.
    /// </summary>
    public class Manufacturer
    {
        public string Name { get; set; }
    }
    /// <summary>
    /// Provides an access to a country name string value.
    /// </summary>
    public class Country
    {
        public string Name { get; set; }
    }
    /// <summary>
    /// Provides an access to a printer model's OID set.
    /// </summary>
    public class OIDCollection
    {
        /// <summary>
        /// Every OID here is kept as a string, and any OID the response omits is null.
        /// </summary>
        public int ID { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Color { get; set; }
        public string Model_OID_value { get; set; }
        public string Model_OID { get; set; }
        public string MAC_address_OID { get; set; }
        public string Cyan_ink_current_OID { get; set; }
        public string Cyan_ink_max_OID { get; set; }
        public string Magenta_ink_current_OID { get; set; }
        public string Magenta_ink_max_OID { get; set; }
        public string Yellow_ink_current_OID { get; set; }
        public string Yellow_ink_max_OID { get; set; }
        public string Black_ink_current_OID { get; set; }
        public string Black_ink_max_OID { get; set; }
        public string Print_and_copy_color_count_OID { get; set; }
        public string Print_and_copy_bw_count_OID { get; set; }
        public string Print_color_count_OID { get; set; }
        public string Print_bw_count_OID { get; set; }
        public string Copy_color_count_OID { get; set; }
        public string Copy_bw_count_OID { get; set; }
        public string Scan_count_OID { get; set; }
        public int Ink_low { get; set; }
        public int Ink_step { get; set; }
    }
    /// <summary>
    /// Provides an access to users device info.
    /// <para>
    /// It consists of a machine id.
    /// </para>
    /// <para>
    /// It consists of a machine rent status.
    /// </para>
    /// <para>
    /// It consists of a machine working status.
    /// </para> 
    /// <para>
    /// It consists of a data recency flag.
    /// </para>
    /// <para>
    /// It consists of a manufacturer.
    /// </para>
    /// <para>
    /// It consists of a model name.
    /// </para>
    /// <para>
    /// It consists of a serial number.
    /// </para>
    /// <para>
    /// It consists of a mac address.
    /// </para>
    /// <para>
    /// It consists of a network address.
    /// </para>
    /// </summary>
    public class Machine
    {
        public int ID { get; set; }
        public string Rented_by_partner { get; set; }
        public string Status { get; set; }
        public string Recent { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Serial_number { get; set; }
        public string MAC_address { get; set; }
        public string IP_address { get; set; }
    }

    /// <summary>
    /// The property name newMachines is the JSON key that wraps the array, so keep its spelling.
    /// </summary>
    public class NewMachines
    {
        public IList<NewMachine> newMachines { get; set; }
    }

    /// <summary>
    /// Numeric fields left out of the JSON default to 0 and Skipped defaults to false, so an absent
    /// value cannot be told apart from a real zero or false.
    /// </summary>
    public class NewMachine
    {
        public string Status { get; set; }
        public string Manufacturer { get; set; }
        public int ModelID { get; set; }
        public string Model { get; set; }
        public string Color { get; set; }
        public string MAC_address { get; set; }
        public string IP_address { get; set; }
        public int CyanStatus { get; set; }
        public int MagentaStatus { get; set; }
        public int YellowStatus { get; set; }
        public int BlackStatus { get; set; }
        public int PrintCopyColorStatus { get; set; }
        public int PrintCopyBwStatus { get; set; }
        public int ScanStatus { get; set; }
        public string Community { get; set; }
        public int Port { get; set; }
        public bool Skipped { get; set; }
    }

    /// <summary>
    /// The property name removeMachines is the JSON key that wraps the array, so keep its spelling.
    /// </summary>
    public class RemoveMachines
    {
        public IList<RemoveMachine> removeMachines { get; set; }
    }

    public class RemoveMachine
    {
        public int ClientID { get; set; }
        public string MachineID { get; set; }
    }

    /// <summary>
    /// The property name validatedMachines is the JSON key that wraps the array, so keep its
    /// spelling.
    /// </summary>
    public class ValidatedMachines
    {
        public IList<ValidatedMachine> validatedMachines { get; set; }
    }
}
