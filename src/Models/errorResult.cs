/*
 * Pairs an error code with its message, both as strings.
 */
namespace FirstFloor.ModernUI.App.Models
{
    public class errorResult
    {
        public string ErrorCode { get; set; }

        public string Message { get; set; }
    }
}
