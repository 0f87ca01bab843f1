/*
 * Finds, validates and, when needed, creates the add-in's license, leaving the results in public
 * fields for callers. GetLicense loads an encrypted license string from the current user's
 * registry, or else from the settings store, copying it back to the registry. DecodeLicense splits
 * that string into registration, hardware ID, activation and start-day fields, and from them sets
 * licensePO and trialDaysLeft. When no stored license gives a level above zero, CreatePOLicense
 * shows the license dialog and registers online, or manually after a server failure, then stores
 * and decodes the result. hardwareID is never assigned here, so callers set it before calling
 * GetLicense.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlroVik.Utils.Encryption;
using GalsaLio.com.alralio.www;
using System.Net;
using System.Windows.Forms;
using AlroVik.Windows;
using GalsaLio.Properties;
using ServiceToolLibrary.ActivationLogic;
using ServiceToolLibrary.Utils;
using System.Management;
using System.Security.Cryptography;

namespace AlroVik.Utils.License
{
    public class LicensePO : ILicenseUtility<LicensePO>
    {
        public enum LicenseStatus
        {
            OK,
            InvalidRegEntries,
            InvalidXMLEntries,
            InvalidActivation,
            InvalidServer,
            InvalidLicense
        }

        /// <summary>
        /// Result code written by DecodeResponse; a license is accepted only when DecodeResponse
        /// returns true and this value is 0.
        /// </summary>
        public int    decodeResult        = 0;
        
        /// <summary>
        /// Sent with every registration and compared against the stored hardware field of a trial
        /// license, so it must be set before any check.
        /// </summary>
        public string hardwareID          = "";
        public string registrationCode    = "";
        /// <summary>
        /// The encrypted license string, as kept in the registry and in the settings store.
        /// </summary>
        public string licenseCode         = "";
        public string activationCode      = "";
        private string productName         = "";

        public int    licensePO           = -1;             // PO license level (-1=unset,0=trial expired,1=get4,2=full)
        /// <summary>
        /// Stays -1 unless a trial license matching this hardware ID is decoded; it then holds the
        /// whole days left, which can be negative.
        /// </summary>
        public int    trialDaysLeft       = -1;

        private string strTrialString = Resources._30_days_trial_license;
        private string strTrialExpired= Resources.Your_AlroVik_30_days_trial_license_has_expired   +
                                      "\r\n\r\n"+
                                      Resources.If_you_want_to_continue_using_AlroVik_please_contact_your_Jalrovik_representative_and_purchase_a_license +
                                      "\r\n"+
                                      Resources.Please_make_sure_that_your_computer_is_connected_to_the_internet_before_you_activate_your_license;
        private string strEnterActivationCode = Resources.Enter_your_activation_code_here;
        private string strInitialActivation = Resources.AlroVik_must_be_activated_on_its_initial_use +
                                               "\r\n\r\n" +
                                               Resources.If_you_already_purchased_a_license_you_may_enter_your_activation_code_here +
                                               "\r\n"+
                                               Resources.Please_make_sure_that_your_computer_is_connected_to_the_internet_before_you_activate_your_license;
        private string strUpgrade = Resources.You_have_chosen_to_upgrade_your_AlroVik_license +
                                    "\r\n\r\n" +
                                    Resources.Please_make_sure_that_your_computer_is_connected_to_the_internet_before_you_activate_your_license;

        private string strServerFail = Resources.License_server_not_accessible_or_no_internet_connection_has_been_established +
                                         "\r\n\r\n" +
                                         Resources.A_manual_registration_is_required +
                                         "\r\n" +
                                         Resources.Please_provide_your_Activation_Code_along_with_the_HardwareID_to_your_Jalrovik_representative_to_retrieve_the_registration_code;

        private string strRegistrationRecord = Resources.Enter_your_registration_record_here;

        public LicensePO()
        {
            productName = "AlroVik Add-Ins";
            trialDaysLeft = -1;
        }

        public LicenseStatus GetRegistry()
        {
            // CreateSubKey opens the key or creates it, so a missing key reads as a missing
            // License value and gives InvalidLicense.
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\AlraLio\\AlroVik");
            licenseCode = (string) registryKey.GetValue("License");
            registryKey.Close();

            if(licenseCode==null)
            {
                return LicenseStatus.InvalidLicense;
            }

            return LicenseStatus.OK;
        }

        public LicenseStatus SetRegistry()
        {
            bool opened = false;
            try
            {
                // Any exception other than KeyNotFoundException propagates to the caller.
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\AlraLio\\AlroVik");
                registryKey.SetValue("License", licenseCode);
                registryKey.Close();
                opened = true;
            }
            catch (KeyNotFoundException)
            {
            }

            if(!opened)
            {
                return LicenseStatus.InvalidLicense;
            }

            return LicenseStatus.OK;
        }

        public LicenseStatus GetXML()
        {
            try
            {
                // A missing key leaves licenseCode as it was; GetLocalLicense calls this only
                // after the registry returned null, so the result is then InvalidLicense.
                licenseCode = (string)AlroVikSettings.Get("License");
            }
            catch (KeyNotFoundException)
            {
            }

            if (licenseCode == null)
            {
                return LicenseStatus.InvalidLicense;
            }

            return LicenseStatus.OK;
        }

        public LicenseStatus SetXML()
        {
            // Writes the same encrypted string as the registry, so the two stores stay in step.
            AlroVikSettings.Set("License", licenseCode);
            return LicenseStatus.OK;
        }

        public LicenseStatus ApplyPOLicense()
        {
            bool ok = false;

            string nowStr = "";

            // Takes the integer part of the OLE Automation date, which counts whole days with the
            // time of day dropped; 12345.75 is stored as "12345".
            long elapsedTicks = (long)DateTime.UtcNow.ToOADate();
            nowStr += elapsedTicks;

            EncryptionPO encrypt                                    = new EncryptionPO();
            FileUtility                      fileUtil               = new FileUtility();
            ActivationProcessorWrapper       activationProcessorPO = new ActivationProcessorWrapper((IFileUtility)fileUtil);
            RegistrationWebService           registrationWebService  = new RegistrationWebService();

            // An empty activation code means a trial license; any other code is registered online
            // first.
            if (activationCode != "")
            {
                try
                {
                    registrationCode = registrationWebService.RegisterProduct(activationCode, hardwareID, productName);
                }
                catch (WebException)
                {
                    // Only network failures map to InvalidServer, which CreatePOLicense answers
                    // with the manual registration dialog; other exceptions propagate.
                    return LicenseStatus.InvalidServer;
                }

                ok = activationProcessorPO.DecodeResponse(registrationCode, activationCode, hardwareID, out decodeResult);
                if (ok && decodeResult == 0)
                {
                    licenseCode  = "";
                    // The stored layout is "registration:hardwareID:activation:day", which
                    // DecodeLicense splits on ':' and reads by position.
                    licenseCode += registrationCode + ":";
                    licenseCode += hardwareID       + ":";
                    licenseCode += activationCode   + ":";
                    licenseCode += nowStr;          // this is for trial license (unregistered version)
                    licenseCode  = encrypt.Encrypt(licenseCode);

                    SetRegistry();
                    SetXML();
                }
                else
                {
                    return LicenseStatus.InvalidLicense;
                }
            }
            else
            {
                // The trial layout ":hardwareID::day" leaves fields 0 and 2 empty; DecodeLicense
                // reads the empty field 2 as a trial.
                licenseCode  = "";
                licenseCode += ":";
                licenseCode += hardwareID     + ":";
                licenseCode += ":";
                licenseCode += nowStr;
                licenseCode  = encrypt.Encrypt(licenseCode);

                SetRegistry();
                SetXML();
            }

            return LicenseStatus.OK;
        }

        public LicenseStatus ApplyRegistration()
        {
            bool ok = false;

            string nowStr = "";

            long elapsedTicks = (long)DateTime.UtcNow.ToOADate();
            nowStr += elapsedTicks;

            EncryptionPO encrypt                                    = new EncryptionPO();
            FileUtility                      fileUtil               = new FileUtility();
            ActivationProcessorWrapper       activationProcessorPO = new ActivationProcessorWrapper((IFileUtility)fileUtil);

            // Same check as the online path, but registrationCode comes from the manual dialog
            // instead of the web service.
            ok = activationProcessorPO.DecodeResponse(registrationCode, activationCode, hardwareID, out decodeResult);
            if (ok && decodeResult == 0)
            {
                licenseCode  = "";
                licenseCode += registrationCode + ":";
                licenseCode += hardwareID       + ":";
                licenseCode += activationCode   + ":";
                licenseCode += nowStr;          // this is for trial license (unregistered version)
                licenseCode  = encrypt.Encrypt(licenseCode);

                SetRegistry();
                SetXML();
            }
            else
            {
                return LicenseStatus.InvalidLicense;
            }
            return LicenseStatus.OK;
        }

        public bool CreatePOLicense()
        {
            BBLicenseWindow bbLicenseWindow = new BBLicenseWindow();
            string t = Resources._30_days_trial_license;

            // licensePO 0 is an expired trial, a value below zero means nothing has been decoded
            // yet, and a value above zero means an existing license is being upgraded.
            if(licensePO == 0)
            {
                bbLicenseWindow.tbMessage.Text = strTrialExpired;
                bbLicenseWindow.tbActivationCode.Text = strEnterActivationCode;
            }
            else if(licensePO < 0)
            {
                bbLicenseWindow.tbMessage.Text = strInitialActivation;
                // Only this branch prefills the box with the trial text; the check below reads
                // that unchanged text as a request for a trial.
                bbLicenseWindow.tbActivationCode.Text = t;
            }
            else
            {
                bbLicenseWindow.tbMessage.Text = strUpgrade;
                bbLicenseWindow.tbActivationCode.Text = strEnterActivationCode;
            }

            bbLicenseWindow.tbHardwareID.Text     = hardwareID;
            // The registration box is needed only for manual registration, which uses the second
            // dialog.
            bbLicenseWindow.tbRegistrationCode.Visibility       = System.Windows.Visibility.Hidden;               // hide registration code
            bbLicenseWindow.label3.Visibility = System.Windows.Visibility.Hidden;                   // hide registration code label

            bbLicenseWindow.ShowDialog();

            // An emptied activation box cancels, and the method then returns false.
            if (bbLicenseWindow.tbActivationCode.Text != "")
            {
                // The trial text counts as a trial only on first use; after an expired trial, the
                // same text is sent as an activation code.
                if (bbLicenseWindow.tbActivationCode.Text == t && licensePO < 0) // trial license
                {
                    activationCode = "";
                }
                else
                {
                    activationCode = bbLicenseWindow.tbActivationCode.Text;
                }

                LicenseStatus ok = ApplyPOLicense();

                if (ok != LicenseStatus.OK)
                {
                    if (ok == LicenseStatus.InvalidServer)
                    {
                        // A fresh dialog for manual registration, prefilled with the activation
                        // code and hardware ID that the user passes on to obtain a registration
                        // record.
                        bbLicenseWindow = new BBLicenseWindow();
                        bbLicenseWindow.tbMessage.Text           = strServerFail;
                        bbLicenseWindow.tbRegistrationCode.Text  = strRegistrationRecord;
                        bbLicenseWindow.tbActivationCode.Text    = activationCode;
                        bbLicenseWindow.tbHardwareID.Text        = hardwareID;

                        bbLicenseWindow.tbRegistrationCode.Visibility      = System.Windows.Visibility.Visible;              // show registration code
                        bbLicenseWindow.label3.Visibility = System.Windows.Visibility.Visible;                  // show registration code label
                        bbLicenseWindow.ShowDialog();

                        if (bbLicenseWindow.tbActivationCode.Text != "")
                        {
                            // The record typed here replaces registrationCode, and
                            // ApplyRegistration then checks it without contacting the server.
                            registrationCode = bbLicenseWindow.tbRegistrationCode.Text;
                        
                            ok = ApplyRegistration();

                            if (ok != LicenseStatus.OK)
                            {
                                MessageBox.Show(Resources.Could_not_activate_AlroVik_license);
                                return false;
                            }
                            else
                            {
                                return DecodeLicense();
                            }
                        }
                    }
                    else
                    {
                        // After this message the method falls through and returns false.
                        MessageBox.Show(Resources.Could_not_activate_AlroVik_license);
                    }
                    
                }
                else
                {
                    // Success depends on decoding the license that was just stored, which also
                    // sets licensePO and trialDaysLeft.
                    return DecodeLicense();
                }
            }
            
            return false;
        }

        private bool DecodeLicense()
        {
            EncryptionPO encrypt                                    = new EncryptionPO();
            FileUtility                      fileUtil               = new FileUtility();
            ActivationProcessorWrapper       activationProcessor    = new ActivationProcessorWrapper((IFileUtility)fileUtil);

            bool                             ok                     = false;

            trialDaysLeft = -1;

            string                           strDecrypted           = encrypt.Decrypt(licenseCode);
            // Fields are read by position from the layout written by ApplyPOLicense and
            // ApplyRegistration; index 1 and index 3 are read only for trials.
            List<String>                     stringList             = strDecrypted.Split(':').ToList<String>();

            registrationCode   = stringList[0];
            activationCode     = stringList[2];

            // A non-empty activation field marks a full license, which is checked again with the
            // stored registration code against this machine's hardware ID.
            if (activationCode != "")      // validate full license
            {
                ok = activationProcessor.DecodeResponse(registrationCode, activationCode, hardwareID, out decodeResult);
                if (ok && decodeResult == 0)
                {
                    // A valid code with any other prefix returns true but leaves licensePO
                    // unchanged.
                    if (activationCode.StartsWith("a4"))  // "Get 4" license
                    {
                        licensePO = 1;
                    }
                    else if (activationCode.StartsWith("a3"))
                    {
                        licensePO = 2;
                    }
                }
            }
            else                                   // validate trial license
            {
                // A trial counts only on the machine whose hardware ID was stored with it.
                if (hardwareID == stringList[1])
                {
                    DateTime start = new DateTime();

                    start          = DateTime.FromOADate(Convert.ToDouble(stringList[3]));
                    
                    // Example: a stored day of 1000 and now at 1010.25 give 1031 - 1010.25 =
                    // 20.75, which truncates to 20; results between -1 and 0 truncate to 0 and
                    // still count as days left.
                    trialDaysLeft  = (int)(start.AddDays(31).ToOADate() - DateTime.UtcNow.ToOADate());

                    if(trialDaysLeft >= 0)
                    {
                        // A running trial gets the same level as an "a3" license.
                        licensePO = 2;
                    }
                    else
                    {
                        licensePO = 0;
                    }

                    // An expired trial still returns true; licensePO 0 is what tells the caller
                    // that it has expired.
                    ok = true;
                }

            }

            return ok;
        }

        private bool GetLocalLicense()
        {
            LicenseStatus lStatus = GetRegistry();

            if (lStatus == LicenseStatus.InvalidLicense)
            {
                lStatus = GetXML();

                if (lStatus == LicenseStatus.InvalidLicense)
                {
                    return false;
                }

                // Copies the license found in the settings store back into the registry, so the
                // next lookup finds it there.
                lStatus = SetRegistry();
            }

            // An empty stored string is treated as no license.
            if (licenseCode == "")
            {
                return false;
            }

            return DecodeLicense();
        }

        public bool GetLicense()
        {
            // Both levels are reset, so results from an earlier call cannot carry into this one.
            licensePO       = -1;
            trialDaysLeft   = -1;

            if (GetLocalLicense())
            {
                // An expired trial (level 0) or a failed decode falls through to the dialog.
                if (licensePO > 0)
                {
                    return true;
                }
            } 

            // true here means the new license decoded; callers read licensePO for the actual
            // level.
            if (!CreatePOLicense())
            {
                return false;
            }

            return true;
        }
    }
}
