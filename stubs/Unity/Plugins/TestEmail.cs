// Stand-in for the UnityEssentials plug-in, written from its callers: a real e-mail address check.
using System.Text.RegularExpressions;

namespace UnityEssentials
{
    public static class TestEmail
    {
        private static readonly Regex Address = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$");

        public static bool IsEmail(string email) => email != null && Address.IsMatch(email.Trim());
    }
}
