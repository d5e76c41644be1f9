/*
 * Wraps the device licence web service, kept as a shared static Instance that uses the service
 * proxy's default address. Each call reports its steps through OnProgressChanged and hands the
 * returned JSON string to ParseAndVerifyJson. That method first parses a signed packet, checks its
 * signature with CryptoWrapper, and only then parses the inner message. RequestLicense also sends
 * a fresh random token and rejects any response that does not echo it back, so a correctly signed
 * reply to some other call is not accepted.
 */
using System;
using System.Security.Cryptography;

namespace Brareza.Barcoder
{
    public class CommManager
    {
        private Brareza.Barcoder.CYDETORDeviceLicenseServiceReference.DeviceLicenseService _service;


        /// <summary>
        /// Handlers run synchronously on the calling thread, between the steps of each web call,
        /// and receive human-readable progress text.
        /// </summary>
        public delegate void ReportProgress(String progress);
        /// <summary>
        /// Event for clients to hook up to, if they wish to receive status updates about the
        /// progress of the call
        /// </summary>
        public event ReportProgress OnProgressChanged;

        /// <summary>
        /// Created by the static constructor; callers can replace it, for example with an instance
        /// pointed at another address.
        /// </summary>
        public static CommManager Instance
        {
            get;
            set;
        }

        /// <summary>
        /// Set only by the parameterless constructor, to the proxy's default Url. The address
        /// overload changes the proxy's Url afterwards, so this property keeps the default.
        /// </summary>
        public string ServiceAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes the shared instance of the CommManager
        /// </summary>
        static CommManager()
        {
            Instance = new CommManager();
        }

        public CommManager()
        {
            _service = new Brareza.Barcoder.CYDETORDeviceLicenseServiceReference.DeviceLicenseService();
            this.ServiceAddress = _service.Url;
        }

        /// <summary>
        /// Chains to the parameterless constructor so that the proxy exists before its Url is
        /// replaced.
        /// </summary>
        public CommManager(String address)
            : this()
        {
            _service.Url = address;
        }

        /// <summary>
        /// Fills eight bytes from the cryptographic generator, reads them as an Int64 and clears
        /// the sign bit, so the token is a decimal string from 0 to 9223372036854775807. For
        /// example, bytes that read as -5 become 9223372036854775803.
        /// </summary>
        private static String CreateRequestToken()
        {
            byte[] bytes = new byte[8];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(bytes);
            }
            long value = BitConverter.ToInt64(bytes, 0) & Int64.MaxValue;
            return value.ToString();
        }

        /// <summary>
        /// Returns null only when the signature check fails. The signature is checked against the
        /// raw Message string, so the message is never parsed unless it verified.
        /// </summary>
        private Response.ResponseMessage ParseAndVerifyJson(String json)
        {
            //If we have subscribers, tell them what we got
            if (OnProgressChanged != null)
                OnProgressChanged("Parsing the json response into a SignedPacket...");

            //First step is to parse the string into the signed packet
            Response.SignedPacket signedJson = Response.ParseJson<Response.SignedPacket>(json, false);

            //If we have subscribers, tell them what we got
            if (OnProgressChanged != null)
                OnProgressChanged(String.Format("Parsed packet:\r\n\tMessage: {0}\r\n\tSignature: {1}\r\nVerifying the signature...", signedJson.Message, signedJson.Signature));

            //Before we parse the message from the service we have to verify the signature
            if (CryptoWrapper.VerifySignature(signedJson.Message, signedJson.Signature) == false)
            {
                //If we have subscribers, tell them what we got
                if (OnProgressChanged != null)
                    OnProgressChanged("Signature failed to verify!");

                return null;
            }

            //If we have subscribers, tell them what we got
            if (OnProgressChanged != null)
                OnProgressChanged("Signature verified successfully");

            //Parse the verified message into the response
            Response.ResponseMessage packet = Response.ParseJson<Response.ResponseMessage>(signedJson.Message, true);

            //If we have subscribers, tell them what we got
            if (OnProgressChanged != null)
                OnProgressChanged(String.Format("Packet parsed.\r\n\tCode: {0}\r\n\tMessage: {1}", packet.Code, packet.Message));

            // Callers still have to check packet.Code, because a verified packet can carry a
            // failure code.
            return packet;
        }

        /// <summary>
        /// Sends a connection test request to the DeviceService so we can check connection
        /// </summary>
        /// <returns>True iff the DeviceService was successfully able to test the connection, false otherwise</returns>
        public Boolean TestConnection()
        {
            //If we have subscribers, tell them what we're doing
            if (OnProgressChanged != null)
                OnProgressChanged("Calling TestConnection web method...");

            //Call the service web method
            String responseJson = _service.ConnectionTest();

            //If we have subscribers, tell them what we got
            if (OnProgressChanged != null)
                OnProgressChanged(String.Format("Response from server: {0}", responseJson));

            //Serialize the response
            Response.ResponseMessage response = this.ParseAndVerifyJson(responseJson);

            //If parsing the response failed, return failed test
            if (response == null)
                return false;

            //Otherwise, success if the return code was OK
            return response.Code == Response.LicenseServiceReturnCodes.OK;
        }

        /// <summary>
        /// Calls the RequestLicense web service to request a license from the Device Service.  This sends
        /// the device name to the service, which will add the device to the device service databse, and
        ///  return a valid GUID as the message.  This duty of this web method is to register the device
        ///  in the database.
        /// </summary>
        /// <param name="deviceName">The name of the device to add to the database</param>
        /// <param name="message">[OUT] If successful, this value is set to the message returned by the service</param>
        /// <returns>True iff the request for a license was successful, false otherwise.  Note: Successful here does not mean the Id is truly the device Id.</returns>
        public Boolean RequestLicense(String id, String deviceName, String userName, Boolean isTrialMode, out String message)
        {
            //If we have subscribers, tell them what we're doing
            if (OnProgressChanged != null)
                OnProgressChanged(String.Format("Calling RequestLicense web method:\r\n\tId: {0}\r\n\tName: {1}", id, deviceName));

            //Create a token to verify this specific call
            String token = CreateRequestToken();

            //Call the service web method
            String responseJson = _service.RequestLicense(id, deviceName, token, userName, isTrialMode ? "true" : "false");

            //If we have subscribers, tell them what we got
            if (OnProgressChanged != null)
                OnProgressChanged(String.Format("Response from server: {0}", responseJson));

            //Serialize the response
            Response.ResponseMessage response = this.ParseAndVerifyJson(responseJson);

            //If parsing the response failed, return failed request
            if (response == null || response.Token != token)
            {
                // Verification failure and token mismatch take the same path, and message is set
                // to empty in both cases.
                message = String.Empty;
                return false;
            }
            // The service's message is returned even when Code is not OK, so callers can show the
            // refusal text.
            message = response.Message;

            //Otherwise, success if the return code was OK
            return response.Code == Response.LicenseServiceReturnCodes.OK;
        }
    }
}
