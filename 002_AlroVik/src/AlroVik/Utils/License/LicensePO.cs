/*
 * Obtains, creates and checks a per-user product license that is kept as one encrypted record in
 * two places: a current-user registry value and the app's settings store. GetLicense is the entry
 * point: it reads the stored record, registry first and settings second, and decodes it. If no
 * licensed state results, it falls back to CreatePOLicense, which shows a dialog and builds a new
 * record from a web-service registration, a manually entered registration code, or a trial. Every
 * path writes through the shared licenseCode field and then calls DecodeLicense, which sets
 * licensePO and trialDaysLeft. The caller must set hardwareID before calling GetLicense.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;

using AlroVik.Utils.Encryption;
using AlroVik.Windows;
using GalsaLio.com.alralio.www;
using Properties = GalsaLio.Properties;

using ServiceToolLibrary.Utils;
using ServiceToolLibrary.ActivationLogic;

namespace AlroVik.Utils.License
{
    /// <summary>
    /// Methods share state through the public fields rather than parameters, so the order of calls
    /// decides what each one sees.
    /// </summary>
    public class LicensePO : ILicenseUtility<LicensePO>
    {
        #region Enums

        /// <summary>
        /// Only OK, InvalidServer and InvalidLicense are returned by the methods below.
        /// </summary>
        public enum LicenseStatus
        {
            OK,
            InvalidRegEntries,
            InvalidXMLEntries,
            InvalidActivation,
            InvalidServer,
            InvalidLicense        
        }

        #endregion
        #region Public Variables

        /// <summary>
        /// Output of DecodeResponse; a record counts as valid only when DecodeResponse returns true
        /// and this is 0.
        /// </summary>
        public int decodeResult = 0;
        public string hardwareID = "";
        public string registrationCode = "";
        public string licenseCode = "";
        public string activationCode = "";
        string productName = "";

        /// <summary>
        /// -1 means no usable license (reset by GetLicense) and 0 means an expired trial. 1 or 2 is
        /// set by DecodeLicense, and 2 is also used for a running trial; GetLicense accepts any
        /// value above 0.
        /// </summary>
        public int licensePO = -1;
        /// <summary>
        /// Whole days remaining in a trial, computed by DecodeLicense; stays -1 for activated
        /// licenses.
        /// </summary>
        public int trialDaysLeft = -1;

        #endregion
        #region Private Variables

        /// <summary>
        /// Shadowed by a local of the same value in CreatePOLicense.
        /// </summary>
        private String strTrialString = Properties.Resources._30_days_trial_license;
        private String strTrialExpired =
          Properties.Resources.Your_AlroVik_30_days_trial_license_has_expired + "\r\n\r\n" +
          Properties.Resources.If_you_want_to_continue_using_AlroVik_please_contact_your_Jalrovik_representative_and_purchase_a_license + "\r\n" +
          Properties.Resources.Please_make_sure_that_your_computer_is_connected_to_the_internet_before_you_activate_your_license;
        private String strEnterActivationCode = Properties.Resources.Enter_your_activation_code_here;

        private String strInitialActivation =
          Properties.Resources.AlroVik_must_be_activated_on_its_initial_use + "\r\n\r\n" +
          Properties.Resources.If_you_already_purchased_a_license_you_may_enter_your_activation_code_here + "\r\n" +
          Properties.Resources.Please_make_sure_that_your_computer_is_connected_to_the_internet_before_you_activate_your_license;
        private String strUpgrade =
          Properties.Resources.You_have_chosen_to_upgrade_your_AlroVik_license + "\r\n\r\n" +
          Properties.Resources.Please_make_sure_that_your_computer_is_connected_to_the_internet_before_you_activate_your_license;

        /// <summary>
        /// Shown in the second dialog when the registration web service cannot be reached,
        /// prompting manual entry of a registration code.
        /// </summary>
        private String strServerFail =
          Properties.Resources.License_server_not_accessible_or_no_internet_connection_has_been_established + "\r\n\r\n" +
          Properties.Resources.A_manual_registration_is_required + "\r\n" +
          Properties.Resources.Please_provide_your_Activation_Code_along_with_the_HardwareID_to_your_Jalrovik_representative_to_retrieve_the_registration_code;

        private String strRegistrationRecord = Properties.Resources.Enter_your_registration_record_here;

        #endregion
        #region Constructor

        public LicensePO()
        {
            productName = "AlroVik Add-Ins";

            trialDaysLeft = -1;
        }

        #endregion
        #region Licensing Methods

        /// <summary>
        /// CreateSubKey opens the key or creates it if missing, so this only fails through the
        /// value lookup: GetValue yields null when there is no License value, which maps to
        /// InvalidLicense.
        /// </summary>
        public LicenseStatus GetRegistry()
        {
            RegistryKey pandle = Registry.CurrentUser.CreateSubKey("Software\\AlraLio\\AlroVik");
            licenseCode = (string)pandle.GetValue("License");
            pandle.Close();
            return (licenseCode == null) ? LicenseStatus.InvalidLicense : LicenseStatus.OK;
        }

        /// <summary>
        /// Writes the current licenseCode to the same registry key that GetRegistry reads.
        /// </summary>
        public LicenseStatus SetRegistry()
        {
            bool bSaveToRegistry = false;
            try
            {
                RegistryKey pandle = Registry.CurrentUser.CreateSubKey("Software\\AlraLio\\AlroVik");
                pandle.SetValue("License", licenseCode);
                pandle.Close();
                bSaveToRegistry = true;
            }
            catch(KeyNotFoundException)
            {

            }
            return bSaveToRegistry ? LicenseStatus.OK : LicenseStatus.InvalidLicense;
        }

        /// <summary>
        /// If the settings lookup throws, licenseCode keeps whatever it held before, so in
        /// GetLocalLicense it is still the null from the failed registry read.
        /// </summary>
        public LicenseStatus GetXML()
        {
            try
            {
                licenseCode = (string)AlroVikSettings.Get("License"); 
            }
            catch (KeyNotFoundException)
            {
            }
            return (licenseCode == null) ? LicenseStatus.InvalidLicense : LicenseStatus.OK;
        }

        /// <summary>
        /// The registry and the settings store each keep a copy of the same encrypted record.
        /// </summary>
        public LicenseStatus SetXML()
        {
            AlroVikSettings.Set("License", licenseCode);
            return LicenseStatus.OK;
        }

        /// <summary>
        /// Registers online when an activation code is present and otherwise writes a trial record;
        /// on success both stores are updated but licensePO is not, since that is DecodeLicense's
        /// job.
        /// </summary>
        public LicenseStatus ApplyPOLicense()
        {
            bool bValidServer = false;
            string datetimeStr = "";
            // ToOADate counts days from 1899-12-30 as a double, and the cast drops the time of
            // day, e.g. 45000.75 becomes "45000", so trials start at UTC midnight of the current
            // day.
            long lngDateTime = (long)DateTime.UtcNow.ToOADate();
            datetimeStr += lngDateTime;

            EncryptionPO encuri = new EncryptionPO();

            FileUtility fileUtility = new FileUtility();
            ActivationProcessorWrapper activationProcessorWrapper = new ActivationProcessorWrapper(fileUtility);
            RegistrationWebService registrationWebService = new RegistrationWebService();

            if (activationCode != "") //if activation code entered
            {
                try
                {
                    registrationCode = registrationWebService.RegisterProduct(activationCode, hardwareID, productName);
                }
                catch (System.Net.WebException)
                {
                    // Only a WebException maps to InvalidServer, which makes CreatePOLicense offer
                    // manual registration.
                    return LicenseStatus.InvalidServer;
                }
                // The server's reply is checked locally against the activation code and hardware
                // ID before anything is stored.
                bValidServer = activationProcessorWrapper.DecodeResponse(registrationCode, activationCode, hardwareID, out decodeResult);

                if (bValidServer && decodeResult == 0)
                {
                    // The record is four colon-separated fields,
                    // registration:hardware:activation:day, encrypted before storage;
                    // DecodeLicense splits it in this order.
                    licenseCode = "";
                    licenseCode += registrationCode + ":";
                    licenseCode += hardwareID + ":";
                    licenseCode += activationCode + ":";
                    licenseCode += datetimeStr;
                    licenseCode = encuri.Encrypt(licenseCode);
                    SetRegistry();
                    SetXML();
                }
                else
                {
                    return LicenseStatus.InvalidLicense;
                }
            }
            else
            {//if trial
                // Trial record with empty first and third fields, e.g. ":HW1::45000"; the empty
                // third field is what DecodeLicense uses to recognise a trial.
                licenseCode = "";
                licenseCode += ":";
                licenseCode += hardwareID + ":";
                licenseCode += ":";
                licenseCode += datetimeStr;
                licenseCode = encuri.Encrypt(licenseCode);
                SetRegistry();
                SetXML();
            }

            return LicenseStatus.OK;
        }
        /// <summary>
        /// Offline counterpart of ApplyPOLicense: registrationCode comes from the user instead of
        /// the web service, and the same check and record format apply.
        /// </summary>
        public LicenseStatus ApplyRegistration()
        {
            bool bValidServer = false;
            string datetimeStr = "";
            long lngDateTime = (long)DateTime.UtcNow.ToOADate();
            datetimeStr += lngDateTime;

            EncryptionPO encuri = new EncryptionPO();

            FileUtility fileUtility = new FileUtility();
            ActivationProcessorWrapper activationProcessorWrapper = new ActivationProcessorWrapper(fileUtility);

            bValidServer = activationProcessorWrapper.DecodeResponse(registrationCode, activationCode, hardwareID, out decodeResult);

            if (bValidServer && decodeResult == 0)
            {
                licenseCode = "";
                licenseCode += registrationCode + ":";
                licenseCode += hardwareID + ":";
                licenseCode += activationCode + ":";
                licenseCode += datetimeStr;
                licenseCode = encuri.Encrypt(licenseCode);
                SetRegistry();
                SetXML();
            }
            else
            {
                return LicenseStatus.InvalidLicense;
            }
            return LicenseStatus.OK;
        }

        /// <summary>
        /// Shows the license dialog. The message text depends on licensePO: 0 for an expired trial,
        /// negative for first use, positive for an upgrade. It returns the result of decoding the
        /// newly stored record, or false if nothing was applied.
        /// </summary>
        public bool CreatePOLicense()
        {

            BBLicenseWindow LicenseWindow = new BBLicenseWindow();
            // The activation box is prefilled with this resource text, which later serves as the
            // marker that the user chose the trial.
            String strTrialString = Properties.Resources._30_days_trial_license;
            if (licensePO == 0)
            {
                LicenseWindow.tbMessage.Text = strTrialExpired;
                LicenseWindow.tbActivationCode.Text = strEnterActivationCode;
            }
            else if (licensePO < 0)
            {
                LicenseWindow.tbMessage.Text = strInitialActivation;
                LicenseWindow.tbActivationCode.Text = strTrialString;
            }
            else
            {
                LicenseWindow.tbMessage.Text = strUpgrade;
                LicenseWindow.tbActivationCode.Text = strEnterActivationCode;
            }

            LicenseWindow.tbHardwareID.Text = hardwareID;
            // The registration-code box and its label stay hidden in the first dialog and are
            // shown only in the manual-registration dialog.
            LicenseWindow.tbRegistrationCode.Visibility = System.Windows.Visibility.Hidden;
            LicenseWindow.label3.Visibility = System.Windows.Visibility.Hidden;

            LicenseWindow.ShowDialog();

            // An empty activation box after the dialog closes ends with false and writes nothing.
            if (LicenseWindow.tbActivationCode.Text != "") {

              // The trial marker counts only on first use; with an expired trial or an upgrade the
              // same text would be sent as an activation code.
              if (LicenseWindow.tbActivationCode.Text == strTrialString && licensePO < 0)
                  activationCode = "";
              else
                  activationCode = LicenseWindow.tbActivationCode.Text;

              LicenseStatus appLicense = ApplyPOLicense();
              if (appLicense != LicenseStatus.OK)
              {
                  if (appLicense == LicenseStatus.InvalidServer)
                  {
                      // A new window is needed because the first one has already been shown
                      // modally; activation code and hardware ID are prefilled for the user to
                      // pass on.
                      LicenseWindow = new BBLicenseWindow();
                      LicenseWindow.tbMessage.Text = strServerFail;
                      LicenseWindow.tbRegistrationCode.Text = strRegistrationRecord;
                      LicenseWindow.tbActivationCode.Text = activationCode;
                      LicenseWindow.tbHardwareID.Text = hardwareID;
                      LicenseWindow.tbRegistrationCode.Visibility = System.Windows.Visibility.Visible;
                      LicenseWindow.label3.Visibility = System.Windows.Visibility.Visible;

                      LicenseWindow.ShowDialog();
                      if (LicenseWindow.tbActivationCode.Text != "")
                      {
                          registrationCode = LicenseWindow.tbRegistrationCode.Text;
                          appLicense = ApplyRegistration();
                          if (appLicense != LicenseStatus.OK)
                          {
                              System.Windows.Forms.MessageBox.Show(Properties.Resources.Could_not_activate_AlroVik_license);
                          }
                          else
                              return DecodeLicense();
                      }
                  }
                  else
                  {
                      System.Windows.Forms.MessageBox.Show(Properties.Resources.Could_not_activate_AlroVik_license);
                  }
              }
              else
                  return DecodeLicense();
            }
            return false;
        }

        /// <summary>
        /// Decrypts licenseCode, splits it into the four fields and sets registrationCode,
        /// activationCode, licensePO and trialDaysLeft from them.
        /// </summary>
        private bool DecodeLicense()
        {
            EncryptionPO encuri = new EncryptionPO();

            FileUtility fileUtility = new FileUtility();
            ActivationProcessorWrapper activationProcessorWrapper = new ActivationProcessorWrapper(fileUtility);
            bool bValidLicense = false;
            // Reset so that an activated license never reports a leftover trial count.
            trialDaysLeft = -1;

            string strDecrypt = encuri.Decrypt(licenseCode);
            List<string> orgList = strDecrypt.Split(':').ToList();
            registrationCode = orgList[0];
            activationCode = orgList[2];

            if (activationCode != "") //if activation code entered
            {
                bValidLicense = activationProcessorWrapper.DecodeResponse(registrationCode, activationCode, hardwareID, out decodeResult);
                if (bValidLicense && decodeResult == 0)
                {
                  // Only these two prefixes change licensePO; a valid code with any other prefix
                  // leaves it unchanged while the method still returns true.
                  if (activationCode.StartsWith("a4")) {
                    licensePO = 1;
                  } else if (activationCode.StartsWith("a3")) {
                    licensePO = 2;
                  }
                }
            }
            else
            {//if trial
                // A trial record is honoured only on the machine whose hardware ID it holds;
                // otherwise the result stays false.
                if (hardwareID == orgList[1])
                {
                    DateTime dtStart = new DateTime();
                    dtStart = DateTime.FromOADate(Convert.ToDouble(orgList[3]));
                    // The stored start day plus 31, minus now, truncated toward zero: start 45000
                    // and now 45020.5 give 45031 − 45020.5 = 10.5, so 10 days.
                    trialDaysLeft = (int)(dtStart.AddDays(31).ToOADate() - DateTime.UtcNow.ToOADate());
                    // A trial keeps licensePO at 2 while days remain and drops to 0 once the count
                    // goes negative. It is still reported as valid so that the caller can show the
                    // expired message.
                    licensePO = trialDaysLeft >= 0 ? 2 : 0;
                    bValidLicense = true;
                }
            }
            return bValidLicense;
        }

        /// <summary>
        /// Falls back from the registry to the settings store, and copies a settings-only record
        /// back into the registry so both stores match.
        /// </summary>
        private bool GetLocalLicense()
        {
            LicenseStatus findLocation = GetRegistry();
            if (findLocation == LicenseStatus.InvalidLicense)
            {
                findLocation = GetXML();
                if (findLocation == LicenseStatus.InvalidLicense)
                      return false;
                findLocation = SetRegistry();
            }

            // An empty stored record is treated like a missing one.
            if (licenseCode != "")
            {
                return DecodeLicense();
            }
            return false;
        }
        #endregion
        #region ILicenseUtility<LicensePO> Members

        /// <summary>
        /// Both fields are reset first so that a failed decode leaves licensePO at -1, which
        /// selects the first-use dialog. An expired trial (0) also fails the check and leads to the
        /// dialog.
        /// </summary>
        public bool GetLicense() {
             licensePO = -1;
             trialDaysLeft = -1;
             if (GetLocalLicense() && licensePO > 0)
               return true;

             return CreatePOLicense();
        }
        #endregion
    }
}
