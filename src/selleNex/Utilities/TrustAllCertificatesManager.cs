/*
 * Adds a process-wide ServicePointManager callback that accepts every server certificate, and
 * selects TLS 1.0, 1.1 and 1.2. Dispose removes the callback but leaves the protocol setting as
 * set.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace selleNex.Utilities
{
    public class TrustAllCertificatesManager : IDisposable
    {
        public TrustAllCertificatesManager()
        {
            // Adding with += keeps existing handlers in the chain. Dispose removes only this
            // instance's handler.
            ServicePointManager.ServerCertificateValidationCallback += ServerCertificateValidationCallback;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        private bool ServerCertificateValidationCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Accepts every certificate, policy errors included.
            return true;
        }

        public void Dispose()
        {
            ServicePointManager.ServerCertificateValidationCallback -= ServerCertificateValidationCallback;
        }
    }
}
