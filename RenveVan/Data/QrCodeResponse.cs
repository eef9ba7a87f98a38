/*
 * Carries the result of a QR code request: a success flag, a Member and a message.
 */
namespace RenveVan.Data
{
    public class QrCodeResponse
    {
        public bool Success { get; set; }
        public Member Member { get; set; }
        public string Message { get; set; }
    }
}
