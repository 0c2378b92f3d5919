/*
 * Raw QR content with an optional patient id.
 */
using System;

namespace Repository.Models
{
    public class QRCodeResult
    {
        public string Content { get; set; }
        public Guid? PatientId { get; set; }
    }
}
