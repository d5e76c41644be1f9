/*
 * Exposes web methods through which devices request a license. RequestLicense parses the caller's
 * fields into a Device, reads any status already stored for it, lets LicenseRequestStateMachine
 * derive the new status, writes the device row, and answers with a signed packet. That packet is
 * JSON holding a base64 JSON message and a base64 signature over the message's bytes;
 * ConnectionTest sends the same signed format, while Test returns unsigned plain JSON.
 */
using System;
using System.Web.Script.Serialization;
using System.Text;
using System.Web;
using System.Web.Services;
using ValmeVel.BLL;
using ValmeVel.Common;
using ValmeVel.DAL;

namespace ValmeVel.Services
{
    public enum LicenseServiceReturnCodes
    {
        Ok,
        Error
    }

    /// <summary>
    /// Device License Service
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    [System.ComponentModel.ToolboxItem(false)]
    public class DeviceLicenseService : System.Web.Services.WebService
    {
        [Serializable]
        private class ResponseMessage
        {
            public LicenseServiceReturnCodes Code { get; set; }
            public string Token { get; set; }
            public string Message { get; set; }
        }

        [Serializable]
        private class SignedPacket
        {
            public string Message { get; set; }
            public string Signature { get; set; }
        }

        /// <summary>
        /// Maps the response to a code and text: OkLicensed gives code Ok with an empty message,
        /// while NoLicenseFiles and Unlicensed give code Error with the matching resource text.
        /// </summary>
        private string CreateResponse(ServerResponseValue responseValue, string token)
        {
            string messageContent = "";
            if( responseValue == ServerResponseValue.NoLicenseFiles)
            {
                messageContent = Properties.Resources.LicenseFileNotFound;
            }
            else if(responseValue == ServerResponseValue.Unlicensed)
            {
                messageContent = Properties.Resources.MaxNumberExceeded;
            }
            var responseCertCode = responseValue == ServerResponseValue.OkLicensed ? LicenseServiceReturnCodes.Ok : LicenseServiceReturnCodes.Error;
            DigitalSignatureManager dsm = new DigitalSignatureManager(new LicensingSolutionDigitalSignatureProvider());
            ResponseMessage explicitMessage = new ResponseMessage
                                                  {
                                                      Code = responseCertCode,
                                                      Message = messageContent,
                                                      Token = token
                                                  };

            string responseWireMesssage = JsonFromObject(explicitMessage, true); // use the base64 encoded format on the wire
            // Decoding the base64 message gives back the ASCII JSON bytes, so the signature covers
            // exactly the serialized text that Message carries.
            string responseWireSignature = Convert.ToBase64String(dsm.SignatureData(Convert.FromBase64String(responseWireMesssage)));
            SignedPacket signedPacket = new SignedPacket()
            {
                Message = responseWireMesssage,
                Signature = responseWireSignature
            };

            // Send now as JSON only (no base64 encoding)..
            string finalWireFormat = JsonFromObject(signedPacket, false);
            return finalWireFormat;
        }

        private string JsonFromObject(Object response, Boolean useBase64)
        {
            JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
            if (useBase64)
            {
                // Example: an object serializing to {"A":1} is sent as the base64 of those 7 ASCII
                // bytes, eyJBIjoxfQ==.
                return Convert.ToBase64String(Encoding.ASCII.GetBytes(jsSerializer.Serialize(response)));
            }
            else
            {
                return jsSerializer.Serialize(response);
            }
        }

        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        [WebMethod]
        public string Test()
        {
            // Builds an unsigned message with a null Token and serializes it directly, so it
            // checks plain JSON reachability rather than the signed format.
            ResponseMessage message = new ResponseMessage
                                          {
                                              Code = LicenseServiceReturnCodes.Ok,
                                              Message = ""
                                          };

            var serializer = new JavaScriptSerializer();
            var json = serializer.Serialize(message);
            return json;
        }

        /// <summary>
        /// Test controlled connectivity
        /// </summary>
        /// <returns></returns>
        [WebMethod]
        public string ConnectionTest()
        {
            // An empty token with OkLicensed yields a signed Ok packet with an empty message,
            // running the full signing path.
            return CreateResponse(ServerResponseValue.OkLicensed, "");
        }

        [WebMethod]
        public string RequestLicense(string deviceId, string deviceName, string token, string username, string isTrialMode)
        {
            var licenseManager = new DeviceLicenseManager();
            var device = ParseDeviceInfo(deviceId, deviceName, token, username, isTrialMode);
            // A device not yet in the license list is given status None, so the state machine can
            // tell first contact apart from any stored state.
            DeviceLicenseStatus oldStatus = GetExistingDeviceStatusOnServer(licenseManager, device);

            var newStateMachine = new LicenseRequestStateMachine(oldStatus, device.TrialMode, licenseManager, device.DeviceId);
            var newStatus  = newStateMachine.GetOutputState();

            // The row is written before the response is built, so the stored state reflects this
            // request even if signing later throws.
            UpdateDeviceRowInDatabase(newStatus, licenseManager, device);

            // answer back to Client
            return CreateResponse(newStatus.ResponseToDevice, device.Token);
        }

        private static void UpdateDeviceRowInDatabase(LicenseRequestStateMachine.NewLicensingStatus newStatus, DeviceLicenseManager licenseManager, Device device)
        {
            // A LastAccessed change only refreshes the access details; every other change type
            // saves the machine's SavedDeviceState through AddOrUpdateDevice.
            if (newStatus.DeviceRowChange == LicenseRequestStateMachine.DeviceRowChangeType.LastAccessed)
            {
                licenseManager.UpdateLastAccessedDetails(device);
            }
            else
            {
                licenseManager.AddOrUpdateDevice(device, newStatus.SavedDeviceState);
            }
        }

        private static DeviceLicenseStatus GetExistingDeviceStatusOnServer(DeviceLicenseManager licenseManager, Device device)
        {
            DeviceLicenseStatus existingStatus = DeviceLicenseStatus.None;
            if(licenseManager.IsDeviceAlreadyInDeviceLicenseList(device.DeviceId) )
            {
                existingStatus = licenseManager.GetDeviceLicenseStatus(device.DeviceId);
            }
            return existingStatus;
        }

        private static Device ParseDeviceInfo(string deviceId, string deviceName, string token, string username, string isTrialMode)
        {
            // isTrialMode must be non-null; after trimming, a case-insensitive "true" such as "
            // TRUE " selects FreeTrial, and any other text, like "yes" or "1", selects Standard.
            DeviceTrialMode deviceTrialMode = (isTrialMode.Trim().ToLower() == "true" ? DeviceTrialMode.FreeTrial : DeviceTrialMode.Standard);
            Device device = new Device
            {DeviceId = deviceId, DeviceName = deviceName, Username = username, TrialMode = deviceTrialMode, Token = token};
            return device;
        }
    }
}
