/*
 * A user record: numeric UserID plus activateGUID, phone number, name and image strings.
 */
namespace testShell.Models
{
    public class LoginUserModel
    {
        public int UserID { get; set; }
        public string activateGUID { get; set; }
        public string UPhoneNumber { get; set; }
        public string UserName { get; set; }
        public string UserImg { get; set; }
    }
}
