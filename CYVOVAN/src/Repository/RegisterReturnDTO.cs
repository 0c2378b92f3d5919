/*
 * Result flag with a message and an untyped payload object.
 */
namespace Repository
{
    public class RegisterReturnDTO
    {
        public bool Result { get; set; }
        public string ResultMessage { get; set; }
        public object ResultObject { get; set; }
    }
}
