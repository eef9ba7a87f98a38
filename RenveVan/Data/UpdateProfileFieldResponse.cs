/*
 * UpdateProfileFieldResponse holds the outcome of a profile field update, whose Value may be a
 * string or an Address.
 */
namespace RenveVan.Data
{
    public class UpdateProfileFieldResponse
    {
        public bool Success { get; set; }
        
        public string ErrorCode { get; set; }

        public object Value { get; set; }
        
        public string Username { get; set; }
        
        /// <summary>
        /// The as casts yield null whenever Value is of the other type or is absent.
        /// </summary>
        public string CleanValue => Value as string;
        
        public Address CleanAddress => Value as Address;
    }
}
