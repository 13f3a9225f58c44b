namespace IDTechSDK
{
    // Certificate request and signing request of the NEO2 web-service engine (NEO2_ws/IDTech_ws.cs: ws_requestCSR, ws_signCSR).
    public class RequestCSR
    {
    }

    public class SigningRequest
    {
        /// <summary>
        /// Null until a caller sets it; the class holds no other state.
        /// </summary>
        public string errorMessage;
    }
}
