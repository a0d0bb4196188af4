// Stand-in for UnityEngine.Networking.CertificateHandler (Unity engine): a hook to validate certificates (the transport keeps the system's checks).
using System;

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return true; }
        public void Dispose() { }
    }
}
