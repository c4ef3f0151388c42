/*
 * Holds the login result: the user id, the access token and the server time.
 */
using System;

namespace PixelStarships
{
    public class UserLogin
    {
        public int UserId;
        public string accessToken;
        public DateTime ServerTime;
    }
}
